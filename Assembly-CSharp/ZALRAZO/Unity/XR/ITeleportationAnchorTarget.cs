/*
 * Declares a teleportation floor target with a read-only maximum distance.
 */
using ZALRAZO.Core.Unity.Interfaces;
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    public interface ITeleportationAnchorTarget : IUserFloor
    {
        float maxDistance { get; }
    }
}
