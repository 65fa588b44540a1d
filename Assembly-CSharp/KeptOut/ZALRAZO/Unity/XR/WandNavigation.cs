/*
 * Drives user locomotion from two tracked controllers in one of three modes chosen by
 * navigationType: smooth walking with stick turning, flying along the forward direction, or
 * teleporting with snap turns and backward steps. forwardDirection decides whether the head, one
 * hand or a blend of both hands sets the direction of travel. Teleport handling keeps a latch per
 * side, so one stick flick fires one action until the stick returns to center. Settings are split
 * over two versioned JSON nodes, one for app preferences and one for controller addresses.
 */
using ZALRAZO.Unity.Validator;
using UnityEngine;
using UnityEngine.Serialization;
using ZALRAZO.Utils.JSON;
using System;

using Debug = UnityEngine.Debug;
using GSetting = ZALRAZO.Unity.XR.GlobalXRSettings;

namespace ZALRAZO.Unity.XR
{
    [AddComponentMenu("ZALRAZO/Navigation/Wand")]
    public class WandNavigation : NavigationBase
    {
        [Header("Classic Navigation Settings")]
        public float _translateSpeed = 2.0f;
        public float _rotateSpeed = 40.0f;

        /// <summary>
        /// FormerlySerializedAs keeps values saved under the old names head and hand. DoUpdate
        /// reads these transforms without null checks whenever forwardDirection points at them.
        /// </summary>
        [SerializeField, Required, FormerlySerializedAs("head")]
        Transform _head;

        [SerializeField, Required, FormerlySerializedAs("hand")]
        Transform _rightHand;

        [SerializeField, Required]
        Transform _leftHand;

        public Navigation.ForwardDirection forwardDirection;

        /// <summary>
        /// NonSerialized, so these start as UNASSIGNED_ADDRESS and change only through code or
        /// ReadSettings.
        /// </summary>
        [NonSerialized]
        public string controllerRightAddress = UNASSIGNED_ADDRESS;
        [NonSerialized]
        public string controllerLeftAddress = UNASSIGNED_ADDRESS;
        public const string UNASSIGNED_ADDRESS = "00:00:00:00:00:00";

        IUserTeleportation teleporterTarget;

		const int JSON_APP_VERSION = 1;
		const int JSON_SETTING_VERSION = 1;

        /// <summary>
        /// Doubles a positive speed while either Shift key is held, so 2 becomes 4.
        /// </summary>
        public override float translateSpeed
        {
            get
            {
                float speed = _translateSpeed;
                if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
                {
                    if (speed > 0.0f)
                        speed *= 2.0f;
                }
                return speed;
            }
        }
            
       

        public override float rotateSpeed
        {
           get { return _rotateSpeed; }
        }


