/*
 * Draws a navigation path toward a destination: the mark moves to the target, shows either a halo
 * or a marker there, and each LateUpdate lays out a pooled row of ProgressObject spheres along the
 * corners array that appear to flow toward the target. NavigationMarkFinalTargetObject is the
 * shared base of halo and marker; its fade state raises OnVisible/OnInvisible, which the mark uses
 * to show or hide a HUD direction indicator aimed at a NextCorner child transform. Awake ends by
 * hiding the mark, so DrawLine must run before anything shows; Hide turns it off again.
 */
#define DEBUG_XR

using System;
using ZALRAZO.Core;
using UnityEngine;
using System.Collections.Generic;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.AsyncInit;
using ZALRAZO.Core.Unity.Events;
using ZALRAZO.Core.Unity.Extensions;
using ZALRAZO.Core.Unity.Interfaces;
using ZALRAZO.Core.Unity.Utils;
using ZALRAZO.Core.Unity.Validator;
using ZALRAZO.Core.Utils.JSON;
using ZALRAZO.Odoo;
using ZALRAZO.Unity.XR.SaveSystem;

namespace ZALRAZO.Unity.XR
{
	[ZALRAZOCustomEditor]
	public class NavigationMark : CoreMonoBehaviour, ISaveable
	{
		/// <summary>
		/// Picks which final-target object is shown at the destination; the renderTarget setter
		/// enables just the chosen one.
		/// </summary>
		public enum FinalTargetType : byte
		{
			halo,
			marker
		}

		/// <summary>
		/// Number of random candidate points GetRandomPosition tries before falling back to the
		/// unshifted destination.
		/// </summary>
		private const int __MAX_CASTS = 10;
		
		public const float MIN_DISTANCE 		= 1.5f;
		public const float MIN_DISTANCE_HAND 	= 2f;

		private const string __COLOR_TEXT    = "_Color";
		private const float  __SAMPLE_RADIUS = 5f;
		
		[SerializeField]
		[Tooltip("The speed of the path points")]
		[Range(0.005f, 1f)]
		private float _speed = 0.02f;

		[SerializeField]
		[Range(0.01f, 2f)]
		[Tooltip("The interval between two points")]
		private float _intervalSize = 0.3f;

		private FinalTargetType _renderTarget;

		/// <summary>
		/// The setter is private and assigned only by DrawLine; it toggles the halo and marker so
		/// only the chosen one stays active.
		/// </summary>
		public FinalTargetType renderTarget
		{
			get => _renderTarget;
			private set
			{	
				_renderTarget = value;
				switch (value)
				{
					case FinalTargetType.halo:
						_halo.active   = true;
						_marker.active = false;
						break;
					
					case FinalTargetType.marker:
						_halo.active   = false;
						_marker.active = true;
						break;
				}
            }
		}
		
		[SerializeField]
		[Tooltip("The halo object")]
		private Halo               _halo;
		
		[SerializeField]
		[Tooltip("The marker object")]
		private SimpleSceneMarker  _marker;

		public  Halo              halo    => _halo;
		public  SimpleSceneMarker marker  => _marker;

		/// <summary>
		/// Color, fade and distance queries all go through this: the marker in marker mode, the
		/// halo otherwise.
		/// </summary>
		public NavigationMarkFinalTargetObject currentFinalTarget => _renderTarget == FinalTargetType.marker
			? _marker
			: _halo as NavigationMarkFinalTargetObject;

		/// <summary>
		/// Subscriptions are added to both the halo and the marker, so a handler fires from
		/// whichever one changes fade state; removal mirrors this.
		/// </summary>
		public event EmptyEvent OnInvisible
		{
			add
			{
				_halo.OnInvisible += value;
				_marker.OnInvisible += value;
			}
			remove
			{
				_halo.OnInvisible -= value;
				_marker.OnInvisible -= value;
			}
		}

