/*
 * Reuses TranslatorMover unchanged, only adding its own component menu entry.
 */
using ZALRAZO.Core.Unity.Validator;
using UnityEngine;

namespace ZALRAZO.Unity.XR {
    [AddComponentMenu("ZALRAZO/Target/Door (Sliding) [ITargetDefault]")]
    public class SlidingDoor : TranslatorMover {
    }
}