        public override void DoUpdate()
        {
            // Unlike the touch-screen variant, the base update runs before the null check on user.
            base.DoUpdate();

            if (user == null)
                return;

            // Both sticks add together without clamping: 0.6 and 0.5 give 1.1, so pushing both
            // sticks moves faster.
            _horizontal = user.input.right.axisHorizontal + user.input.left.axisHorizontal;
            _vertical = user.input.right.axisVertical + user.input.left.axisVertical;

            float _translateSpeed_ = translateSpeed;
            float _rotateSpeed_ = rotateSpeed;
            bool _fakeStrafe = false;

            if (!locked)
            {
                Vector3 ahead = transform.forward;
                Vector3 aside = transform.right;

                // BOTH weights each hand's direction by how far that hand's stick is pushed
                // vertically, so left 0.2 and right 0.8 lean the result toward the right hand.
                // With both sticks at zero vertically the sum is zero and normalized stays zero.
                switch (forwardDirection)
                {
                    case Navigation.ForwardDirection.LEFT: { ahead = _leftHand.forward; aside = _leftHand.right; break; }
                    case Navigation.ForwardDirection.RIGHT: { ahead = _rightHand.forward; aside = _rightHand.right; break; }
                    case Navigation.ForwardDirection.BOTH: {
                            ahead = ((_leftHand.forward * Mathf.Abs(user.input.left.axisVertical))
                                   + (_rightHand.forward * Mathf.Abs(user.input.right.axisVertical))).normalized;
                            aside = ((_leftHand.right * Mathf.Abs(user.input.left.axisVertical))
                                + (_rightHand.right * Mathf.Abs(user.input.right.axisVertical))).normalized;
                            break;
                        }
                    case Navigation.ForwardDirection.HEAD: { ahead = _head.forward; aside = _head.right;  break; }
                }


                switch (navigationType)
                {
                    case Navigation.Type.CONTROLLER_CLASSIC:
                        {
                            // Flattening keeps walking level, but the vector is not renormalized.
                            // A forward tilted 60 degrees down keeps length 0.5 and moves at half
                            // speed.
                            ahead.y = 0;
                            user.Translate(ahead, vertical * Time.deltaTime * _translateSpeed_, true);
                            if(_fakeStrafe)
                            {
                                aside.y = 0;
                                user.Translate(aside, horizontal * Time.deltaTime * _translateSpeed_, true);
                            }
                            else
                                user.Rotate(Vector3.up, horizontal * Time.deltaTime * _rotateSpeed_);
                            break;
                        }
                    case Navigation.Type.CONTROLLER_TELEPORT:
                        {
                            // Each side's teleporter is updated only when it is not locked, the
                            // right before the left, each with its own latch.
                            if (!rightTeleporter.locked)
                                UpdateTeleportation(Side.RIGHT, rightTeleporter, ref rightTeleporterLocked);

                            if (!leftTeleporter.locked)
                                UpdateTeleportation(Side.LEFT, leftTeleporter, ref leftTeleporterLocked);
                            break;
                        }
                    case Navigation.Type.CONTROLLER_FLY:
                        {
                            // The forward vector keeps its vertical part here, so pushing forward
                            // while pointing up gains height.
                            float _staticHeight = vertical * Time.deltaTime * _translateSpeed_;
                            user.Translate(ahead, _staticHeight, true);
                            if (_fakeStrafe)
                            {
                                aside.y = 0;
                                user.Translate(aside, horizontal * Time.deltaTime * _translateSpeed_, true);
                            }
                            else
                                user.Rotate(Vector3.up, horizontal * Time.deltaTime * _rotateSpeed_);
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Handles one controller per frame. While its teleporter is inactive, pulling the stick
        /// back steps the user one unit behind the feet and a sideways flick turns them 90 degrees
        /// in place; both set the latch. Otherwise stick forward, or the trackpad button when the
        /// device's targets allow it, starts aiming. Letting the value fall near zero then
        /// teleports to the hit point if that point is valid.
        /// </summary>
        void UpdateTeleportation(Side side, ITeleporter teleporter, ref bool teleporterLocked)
        {
            IControllerInput UCI = user.input.Get(side);
            IUserDevice UUD = user.GetDevice(side);
            IHuman human = (IHuman)user;

            float _axisX = UCI.axisHorizontal;
            float _axisY = UCI.axisVertical;

            // The latch is released only once both axes are within 0.1 of center, so holding the
            // stick over does not repeat the action.
            if (teleporterLocked && (Mathf.Abs(_axisY) < .1f) && (Mathf.Abs(_axisX) < .1f))
                teleporterLocked = false;

            if (!teleporter.active)
            {
                //back up
                if (_axisY < -.8f && Mathf.Abs(_axisX) < .25f)
                {
                    // This is the head's forward with its height removed. Once normalized it
                    // places the target exactly one unit back along the floor whatever the head's
                    // pitch, unless the head points straight up or down and the vector is zero.
                    var backwardsFlatUp = new Vector3(human.head.transform.forward.x, 0, human.head.transform.forward.z);

                    if (!locked && !teleporterLocked)
                    {
                        NotifyManager.SendMessage(this, "user_teleport_call", human.footPosition - backwardsFlatUp.normalized, side);

                        user.TeleportTo(human.footPosition - backwardsFlatUp.normalized, teleportDuration, GetOnTeleported(teleporter), Teleport.Type.TAP);
                        teleporterLocked = true;
                    }
                }

                // Needs |X| above 0.6 with |Y| under 0.25, so (0.7, 0.1) turns right by 90 and
                // (-0.7, 0.1) turns left. The target is the current foot position, so only the
                // rotation changes.
                if (Mathf.Abs(_axisX) > .6f && Mathf.Abs(_axisY) < .25f && !locked && !teleporterLocked)
                {
                    Vector3 rotation;

                    if (_axisX > 0)
                        rotation = new Vector3(0, 90, 0);
                    else
                        rotation = new Vector3(0, -90, 0);

                    NotifyManager.SendMessage(this, "user_teleport_call", human.footPosition, side);

                    user.TeleportTo(human.footPosition, teleportDuration, GetOnTeleported(teleporter), Teleport.Type.TAP, rotation);
                    teleporterLocked = true;
                }
            }

            // After a snap or a step, and until the stick recenters, aiming is skipped.
            if (teleporterLocked)
                return;

            float _axisIncreaseY = _axisY;

            // The button adds 1 to the vertical value, so with the stick at rest the value becomes
            // 1.0 and passes the 0.8 threshold below.
            if (!teleporter.active && UCI.buttonPressed.Contains(ButtonID.TRACKPAD_BUTTON) && DoesTeleporterCanBeActive(UUD.activeTargets))
                _axisIncreaseY++;


            // Between 0.05 and 0.8 nothing changes, so an active aim survives a partly released
            // stick. Only dropping below 0.05 ends it: the user teleports when the ray hit a
            // permitted target, and otherwise the teleporter is switched off.
            if (_axisIncreaseY >= .8f && Mathf.Abs(_axisX) < .25f)
            {
                teleporter.active = true;
            }
            else if (teleporter.active && _axisIncreaseY < .05f)
            {
                if (teleporter.hit && teleporter.allowed)
                {
                    NotifyManager.SendMessage(this, "user_teleport_call", teleporter.targetPosition, side);

                    user.TeleportTo(teleporter.targetPosition, teleportDuration, GetOnTeleported(teleporter), Teleport.Type.TAP, default(Vector3?), true);
                }
                else
                    teleporter.active = false;
            }

            return;
        }

        string jsonNodeName { get { return "wandNavigation"; } }

        #region Public Functions

        public override void WriteSettings(JSONNode settingsNode, JSONNode appNode)
        {
            try
            {
                #region App Node

                // The app node stores the direction and navigation type. A newer stored version
                // throws before anything is written, and because both nodes share one try, the
                // settings node is then left untouched too.
                JSONNode node = appNode[jsonNodeName].AsObject;

                if (node["version"].AsInt > JSON_APP_VERSION)
                    throw new JSON.VersionException(JSON_APP_VERSION, node["version"].AsInt);
                node["version"].AsInt = JSON_APP_VERSION;

                node["forwardDirection"] = forwardDirection.ToString();
                node["navigationType"] = navigationType.ToString();

                #endregion
                #region Settings Node

                // The settings node stores the controller addresses under controller/right and
                // controller/left.
                node = settingsNode[jsonNodeName].AsObject;

                if (node["version"].AsInt > JSON_SETTING_VERSION)
                    throw new JSON.VersionException(JSON_SETTING_VERSION, node["version"].AsInt);
                node["version"].AsInt = JSON_SETTING_VERSION;

                node["controller"]["right"]["address"] = controllerRightAddress;
                node["controller"]["left"]["address"] = controllerLeftAddress;

                #endregion
            }
            catch (Exception e) { Debug.LogException(e); }
        }

        public override void ReadSettings(JSONNode settingsNode, JSONNode appNode)
        {
            try
            {
                #region App Node
                JSONNode node = appNode[jsonNodeName].AsObject;
                // A missing version reads as 0 and the node is ignored. An unknown enum name
                // throws from Enum.Parse, and the catch then skips the settings node as well.
                int version = node["version"].GetInt(0);

                if(version > 0 && version<= JSON_APP_VERSION)
                {
                    forwardDirection = (Navigation.ForwardDirection)Enum.Parse(typeof(Navigation.ForwardDirection), node["forwardDirection"]);
                    navigationType = (Navigation.Type)Enum.Parse(typeof(Navigation.Type), node["navigationType"]);
                }
                #endregion

                #region Settings Node
                node = settingsNode[jsonNodeName].AsObject;
                version = node["version"].GetInt(0);

                if (version > 0 && version <= JSON_SETTING_VERSION)
                {
                    controllerRightAddress = node["controller"]["right"]["address"];
                    controllerLeftAddress = node["controller"]["left"]["address"];
                }
                #endregion
            }
            catch (Exception e) { Debug.LogException(e); }
        }
        #endregion

        #region Static Functions

        /// <summary>
        /// True when vertical is at least 0.8 and horizontal is within ±0.25, so (0.9, 0.1) passes
        /// and (0.9, 0.3) fails.
        /// </summary>
        public static bool CheckTeleportAxisActivation(float vertical, float horizontal)
        {
            if (vertical < .8f || Mathf.Abs(horizontal) > .25f ) 
                return false;

            return true;
        }

        #endregion
    }


}
