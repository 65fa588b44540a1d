/*
 * Wand-style navigation driven by both controllers' thumbsticks. Each frame, DoUpdate sums the two
 * sticks into horizontal and vertical. Unless navigation or a teleporter is locked, it runs
 * UpdateTeleportation for each side: pulling back steps one unit backward, pushing sideways
 * snap-turns 90 degrees, and pushing forward or pressing the trigger aims the teleporter, which
 * fires on release. A per-side latch blocks repeated steps or turns until the stick returns to
 * centre. WriteSettings and ReadSettings keep the two controller addresses in a versioned
 * "wandNavigation" JSON node.
 */
using System;
using ZALRAZO.Core;
using ZALRAZO.Core.Unity.Validator;
using ZALRAZO.Core.Utils.JSON;
using ZALRAZO.Unity.Utils;
using UnityEngine;
using UnityEngine.Serialization;

namespace ZALRAZO.Unity.XR
{
	[AddComponentMenu("ZALRAZO/Navigation/Wand")]
	public class WandNavigation : NavigationBase
	{
		#region Constants
		/// <summary>
		/// Default address for both controllers until ReadSettings loads other values.
		/// </summary>
		public const string UNASSIGNED_ADDRESS = "00:00:00:00:00:00";
		#endregion Constants

		#region Exposed in editor

		[SerializeField, Required, FormerlySerializedAs("head")]
		private Transform _head;
		[SerializeField, Required, FormerlySerializedAs("hand")]
		private Transform _rightHand;
		[SerializeField, Required]
		private Transform _leftHand;
		#endregion Exposed in editor

		#region Properties
		public override Navigation.Type navigationType => Navigation.Type.Wand;
		public float horizontal { get; private set; }
		public float vertical { get; private set; }

		#endregion Properties

		#region Public and override methods
		public override void DoUpdate()
		{
			base.DoUpdate();

			if(user == null)
				return;
			// The sum is not clamped; for example, 0.6 on the right and 0.5 on the left give 1.1.
			horizontal = user.input.right.axisHorizontal + user.input.left.axisHorizontal;
			vertical = user.input.right.axisVertical + user.input.left.axisVertical;

			if (!locked)
			{
				if (!rightTeleporter.locked)
				{
					// The latch is passed by ref so its state carries over between frames.
					UpdateTeleportation(Side.Right, rightTeleporter, ref _rightTeleporterLocked);
				}
				if (!leftTeleporter.locked)
				{
					UpdateTeleportation(Side.Left, leftTeleporter, ref _leftTeleporterLocked);
				}
			}
		}

		private void UpdateTeleportation(Side side, ITeleporter teleporter, ref bool teleporterLocked)
        {
	        var input = user.input.Get(side);
	        var device = user.GetDevice(side);
	        var horizontal = input.axisHorizontal;
	        var vertical = input.axisVertical;
	        // The latch is released only when both axes are back within 0.1 of centre.
	        if (teleporterLocked &&
	            Mathf.Abs(vertical) < 0.1f &&
	            Mathf.Abs(horizontal) < 0.1f)
	        {
		        teleporterLocked = false;
	        }
			if (!teleporter.active)
			{
				// A step back needs vertical below -0.8 with horizontal within 0.25; the target is
				// the foot position minus the head's flat forward, one unit back.
				if (vertical < -0.8f && Mathf.Abs(horizontal) < 0.25f)
				{
					var trackingForward = new Vector3(user.head.transform.forward.x, 0, user.head.transform.forward.z);
					if(!locked && !teleporterLocked)
					{
						user.TeleportTo(user.footPosition - trackingForward.normalized, teleportDuration,
							GetOnTeleported(teleporter), Teleport.Type.ActiveBack, null, false);
						teleporterLocked = true;
					}
				}

				// A snap turn needs |horizontal| above 0.6; for example, 0.7 rotates +90 degrees
				// about y and -0.7 rotates -90.
				if (Mathf.Abs(horizontal) > 0.6f && Mathf.Abs(vertical) < 0.25f && !locked && !teleporterLocked)
				{
					var rotateAngle = horizontal > 0 ? new Vector3(0, 90, 0) : new Vector3(0, -90, 0);
					user.TeleportTo(user.footPosition, teleportDuration,
						GetOnTeleported(teleporter), Teleport.Type.ActiveBack, rotateAngle, false);
					teleporterLocked = true;
				}
			}

			// While latched, aiming and releasing are skipped until the stick has been re-centred.
			if (teleporterLocked)
				return;

			var verticalInternal = vertical;

			if (!teleporter.active && input.IsButtonPressed(ButtonID.Trigger) &&
			    DoesTeleporterCanBeActive(device.activeTargets))
			{
				// The trigger adds 1, so a centred stick (0) reaches 1, which is at least 0.8 and
				// activates aiming when the active targets allow a teleporter.
				verticalInternal += 1f;
			}


			// Activating ends this frame's processing, so the release check below waits for a
			// later frame.
			if(verticalInternal >= 0.8f && Mathf.Abs(horizontal) < 0.25f)
			{
				teleporter.active = true;
				return;
			}
			// Dropping below 0.05 while active counts as a release: the user teleports to the
			// target when it was hit and allowed, and otherwise the teleporter is turned off.
			if (teleporter.active && verticalInternal < 0.05f)
			{
				if (teleporter.hit && teleporter.allowed)
				{
					user.TeleportTo(teleporter.targetPosition, teleportDuration, GetOnTeleported(teleporter),
						Teleport.Type.ActiveBack, null, true);
				}
				else
				{
					teleporter.active = false;
				}
			}
        }