		public event EmptyEvent OnVisible
		{
			add
			{
				_halo.OnVisible += value;
				_marker.OnVisible += value;
			}
			remove
			{
				_halo.OnVisible -= value;
				_marker.OnVisible -= value;
			}
		}

		public void ClearOnInvisibleInvocationList()
		{
			_halo  .ClearOnInvisibleInvocationList();
			_marker.ClearOnInvisibleInvocationList();
		}

		public void ClearOnVisibleInvocationList()
		{
			_halo  .ClearOnVisibleInvocationList();
			_marker.ClearOnVisibleInvocationList();
		}
		
		/// <summary>
		/// Re-reads NotifyManager's active user whenever the cached one is destroyed or not yet
		/// set.
		/// </summary>
		private IUser activeUser
		{
			get
			{
				if (_activeUser.IsDestroyed())
					_activeUser = NotifyManager.instance.activeUser;
				return _activeUser;
			}
		}
		
		[SerializeField]
		[Required]
		[Tooltip("The prefab used to draw the path")]
		private GameObject _progressPrefab;
		/// <summary>
		/// Pool of path spheres, grown on demand by CalculateTrajectoryPositions and never shrunk;
		/// unused entries are only deactivated.
		/// </summary>
		private List<ProgressObject> _existingProgress;
		private IUser _activeUser;

		/// <summary>
		/// _halfSize centers each sphere in its interval slot and is recomputed every LateUpdate;
		/// _localProgress cycles from 0 toward 1 in 0.05 steps, and _nextEvent is the time of the
		/// next step.
		/// </summary>
		private float	 _halfSize;
		private float	 _localProgress;
		[SerializeField] private bool _showHalo;
		private float    _nextEvent;

		public float navMeshHitSampleRadius
		{
			get => _navMeshHitSampleRadius;
			set => _navMeshHitSampleRadius = value;
		}
		private float _navMeshHitSampleRadius = __SAMPLE_RADIUS;

		public Color color
		{
			get => currentFinalTarget.color;
			set => currentFinalTarget.color = value;
		}
		
		// Corners
		public Vector3[] corners { get; private set; }
		
		/// <summary>
		/// Starts far from any usual destination so the first DrawLine counts as a new destination.
		/// </summary>
		private Vector3 _lastDestination = Vector3.one * 999;
		private Color   _lastColor;
		private bool	_colorChanged;
		private float   _actualTime;

		/// <summary>
		/// Shader property ID for "_Color", shared by all instances and resolved by the first
		/// Awake.
		/// </summary>
		private static int _colorCacheID = -1;
		
		/// <summary>
		/// Normalised direction from the user's foot position to the second corner; falls back to
		/// forward when there are no corners or no user.
		/// </summary>
		public Vector3 currentDirection
		{
			get
			{
				if (corners.Length == 0 ||
				    activeUser.IsDestroyed())
					return Vector3.forward;
				return (corners[1] - ((IHuman)activeUser).footPosition).normalized;
			}
		}

		private Vector3? _lastFootPos;
		private Vector3? _lastPos;
		/// <summary>
		/// _nextCorner is the transform the HUD direction indicator points at: the second corner
		/// while a path is laid out, the mark itself when close or without corners.
		/// _transformToTrack is the transform given to the DrawLine overload, if any.
		/// </summary>
		private Transform _nextCorner;
		private Transform _transformToTrack;
		
		private Material  _currentSphereMaterial;

		[SerializeField]
		[Required]
		private Sprite _indicatorSprite;

		public const            string GUIDANCE_AREA_NAME = "Guidance";

		private bool _onFallbackArea;
		protected const int __NAVIGATION_MARK_SAVE_VERSION = 1;

		/// <summary>
		/// Reused buffer for the sphere casts in GetRandomPosition; at most 20 hits are kept per
		/// cast.
		/// </summary>
		private RaycastHit[] _hits = new RaycastHit[20];
		
