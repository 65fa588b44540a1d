/*
 * Serializable Unity event carrying the equipping side and the user.
 */
using UnityEngine.Events;

namespace ZALRAZO.Unity.XR {
    [System.Serializable]
    public class OnEquipped : UnityEvent<ZALRAZO.Unity.XR.Side, IUser> {
    }
}
