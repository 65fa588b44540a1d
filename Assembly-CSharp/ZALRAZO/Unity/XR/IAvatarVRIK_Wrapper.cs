using UnityEngine;
using ZALRAZO.Core.Unity.Interfaces;

namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// Wrapper interface for AvatarVRIK.
    /// </summary>
    public interface IAvatarVRIK_Wrapper : IGameObject, IActivable
    {
        #region Properties
        /// <summary>
        /// Stores the position and rotation of the Position and Rotation of the Parent Transform component.
        /// Used when loading the AvatarVRIK component.
        /// </summary>
        /// <value> Transform storing the position and rotation of the top wolrd point reference. </value>
        Transform referenceHeadTop{ get; set; }
        /// <summary>
        /// Stores head position and rotation around X and Y axis. Rotation around Z axis not supported yet.
        /// Note that de Transform is tied in BipedIK creation on DESCAPE (IKCharacterCreator) and changes will have no effect.
        /// </summary>
        /// <value> Transform storing the position of the head world point reference. </value>
        Transform referenceHead{ get; set; }
        /// <summary>
        /// Stores the position and rotation of the character bottom world point reference.
        /// Used when loading the AvatarVRIK component.
        /// </summary>
        /// <value> Transform storing the position and rotation of the bottom wolrd point reference. </value>
        Transform referenceBottom{ get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// Disables and enables AvatarVRIK component with some delay.
        /// Refreshes solvers needed for animation and motion smoothness.
        /// </summary>
        void ForceRefresh();
        #endregion
    }
}