        #region Serialization
        private string jsonNodeName => "wandNavigation";

        [NonSerialized]
        public string controllerRightAddress = UNASSIGNED_ADDRESS;
        [NonSerialized]
        public string controllerLeftAddress = UNASSIGNED_ADDRESS;
        
        private const int JSON_APP_VERSION = 1;
        private const int JSON_SETTING_VERSION = 1;
        /// <summary>
        /// A stored version newer than the supported one throws VersionException, which is caught
        /// and logged, and nothing after it is written. The app version is stamped before the
        /// settings version is checked.
        /// </summary>
        public void WriteSettings(JSONNode settingsNode, JSONNode appNode)
        {
            try
            {
                var appNodeOut = appNode[jsonNodeName].AsObject;

                var version = appNodeOut["version"].AsInt;
                if(version > JSON_APP_VERSION)
                    throw new JSON.VersionException(JSON_APP_VERSION, version);
                appNodeOut["version"].AsInt = JSON_APP_VERSION;
                var settingsNodeOut = settingsNode[jsonNodeName].AsObject;

                version = settingsNodeOut["version"].AsInt;
                if(version > JSON_SETTING_VERSION)
                    throw new JSON.VersionException(JSON_SETTING_VERSION, version);
                settingsNodeOut["version"].AsInt = JSON_SETTING_VERSION;
                settingsNodeOut["controller"]["right"]["address"] = controllerRightAddress;
                settingsNodeOut["controller"]["left"]["address"] = controllerLeftAddress;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        public void ReadSettings(JSONNode settingsNode, JSONNode appNode)
        {
	        try
	        {
		        var appNodeOut = appNode[jsonNodeName].AsObject;
		        var version = appNodeOut["version"].GetInt(0);
		        var settingsNodeOut = settingsNode[jsonNodeName].AsObject;
		        // Addresses are read only for versions 1 to JSON_SETTING_VERSION; a missing
		        // version (0) or a newer one keeps the current values.
		        version = settingsNodeOut["version"].GetInt(0);
		        if (version > 0 && version <= JSON_SETTING_VERSION)
		        {
			        controllerRightAddress = settingsNodeOut["controller"]["right"]["address"];
			        controllerLeftAddress = settingsNodeOut["controller"]["left"]["address"];
			       
		        }
	        }
	        catch (Exception e)
	        {
		        Debug.LogException(e);
	        }
        }
		#endregion Serialization
		#endregion Public and override methods

		#region Static
		/// <summary>
		/// Same thresholds as aim activation in UpdateTeleportation, with the horizontal limit of
		/// 0.25 inclusive here.
		/// </summary>
		public static bool CheckTeleportAxisActivation(float vertical, float horizontal)
		{
			return vertical >= 0.8f && Mathf.Abs(horizontal) <= 0.25f;
		}
		#endregion Static
	}
}