		private void Awake()
		{
			if (_colorCacheID == -1)
				_colorCacheID = Shader.PropertyToID(__COLOR_TEXT);
			
			_existingProgress = new List<ProgressObject>();

			_halfSize = _intervalSize * 0.5f;

			// The constructor copies the prefab's shared material, so SetColor changes this mark's
			// spheres and not the prefab asset.
			_currentSphereMaterial = new Material(_progressPrefab.GetComponent<MeshRenderer>().sharedMaterial);

			// The texture array is built from the halo's single fade texture, and the halo's color
			// seeds the sphere color.
			_currentSphereMaterial.SetTexture("_Textures", Texture2DArrayGenerator.Generate(new [] { _halo.fadeTexture }));
			
			_currentSphereMaterial.SetColor(_colorCacheID, _halo.color);
			
			_nextCorner = new GameObject("NextCorner").transform;
			_nextCorner.SetParent(transform);

			// Routed to both targets through the forwarding events, so the direction indicator
			// follows whichever target fades in or out.
			OnVisible   += OnHaloVisible;
			OnInvisible += OnHaloInvisible;

			Hide();
		}

		private void LateUpdate()
		{
			// Runs only while the mark is active and halo, marker and user all exist; otherwise
			// both targets are switched off below. This check also refreshes the cached user that
			// CalculateTrajectoryPositions reads through _activeUser directly.
			if (active && 
			    _halo   .IsNotDestroyed() &&
			    _marker .IsNotDestroyed() &&
			    activeUser.IsNotDestroyed())
			{
				currentFinalTarget.active = true;
				// DoUpdate also runs from the target's own Update when _useUpdateToRefresh is set,
				// so it can run twice in a frame.
				currentFinalTarget.DoUpdate();

				_actualTime = Time.time;
				
				_halfSize   = _intervalSize * 0.5f;

				// A color change on the target is only flagged here; CalculateTrajectoryPositions
				// pushes it to the sphere material.
				if (_lastColor != currentFinalTarget.color)
				{
					_lastColor     = currentFinalTarget.color;
					_colorChanged = true;
				}
	
				// At most one 0.05 step per frame once _speed seconds have passed, so a full cycle
				// is 20 steps; with _speed 0.02 and frames longer than 0.02 s, that is one step
				// per frame.
				if (_actualTime > _nextEvent)
				{
					_localProgress += 0.05f;
					if (_localProgress >= 1)
					{
						_localProgress = 0;
					}

					_nextEvent = _actualTime + _speed;
				}
				// Spheres are laid out only while the target is fully visible; during fades and
				// when invisible the spheres and the indicator are hidden.
				if (currentFinalTarget.fadeState == NavigationMarkFinalTargetObject.FadeState.Visible)
				{
					CalculateTrajectoryPositions();
				}
				else
				{
					HideVisuals();
				}
				
				return;
			}
			
			_halo  .active = false;
			_marker.active = false;
		}

		private void OnHaloVisible()
		{
			ShowDirectionIndicator();
		}

		private void OnHaloInvisible()
		{
			HideDirectionIndicator();
		}


		public void DrawLine(Transform transformToTrack, FinalTargetType finalTargetType = FinalTargetType.halo, Vector2? randomRange = null)
		{
			// The tracked transform is stored after the inner call, so that call's
			// _transformToTrack check still sees the previous value, which is null after Hide().
			DrawLine(transformToTrack.position, finalTargetType, randomRange);
			_transformToTrack = transformToTrack;
		}

