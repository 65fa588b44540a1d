using ZALRAZO.Unity.XR.Generic;
using UnityEngine;


namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// A target proxy component.
    /// </summary>
    [AddComponentMenu("ZALRAZO/Target/Default Proxy (TargetDefaultProxy) [ITargetDefault]")]
    public class TargetDefaultProxy : TargetBaseProxy<ITargetDefault>, ITargetDefault, ITeleporterAllowed
    {
        /// <summary>
        /// Serialized backing field so the value can be set in the inspector.
        /// </summary>
        [SerializeField]
        private bool _canActivateTeleporterWhenTargeted;
        /// <summary>
        /// Indicate if the target can activate teleporter when targeted.
        /// </summary>
        public bool canActivateTeleporterWhenTargeted
        {
            set { _canActivateTeleporterWhenTargeted = value; }
            get { return _canActivateTeleporterWhenTargeted; }
        }
    }
}
