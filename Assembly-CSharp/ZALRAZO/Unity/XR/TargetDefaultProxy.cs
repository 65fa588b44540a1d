/*
 * Specializes TargetBaseProxy to ITargetDefault and adds an inspector flag, readable and writable
 * at runtime, that reports whether a teleporter may be activated while this proxy is targeted.
 */
using ZALRAZO.Core;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.Interfaces;
using ZALRAZO.License;
using UnityEngine;
using UnityEngine.Events;

namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// Proxy a ITargetDefault action on another GameObject
    /// </summary>
    [AddComponentMenu("ZALRAZO/Target/Default Proxy (TargetDefaultProxy) [ITargetDefault]")]
    public class TargetDefaultProxy : TargetBaseProxy<ITargetDefault>, ITargetDefault, ITeleporterAllowed
    {
        [SerializeField] private bool _canActivateTeleporterWhenTargeted;
        public bool canActivateTeleporterWhenTargeted 
        { 
            get 
            { 
                return _canActivateTeleporterWhenTargeted;
            }
            set
            {
                _canActivateTeleporterWhenTargeted = value;
            }
        }
    }
}
