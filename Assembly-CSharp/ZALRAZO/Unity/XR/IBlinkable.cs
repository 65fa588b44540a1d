/*
 * Declares a blink contract: a settable elements holder, read-only blink data, and calls to start
 * and stop blinking.
 */
using ZALRAZO.Core.Utils.JSON;
using ZALRAZO.Core.Unity.Extensions;
using UnityEngine;
using DG.Tweening;

namespace ZALRAZO.Unity.XR
{
    public interface IBlinkable
    {
        IBlinkableElements blinkingElement { get; set; }

        BlinkableData blinkData { get; }

        void DoBlink();

        void StopBlinking();
    }
}
