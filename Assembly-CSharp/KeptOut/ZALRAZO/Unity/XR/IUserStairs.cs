/*
 * Adds a settable depth and direction to a floor; listing IUserTeleportation again adds nothing,
 * since IUserFloor already extends it.
 */
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
	public interface IUserStairs : IUserFloor, IUserTeleportation, ZALRAZO.Unity.IGameObject
	{
		float depth { get; set; }

		Vector3 direction { get; set; }
	}
}
