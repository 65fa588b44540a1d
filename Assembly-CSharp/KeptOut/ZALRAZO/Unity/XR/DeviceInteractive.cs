/*
 * Tracks which interactive object the pointer on one side is over, sends it pointer and interact
 * events, and records that choice for replay. While recording it copies click and grab settings
 * from the active user's device on the same side, and raycasts only under the conditions below;
 * otherwise the target is cleared. While replaying the target is restored from a recorded unique
 * id. ReplayUpdate then calls OnInteract on whatever target is set.
 */
using System.Collections.Generic;

using UnityEngine;

using ZALRAZO.Unity.XR.Highlight;

namespace ZALRAZO.Unity.XR
{
	[AddComponentMenu("ZALRAZO/Devices/Interactive (DeviceInteractive)")]
	public class DeviceInteractive : DeviceBase
	{
		public Side side;

		private ReplayData<FrameData> data = new ReplayData<FrameData>();

		public override ReplayManager.OrderingLevel orderingLevel
		{
			get
			{
				return ReplayManager.OrderingLevel.Ordered;
			}
		}

		protected override void ClearTargets()
		{
			target = null;
		}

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


		private IUserDevice previousDevice;


		ITargetInteractive _target;

		/// <summary>
		/// Setting a different value sends Leave to the old target and, only if that returns true,
		/// removes it from activeTargets and turns its highlight off. It then sends Enter to the
		/// new one, which is added and highlighted only on true. Setting the same live target sends
		/// Over instead, so assigning every frame gives one Enter followed by Over.
		/// </summary>
		public ITargetInteractive target
		{
			get
			{
				return ( _target );
			}
			set
			{
				if( _target != value )
				{
					if( IGameObjectHelper.IsDestroyed( _target ) == false )
					{
						if( _target.OnPointer( PointerEvent.Leave, this ) == true )
						{
							activeTargets.Remove( _target );

							NotifyManager.highlight.Off( _target.gameObject );
						}
					}

					_target = value;

					if( IGameObjectHelper.IsDestroyed( _target ) == false )
					{
						if( _target.OnPointer( PointerEvent.Enter, this ) == true )
						{
							activeTargets.Add( _target );

							// highlightColor is read after _target was replaced, so the new
							// target's own color applies.
							NotifyManager.highlight.On( _target.gameObject, highlightColor, true, true );
						}
					}
				}
				else if( IGameObjectHelper.IsDestroyed( _target ) == false )
				{
					_target.OnPointer( PointerEvent.Over, this );
				}
			}
		}

		/// <summary>
		/// Returns the target's own color when it implements IHighlight, otherwise IsInUse; the
		/// setter only logs.
		/// </summary>
		public override ZALRAZO.Unity.XR.Highlight.Color highlightColor
		{
			get
			{
				if( _target != null )
				{
					if( _target is IHighlight )
					{
						return ( _target as IHighlight ).highlightColor;
					}
				}

				return ZALRAZO.Unity.XR.Highlight.Color.IsInUse;
			}
			set
			{
				UnityEngine.Debug.Log( "Not implemented" );
			}
		}

		public override System.Collections.IEnumerator AsyncInit()
		{
			// Waits one frame before copying side to the base and fetching the active user, then
			// runs the base initialisation.
			yield return null;

			base.side = this.side;

			activeUser = NotifyManager.instance.activeUser;

			gizmoSettings.drawClick = false;
			gizmoSettings.drawGrab = false;

			yield return base.AsyncInit();
		}

		public override void ReplayUpdateRecording()
		{
			if( targeterReady )
			{
				if( input.active == true )
				{
					if( targetLocked == false )
					{
						IUserDevice userDevice = activeUser.GetDevice( side );

						if( userDevice != null )
						{
							userDevice.click.CopyTo( click );
							userDevice.grab.CopyTo( grab );
						}

						// A raycast happens only when the same device was seen on the previous
						// call; right after the device changes, the target is cleared and the
						// raycast waits a call. While that device is alive and holds any active
						// target, this one keeps no target.
						if( userDevice == previousDevice )
						{
							if( IGameObjectHelper.IsDestroyed( userDevice ) == true || userDevice.activeTargets.Count == 0 )
							{
								target = RaycastWith<ITargetInteractive>( pointerDirection : null , fromLastHitPosition : true, asClick : false );
							}
							else
							{
								target = null;
							}
						}
						else
						{
							this.target = null;
						}

						previousDevice = userDevice;
					}
				}
			}
		}

		public override void ReplayUpdateReplaying()
		{
			// Applies a frame only once data reports lastFrameLoaded, taking the target id from
			// fd1.
			if( data.lastFrameLoaded )
			{
				target = ReplayManager.instance.GetReplayObjectComponent<ITargetInteractive>( data.fd1.target );
			}
		}

		public override void ReplayUpdate()
		{
			if( targeterReady )
			{
				if( target != null )
				{
					target.OnInteract( this );
				}
			}
		}

		public override void SaveData( long tick, long subtick )
		{
			FrameData s = new FrameData();

			// Stores the target as a replay unique id string, which ReplayUpdateReplaying turns
			// back into a component.
			s.target = ReplayManager.instance.GetReplayUniqueId( target );

			data.SaveFrame( tick, subtick, s );
		}

		public override void LoadData( long tick, long subtick, float ratio )
		{
			data.LoadFrame( tick, subtick, ratio );
		}

		#region IReplay
		public override IReplayData replayData
		{
			get { return data; }
			set { data = value as ReplayData<FrameData>; }
		}
		#endregion

		#region ZALRAZO.Utils.IReplayable
		/// <summary>
		/// Two frames are equal exactly when their target ids are equal, and the hash is built from
		/// that same field.
		/// </summary>
		class FrameData
		{
			public string target;

			public override bool Equals( object obj )
			{
				bool b = obj is FrameData;

				if( b == true )
				{
					if( this.target != ( obj as FrameData ).target )
					{
						b = false;
					}
				}

				return b;
			}

			public override int GetHashCode()
			{
				return unchecked( ( 13 * 7 ) + target.GetHashCode() );
			}

			public override string ToString()
			{
				return string.Format( "{0} interactiveObject: {1}", ReplayManager.prefix, target );
			}
		}
		#endregion
	}
}
