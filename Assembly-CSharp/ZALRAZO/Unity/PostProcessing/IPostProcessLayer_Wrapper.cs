namespace ZALRAZO.Unity.PostProcessing
{
    /// <summary>
    /// Interface of a post-processing layer (Monobehaviour).
    /// Should be set to a camera instance to enable post-processing volumes.
    /// </summary>
    public interface IPostProcessLayer_Wrapper
    {
        #region PROPERTIES
        //
        // Summary:
        //     The current anti-aliasing mode applied to this camera.
        int antialiasingMode { get; set; }
        //
        // Summary:
        //     Should the final pass blit to the camera target ? Turn this off if you have
        //     another system that handles blitting to the backbuffer, e.g. Multi-wall projection
        //     systems.
        bool finalBlitToCameraTarget { get; set; }
        // Summary:
        //     Temporal anti-aliasing settings.
        ITemporalAntialiasing_Wrapper temporalAntialiasing { get; }
        // Summary:
        //     Subpixel morphological anti-aliasing settings.
        ISubpixelMorphologicalAntialiasing_Wrapper subpixelMorphologicalAntialiasing { get; }
        // Summary:
        //     Fast approximate anti-aliasing settings.
        IFastApproximateAntialiasing_Wrapper fastApproximateAntialiasing { get; }
        #endregion

        #region INSTANCES

        #endregion

        #region METHODS

        #endregion

        #region COROUTINES

        #endregion

        #region DELEGATES_AND_EVENTS

        #endregion

        #region ENUMS
        #endregion
    }
}
