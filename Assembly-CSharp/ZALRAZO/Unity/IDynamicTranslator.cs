/*
 * Declares DOTween-driven movement along one chosen axis, with settable value and easing, a
 * derived vector and the running tween.
 */
namespace ZALRAZO.Unity
{
    using DG.Tweening;
    using UnityEngine;

    public interface IDynamicTranslator
    {
        TranslationAxis TranslationAxis { get; set; }
        float TranslationValue { get; set; }
        Ease TranslationEaseCurve { get; set; }
        Vector3 TranslationVector { get; }
        Tween TranslationTween { get; }
    }

    public enum TranslationAxis { X = 0, Y = 1, Z = 2 };
}
