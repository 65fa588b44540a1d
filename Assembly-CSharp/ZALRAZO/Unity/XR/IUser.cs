using System;
using ZALRAZO.Core.Unity.Interfaces;
using ZALRAZO.Core.Unity.Audio;
using ZALRAZO.Core.Events;
using UnityEngine;
using ZALRAZO.Core.Utils.JSON;

namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// Gives both the old and the new device, either of which may be null.
    /// </summary>
    public delegate void DeviceChangedEvent(IUserDevice oldDevice, IUserDevice newDevice);
    public delegate void DeviceEvent(IUserDevice device);
    public delegate void UserEvent(IUser user, MonoBehaviour sender, params object[] args);

    /// <summary>
    /// The player: devices, navigation, grabbing, ray display, fading and settings.
    /// </summary>
    public interface IUser : IHuman
    {
        event DeviceChangedEvent OnDeviceChanged;
        event Teleport.OnTeleportDelegate OnUserTeleport;

        //new in V3.1.1

        int userType { get; }
        string userPath { get; set; }
        string userName { get; }

        UserInventory.IUserInventory inventory { get; }

        /// <summary>
        /// Central container for all user related settings (ie : camera related params such as Mini-view)
        /// </summary>
        bool mainMenuView { get; set; }

        /// <summary>
        /// Gets the Mini-view (Collaborative Renderer) Settings.
        /// </summary>
        bool GetCollaborativeScreenSettings(out int row, out int column, out int rowPosition, out int columnPosition);

        /// <summary>
        /// Get the current session path.
        /// If <paramref name="create"/> is true, will create the sessionpath.
        /// </summary>
        string GetSessionPath(bool create = false);
        string manifestFile { get; }
        string classManifestFile { get; }
        UserManifest.Data manifestData { get; set; }
        ClassManifest.Data classManifestData { get; set; }

        string GetSessionLogPath(bool create);

        /// <summary>
        /// Check the user rights.
        /// </summary>
        bool CheckLicense();

        /// <summary>
        /// SetDevice returns a device, which lets the caller handle the one that was there before.
        /// </summary>
        IUserDevice GetDevice(Side side);

        IUserDevice SetDevice(Side side, IUserDevice device);

        /// <summary>
        /// Returns null when the device belongs to neither side.
        /// </summary>
        Side? GetSide(IUserDevice device);

        /// <summary>
        /// Reports whether input from that device is currently taken into account.
        /// </summary>
        bool IsDeviceInputActive(IUserDevice device);

        IUserInput input { get; }

        IUserDevice leftDevice { get; set; }

        IUserDevice rightDevice { get; set; }

        /// <summary>
        /// Check if the Fire1 values is true for any devices
        /// </summary>
        bool useClick { get; }

        /// <summary>
        /// Check if the Fire2 values is true for any devices
        /// </summary>
        bool useGrab { get; }

        /// <summary>
        /// Stops any navigation, stops user from rotating,
        /// Activates Animated / FlyingAnimator, and move the user
        /// to target position (center of TSpace bounds when null)
        /// </summary>
        bool TeleportTo(Vector3 position, float duration = -1, Teleport.OnTeleportDelegate OnTeleport = null, Teleport.Type type = Teleport.Type.animated, Vector3? rotation = null, bool allowed = false);

        /// <summary>
        /// By default the user goes back to the last good position when a move gets stuck.
        /// </summary>
        void Translate(Vector3 direction, bool restoreLastPositionWhenStuck = true);

        /// <summary>
        /// Rotates the user by angle around the given axis.
        /// </summary>
        void Rotate(Vector3 axis, float angle);

        Teleport.Target teleportTargetType { get; set; }

        //Navigation

        IUserNavigation activeNavigation { get; }

        /// <summary>
        /// Floor and wall data keep the last contact, as IUserFloorData describes.
        /// </summary>
        IUserFloorData activeFloorData { get; }
        IUserWallData activeWallData { get; }

        Vector3 groundHitPoint { get; }

        Vector3 direction { get; }

        Quaternion orientation { get; }

        bool locked { get; set; }

        bool flying { get; set; }

        bool isGrounded { get; }

        float velocity { get; }

        /// <summary>
        /// Returns the device that now holds the object; applyLayer controls whether the held
        /// object's layer is changed.
        /// </summary>
        IUserDevice Grab(Side side, GameObject gameObject, bool applyLayer = true, bool animated = true, AdvancedAudioClip grabClip = null);

        bool Grab(Side side, IUserDevice device, bool applyLayer = true, bool animated = true, AdvancedAudioClip grabClip = null);

        /// <summary>
        /// Returns the device that was holding the object.
        /// </summary>
        IUserDevice Release(GameObject gameObject, bool animated = true, AdvancedAudioClip releaseClip = null);

        /// <summary>
        /// device may be null, in which case the release goes by side alone.
        /// </summary>
        bool Release(Side side, IUserDevice device = null, bool animated = true, AdvancedAudioClip releaseClip = null);

        Ray GetRay(IUserDevice userDevice);
        /// <summary>
        /// The pass selects which raycast settings build the ray.
        /// </summary>
        Ray GetRay(Side side, RaycastPass pass);

        /// <summary>
        /// scale defaults to 1, the controller's normal size.
        /// </summary>
        void SetControllerScale(Side side, float scale = 1);

        bool GetControllerVisible(Side side);

        void SetControllerVisible(Side side, bool visible);

        bool GetRayVisible(Side side);

        void SetRayVisible(Side side, bool visible);

        bool GetGrabVisible(Side side);

        void SetGrabVisible(Side side, bool visible);

        Color GetRayColor(Side side);

        /// <summary>
        /// A null colour drops the override colour.
        /// </summary>
        void SetInteractionColor(Side side, Color? color);

        GameObject GetHand(Side side);

        Transform GetRayDirection(Side side);

        bool leftRayLocked { get; set; }
        bool rightRayLocked { get; set; }

        Camera mainCamera { get; }

        /// <summary>
        /// Furthest distance used for viewing.
        /// </summary>
        float viewMaxDistance { get; set; }

        //new in V3.1.1

        /// <summary>
        /// A shortcut method to the FadeController.Fade method.
        /// Fade with duration and color to the current scene color.(from black by default).
        /// </summary>
        /// <param name="duration">duration of the animation</param>
        /// <param name="color">color to fade to</param>
        void Fade(float duration, Color color);

        /// <summary>
        /// A shortcut method to the FadeController.Fade method.
        /// Fade with duration and color to the current scene color.(from black by default).
        /// </summary>
        /// <param name="duration">duration of the fade animation</param>
        void FadeIn(float duration);

        /// <summary>
        /// A shortcut method to the FadeController.Fade method.
        /// Fade with duration and color to black color.
        /// </summary>
        /// <param name="duration">duration of the animation</param>
        void FadeOut(float duration);

        event OnSettingsDelegate OnSaveSettings;
        event OnSettingsDelegate OnLoadSettings;

        /// <summary>
        /// Load and Save work through ReadSettings and WriteSettings, which take the global
        /// settings node and the node for the current app.
        /// </summary>
        void Load();

        void Save();

        void WriteSettings(JSONNode settingsNode, JSONNode currentAppNode);

        void ReadSettings(JSONNode settingsNode, JSONNode currentAppNode);
    }
}
