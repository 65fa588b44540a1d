using System;
using System.Collections.Generic;
using ZALRAZO.Core.Utils.Log;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using ZALRAZO.Unity.EventSystems;
using ZALRAZO.Core.Utils;
using ZALRAZO.Unity.XR;
using ILogger = ZALRAZO.Core.Utils.Log.ILogger;

namespace ZALRAZO.Unity.EventSystems
{
	// This script calculates which world object have recieved the input of the cursor.
	// Each frame it sees if the cursor was triggered and if a hit event was set for the VR event system
	// that it handles input logic so that events such as 'OnClickEvent' and 'OnClickUpEvent' are fired within world space objects
	// and that it works the same as a 2d UI input
	public class WorldRaycaster : GraphicRaycaster
	{
		private const string LOG_TAG = "INPUT";
		private static ILogger _logger;

		public new static ILogger logger
		{
			get
			{
				// The logger is cached only once an ILogging implementation is found. Until then
				// the lookup repeats on every access, and the result can be null.
				if (_logger == null)
				{
					ILogging logging = Implementator.Get<ILogging>();
					if (logging != null)
					{
						_logger = logging.Get("UnityLogger", LOG_TAG);
					}
				}
					
				return _logger;
			}
		}

		/// <summary>
		/// Unless DEBUG_INPUT is defined, calls to this method are removed, including the
		/// evaluation of their arguments.
		/// </summary>
		[System.Diagnostics.Conditional("DEBUG_INPUT")]
		public new static void Log(string format, params object[] paramList)
		{
			logger.Info(format, paramList);
		}
		/// <summary>
		/// Class to represent world users and controller as an input
		/// </summary>
		public class WorldInput
		{
			/// <summary>
			/// The hotspot transform that the userInput is targeting
			/// </summary>
			public RectTransform hotSpot;
			/// <summary>
			/// The user that is using the controller
			/// </summary>
			public IUser activeUser;
			/// <summary>
			/// The controller associated with the user
			/// </summary>
			public IControllerInput controllerInput;
			/// <summary>
			/// Flag to indicate if the camera for this userInput is aligned to the hotspot
			/// </summary>
			public bool aligned;
			/// <summary>
			/// Flag to indicate that the input is no longer in range of the raycster, used for switching event cameras
			/// </summary>
			public bool outOfRange;
		}

		// if this raycaster has a separate parent raycaster assigned from which the event camera should
		// be obtained
		public bool nestedModule;

		[NonSerialized]
		public WorldRaycaster parentRaycaster;

		[NonSerialized] private Camera worldRaycasterCamera;
		private Canvas _canvas;
		private CanvasGroup _canvasGroup;
		[NonSerialized]
		private static readonly List<Graphic> s_SortedGraphics = new List<Graphic>();

		[NonSerialized]
		private readonly List<Graphic> m_RaycastResults = new List<Graphic>();

		private Dictionary<int, WorldInput> activeWorldInputs = new Dictionary<int, WorldInput>();

		protected WorldRaycaster()
		{
		}

		// Returns the world raycaster camera, creating it when needed
		public override Camera eventCamera
		{
			get
			{
				SetupEventCamera();
				return worldRaycasterCamera;
			}
		}

		public void SetupEventCamera(bool forceSetup = false)
		{
			if (forceSetup)
			{
				// This forgets the current camera, so a new one is built or the parent's camera is
				// read again. The old camera object is not destroyed here.
				worldRaycasterCamera = null;
			}

			if (worldRaycasterCamera == null)
			{
				// A nested module never creates a camera. Without a parent it stays null, so
				// Raycast adds no hits but still fills in WorldEventData.
				if (nestedModule)
				{
					// we won't destroy this camera, so we re-use the camera from the parent module
					if (parentRaycaster)
					{
						worldRaycasterCamera = parentRaycaster.eventCamera;
					}
					return;
				}
                else
                {
					GameObject worldRaycasterCameraGo = new GameObject {
							name = string.Format("WorldRaycasterCamera_{0}", name),
							hideFlags = HideFlags.HideInHierarchy
						};
					worldRaycasterCamera = worldRaycasterCameraGo.AddComponent<Camera>();
					// The camera is parented to this object so that it moves with the canvas.
					worldRaycasterCamera.transform.SetParent(transform);

					// arrange in front of canvas
					worldRaycasterCamera.transform.localPosition = new Vector3(0, 0, -0.2f);
					worldRaycasterCamera.transform.localRotation = Quaternion.identity;
					worldRaycasterCamera.transform.localScale = Vector3.one;

					// we'll render nothing. this camera just allows us to use a raycaster for input purposes
					worldRaycasterCamera.orthographic = true;
					worldRaycasterCamera.farClipPlane = 5f;
					worldRaycasterCamera.nearClipPlane = 0.1f;
					worldRaycasterCamera.clearFlags = CameraClearFlags.Nothing;
					worldRaycasterCamera.allowMSAA = false;
					worldRaycasterCamera.allowHDR = false;
					worldRaycasterCamera.useOcclusionCulling = false;
					worldRaycasterCamera.cullingMask = 32;
					// The camera is disabled so it never renders. It is only used for screen and
					// world projections.
					worldRaycasterCamera.enabled = false;

					//if in world mode and event camera is null, add the created world raycaster camera to this world canvas
					Canvas ourCanvas = GetComponent<Canvas>();
					if (ourCanvas != null && ourCanvas.renderMode == RenderMode.WorldSpace && ourCanvas.worldCamera == null && worldRaycasterCamera != null)
					{
						//before assigning int he world camera, releavnt properites must be set
						float orthoSize = ((ourCanvas.transform as RectTransform).sizeDelta.y * ourCanvas.transform.localScale.y) * 0.5f;
						worldRaycasterCamera.orthographicSize = orthoSize;
						ourCanvas.worldCamera = worldRaycasterCamera;
					}
				}
			}
		}

