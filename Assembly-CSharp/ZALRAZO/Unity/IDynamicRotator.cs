/*
 * Declares DOTween-driven rotation around one chosen axis, with settable angle and easing, a
 * derived axis vector and the running tween.
 */
namespace ZALRAZO.Unity
{
    using DG.Tweening;
    using UnityEngine;

    public interface IDynamicRotator
    {
        RotationAxis RotationAxis { get; set; }
        float RotationAngle { get; set; }
        Ease RotationEaseCurve { get; set; }
        Vector3 Vector3Axis { get; }
        Tween RotationTween { get; }
        void CreateNewParent();
    }

    public enum RotationAxis { X = 0, Y = 1, Z = 2 };
}
