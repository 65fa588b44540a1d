namespace ZALRAZO.Unity.PostProcessing
{
    public interface IBloom_Wrapper : IPostProcessEffect_Wrapper
    {
        #region PROPERTIES
        //
        // Summary:
        //     Blend factor between // the original color and the bloom color.
        float intensity { get; set; }
        #endregion
    }
}
