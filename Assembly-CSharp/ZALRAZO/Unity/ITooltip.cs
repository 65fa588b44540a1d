/*
 * Contract for an asynchronously initialized tooltip that is shown at a position for an emitter
 * transform, with an optional header color, and can face the user.
 */
using UnityEngine;
using ZALRAZO.Core.Unity.Interfaces;
using ZALRAZO.Core.Unity.AsyncInit;

namespace ZALRAZO.Unity
{
    public interface ITooltip : IAsyncInitable, IGameObject
    {
        bool visible { get; }
        bool lookAtUser { get; set; }
        string text { get; set; }
        RotationAxis freezeRotation { get; set; }
        void Show(Vector3 tooltipPosition, Transform emitter, Color? headerColor = null);
        void Hide();
    }
}