		public void DrawLine(Vector3 to, FinalTargetType finalTargetType = FinalTargetType.halo, Vector2? randomRange = null)
		{
			// randomRange, when given, is a min/max radius for shifting the destination.
			var finalTargetPos = to;
			if (randomRange.HasValue && randomRange.HasValue)
				finalTargetPos = GetRandomPosition(finalTargetPos, randomRange.Value);

			transform.position = finalTargetPos;
			
			// Restarts the flow animation from progress 0 and clears the recorded foot position so
			// rotations are recomputed.
			_lastFootPos   = default;
			_localProgress = 0;
			_actualTime    = Time.time;
			_nextEvent     = _actualTime + _speed;
			
			active = true;
			
			renderTarget = finalTargetType;

			currentFinalTarget.color = color;
			currentFinalTarget.DoUpdate();
			
			// Compared with the requested point, not the shifted one. For a new destination with
			// no tracked transform, the indicator is tried while the target is still initializing
			// or already visible; if it cannot be set up, a HUD help prompt starts instead.
			if (to != _lastDestination)
			{
				if (_transformToTrack == null)
				{
					if (!currentFinalTarget.asyncInitDone || currentFinalTarget.fadeState == NavigationMarkFinalTargetObject.FadeState.Visible)
					{
						if (!ShowDirectionIndicator())
						{
							StartHUDPrompt();
						}
					}
				}
			}
			_lastDestination = to;
		}

		public static void StartHUDPrompt()
		{
			var helpHUD = UserHUD.instance.GetHUDPanel<UserHelpHUD>();
			// The second prompt is tried only when the first dialog is refused.
			if (!helpHUD.StartDialog(UserHelpHUD.UNIQUE_PROMPTS, "navigationMark01", false))
			{
				helpHUD.StartDialog(UserHelpHUD.UNIQUE_PROMPTS, "navigationMark02", false);
			}
		}

		private Vector3 GetRandomPosition(Vector3 to, Vector2 range)
		{
			// One radius is drawn for all attempts; only the direction and offset length vary
			// between them.
			var randomRadius = UnityEngine.Random.Range(range.x, range.y);
			var hasFound = false;
			var finalTargetPos = to;
			for (var i = 0; i < __MAX_CASTS; i++)
			{
				var offset  = UnityEngine.Random.insideUnitCircle * randomRadius;
				// Candidate point inside a circle of that radius around the destination, lifted
				// 0.11 above it.
				var camPos  = new Vector3(
					to.x + offset.x,
					to.y + 0.11f,
					to.z + offset.y
				);
				finalTargetPos = camPos;
				hasFound       = true;
				// Casts a 0.05-radius sphere from the destination toward the candidate over
				// randomRadius. Hits are sorted so the nearest is judged first, and hits at
				// distance 0 are skipped. An active wall rejects this attempt, an active floor
				// snaps the result to its hit point, and without a relevant hit the candidate is
				// kept.
				var hitCount   = Physics.SphereCastNonAlloc(new Ray(to, (camPos - to).normalized), 0.05f, _hits, randomRadius);
				if (hitCount > 0)
				{
					PhysicsUtils.SortRaycastHitsByDistance(ref _hits, hitCount);
					for (var hitIndex = 0; hitIndex < hitCount; hitIndex++)
					{
						var hit = _hits[hitIndex];
						if (hit.distance > 0)
						{
							if (hit.collider.TryGetComponent<IUserWall>(out var viewObstacle) && viewObstacle.active)
							{
								hasFound = false;
								break;
							}

							if (hit.collider.TryGetComponent<IUserFloor>(out var floorObstacle) && floorObstacle.active)
							{
								finalTargetPos = hit.point;
								break;
							}
						}
					}
				}

				if (hasFound)
					break;
			}

			// After ten rejected attempts the unshifted destination is used.
			if (!hasFound)
				finalTargetPos = to;

			return finalTargetPos;
		}
		
		/// <summary>
		/// Pass false to keep following the tracked transform on the next DrawLine.
		/// </summary>
		public void Hide(bool clearTrackedTransform = true)
		{
			HideVisuals();
			active = false;
			if (clearTrackedTransform)
				_transformToTrack = null;
		}

		private void HideVisuals()
		{
			HideDirectionIndicator();
			for (int i = 0; i < _existingProgress.Count; i++)
			{
				_existingProgress[i].SetActive(false);
			}
		}

