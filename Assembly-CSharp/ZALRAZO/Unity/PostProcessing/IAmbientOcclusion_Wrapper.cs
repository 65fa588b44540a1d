namespace ZALRAZO.Unity.PostProcessing
{
    /// <summary>
    /// Mode names follow the two ambient occlusion modes of the wrapped post-processing effect.
    /// </summary>
    public enum AmbientOcclusionMode
    {
        ScalableAmbientObscurance,
        MultiScaleVolumetricObscurance
    }

    public interface IAmbientOcclusion_Wrapper : IPostProcessEffect_Wrapper
    {
        #region PROPERTIES
        //
        // Summary:
        //     Degree of darkness added by ambient occlusion. Higher values produce darker
        //     areas.
        float intensity { get; set; }
        AmbientOcclusionMode ambientOcclusionMode { get; set; }
        #endregion
    }
}
