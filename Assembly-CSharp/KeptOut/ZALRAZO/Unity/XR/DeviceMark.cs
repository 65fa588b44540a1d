/*
 * Drops a navigation mark where a click ray hits and keeps only the latest one. On each click hit
 * it instantiates the mark prefab, draws its line, and sets it to destroy itself when it becomes
 * invisible. The previous mark loses that callback and shrinks to zero over two seconds before it
 * is deactivated and destroyed. previousMark links clicks with JSON save and load.
 */
using System.Linq;

using UnityEngine;

using DG.Tweening;

using ZALRAZO.Utils.JSON;
using ZALRAZO.Unity.XR.Highlight;

namespace ZALRAZO.Unity.XR
{
	[AddComponentMenu("ZALRAZO/Devices/Mark (DeviceMark)")]
	public class DeviceMark : DeviceBase
	{
		public GameObject navigationMarkPrefab;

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

		NavigationMark previousMark;

		void Update()
		{
			if( asyncInitDone )
			{
				activeTick = -1;

				if( IGameObjectHelper.IsDestroyed( activeUser ) == false && activeUser.locked == false )
				{
					if( input.buttonDown.Contains( ButtonID.click ) )
					{
						RaycastWith<ITargetInteractive>(
							pointerDirection : null,
							fromLastHitPosition : false,
							asClick : true );


						RaycastHit otarget = activeHit;

						if( otarget.collider )
						{
							GameObject o = UnityEngine.Object.Instantiate(
								navigationMarkPrefab,
								otarget.point,
								Quaternion.identity );

							NavigationMark newMark = o.GetComponent<NavigationMark>();

							newMark.DrawLine( o.transform.position, sendSync: true );

							newMark.OnInvisible = () =>
							{
								UnityEngine.Object.Destroy( newMark.gameObject );
							};

							if( previousMark )
							{
								// Copied to a local so the closure keeps this mark after
								// previousMark is replaced below.
								NavigationMark deleteMark = previousMark;

								// Clearing the callback means only the tween's completion destroys
								// this mark, not a visibility change mid-shrink.
								deleteMark.OnInvisible = null;

								deleteMark.transform.DOScale( Vector3.zero, 2f ).OnComplete( () =>
								{
									deleteMark.active = false;

									UnityEngine.Object.Destroy( deleteMark.gameObject );
								} );
							}

							previousMark = newMark;
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns null when no mark exists, so nothing is saved; otherwise the mark's JSON is
		/// stored under navigationMark.
		/// </summary>
		public override JSONNode SaveToJSON()
		{
			JSONNode node = CreateDummySaveNode();

			if( previousMark != null )
			{
				node["navigationMark"] = previousMark.SaveToJSON();
			}
			else
			{
				node = null;
			}

			return node;
		}

		public override void LoadFromJSON( JSONNode node )
		{
			base.LoadFromJSON( node );

			// A new mark is always created, so node must hold a "navigationMark" entry; the
			// loaded mark becomes previousMark.
			GameObject o = UnityEngine.Object.Instantiate(
				navigationMarkPrefab
			);

			NavigationMark newMark = o.GetComponent<NavigationMark>();
			newMark.LoadFromJSON( node["navigationMark"].AsObject );

			// The loaded mark gets no OnInvisible callback and no DrawLine call, unlike marks
			// created by a click.
			previousMark = newMark;
		}
	}
}
