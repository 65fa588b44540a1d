/*
 * Holds one serialized pass-through flag, true by default, readable and settable through
 * passThroughActive.
 */
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    public class TeleporterPassThrough : MonoBehaviour, ITeleporterPassThrough
    {
        [SerializeField]
        private bool _active = true;
        public bool passThroughActive { get => _active; set => _active = value; }
    }
}