		/// <summary>
		/// Returns false when the HUD or its DirectionIndicators panel is absent or SetupIndicator
		/// declines; DrawLine then falls back to the help prompt.
		/// </summary>
		private bool ShowDirectionIndicator()
		{
			var result = false;
			
			if (UserHUD.instance.IsNotDestroyed())
			{
				var directionIndicator = UserHUD.instance.GetHUDPanel<DirectionIndicators>();
				if (directionIndicator.IsNotDestroyed())
				{
					result = directionIndicator.SetupIndicator(_nextCorner, currentFinalTarget.color, _indicatorSprite);
				}
			}

			return result;
		}

		private void HideDirectionIndicator()
		{
			if (UserHUD.instance.IsNotDestroyed())
			{
				var directionIndicator = UserHUD.instance.GetHUDPanel<DirectionIndicators>();
				if (directionIndicator.IsNotDestroyed())
				{
					directionIndicator.DisableIndicator(_nextCorner);
				}
			}
		}

		/// <summary>
		/// Also called from CalculateTrajectoryPositions after a target color change, so the
		/// spheres follow the target's color.
		/// </summary>
		public void SetColor(Color color)
		{
			currentFinalTarget.SetColor(color);
			_currentSphereMaterial.SetColor(_colorCacheID, color);
		}

