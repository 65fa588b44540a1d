/*
 * A surface with a friction value and an OnCollision check that takes the user and the hit and
 * returns a bool.
 */
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
	public interface IUserWall : ZALRAZO.Unity.IGameObject, ZALRAZO.Unity.IActivable
	{
		float friction { get; }


		bool OnCollision(IUser user, RaycastHit hit);
	}
}
