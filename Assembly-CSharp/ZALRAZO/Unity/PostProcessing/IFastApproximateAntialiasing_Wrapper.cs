namespace ZALRAZO.Unity.PostProcessing
{
    /// <summary>
    /// Fast Approximate Anti-aliasing (FXAA) is a screen-space anti-aliasing method that approximates the perceived outline of an aliased pixel and blends the rendered result in based on this approximate outline.
    /// </summary>
    public interface IFastApproximateAntialiasing_Wrapper
    {
        /// <summary>
        /// Not an IPostProcessEffect_Wrapper; reach these settings through the post-process layer.
        /// </summary>
        bool fastMode { get; set; }
        bool keepAlpha { get; set; }
    }
}