		private void CalculateTrajectoryPositions()
		{
			// Sphere rotations are recomputed when no previous foot or mark position is recorded,
			// or either has moved beyond a tiny tolerance.
			var changeRotations = !_lastFootPos.HasValue || !((IHuman)activeUser).footPosition.EqualsTo(_lastFootPos.Value, 0.00000001f);
			if (!changeRotations)
				changeRotations = !_lastPos.HasValue || !transform.position.EqualsTo(_lastPos.Value, 0.00000001f);
			var segmentStartIndex = 0;

			var localDist = _intervalSize * _localProgress;
			// With no corners, or once the user is within the target's hide distance, the
			// indicator aims at the mark itself and every sphere is hidden.
			if (corners.Length - 1 < 0 || currentFinalTarget.minDistanceReached)
			{
				_nextCorner.position = transform.position;

				for (var m = 0; m < _existingProgress.Count; m++)
				{
					if (_existingProgress[m].activeInHierarchy)
						_existingProgress[m].SetActive(false);
				}
			}
			else
			{
				_nextCorner.position = corners[1];
				var lastCorner  = corners[corners.Length - 1];
				var insertIndex = 0;

				// First pass: for each corner from the second-to-last down to the first, adds the
				// whole number of intervals between it and the final corner, then subtracts one at
				// the first corner and one more for a two-corner path. Only the halo-height slope
				// uses this total.
				for (var i = corners.Length - 2; i > -1; i--)
				{
					insertIndex += (int)(Vector3.Distance(corners[i], lastCorner) / _intervalSize);
					if (i == 0)
					{
						insertIndex--;
						if (corners.Length == 2)
							insertIndex--;
					}
				}

				// Halo heights run linearly from MAX at index 0 toward MIN, three quarters of the
				// user's height, at index totalIndex. E.g. realHeight 1.6 gives MIN 1.2; with
				// totalIndex 10, m = (0.1 − 1.2) / −10 = 0.11, so sphere 5 gets 0.11·5 + 0.1 =
				// 0.65.
				const float MAX = 0.1f;
				var         MIN = ((IHuman)_activeUser).realHeight * 0.75f;
				var         totalIndex = insertIndex - 2;
				var         m = (MAX - MIN) / -totalIndex;
				insertIndex = 0;
				// Second pass walks the path backwards from the final corner, one segment per
				// corner. Each segment fills indices from where the previous one ended (clamped to
				// 0) up to insertIndex, which grows by the segment length in whole intervals; e.g.
				// a 1.0 segment with _intervalSize 0.3 adds 3. The boundary index is written by
				// both segments, the later one winning.
				for (var i = corners.Length - 2; i > -1; i--)
				{
					segmentStartIndex = insertIndex < 0 ? 0 : insertIndex;

					insertIndex += (int)(Vector3.Distance(corners[i], lastCorner) / _intervalSize);
					if (i == 0)
					{
						insertIndex--;
						if (corners.Length == 2)
							insertIndex--;
					}

					if(_existingProgress.Count <= insertIndex)
					{
						for (var j = _existingProgress.Count; j <= insertIndex; j++)
						{
							_existingProgress.Add(new ProgressObject(_progressPrefab.InstantiateTo(transform, j.ToString()).transform, _showHalo));
							_existingProgress[j].SetMaterials(_currentSphereMaterial);
						}
					}
					
					// path points from lastCorner back toward corners[i]; subtracting diffPos
					// slides each sphere toward lastCorner as _localProgress rises, so the row
					// moves toward the destination.
					var path        = (corners[i] - lastCorner).normalized;
					var diffPos     = path * localDist;
					// On the final segment slot 0 is skipped, leaving one interval free before the
					// last corner.
					var transformNumber = (i == corners.Length - 2) ? 1 : 0;

					for (var j = segmentStartIndex; j <= insertIndex; j++)
					{
						// Logs and stops filling this segment if the pool is shorter than an index
						// it needs.
						if (j >= _existingProgress.Count)
						{
							XRLogger.LogError("The desired index is {0} and the existingProgress size is {1}", j, _existingProgress.Count);
							break;
						}

						if (!_existingProgress[j].activeInHierarchy)
							_existingProgress[j].SetActive(true);

						// Set before scale because the scale setter reads haloHeight to size or
						// hide the halo; −1 hides it when the total is not positive.
						if (_existingProgress[j].showHalo)
							_existingProgress[j].haloHeight = (totalIndex <= 0 ? -1 : m * j + MAX);
						_existingProgress[j].position = lastCorner + (path * (transformNumber * _intervalSize + _halfSize) - diffPos);
						// The first sphere of the final segment shrinks from 1 to 0 and each
						// segment's last sphere grows from 0 to 1 over a cycle, so spheres fade
						// out at the destination end and in at the far end.
						_existingProgress[j].scale    = (j == segmentStartIndex && i == corners.Length - 2) ? Vector3.Lerp(Vector3.one, Vector3.zero, _localProgress) :
														(j == insertIndex) ? Vector3.Lerp(Vector3.zero, Vector3.one, _localProgress) :
														Vector3.one;
					
						if (changeRotations)
							_existingProgress[j].sphere.rotation = Quaternion.LookRotation(path);
					
						transformNumber++;
					}

					lastCorner = corners[i];
				}
				
				// Pool entries past the last used index are deactivated, e.g. after the path got
				// shorter.
				var notVisibleIndex = insertIndex + 1;
				if (notVisibleIndex >= 0 && notVisibleIndex < _existingProgress.Count)
				{
					for (var j = notVisibleIndex; j < _existingProgress.Count; j++)
					{
						if (_existingProgress[j] != null && _existingProgress[j].activeInHierarchy)
							_existingProgress[j].SetActive(false);
					}
				}
			}

			if (_colorChanged)
			{
				SetColor(currentFinalTarget.color);
				_colorChanged = false;
			}
		}

		private int TryGetGuidanceAreaMaskIndex()
		{
			return 0;
		}

		/// <summary>
		/// A null node leaves the mark untouched; otherwise the mark is redrawn at the saved
		/// position in halo mode and then recolored.
		/// </summary>
		public void LoadFromJSON(JSONNode node)
		{
			if (node != null)
			{
				var     position = node["position"].AsObject.ReadVector3();
				DrawLine(position);

				var colorNode = node["color"].AsObject;
				SetColor(colorNode.ReadColor());
			}
		}

		/// <summary>
		/// Returns null while the object is inactive in the hierarchy or the mark is hidden, so a
		/// hidden mark saves nothing.
		/// </summary>
		public JSONNode SaveToJSON()
		{
			JSONNode node = null;
			if (gameObject.activeInHierarchy && active)
			{
				node = new JSONClass();
				
				SaveSystemHelper.SaveTransformPosition(transform, node);
				node["color"].AsObject.WriteColor(color);
			}
			return node;
		}
	}

