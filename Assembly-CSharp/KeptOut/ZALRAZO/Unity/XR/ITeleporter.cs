/*
 * Reports a teleport target's position, normal and IUserTeleportation, whether it hit and whether
 * it is allowed, plus a settable lock and Clear.
 */
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
	public interface ITeleporter : ZALRAZO.Unity.IGameObject, ZALRAZO.Unity.IActivable
	{
		Vector3 targetNormal { get; }

		Vector3 targetPosition { get; }

		IUserTeleportation target { get; }


		bool allowed { get; }

		bool hit { get; }

		/// <summary>
		/// Unlike ILockable, locked here has a setter, and ITeleporter does not extend ILockable.
		/// </summary>
		bool locked { get; set; }

		
		void Clear();
	}
}
