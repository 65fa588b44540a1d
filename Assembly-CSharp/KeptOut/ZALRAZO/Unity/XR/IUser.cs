/*
 * Describes a user on top of IHuman. It covers identity, session paths and a license check,
 * devices per Side, and movement through teleport, translate and rotate. It also handles grabbing
 * and releasing per side, ray, grab and controller visibility, camera fading, and JSON settings
 * with load and save events. PointerEvent, declared alongside, is the event kind that
 * IUserTarget.OnPointer takes.
 */
using UnityEngine;
using ZALRAZO.Unity.XR.UserInventory;
using ZALRAZO.Utils.JSON;

namespace ZALRAZO.Unity.XR
{
	public interface IUser : IHuman, ZALRAZO.Unity.IGameObject
	{
		int userType { get; }


		string userPath { get; set; }

		string userName { get; }


		IUserInventory inventory { get; }


		bool collaborativeView { get; set; }


		/// <summary>
		/// Implementations must assign all four out values on every return path, including when
		/// they return false, as C# requires for out parameters.
		/// </summary>
		bool GetCollaborativeScreenSettings(out int row, out int column, out int rowPosition, out int columnPosition);


		string GetSessionPath(bool create);

		string GetSessionLogPath(bool create);


		bool CheckLicense();



		IUserDevice GetDevice(Side side);

		IUserDevice SetDevice(Side side, IUserDevice device);

		/// <summary>
		/// The return type is a nullable Side, so an implementation can answer null instead of a
		/// side.
		/// </summary>
		Side? GetSide(IUserDevice device);


		bool IsDeviceInputActive(IUserDevice device);


		IUserInput input { get; }


		IUserDevice leftDevice { get; set; }

		IUserDevice rightDevice { get; set; }


		bool useClick { get; }

		bool useGrab { get; }


		/// <summary>
		/// Only position is required; omitted arguments give a duration of -1, no callback, the
		/// Linear type, a null rotation and allowed set to false.
		/// </summary>
		bool TeleportTo(
			Vector3 position,
			float duration = -1.0f,
			Teleport.OnTeleportDelegate OnTeleport = null,
			Teleport.Type type = Teleport.Type.Linear,
			Vector3? rotation = default(Vector3?),
			bool allowed = false);

		void Translate(Vector3 direction, float magnitude, bool restoreLastPositionWhenStuck = true);

		void Rotate(Vector3 axis, float angle);


		Teleport.Target teleportTargetType { get; set; }


		IUserNavigation activeNavigation { get; }


		IUserFloor activeFloor { get; }

		Vector3 groundHitPoint { get; }


		Vector3 direction { get; }


		Quaternion orientation { get; }


		bool locked { get; set; }

		bool flying { get; set; }

		bool isGrounded { get; }

		float velocity { get; }



		/// <summary>
		/// Two overloads exist: one takes a GameObject and returns an IUserDevice, the other takes
		/// an IUserDevice and returns a bool; both default to applying the layer, animating and
		/// using no clip.
		/// </summary>
		IUserDevice Grab(Side side, GameObject gameObject, bool applyLayer = true, bool animated = true, AudioClip grabClip = null);

		bool Grab(Side side, IUserDevice device, bool applyLayer = true, bool animated = true, AudioClip grabClip = null);


		IUserDevice Release(GameObject gameObject, bool animated = true, AudioClip releaseClip = null);

		/// <summary>
		/// device defaults to null, so a caller can call Release with only a side.
		/// </summary>
		bool Release(Side side, IUserDevice device = null, bool animated = true, AudioClip releaseClip = null);



		Ray GetRay(IUserDevice userDevice);

		Ray GetRay(Side side, RaycastPass pass);


		void SetControllerScale(Side side, float scale = 1.0F);

		bool GetControllerVisible(Side side);

		void SetControllerVisible(Side side, bool visible);


		bool GetRayVisible(Side side);

		void SetRayVisible(Side side, bool visible);

		bool GetGrabVisible(Side side);

		void SetGrabVisible(Side side, bool visible);


		Color GetRayColor(Side side);

		/// <summary>
		/// The color parameter is nullable, so callers may pass null instead of a Color.
		/// </summary>
		void SetInteractionColor(Side side, Color? color);


		GameObject GetHand(Side side);

		Transform GetRayDirection(Side side);


		bool leftRayLocked { get; set; }

		bool rightRayLocked { get; set; }


		Camera mainCamera { get; }


		float viewMaxDistance { get; set; }


		void Fade(float duration, Color color);

		void FadeIn(float duration);

		void FadeOut(float duration);



		event OnSettingsDelegate OnSaveSettings;

		event OnSettingsDelegate OnLoadSettings;


		void Load();

		void Save();


		/// <summary>
		/// This takes both the whole settings node and the current app's node, the same pair as on
		/// IUserNavigation.
		/// </summary>
		void WriteSettings(JSONNode settingsNode, JSONNode currentAppNode);

		void ReadSettings(JSONNode settingsNode, JSONNode currentAppNode);
	}


	/// <summary>
	/// The values are Enter 0, Stay 1 and Exit 2, so default(PointerEvent) is Enter.
	/// </summary>
	public enum PointerEvent
	{
		Enter,

		Stay,

		Exit
	}
}
