using UnityEngine;
using ZALRAZO.Core.Unity.Interfaces;

namespace ZALRAZO.Unity.PostProcessing
{
    /// <summary>
    /// Intended to wrap Post-processing volume class or mono behaviour.
    /// These volumes are used to add post-processing effets to a scene like e.g. Ambient Occlusion.
    /// </summary>
    public interface IPostProcessVolume_Wrapper : IGameObject
    {
        #region PROPERTIES
        //
        // Summary:
        //     Toggles the post-processing volume.
        bool volumeEnabled { get; set; }
        // Summary:
        //     Tells if this volume is enabled on every pixel of the viewport.
        bool isGlobal { get; set; }
        // Summary:
        //     Post-processing profile used by the volume.
        IPostProcessProfile_Wrapper profile { get; set; }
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
