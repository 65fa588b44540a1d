/*
 * Places a helper marker where a click ray hits. Each frame after async init, when the active user
 * exists, is unlocked and has just pressed click, it raycasts for interactive targets and reads
 * activeHit. On a collider hit it instantiates the prefab chosen by the current type and places it
 * using the hit normal and point. The SetTypeTo methods only change which prefab the next click
 * uses.
 */
using System.Linq;

using UnityEngine;

using ZALRAZO.Unity.XR.Highlight;

namespace ZALRAZO.Unity.XR
{
	[AddComponentMenu("ZALRAZO/Devices/Helper (DeviceHelper)")]
	public class DeviceHelper : DeviceBase
	{
		public override System.Collections.Generic.List<System.Type> targetTypes
		{
			get
			{
				if( _targetTypes == null )
				{
					_targetTypes = new System.Collections.Generic.List<System.Type>()
					{
						typeof( ITargetInteractive )
					};
				}

				return _targetTypes;
			}
		}

		protected override void ClearTargets()
		{
		}

		/// <summary>
		/// Fixed to Config; the setter only logs and stores nothing.
		/// </summary>
		public override ZALRAZO.Unity.XR.Highlight.Color highlightColor
		{
			get
			{
				return ZALRAZO.Unity.XR.Highlight.Color.Config;
			}
			set
			{
				UnityEngine.Debug.Log( "Not implemented" );
			}
		}

		public enum Type
		{
			look,
			warning,
			hazard
		}

		/// <summary>
		/// Starts as look, the first enum value, until a SetTypeTo method is called.
		/// </summary>
		Type _type;

		public GameObject helperLook;

		public GameObject helperWarning;

		public GameObject helperHazard;

		public void SetTypeToLook()
		{
			_type = Type.look;
		}

		public void SetTypeToWarning()
		{
			_type = Type.warning;
		}

		public void SetTypeToHazard()
		{
			_type = Type.hazard;
		}


		void Update()
		{
			if( asyncInitDone )
			{
				// Reset to -1 every frame before input is checked.
				activeTick = -1;

				if( IGameObjectHelper.IsDestroyed( activeUser ) == false && activeUser.locked == false )
				{
					if( input.buttonDown.Contains( ButtonID.click ) )
					{
						RaycastWith<ITargetInteractive>( pointerDirection : null, fromLastHitPosition : false, asClick : true );


						RaycastHit otarget = activeHit;

						if( otarget.collider )
						{
							UnityEngine.Debug.Log( "DeviceHelper" );

							GameObject prefab = null;

							switch( _type )
							{
								case Type.look:
									prefab = helperLook;
									break;

								case Type.warning:
									prefab = helperWarning;
									break;

								case Type.hazard:
									prefab = helperHazard;
									break;
							}

							GameObject o = UnityEngine.Object.Instantiate(
								prefab,
								otarget.point,
								Quaternion.identity );

							Helper vl = o.GetComponentOrAdd<Helper>();

							vl.Place( otarget.normal, otarget.point );
						}
					}
				}
			}
		}

		#region IReplay
		public override IReplayData replayData { get; set; }
		#endregion
	}
}
