namespace ZALRAZO.Unity.PostProcessing
{
    /// <summary>
    /// Temporal Anti-aliasing (TAA) is a screen-space anti-aliasing technique which is applied after the game scene is rendered and employs motion vectors to reduce the spatial aliasing present under motion and prevent excessive blurring of static scene elements. Because the technique relies on multiple rendered frames, ghosting can occur behind motion boundaries if motion vectors are inaccurate, or if previous history buffer contents are invalid.
    /// </summary>
    public interface ITemporalAntialiasing_Wrapper
    {
        #region PROPERTIES
        //
        // Summary:
        //     Controls the amount of temporal jittering per frame. // High values may introduce
        //     ghosting artifacts.
        float jitterSpread { get; set; }
        //
        // Summary:
        //     Controls the amount of sharpening applied to the color buffer.
        float sharpness { get; set; }
        //
        // Summary:
        //     Level of blending when there is no motion. Higher values means more blending,
        //     and will appear more stable, but more ghosting artifacts can occur.
        float stationaryBlending { get; set; }
        //
        // Summary:
        //     Level of blending when there is motion. Lower values can help reduce ghosting.
        float motionBlending { get; set; }
        #endregion
    }
}
