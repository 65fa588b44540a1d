/*
 * Runs headset locomotion each frame. Unless navigation is locked, it either moves and turns the
 * user from both controller sticks (Surface and Free) or handles trigger teleports and snap turns
 * for each hand (Star). Speeds come from the overridable properties, and Shift doubles a positive
 * translation speed. Star handling keeps a lock flag per side, passed by reference, so that a held
 * double trigger turns only once. Settings are saved to and loaded from a versioned JSON node
 * named after the concrete type.
 */
using UnityEngine;
using ZALRAZO.Utils.JSON;

namespace ZALRAZO.Unity.XR
{
	public abstract class HeadsetNavigation : NavigationBase
    {
        #region SETTINGS

        [Header("Classic Navigation Settings")]
		public float _translateSpeed = 2f;
        public float _rotateSpeed = 40f;
        public Navigation.ForwardDirection forwardDirection = Navigation.ForwardDirection.RightController;
        #endregion

        public override float translateSpeed
		{
			get
			{
				// Either Shift key doubles only a positive speed, so 2 becomes 4. A zero or
				// negative setting is returned unchanged.
				float speed = _translateSpeed;
                if ((Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)))
			    {
			    	if (speed > 0)
                    {
                        speed *= 2;
                    }
                }

				return speed;
			}
		}
        
        public override float rotateSpeed
        {
            get
            {
                // Shift has no effect here, unlike translateSpeed.
                return _rotateSpeed;
            }
        }
		#region COROUTINES

		#endregion
		
		#region OVERRIDE
		
		private IUserTeleportation teleporterTarget;
		
		public override void DoUpdate()
		{
			base.DoUpdate();
            if (!locked && user != null)
            {
                // Surface and Free use the sticks to move; Star uses the controllers only for
                // teleport and snap turns.
                switch (navigationType)
                {
                    case Navigation.Type.None:
                        break;
                    case Navigation.Type.Surface:
                    case Navigation.Type.Free:
                        // Both hands run every frame, so both sticks can add moves and turns in
                        // the same frame.
                        UpdateTranslation(user.input.right, Side.Right);
                        UpdateTranslation(user.input.left, Side.Left);
                        break;
                    case Navigation.Type.Star:
                        // A teleporter whose own locked flag is set is skipped completely, so its
                        // side's lock flag keeps its old value.
                        if (!rightTeleporter.locked)
                            UpdateTeleportation(Side.Right, rightTeleporter, ref rightTeleporterLocked);
                        if (!leftTeleporter.locked)
                            UpdateTeleportation(Side.Left, leftTeleporter, ref leftTeleporterLocked);
                        break;
                }
            }
		}
		#endregion
		

        #region NAVIGATION

        private void UpdateTranslation(IControllerInput controllerInput, Side side)
		{
			_horizontal = controllerInput.axisHorizontal;
			_vertical = controllerInput.axisVertical;
            // looking is always false here, so horizontal input always turns instead of strafing.
            bool looking = false;
            GameObject referenceTarget = null;
            Vector3 direction;
            // The hand comes from the side being processed, not from this setting. With
            // LeftController or RightController, each stick therefore steers along its own hand's
            // forward.
            switch (forwardDirection)
            {
                case Navigation.ForwardDirection.Head:
                    referenceTarget = (user as IHuman).head;
                    break;
                case Navigation.ForwardDirection.LeftController:
                case Navigation.ForwardDirection.RightController:
                case Navigation.ForwardDirection.XRRWRelativeDevice:
                    referenceTarget = user.GetHand(side);
                    break;
            }

            // Falls back to this object when the head or hand cannot be found.
            if (referenceTarget == null)
            {
                referenceTarget = gameObject;
            }

            direction = referenceTarget.transform.forward;
            switch (navigationType)
            {
                case Navigation.Type.Surface:
                    // Surface keeps only the horizontal part of forward, so tilting the head or
                    // hand never lifts or sinks the user.
                    direction.y = 0;
                    break;
                case Navigation.Type.Free:
                    break;
                case Navigation.Type.Star:
                    break;
            }
            // The distance is the vertical axis times frame time times speed. For example, full
            // stick (1) over a 0.02 s frame at speed 2 moves 0.04 along the direction.
            user.Translate(direction, vertical * Time.deltaTime * translateSpeed, true);
            if (looking)
            {
                Vector3 lookingDirection = referenceTarget.transform.right;
                lookingDirection.y = 0;
                user.Translate(lookingDirection, horizontal * Time.deltaTime * translateSpeed, true);
            }
            else
                user.Rotate(Vector3.up, Time.deltaTime * horizontal * rotateSpeed);
        }