		public Canvas canvas
		{
			get
			{
				// Unity's null check also catches a destroyed canvas, which then gets fetched
				// again.
				if (_canvas != null)
                {
					return _canvas;
				}

				_canvas = GetComponent<Canvas>();
				return _canvas;
			}
		}

		public CanvasGroup canvasGroup
		{
			get
			{
				// ReferenceEquals keeps a cached group even after it is destroyed. If no group was
				// found, the lookup runs again on every access.
				if (ReferenceEquals(_canvasGroup, null))
				{
					_canvasGroup = GetComponentInParent<CanvasGroup>();
				}
				return _canvasGroup;
			}
		}

		// Method to check if the this VR Input Module should raycast based on the state of the canvas
		// Returns true if the canvas exists and is enabled, and its canvas group (if any) has a non-zero alpha.
		public bool CheckCanvasState()
		{
			// Reading _canvas is valid here because the canvas getter has just filled it.
			return canvas != null && _canvas.enabled && (canvasGroup == null || !Mathf.Approximately(_canvasGroup.alpha, 0f));
		}

		private void AlignCameraWithCanvas(RectTransform hotSpot)
		{
			if (hotSpot)
			{
				Canvas parentCanvas = hotSpot.GetComponentInParent<Canvas>();

				// Align the world ray caster camera with the hot spot
				eventCamera.transform.position = parentCanvas.transform.position;
				eventCamera.transform.forward = parentCanvas.transform.forward;
				eventCamera.transform.Translate(-eventCamera.transform.forward, Space.World);
			}
			else
			{
				Debug.LogWarning("hotSpot not assigned by InteractiveCanvas", this);
			}
		}

		/// Return ref to WorldInputs Dictionary.
		public Dictionary<int, WorldInput> GetActiveWorldInputs()
		{
			// This is the live dictionary, so changes made by callers affect raycasting directly.
			return activeWorldInputs;
		}

		// Return if a World Input was added.
		public bool AddWorldInput(int pointerId, WorldInput worldInput)
		{
			bool added = false;
			// Returns true only for a new pointerId. An out-of-range entry is replaced but still
			// returns false. An in-range entry is kept and the new one is ignored.
			if (!activeWorldInputs.ContainsKey(pointerId))
			{
				activeWorldInputs.Add(pointerId, worldInput);
				added = true;
			}
			else if (activeWorldInputs[pointerId].outOfRange)
			{
				activeWorldInputs[pointerId] = worldInput;
			}
			return added;
		}

		// Return if a World Input was remove.
		public bool RemoveWorldInput(int pointerId)
		{
			bool removed = false;
			if (activeWorldInputs.ContainsKey(pointerId))
			{
				activeWorldInputs.Remove(pointerId);
				removed = true;
			}
			return removed;
		}

		public bool IsWorldInputActive(int pointerId)
		{
			return activeWorldInputs.ContainsKey(pointerId);
		}

		public bool IsWorldInputOutOfRange(int pointerId)
		{
			return IsWorldInputActive(pointerId) && activeWorldInputs[pointerId].outOfRange;
		}

		public void AttachWorldInput(int pointerId, WorldInput worldInput)
		{
			// After AddWorldInput the key always exists. If an in-range entry was already there,
			// the worldInput passed in is not stored.
			AddWorldInput(pointerId, worldInput);
			activeWorldInputs[pointerId].outOfRange = false;
		}

		public void DetachWorldInput(int pointerId)
		{
			if (activeWorldInputs.ContainsKey(pointerId))
			{
				activeWorldInputs[pointerId].outOfRange = true;
			}
		}

