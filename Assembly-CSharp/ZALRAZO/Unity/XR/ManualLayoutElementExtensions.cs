/*
 * Wraps three Vector2 properties of a manual layout element, namely fixed size, flexible size and
 * custom pivot, in DOTween tweens. Each tween reads the property as its start value and writes
 * every interpolated value back through it, with a linear ease unless another is given.
 */
using ZALRAZO.Core.Unity.UI.Interfaces;
using ZALRAZO.Unity.XR.UI;
using DG.Tweening;
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
  /// <summary>
  /// DOTween extensions for UI elements.
  /// </summary>
  public static class ManualLayoutElementExtensions
  {
    public static Tween DoFixedSize(this IUIManualLayoutElement manualLayoutElement, Vector2 targetValue, float duration, Ease ease = Ease.Linear)
    {
      // The tween is returned so callers can add it to a sequence or attach callbacks.
      return DOTween.To(() => manualLayoutElement.fixedSize, v => manualLayoutElement.fixedSize = v, targetValue, duration).SetEase(ease);
    }
    public static Tween DoFlexibleSize(this IUIManualLayoutElement manualLayoutElement, Vector2 targetValue, float duration, Ease ease = Ease.Linear)
    {
      return DOTween.To(() => manualLayoutElement.flexibleSize, v => manualLayoutElement.flexibleSize = v, targetValue, duration).SetEase(ease);
    }
    public static Tween DoPivot(this IUIManualLayoutElement manualLayoutElement, Vector2 targetValue, float duration, Ease ease = Ease.Linear)
    {
      return DOTween.To(() => manualLayoutElement.customPivot, v => manualLayoutElement.customPivot = v, targetValue, duration).SetEase(ease);
    }
  }
}