        private void UpdateTeleportation(Side side, ITeleporter teleporter, ref bool teleporterLocked)
        {
            IControllerInput controllerInput = user.input.Get(side);
            IUserDevice device = user.GetDevice(side);


			float horizontal = controllerInput.axisHorizontal;
			float vertical = controllerInput.axisVertical;
			// A double trigger with the stick held gives a snap turn: sideways past 0.5 with
			// little vertical gives plus or minus 90 degrees; near-centre horizontal with vertical
			// below -0.5 gives 180.
			if (rotationAllowed && controllerInput.buttonDouble.Contains(ButtonID.Trigger))
			{
				Vector3 deltaRotation = Vector3.zero;
				// Diagonal or centred stick positions leave deltaRotation at zero, so nothing
				// happens. The else branch is skipped too, so teleporterLocked keeps its value
				// while the double press lasts.
				if (Mathf.Abs(horizontal) > 0.5f && Mathf.Abs(vertical) < 0.25f)
				{
					if (horizontal > 0)
					{
						deltaRotation = new Vector3 (0, 90, 0);
					}
					else
					{
						deltaRotation = new Vector3 (0, -90, 0);
					}
				}
				else if (Mathf.Abs(horizontal) < 0.25f && vertical < -0.5f)
				{
					deltaRotation = new Vector3 (0, 180, 0);
				}
				if (deltaRotation != Vector3.zero && !locked && !teleporterLocked)
                {
                    NotifyManager.SendMessage(this, "user_teleport_call", (user as IHuman).footPosition, side);
                    // The foot position is both the start and the target, so this teleport only
                    // rotates the user behind a fade.
                    user.TeleportTo((user as IHuman).footPosition, teleportDuration, GetOnTeleported(teleporter), Teleport.Type.FadeToBlackAndRotate, deltaRotation, false);
					// After a snap turn the side stays locked until the trigger is no longer
					// double-pressed, so one gesture turns only once.
					teleporterLocked = true;
					teleporter.active = false;
				}
			}
			else
			{
				// Clearing the flag whenever the trigger is not double-pressed re-arms snap turns
				// for this side.
				teleporterLocked = false;
				if (!teleporter.active && (controllerInput.buttonPressed.Contains(ButtonID.Trigger)))
				{
					// Activation depends on the device's current targets, so pressing the trigger
					// can leave the teleporter inactive.
					teleporter.active = DoesTeleporterCanBeActive(device.activeTargets);
				}

				// Releasing the trigger commits the aim. A valid, allowed hit teleports the user
				// to the aimed point, and anything else cancels the aim.
				if ((controllerInput.buttonUp.Contains(ButtonID.Trigger)) && teleporter.active)
				{
					if (teleporter.hit && teleporter.allowed)
					{
						NotifyManager.SendMessage(this, "user_teleport_call", teleporter.targetPosition, side);
						user.TeleportTo(teleporter.targetPosition, teleportDuration, GetOnTeleported(teleporter));
					}
					else
					{
						teleporter.active = false;
					}
				}
			}
        }
        #endregion

        #region IO
        /// <summary>
        /// This is the newest settings format that this code writes. ReadSettings ignores nodes
        /// with a higher version.
        /// </summary>
        private const int JSON_VERSION = 3;
        private string jsonNodeName
        {
            get
            {
                // The node is named after the concrete type, so each headset subclass keeps its
                // own settings.
                return GetType().Name;
            }
        }

        public override void WriteSettings(ZALRAZO.Utils.JSON.JSONNode settingsNode, ZALRAZO.Utils.JSON.JSONNode appNode)
        {
            try
            {
                var gpNode = appNode[jsonNodeName].AsObject;

                // A node from a newer format is not overwritten. The exception is caught and
                // logged before any field is written.
                if (gpNode["version"].AsInt > JSON_VERSION) throw new JSON.VersionException(JSON_VERSION, gpNode["version"].AsInt);
                gpNode["version"].AsInt = JSON_VERSION;

                gpNode["navigationType"] = navigationType.ToString();
                gpNode["rotationAllowed"].AsBool = rotationAllowed;
                gpNode["forwardDirection"] = forwardDirection.ToString();
            }
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        public override void ReadSettings(ZALRAZO.Utils.JSON.JSONNode settingsNode, ZALRAZO.Utils.JSON.JSONNode appNode)
        {
            try
            {
                var gpNode = appNode[jsonNodeName].AsObject;
                // A missing version reads as 0 and is treated as having no saved settings, so the
                // current values stay.
                var version = gpNode["version"].GetInt(0);

                if (version == 0 || version > JSON_VERSION) return;

                if (version >= 1)
                {
                    // A bad navigationType string throws into the outer catch, which skips the
                    // remaining fields.
                    navigationType = (Navigation.Type)System.Enum.Parse(typeof(Navigation.Type), gpNode["navigationType"]);
                    // Fields follow the version: version 1 stores navigationType, version 2 adds
                    // rotationAllowed, and version 3 adds forwardDirection.
                    if (version >= 2 && version <= 3)
						rotationAllowed = gpNode["rotationAllowed"].AsBool;
					// If TryParse fails, forwardDirection is set to the enum's default value, not
					// left at its previous value.
					if (version >= 3)
						System.Enum.TryParse<Navigation.ForwardDirection>((string)gpNode["forwardDirection"], out forwardDirection);
				}
            }
            catch (System.Exception ex)
            {
                // Errors are only logged, so a node read partway can leave some fields updated and
                // others unchanged.
                Debug.LogException(ex);
            }
        }
        #endregion
    }
}
