/*
 * Declares DOTween-driven scaling along one chosen axis, with settable value and easing, a derived
 * vector and the tween.
 */
namespace ZALRAZO.Unity
{
    using DG.Tweening;
    using UnityEngine;

    public interface IDynamicScaler
    {
        ScaleAxis ScaleAxis { get; set; }
        float ScaleValue { get; set; }
        Ease ScaleEaseCurve { get; set; }
        Vector3 ScaleVector { get; }
        Tween ScaleTween { get; }
    }

    public enum ScaleAxis { X = 0, Y = 1, Z = 2 };
}
