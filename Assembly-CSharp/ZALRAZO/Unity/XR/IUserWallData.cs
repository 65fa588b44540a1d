/*
 * Declares the active wall and its hit, which SetWall sets together.
 */
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    public interface IUserWallData
    {
        IUserWall activeWall { get; }
        RaycastHit currentHit { get; }

        void SetWall(IUserWall wall, RaycastHit hit);
    }
}
