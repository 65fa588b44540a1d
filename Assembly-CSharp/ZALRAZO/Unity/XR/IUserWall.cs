/*
 * Declares an activable wall with visibility, friction, and a collision callback taking a user and
 * a hit.
 */
using ZALRAZO.Core.Unity.Interfaces;
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    public interface IUserWall : IGameObject, IActivable
    {
        bool visible { get; set; }

        float friction { get; }

        bool OnCollision(IUser user, RaycastHit hit);
    }
}
