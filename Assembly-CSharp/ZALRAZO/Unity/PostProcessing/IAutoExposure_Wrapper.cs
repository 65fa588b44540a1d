namespace ZALRAZO.Unity.PostProcessing
{
    /// <summary>
    /// The auto exposure effect of a post process profile; only switched on or off.
    /// </summary>
    public interface IAutoExposure_Wrapper : IPostProcessEffect_Wrapper
    {
    }
}