	[ZALRAZOCustomEditor]
	public abstract class NavigationMarkFinalTargetObject : SimpleAsyncInitable
	{
		public enum FadeState
		{
			FadeIn,
			FadingIn,
			Visible,
			FadeOut,
			FadingOut,
			Invisible
		}
		
		[SerializeField]
		private bool _useUpdateToRefresh = true;

		[SerializeField]
		private float _minDistanceShow = -1;
		
		[SerializeField]
		private float _distanceToHide = 1.5f;

		[SerializeField]
		[Tooltip("The color of the target")]
		private Color _color = Color.green;

		protected const float __SAMPLE_RADIUS = 5;
		
		private IUser _activeUser;

		/// <summary>
		/// Starts as Visible, so a first assignment of Visible raises nothing.
		/// </summary>
		private FadeState _fadeState = FadeState.Visible;
		
		internal abstract void DoUpdate();

		public event EmptyEvent OnInvisible;
		/// <summary>
		/// Removes each subscriber one by one; NavigationMark calls this on both of its targets.
		/// </summary>
		public void ClearOnInvisibleInvocationList()
		{
			if (OnInvisible != null)
			{
				foreach (var subscriber in OnInvisible.GetInvocationList())
				{
					OnInvisible -= (EmptyEvent) subscriber;
				}
			}
		}

		public event EmptyEvent OnVisible;
		public void ClearOnVisibleInvocationList()
		{
			if (OnVisible != null)
			{
				foreach (var subscriber in OnVisible.GetInvocationList())
				{
					OnVisible -= (EmptyEvent) subscriber;
				}
			}
		}
		
		public virtual Color color
		{
			get => _color;
			set => _color = value;
		}
		
		/// <summary>
		/// Only an actual change calls SetActive, so NavigationMark can set this every frame.
		/// </summary>
		public override bool active
		{
			get => _active;
			set
			{
				if (value != _active)
				{
					_active = value;
					gameObject.SetActive(value);
				}
			}
		}
		
		private IUser activeUser
		{
			get
			{
				if (_activeUser.IsDestroyed())
					_activeUser = NotifyManager.instance.activeUser;
				return _activeUser;
			}
		}
		
		/// <summary>
		/// True when the user or this transform is gone, or the user's foot is closer than
		/// _distanceToHide (1.5 by default); NavigationMark then hides the path.
		/// </summary>
		public bool minDistanceReached => activeUser.IsDestroyed() ||
		                                  transform.IsComponentDestroyed() ||
		                                  Vector3.Distance(((IHuman)activeUser).footPosition, transform.position) < _distanceToHide;

		/// <summary>
		/// Off while _minDistanceShow is not positive (default −1); otherwise true beyond that
		/// distance from the user's foot.
		/// </summary>
		public bool isTooFar
		{
			get
			{
				var result = false;
				if (_minDistanceShow > 0 && !activeUser.IsDestroyed())
					result = Vector3.Distance(((IHuman)activeUser).footPosition, transform.position) > _minDistanceShow;
				return result;
			}
		}

		/// <summary>
		/// Events fire only on a change into Visible or Invisible; intermediate states raise
		/// nothing. The state is stored first and handler exceptions are logged, so the change
		/// always sticks.
		/// </summary>
		public FadeState fadeState
		{
			get => _fadeState;
			protected set
			{
				if (_fadeState != value)
				{
					_fadeState = value;
					switch (fadeState)
					{
						case FadeState.FadeIn:
						case FadeState.FadingIn:
						case FadeState.FadeOut:
						case FadeState.FadingOut:
							break;
						
						case FadeState.Visible:
							try
							{
								OnVisible?.Invoke();
							}
							catch (Exception exp)
							{
								Debug.LogException(exp);
							}
							break;
						
						case FadeState.Invisible:
							try
							{
								OnInvisible?.Invoke();
							}
							catch (Exception exp)
							{
								Debug.LogException(exp);
							}
							break;
					}
				}
			}
		}
		
