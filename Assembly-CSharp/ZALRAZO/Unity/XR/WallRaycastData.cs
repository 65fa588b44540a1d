/*
 * Raycast result that also records which wall was hit. SetWall stores the wall and its hit
 * together.
 */
using UnityEngine;
using ZALRAZO.Core.Unity;

namespace ZALRAZO.Unity.XR
{
    public class WallRaycastData : RaycastResultData, IUserWallData
    {
        public IUserWall activeWall { get; private set; }

        public void SetWall(IUserWall wall, RaycastHit hit)
        {
            this.activeWall = wall;
            this.currentHit = hit;
        }

        RaycastHit IUserWallData.currentHit => this.currentHit;
    }
}