		/// <summary>
		/// Perform a raycast into the screen.
		/// </summary>
		/// <param name="eventData"></param>
		/// <param name="resultAppendList"></param>
		public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
		{
			// Align the world screen to the hotspot if one exists and the camera is also valid
			WorldInput worldInput = null;
			RectTransform hotSpot = null;

			Camera viewportCamera = eventCamera;

			if (viewportCamera != null)
			{
				if (activeWorldInputs.TryGetValue (eventData.pointerId, out worldInput))
				{
					hotSpot = worldInput.hotSpot;
					// Align the world ray caster camera with the hot spot and allign only when we need to
					if (!worldInput.aligned)
					{
						AlignCameraWithCanvas(hotSpot);
						worldInput.aligned = true;
					}
				}

				if (worldInput != null && hotSpot != null && hotSpot.gameObject.activeInHierarchy)
				{
					float hitDistance = float.MaxValue;
					Ray ray;

					if (!nestedModule)
					{
						// Pipe position after cuz in world space, the pipe position is firstRaycaster's position
						// so we use the hotspot position to set the raycast to target hotspot.
						var screenPos = (Vector2)viewportCamera.WorldToScreenPoint(hotSpot.position);
						eventData.delta = screenPos - eventData.position;
						eventData.position = screenPos;
					}

					// The ray is built after the position is replaced so that it matches the
					// hotspot.
					ray = viewportCamera.ScreenPointToRay(eventData.position);
					Canvas ourCanvas = canvas;

					m_RaycastResults.Clear ();
					Raycast (ourCanvas, viewportCamera, eventData.position, m_RaycastResults);

					int totalCount = m_RaycastResults.Count;
					for (var index = 0; index < totalCount; index++)
					{
						var go = m_RaycastResults[index].gameObject;
						bool appendGraphic = true;

						if (ignoreReversedGraphics)
						{
							if (viewportCamera == null)
							{
								// If we dont have a camera we know that we should always be facing forward
								var dir = go.transform.rotation * Vector3.forward;
								appendGraphic = Vector3.Dot(Vector3.forward, dir) > 0;
							}
							else
							{
								// If we have a camera compare the direction against the cameras forward.
								var cameraForward = viewportCamera.transform.rotation * Vector3.forward;
								var dir = go.transform.rotation * Vector3.forward;
								appendGraphic = Vector3.Dot(cameraForward, dir) > 0;
							}
						}

						if (appendGraphic)
						{
							float distance = 0;

							if (viewportCamera == null || ourCanvas.renderMode == RenderMode.ScreenSpaceOverlay)
								distance = 0;
							else
							{
								Transform trans = go.transform;
								Vector3 transForward = trans.forward;
								// This is the distance along the ray to the graphic's plane. A
								// negative value means the plane is behind the camera.
								distance = Vector3.Dot(transForward, trans.position - ray.origin) / Vector3.Dot(transForward, ray.direction);

								// Check to see if the go is behind the camera in the WorldSpace mode.
								if (distance < 0)
									continue;
							}

							if (distance >= hitDistance)
							{
								continue;
							}

							var castResult = new RaycastResult
							{
								gameObject = go,
								module = this,
								distance = distance,
								screenPosition = eventData.position,
								index = resultAppendList.Count,
								depth = m_RaycastResults[index].depth,
								sortingLayer = ourCanvas.sortingLayerID,
								sortingOrder = ourCanvas.sortingOrder
							};
							resultAppendList.Add(castResult);
						}
					}
				}
			}
			
			// This is filled in even when nothing was hit. User and controller are set only when
			// an entry exists for this pointerId.
			if (eventData is WorldEventData)
			{
				// Additional World Input data
				WorldEventData worldEventData = eventData as WorldEventData;
				worldEventData.raycastIsActiveAndEnabled = isActiveAndEnabled;

				if (worldInput != null)
                {
					// Add user information to the event can be used elsewhere
					worldEventData.activeUser = worldInput.activeUser;
					worldEventData.input = worldInput.controllerInput;
				}
			}
		}

		static private void Raycast(Canvas canvas, Camera eventCamera, Vector2 pointerPosition, List<Graphic> results)
		{
			var foundGraphics = GraphicRegistry.GetGraphicsForCanvas(canvas);
#pragma warning disable 219
			int totalCount = foundGraphics.Count;
#pragma warning restore 219

			for (int i = 0; i < foundGraphics.Count; ++i)
			{
				Graphic graphic = foundGraphics[i];

				// -1 means it hasn't been processed by the canvas, which means it isn't actually drawn
				if (graphic.depth == -1 || !graphic.raycastTarget || !RectTransformUtility.RectangleContainsScreenPoint(graphic.rectTransform, pointerPosition, eventCamera) || !graphic.Raycast(pointerPosition, eventCamera))
					continue;

				s_SortedGraphics.Add(graphic);
			}

			// Sorting by descending depth puts the topmost graphic first.
			s_SortedGraphics.Sort((g1, g2) => g2.depth.CompareTo(g1.depth));
			totalCount = s_SortedGraphics.Count;
			for (int i = 0; i < totalCount; ++i)
				results.Add(s_SortedGraphics[i]);

			// s_SortedGraphics is static and shared by all instances, so it must be left empty for
			// the next call.
			s_SortedGraphics.Clear();
		}
	}
}
