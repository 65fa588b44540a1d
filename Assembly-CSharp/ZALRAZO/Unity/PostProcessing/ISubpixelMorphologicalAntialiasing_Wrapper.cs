namespace ZALRAZO.Unity.PostProcessing
{
    /// <summary>
    /// Subpixel Morphological Antialiasing // (SMAA) is an alternative to FXAA which typically yields higher quality results with better performance. The broad strokes of the algorithm are that first aliased edges are detected, the likely outline of an edge is then calculated based on these nearby edges, a per-pixel blending weight is calculated based on the previously calculated likely outline of the edge, and finally pixels are blended based on these blending weights.
    /// </summary>
    public interface ISubpixelMorphologicalAntialiasing_Wrapper
    {
        #region PROPERTIES
        //
        // Summary:
        //     Quality preset.
        int quality { get; set; }
        #endregion
    }
}
