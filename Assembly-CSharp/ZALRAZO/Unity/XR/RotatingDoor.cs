/*
 * Door type that adds nothing to its RotatorMover base except a menu entry.
 */
using DG.Tweening;
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    [AddComponentMenu("ZALRAZO/Target/Door (Rotating) [ITargetDefault]")]
    public class RotatingDoor : RotatorMover
    {
    }
}
