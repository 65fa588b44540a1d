/*
 * Declares a teleportation target that reports walkability and a floor type.
 */
using ZALRAZO.Core.Unity.Interfaces;
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    public interface IUserFloor : IUserTeleportation
    {
        bool isWalkable { get; }
        FloorTypes floorType { get; }
    }
}