		public override string asyncInitFamily => XRAsyncInitFamiliesData.COMPONENTS;

		/// <summary>
		/// Waits one frame, runs Init, then sets asyncInitDone; until then DrawLine treats the
		/// target as eligible for the direction indicator.
		/// </summary>
		public override System.Collections.IEnumerator AsyncInit()
		{
			yield return null;
			Init();
			asyncInitDone = true;
		}

		protected virtual void Init() { }
		
		private void Update()
		{
			if (_useUpdateToRefresh)
				DoUpdate();
		}
		
		/// <summary>
		/// Writes the field directly, bypassing any override of the virtual color setter.
		/// </summary>
		internal void SetColor(Color color)
		{
			_color = color;
		}
	}

	/// <summary>
	/// Wraps one path sphere and its optional halo, taken to be the sphere's first child.
	/// </summary>
	internal class ProgressObject
	{	
		public Transform	sphere;
		public Transform	halo;
		public bool			showHalo;

		public Vector3 position
		{
			get => sphere.position;
			set
			{
				sphere.position = value;
				if (halo != null)
					halo.position = value;
			}
		}
		
		public bool activeInHierarchy => sphere.gameObject.activeInHierarchy;

		/// <summary>
		/// Only stored; it takes effect on the next scale assignment.
		/// </summary>
		public float haloHeight
		{
			get => _haloHeight;
			set
			{
				if (value != _haloHeight)
				{
					_haloHeight = value;
				}
			}
		}

		/// <summary>
		/// The halo shows only when haloHeight exceeds HIDE_HALO_SCALE, so index 0 with exactly 0.1
		/// stays hidden. It is 0.15 of the sphere scale wide and haloHeight times it tall.
		/// </summary>
		public Vector3 scale
		{
			get => sphere.localScale;
			set
			{
				sphere.localScale = value;
				if (showHalo && halo != null)
				{
					if (_haloHeight > HIDE_HALO_SCALE)
					{
						halo.gameObject.SetActive(true);
						halo.localScale = new Vector3(value.x * 0.15f, value.y * _haloHeight, value.z * 0.15f);
					}
					else
					{
						halo.gameObject.SetActive(false);
					}
				}
			}
		}

		/// <summary>
		/// A halo present while showHalo is false is switched off here and stays off, since
		/// SetActive enables it only together with showHalo.
		/// </summary>
		public ProgressObject(Transform tr, bool showHalo = false)
		{
			this.showHalo = showHalo;
			sphere        = tr;
			halo          = tr.childCount > 0 ? tr.GetChild(0) : null;
			if (halo != null)
			{
				if (!showHalo)
					halo.gameObject.SetActive(false);

				_haloRenderer = halo.GetComponent<Renderer>();
			}
			_sphereRenderer = sphere.GetComponent<Renderer>();
		}
		
		public void SetActive(bool state)
		{
			sphere.gameObject.SetActive(state);
			if(!halo.IsComponentDestroyed()) 
				halo.gameObject.SetActive(state && showHalo);
		}

		/// <summary>
		/// The halo gets the same material only when it is shown.
		/// </summary>
		public void SetMaterials(Material sphereMaterial)
		{
			SetSphereMaterial(sphereMaterial);
			if (showHalo && halo != null)
			{
				SetHaloMaterial(sphereMaterial);
			}
		}
		
		public void SetSphereMaterial(Material sphereMaterial)
		{
			_sphereRenderer.material = sphereMaterial;
		}

		public void SetHaloMaterial(Material haloMaterial)
		{
			if (_haloRenderer != null && haloMaterial != null)
			{
				_haloRenderer.material = haloMaterial;
			}
		}

		public const float HIDE_HALO_SCALE = 0.1f;
		
		private readonly Renderer _sphereRenderer;
		private readonly Renderer _haloRenderer;

		private float _haloHeight;
	}
}
