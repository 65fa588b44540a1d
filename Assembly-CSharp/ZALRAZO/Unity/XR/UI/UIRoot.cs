using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ZALRAZO.Core;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.AsyncInit;
using ZALRAZO.Core.Unity.Validator;
using ZALRAZO.Core.Unity.Utils;
using ZALRAZO.Unity.UI;

namespace ZALRAZO.Unity.XR.UI
{
	public class UIRoot: CoreMonoBehaviour
	{
		public Vector3 defaultPosition = new Vector3( 1000.0f, 1000.0f, 1000.0f );

		[SerializeField] private bool _isCollaborative = true;
		/// <summary>
		/// Static, so the registry is shared by all UIRoot instances and is emptied when any of
		/// them is destroyed.
		/// </summary>
		private static List<UIWindow> _registeredUI;
		[SerializeField, Required] private UICanvas _canvas = null;

		/// <summary>
		/// Registers this window.
		/// </summary>
		/// <param name="window"> The Window. </param>
		/// <returns> True if the window was correctly registered. </returns>
		public static bool RegisterWindow( UIWindow window )
		{
			bool ret = false;
			if( _registeredUI == null )
			{
				_registeredUI = new List<UIWindow>( );
			}

			if ( !_registeredUI.Contains( window ) )
			{
				_registeredUI.Add( window );
				ret = true;
			}

			return ret;
		}

		/// <summary>
		/// Unregisters this window.
		/// </summary>
		/// <param name="window"> The Window. </param>
		/// <returns> True if the window was correctly unregistered. </returns>
		public static bool UnregisterWindow( UIWindow window )
		{
			bool ret = false;
			if( _registeredUI == null )
			{
				_registeredUI = new List<UIWindow>( );
			}

			if ( _registeredUI.Contains( window ) )
			{
				_registeredUI.Remove( window );
				ret = true;
			}

			return ret;
		}

		/// <summary>
		/// Gets a window object of the given type.
		/// </summary>
		/// <typeparam name="T"> The expected window type. </typeparam>
		/// <returns> The typed UI window object, null otherwise. </returns>
		public static T GetWindowOfType<T>() where T : UIWindow
		{
			T ret = null;

			if ( _registeredUI != null )
			{
				var type = typeof( T );
				for ( int i = 0; i < _registeredUI.Count; ++i )
				{
					// Matches the exact type only; subclasses of T are not returned.
					if ( type == _registeredUI[ i ].GetType() )
					{
						ret = (T)_registeredUI[ i ];
						break;
					}
				}
			}

			return ret;
		}

		/// <summary>
		/// Access the child canvas.
		/// </summary>
		public UICanvas canvas
		{
			get
			{
				if ( _canvas == null )
				{
					_canvas = gameObject.GetComponentInChildren<UICanvas>( true );
				}
				return _canvas;
			}
			internal set
			{
				_canvas = value;
				// Clears the cached screen so that it is looked up again under the new canvas.
				_screen = null;
			}
		}

		private UIScreen _screen;
		public UIScreen screen
		{
			get
			{
				if ( IGameObjectHelper.IsDestroyed( _screen ) )
				{
					_screen = gameObject.GetComponentInChildren<UIScreen>( true );
				}
				return _screen;
			}
		}

		private void Awake( )
		{
			if ( _isCollaborative )
			{
				// The canvas is resized to the window in Awake, before stretch children propagate
				// in Init.
				UIStretchToParent.ClearStaticCache( );

				if ( !IGameObjectHelper.IsDestroyed( canvas ) && !IGameObjectHelper.IsComponentDestroyed( canvas.canvas ) )
				{
					var rect = canvas.canvas.transform as RectTransform;
					if ( !IGameObjectHelper.IsComponentDestroyed( rect ) )
					{
						Debug.LogFormat( "Changing the canvas size from ({0}) to ({1},{2})", rect.sizeDelta, Screen.width, Screen.height );
						rect.sizeDelta = new Vector2( Screen.width, Screen.height );

						if ( !IGameObjectHelper.IsDestroyed( AsyncSceneLoaderBase.masterInstance ) )
						{
							AsyncSceneLoaderBase.masterInstance.UpdateLoadingScreenSize( );
						}
					}
				}
			}
			if ( _registeredUI == null )
			{
				_registeredUI = new List<UIWindow>();
			}
		}
		private IEnumerator Start()
		{
			// Collaborative roots wait for an external Init call with the user; others start on
			// their own.
			if(!_isCollaborative)
				yield return Init();
		}

		private void OnDestroy()
		{
			_registeredUI?.Clear();
		}

		public IEnumerator Init( IUser collaborativeUser = null )
		{
			RectUpdate();

			if( !IGameObjectHelper.IsDestroyed( screen ) )
			{
				screen.Init();
			}

			yield return null;
			if ( _isCollaborative )
			{
				UICollaborativeView collabView = GetComponentInChildren<UICollaborativeView>();
				if(collabView != null)
				{
					collabView.Init(collaborativeUser);
				}
			}

			// Add UIStretchToParent propagation to canvas scale update
			if ( screen != null )
			{
				// Each Init call adds another handler, so calling Init twice propagates twice per
				// scale update.
				screen.OnScaleUpdate += delegate ()
				{
					UIStretchToParent.PropagateToChildren( transform, transform );
				};
			}

			UIStretchToParent.PropagateToChildren(transform, null);
			yield return null;
		}

		// Update is called once per frame
		private void Update()
		{
			RectUpdate();
		}

		/// <summary>
		/// Handle the visibility of the toolbar based, on if the user is supposed to see it.
		/// </summary>
		public void RectUpdate()
		{
			// Runs every frame. Defaults of 1 row by 5 columns apply when the user gives no
			// settings; in a cave only user type 2 can make the toolbar visible.
			if ( NotifyManager.isCollaborativeUserAssigned && NotifyManager.isActiveUserAssigned )
			{
				int row = 1;
				int column = 5;
				int rowPos = 1;
				int columnPos = 5;
				bool toolBoxVisible = false;
				if(XREnvironment.isCave)
				{
					if ( NotifyManager.instance.activeUser.userType == UserType.CAVE )
					{
						toolBoxVisible = NotifyManager.instance.activeUser.GetCollaborativeScreenSettings( out row, out column, out rowPos, out columnPos );
					}
				}
				else
				{
					toolBoxVisible = NotifyManager.instance.activeUser.GetCollaborativeScreenSettings( out row, out column, out rowPos, out columnPos );
				}

				if ( screen != null )
				{
					screen.gameObject.SetActive( toolBoxVisible );
					screen.row = row;
					screen.rowPosition = rowPos;
					screen.column = column;
					screen.columnPosition = columnPos;
				}
			}
		}

		void OnValidate()
		{
			if ( !EditorUtils.prefabStageActive )
			{
				// Keeps the root parked at defaultPosition outside prefab editing, whenever the
				// inspector validates it.
				transform.localPosition = defaultPosition;
			}
		}
	}
}
