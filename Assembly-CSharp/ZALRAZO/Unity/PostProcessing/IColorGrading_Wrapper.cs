namespace ZALRAZO.Unity.PostProcessing
{
    /// <summary>
    /// Color grading settings wrapper; the value ranges follow the wrapped effect.
    /// </summary>
    public interface IColorGrading_Wrapper : IPostProcessEffect_Wrapper
    {
        #region PROPERTIES
        //
        // Summary:
        //     Expands or shrinks the overall range of tonal values.
        float contrast { get; set; }
        //
        // Summary:
        //     Adjusts the overall exposure of the scene in linear space.
        float postExposure { get; set; }
        //
        // Summary:
        //     Pushes the intensity of all colors.
        float saturation { get; set; }
        //
        // Summary:
        //     Exposure bias. Use this to control the overall exposure of the scene in Linear
        //     mode and log2(color grading exposure) in ACES mode.
        float temperature { get; set; }
        #endregion
    }
}
