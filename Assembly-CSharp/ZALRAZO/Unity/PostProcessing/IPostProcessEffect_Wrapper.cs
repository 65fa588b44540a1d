using System;

namespace ZALRAZO.Unity.PostProcessing
{
    /// <summary>
    /// Interface of a post-processing effect, e.g. Bloom, AmbientOcclusion, ...
    /// </summary>
    public interface IPostProcessEffect_Wrapper
    {
        #region PROPERTIES
        /// <summary>
        /// Instance of the according post-processing effect.
        /// </summary>
        object instance { get; set; }
        //
        // Summary:
        //     Type of the according post-processing effect.
        Type targetType { get; }
        /// <summary>
        /// Toggles this effect inside its profile, independently of the volume.
        /// </summary>
        bool enabled { get; set; }
        #endregion
    }
}
