using UnityEngine;
using ZALRAZO.Unity.XR.Highlight;

using ZALRAZO.Core.Unity;

using ZALRAZO.Unity.Types;
using ZALRAZO.Core.Unity.Interfaces;
using ZALRAZO.Core.Unity.Extensions;

namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// A Selector device for instanciate a Helper in other objects in the scene.
    /// </summary>
	[AddComponentMenu("ZALRAZO/Devices/Helper (DeviceHelper)")]
	public class DeviceHelper : DeviceBase<ITargetInteractive>
    {
		/// <summary>
		/// A Helper for associated the specific type in DeviceHelper.
		/// </summary>
		public enum Type
        {
			/// <summary>
			/// device is the default value of _type and maps to no prefab, so nothing spawns until
			/// a SetTypeTo call.
			/// </summary>
			device = 0,
			look,
			warning,
			hazard
        }

		/// <summary>
		/// Change the current type the selector for instanciate helpers in other objects.
		/// </summary>
		public void SetTypeToLook() => _type = Type.look;

		/// <summary>
		/// Change the current type the selector for instanciate helpers in other objects.
		/// </summary>
		public void SetTypeToWarning() => _type = Type.warning;

		/// <summary>
		/// Change the current type the selector for instanciate helpers in other objects.
		/// </summary>
		public void SetTypeToHazard() => _type = Type.hazard;

		/// <summary>
		/// The helper instance to be instantiate when raycasting.
		/// </summary>
		public GameObject helperLook, helperWarning, helperHazard;

		private Type _type;

		public override void ReplayUpdate()
        {
			if (targeterReady)
			{
				// -1 makes activeUser available at once, with no first-tick delay.
				activeTick = -1;
				
				if (!activeUser.IsDestroyed() && !activeUser.locked && input.IsButtonDown(ButtonID.Primary))
				{
					// The return value is ignored. The hit is read from activeHit afterwards.
					this.RaycastWith<ITargetInteractive>(null, false, true);
					
					var hit = activeHit;
					if (hit.collider)
					{
						Debug.Log("DeviceHelper");
						GameObject helper = null;
                        switch (_type)
                        {
                            case Type.look:
								helper = helperLook;
								break;
                            case Type.warning:
								helper = helperWarning;
								break;
                            case Type.hazard:
								helper = helperHazard;
								break;
                            default:
                                break;
                        }
						if (helper)
						{
							// Spawns unrotated at the hit point. Helper is added if the prefab
							// lacks it.
							var placedHelper = Instantiate(helper, hit.point, Quaternion.identity).GetComponentOrAdd<Helper>();
							placedHelper.Place();
						}
					}
				}
			}
		}
    }
}
