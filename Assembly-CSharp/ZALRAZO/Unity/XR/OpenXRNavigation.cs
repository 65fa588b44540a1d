/*
 * Adds trigger-driven teleporting and a start-button step back to the base per-frame update.
 * Holding the trigger activates a side's teleporter if the device's current targets allow it.
 * Releasing the trigger teleports the user to the hit point, optionally turning the user, or
 * deactivates the teleporter when there is no allowed hit.
 */
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.Interfaces;
using UnityEngine;
using UnityEngine.Events;

namespace ZALRAZO.Unity.XR
{
    public class OpenXRNavigation : NavigationBase
	{
		public override Navigation.Type navigationType { get { return Navigation.Type.normal; } }

        public override void DoUpdate()
        {
            base.DoUpdate();

			if (!locked && user != null)
			{
				// A side is updated only while the other side's teleporter is inactive, so only
				// one teleporter aims at a time.
				if (!rightTeleporter.locked && !leftTeleporter.active)
				{
					UpdateTeleportation(Side.right, rightTeleporter, ref _rightTeleporterLocked);
				}
				if (!leftTeleporter.locked && !rightTeleporter.active)
				{
					UpdateTeleportation(Side.left, leftTeleporter, ref _leftTeleporterLocked);
				}

				UpdateStepBack();
			}
		}

		private void UpdateTeleportation(Side side, ITeleporter teleporter, ref bool teleporterLocked)
		{
			var controllerInput = user.input.Get(side);
			var device = user.GetDevice(side);

			float horizontalAxis = controllerInput.axisHorizontal;
			float verticalAxis = controllerInput.axisVertical;
			teleporterLocked = false;
			// Targets are checked only while the teleporter is inactive. An active teleporter is
			// not re-evaluated while the trigger is held.
			if (!teleporter.active && controllerInput.IsButtonPressed(ButtonID.trigger))
			{
				teleporter.active = DoesTeleporterCanBeActive(device.activeTargets);
			}
			if (controllerInput.IsButtonUp(ButtonID.trigger) && teleporter.active)
			{
				if (teleporter.hit && teleporter.allowed)
				{
					if (teleporter.allowUserOrientation)
					{
						// The target orientation is flattened to the horizontal plane. g2 turns
						// the head's flat forward onto the user's forward, and g1 turns that onto
						// the target. Example: with the user facing +Z, the head facing +X and the
						// target +Z, g is -90° of yaw, so the head ends up facing +Z.
						Vector3 tpOrientation = teleporter.userOrientationForward;
						tpOrientation = new Vector3(tpOrientation.x, 0, tpOrientation.z).normalized;
						Quaternion g1 = Quaternion.FromToRotation(_user.transform.forward, tpOrientation);
						Vector3 tpPlayerForward = new Vector3(user.head.transform.forward.x, 0, user.head.transform.forward.z);
						Quaternion g2 = Quaternion.FromToRotation(tpPlayerForward, user.transform.forward);
						Quaternion g = g1 * g2;
						Vector3 g1ProjOnUserForward = (g1 * _user.transform.forward);
						Vector3 g2ProjOnTpForward = (g2 * tpPlayerForward);
						user.TeleportTo(teleporter.targetPosition, teleportDuration, GetOnTeleported(teleporter), Teleport.Type.straight, g.eulerAngles);
					}
					else
					{
						user.TeleportTo(teleporter.targetPosition, teleportDuration, GetOnTeleported(teleporter), Teleport.Type.straight, null);
					}
				}
				else
				{
					// A release without a valid, allowed hit cancels the aim and does not
					// teleport.
					teleporter.active = false;
				}
			}
		}

		private void UpdateStepBack()
		{
			if (user.input.left.IsButtonDown(ButtonID.start) || user.input.right.IsButtonDown(ButtonID.start))
			{
				(_user as OpenXRUser).StepBack();
			}
		}
	}
}
