/*
 * Lets a surface judge a raycast hit for a user against a slope limit and receive teleport states
 * with a position.
 */
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
	public interface IUserTeleportation : ZALRAZO.Unity.IGameObject
	{
		/// <summary>
		/// hit is passed by ref, so an implementation may change the hit that the caller then sees.
		/// </summary>
		bool AllowTeleportation(IUser user, ref RaycastHit hit, float maximumSlopeAngle);

		void ManageTeleportation(Teleport.State state, IUser user, Vector3 position);
	}
}
