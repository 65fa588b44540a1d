/*
 * Teleports the active user on click. It sphere-casts along the held-down ray using the user's
 * radius and the click distance, sorts hits nearest first, and walks them. An active wall ends the
 * search and leaves the user in place. The first destination that allows teleportation moves the
 * user there over teleportDuration seconds.
 */
using System.Linq;

using UnityEngine;

using ZALRAZO.Unity.XR.Highlight;

namespace ZALRAZO.Unity.XR
{
	[AddComponentMenu("ZALRAZO/Devices/Teleporter (DeviceTeleporter)")]
	public class DeviceTeleporter : DeviceBase
	{
		public override System.Collections.Generic.List<System.Type> targetTypes
		{
			get
			{
				if( _targetTypes == null )
				{
					_targetTypes = new System.Collections.Generic.List<System.Type>() {
						typeof( IUserTeleportation )
					};

					return _targetTypes;
				}

				return _targetTypes;
			}
		}

		protected override void ClearTargets()
		{
		}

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

		public float teleportDuration = 0.2f;


		void Update()
		{
			if( asyncInitDone )
			{
				activeTick = -1;

				if( IGameObjectHelper.IsDestroyed( activeUser ) == false && activeUser.locked == false )
				{
					if( input.buttonDown.Contains( ButtonID.click ) )
					{
						// sphere cast
						if( NotifyManager.isActiveUserAssigned == true )
						{
							// Sorting by distance makes the nearest wall or destination win, since
							// SphereCastAll returns hits in no set order.
							RaycastHit[] hits = Physics.SphereCastAll( GetRay( side, RaycastPass.HoldDown ), NotifyManager.instance.activeUser.radius, click.distance ).OrderBy( ( h ) => h.distance ).ToArray();

							IUserWall wall = null;

							IUserTeleportation destination = null;

							for( int i = 0; i < hits.Length; i++ )
							{
								wall = hits[i].collider.GetComponent<IUserWall>();

								if( wall != null )
								{
									// An inactive wall is skipped, and the same collider is still
									// checked as a destination.
									if( wall.active == true )
									{
										// activeHit records the wall hit even though no teleport
										// follows.
										activeHit = hits[i];

										return;
									}
								}

								destination = hits[i].collider.GetComponent<IUserTeleportation>();

								if( destination != null )
								{
									// The hit is passed by ref, so AllowTeleportation may change
									// it before its point is used as the destination.
									if( destination.AllowTeleportation( NotifyManager.instance.activeUser, ref hits[i], obstacleAngleMax: 90.0f ) == true )
									{
										activeHit = hits[i];

										NotifyManager.instance.activeUser.TeleportTo( activeHit.point, teleportDuration );

										return;
									}
								}
							}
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
