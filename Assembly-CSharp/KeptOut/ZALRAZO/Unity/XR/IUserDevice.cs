/*
 * Describes a hand device: its side and controller input, the current raycast hit, interactive
 * targets and target types, grab and click sphere-cast settings, lock and readiness flags, radius
 * and distance.
 */
using System;

using System.Collections.Generic;

using UnityEngine;

namespace ZALRAZO.Unity.XR
{
	public interface IUserDevice : IUserItem, ZALRAZO.Unity.IGameObject, ZALRAZO.Unity.IActivable, IHighlight
	{
		Side side { get; set; }


		IControllerInput input { get; }


		/// <summary>
		/// RaycastHit is a struct, so reading this property yields a copy, and a change takes
		/// effect only by assigning a whole new value.
		/// </summary>
		RaycastHit activeHit { get; set; }


		List<ITargetInteractive> activeTargets { get; }


		List<Type> targetTypes { get; }


		bool targetGrabbed { get; set; }


		RaycastPass raycastPass { get; }



		Ray GetRay(Side side, RaycastPass pass);

		Ray GetRay();


		DeviceSphereCastSettings grab { get; }


		DeviceSphereCastSettings click { get; }


		bool targetLocked { get; set; }


		float radius { get; }

		float distance { get; }


		void ClearTargets();


		bool targeterReady { get; }
	}
}
