/*
 * Marks a slot position and the one object stored there.
 */
using UnityEngine;

namespace ZALRAZO.Unity.XR {
    public class SafetyBoxSlot : MonoBehaviour {
        [Tooltip("Place here the object allowed to be stored at this position.")]
        public GameObject reference;
    }
}
