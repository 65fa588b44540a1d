/*
 * Declares an activable game-object tracker exposing a read-only offset Transform.
 */
using ZALRAZO.Core.Unity.Interfaces;
using UnityEngine;

namespace ZALRAZO.Unity.XR.Cave
{
    public interface ITracking : IGameObject, IActivable
    {
        Transform offset { get; }
    }
}
