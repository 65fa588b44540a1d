/*
 * Shows a navigation target. DrawLine snaps a position onto the NavMesh, moves the mark there and
 * sets it active. While the mark is active, each Update drives the halo and steps an animation
 * phase. While the halo is visible it also rebuilds a NavMesh path from the user's foot position
 * when needed and lays pooled progress spheres along that path. The spheres are spaced
 * intervalSize apart, starting at the target and running back toward the user, and they slide
 * toward the target as the phase grows; the sphere nearest the target shrinks and the last sphere
 * of each segment grows, so the loop looks continuous. A world-space or UI direction arrow is
 * shown when the user is not facing along the path, and the position, arrow flag and color go to
 * and from JSON for the save system.
 */
using ZALRAZO.License;
using ZALRAZO.Unity.Interfaces;
using ZALRAZO.Unity.Validator;
using ZALRAZO.Unity.XR.SaveSystem;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Animations;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngineExtentions;

namespace ZALRAZO.Unity.XR
{
	public class NavigationMark : MonoBehaviour, IGameObject, ISaveable
	{
		public enum DirectionArrowStyle
		{
			World,
			UI
		}

		[Tooltip("The speed of the path points")]
		[Range(0.005f, 1f)]
		public float speed = 0.01f;

		[Tooltip("The interval between two points")]
		[Range(0.01f, 2f)]
		public float intervalSize = 0.5f;

		/// <summary>
		/// Compared with the dot product of the head's forward and currentDirection; below it the
		/// world arrow is shown, so 0.75 hides the arrow once the two directions are within about
		/// 41 degrees of each other.
		/// </summary>
		[Tooltip("The dot product factor used to display the arrow indicator")]
		public float arrowDotProductFactor = 0.75f;

		/// <summary>
		/// Distance ahead of the user at which DrawLine places either arrow, and the ray length and
		/// fallback distance used to place the world arrow.
		/// </summary>
		public const float MIN_DISTANCE = 1.5f;
		public const float MIN_DISTANCE_HAND = 2f;

		public bool active;

		[SerializeField]
		[Tooltip("The halo object")]
		private Halo _halo;

		[Tooltip("The prefab used to draw the path")]
		public GameObject progressPrefab;

		[Tooltip("The direction arrow model used to give a direction hint")]
		[SerializeField]
		[Required]
		private GameObject sphereDirectionModel;

		[SerializeField]
		[Required]
		private GameObject _uiArrowPrefab;

		[SerializeField]
		private RuntimeAnimatorController _arrowController;

		[SerializeField]
		private DirectionArrowStyle _directionArrowStyle = DirectionArrowStyle.World;
		/// <summary>
		/// One instance of each arrow style is created in Awake; this class switches on only the
		/// one matching _directionArrowStyle.
		/// </summary>
		private Transform _directionArrowInstance;
		private NavigationMarkUIArrow _directionUIArrowInstance;

		/// <summary>
		/// Pool of spheres indexed by their place along the path, counted from the target; it only
		/// grows, and entries past the current path are deactivated rather than destroyed.
		/// </summary>
		private List<ProgressObject> _existingProgress;
		private IUser _activeUser;
		private float _halfSize;

		/// <summary>
		/// Animation phase in [0, 1). It rises by 0.05 at most once per frame, once speed seconds
		/// have passed, and wraps to 0, so one loop takes 20 steps; with speed 0.01 at 60 fps that
		/// is 20 frames.
		/// </summary>
		private float _localProgress;
		private const string __COLOR_TEXT = "_Color";
		private const float _SAMPLE_RADIUS = 5f;

		private int _colorCacheID = -1;

		[SerializeField]
		private bool _showHalo;
		/// <summary>
		/// Time.time after which the next phase step may happen.
		/// </summary>
		private float _nextEvent = 0f;
		private Color _lastColor = default(Color);
		private bool _colorChanged;

		private float _actualTime;
		/// <summary>
		/// Foot and target positions used for the last path; clearing _lastFootPos forces a rebuild
		/// on the next visible frame.
		/// </summary>
		private Vector3? _lastFootPos = null;
		private Vector3? _lastPos = null;
		private Material _currentSphereMaterial;

		public Halo halo
		{
			get
			{
				return this._halo;
			}
		}

		public EmptyEvent OnInvisible
		{
			get
			{
				return this._halo.OnInvisible;
			}
			set
			{
				this._halo.OnInvisible = value;
			}
		}

		public EmptyEvent OnVisible
		{
			get
			{
				return this._halo.OnVisible;
			}
			set
			{
				this._halo.OnVisible = value;
			}
		}

		public bool showDirectionArrow
		{
			get;
			set;
		}

		/// <summary>
		/// Looked up lazily from NotifyManager and cached; code that reads _activeUser directly
		/// depends on this property having been read earlier in the same call.
		/// </summary>
		private IUser activeUser
		{
			get
			{
				if(this._activeUser == null)
				{
					this._activeUser = NotifyManager.instance.activeUser;
				}
				return this._activeUser;
			}
		}

		public Color color
		{
			get
			{
				return this._halo.color;
			}
			set
			{
				this._halo.color = value;
			}
		}

		public Vector3[] corners
		{
			get;
			private set;
		}

		/// <summary>
		/// Unit vector from the user's foot to the second path corner, the next waypoint; falls
		/// back to world forward when there is no path or the user is destroyed.
		/// </summary>
		public Vector3 currentDirection
		{
			get
			{
				if(this.corners != null && this.corners.Length > 1 && !this.activeUser.IsDestroyed())
				{
					return (this.corners[1] - this.activeUser.footPosition).normalized;
				}
				return Vector3.forward;
			}
		}

		Transform IGameObject.transform => transform;

		GameObject IGameObject.gameObject => gameObject;

		bool IGameObject.enabled { get => enabled; set => enabled = value; }

		/// <summary>
		/// Builds both arrow instances and a copy of the progress prefab's shared material, so
		/// SetColor changes that copy and not the prefab's own material; the halo's fade texture is
		/// packed into a one-slice texture array for _Textures.
		/// </summary>
		private void Awake()
		{
			this._colorCacheID = Shader.PropertyToID(__COLOR_TEXT);
			this._directionArrowInstance = this.InstantiateDirectionArrow();
			this._directionUIArrowInstance = this.InstantiateUIDirectionArrow();
			this._existingProgress = new List<ProgressObject>();
			this._halfSize = this.intervalSize / 2f;
			this._currentSphereMaterial = new Material(this.progressPrefab.GetComponent<MeshRenderer>().sharedMaterial);
			this._currentSphereMaterial.SetTexture("_Textures", Texture2DArrayGenerator.Generate(new Texture2D[] { this._halo.fadeTexture }));
			this._currentSphereMaterial.SetColor(__COLOR_TEXT, this._halo.color);
		}

		private void OnDestroy()
		{
			if(this._directionArrowInstance != null)
			{
				Destroy(this._directionArrowInstance.gameObject);
			}

			if(this._directionUIArrowInstance != null)
			{
				Destroy(this._directionUIArrowInstance.gameObject);
			}
		}

		private void Update()
		{
			if(this.active && this._halo)
			{
				this._halo.active = true;
				this._halo.DoUpdate();

				this._actualTime = Time.time;
				// Recomputed every frame so edits to intervalSize apply at once.
				this._halfSize = this.intervalSize / 2f;

				// A halo color change is only flagged here; CalculateTrajectoryPositions applies
				// it to the sphere material, so it waits until the halo is visible.
				if(this._lastColor != this._halo.color)
				{
					this._lastColor = this._halo.color;
					this._colorChanged = true;
				}

				if(this._actualTime > this._nextEvent)
				{
					this._localProgress += 0.05f;
					if(this._localProgress >= 1f)
					{
						this._localProgress = 0f;
					}
					this._nextEvent = this._actualTime + this.speed;

				}

				if(this._halo.fadeState == Halo.FadeState.Visible)
				{
					this.CalculateTrajectoryPositions();
				}

				// Inside the halo's minimum distance both arrows are hidden; otherwise an
				// invisible halo switches on the arrow for the chosen style, which
				// UpdateDirectionArrow may then hide again.
				if(this._halo.minDistanceReached)
				{
					if(this._directionArrowInstance != null)
					{
						this._directionArrowInstance.gameObject.SetActive(false);
					}
					if(this._directionUIArrowInstance != null)
					{
						this._directionUIArrowInstance.gameObject.SetActive(false);
					}
				}
				else if(this._halo.fadeState == Halo.FadeState.Invisible)
				{
					if(this._directionArrowInstance != null && this._directionArrowStyle == DirectionArrowStyle.World)
					{
						this._directionArrowInstance.gameObject.SetActive(true);
					}
					if(this._directionUIArrowInstance != null && this._directionArrowStyle == DirectionArrowStyle.UI)
					{
						this._directionUIArrowInstance.gameObject.SetActive(true);
					}
				}
				this.UpdateDirectionArrow();
			}
			else
			{
				this._halo.active = false;
			}
		}

		/// <summary>
		/// Creates the world arrow hidden under DynamicParent.root, adds an Animator using
		/// _arrowController to its first child, so the model needs at least one child, and turns
		/// off probes and shadows on all its renderers.
		/// </summary>
		public Transform InstantiateDirectionArrow()
		{
			Transform tr = Instantiate<GameObject>(this.sphereDirectionModel).transform;
			tr.SetParent(DynamicParent.root);
			tr.localScale = Vector3.one;
			tr.localRotation = Quaternion.identity;
			tr.gameObject.SetActive(false);
			tr.transform.GetChild(0).gameObject.AddComponent<Animator>().runtimeAnimatorController = this._arrowController;
			foreach(MeshRenderer meshRenderer in tr.GetComponentsInChildren<MeshRenderer>())
			{
				meshRenderer.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
				meshRenderer.reflectionProbeUsage = ReflectionProbeUsage.Off;
				meshRenderer.shadowCastingMode = ShadowCastingMode.Off;
				meshRenderer.receiveShadows = false;
			}
			return tr;
		}

		/// <summary>
		/// Creates the UI arrow hidden under DynamicParent.root; DrawLine calls Init on the
		/// returned component, so the prefab needs a NavigationMarkUIArrow.
		/// </summary>
		public NavigationMarkUIArrow InstantiateUIDirectionArrow()
		{
			Transform tr = Instantiate<GameObject>(this._uiArrowPrefab).transform;
			tr.SetParent(DynamicParent.root);
			tr.localRotation = Quaternion.identity;
			tr.gameObject.SetActive(false);

			return tr.GetComponent<NavigationMarkUIArrow>();
		}

		/// <summary>
		/// Starts guiding to the given point. It is snapped to the nearest NavMesh position within
		/// _SAMPLE_RADIUS, or kept as given if none is found, and the chosen arrow is parented in
		/// front of the user. Setting active last lets the next Update draw the path.
		/// </summary>
		public void DrawLine(Vector3 to, bool showDirectionArrow = false)
		{
			NavMeshHit calculatedTo;
			if(!NavMesh.SamplePosition(to, out calculatedTo, _SAMPLE_RADIUS, NavMesh.AllAreas))
			{
				calculatedTo.position = to;
			}
			this.transform.position = calculatedTo.position;

			// Clearing the cached foot position makes the next visible frame rebuild the path to
			// the new target.
			this._lastFootPos = null;
			this._localProgress = 0f;

			this._directionUIArrowInstance.Init(this.activeUser.head.transform, this);
			this._actualTime = Time.time;
			this._nextEvent = this._actualTime + this.speed;
			this.showDirectionArrow = showDirectionArrow;
			if(showDirectionArrow)
			{
				if(this._directionArrowStyle == DirectionArrowStyle.World)
				{
					// The world arrow hangs from the user's common anchor, which requires
					// activeUser to be a UserBase; it starts MIN_DISTANCE in front.
					this._directionArrowInstance.SetParent((this.activeUser as UserBase).anchors.common.transform);
					this._directionArrowInstance.localPosition = new Vector3(0f, 0f, MIN_DISTANCE);
					this._directionArrowInstance.gameObject.SetActive(showDirectionArrow);
				}
				else
				{
					// The UI arrow rides on the head, 0.5 up and MIN_DISTANCE ahead.
					this._directionUIArrowInstance.transform.SetParent(this.activeUser.head.transform);
					this._directionUIArrowInstance.transform.localPosition = new Vector3(0f, 0.5f, MIN_DISTANCE);
					this._directionUIArrowInstance.gameObject.SetActive(showDirectionArrow);
				}
			}
			this.active = true;
		}

		/// <summary>
		/// Stops guiding; pooled spheres are only deactivated, so a later DrawLine reuses them.
		/// </summary>
		public void Hide()
		{
			this.active = false;
			for(int i = 0; i < this._existingProgress.Count; i++)
			{
				this._existingProgress[i].SetActive(false);
			}
			if(this._directionArrowInstance != null)
			{
				this._directionArrowInstance.gameObject.SetActive(false);
			}
			if(this._directionUIArrowInstance != null)
			{
				this._directionUIArrowInstance.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Sets the color on the halo and on the sphere material given to each progress object,
		/// using the cached _Color property id.
		/// </summary>
		public void SetColor(Color color)
		{
			this._halo.SetColor(color);
			this._currentSphereMaterial.SetColor(this._colorCacheID, color);
		}

		/// <summary>
		/// Rebuilds the path only when the user's foot or the mark has moved, then places, scales
		/// and shows as many pooled spheres as the path needs and hides the rest.
		/// </summary>
		private void CalculateTrajectoryPositions()
		{
			bool needsRecalculate = !this._lastFootPos.HasValue || !Math3d.V3Equal(this.activeUser.footPosition, this._lastFootPos.Value);
			if(!needsRecalculate)
			{
				needsRecalculate = !this._lastPos.HasValue || !Math3d.V3Equal(this.transform.position, this._lastPos.Value);
			}

			int finalIndex = 0;
			int finalSubIndex;
			int j;

			Vector3 vDir;
			Vector3 vInterval;

			// Distance every sphere is pulled toward the target by the current phase; for example,
			// interval 0.5 and phase 0.4 give 0.2.
			float tInterval = (this.intervalSize * this._localProgress);

			if(needsRecalculate)//Calculate only when object moves or when user moves
			{
				NavMeshPath path = new NavMeshPath();

				NavMeshHit calculatedFoot;
				if(!NavMesh.SamplePosition(activeUser.footPosition, out calculatedFoot, _SAMPLE_RADIUS, NavMesh.AllAreas))
				{
					calculatedFoot.position = activeUser.footPosition;
				}

				NavMeshHit calculatedTarget;
				// The target is snapped too, and the mark itself is moved onto the snapped point
				// so that later frames compare against it.
				if(!NavMesh.SamplePosition(this.transform.position, out calculatedTarget, _SAMPLE_RADIUS, NavMesh.AllAreas))
				{
					calculatedTarget.position = this.transform.position;
				}
				else
				{
					this.transform.position = calculatedTarget.position;
				}

				NavMesh.CalculatePath(calculatedFoot.position, calculatedTarget.position, NavMesh.AllAreas, path);
				// An invalid path falls back to a straight two-point line from the snapped foot to
				// the mark.
				if(path.status != NavMeshPathStatus.PathInvalid)
				{
					this.corners = path.corners;
				}
				else
				{
					List<Vector3> list = new List<Vector3>();
					list.Add(calculatedFoot.position);
					list.Add(this.transform.position);
					this.corners = list.ToArray();
				}

				this._lastFootPos = calculatedFoot.position;
				this._lastPos = this.transform.position;
			}

			//Release all if there is no corners or halo is below min distance
			if(this.corners.Length - 1 >= 0 && !this._halo.minDistanceReached)
			{
				Vector3 v3Last = this.corners[this.corners.Length - 1];

				// Adds, for every corner before the last, its distance to the last corner in whole
				// intervals, with the same end corrections as finalIndex below; it only sizes the
				// halo height ramp.
				int calcSum = 0;
				for(int k = this.corners.Length - 2; k > -1; k--)
				{
					calcSum += (int)(Vector3.Distance(this.corners[k], v3Last) / this.intervalSize);

					if(k == 0)
					{
						calcSum--;
						if(this.corners.Length == 2)
						{
							calcSum--;
						}
					}
				}

				//Halo offset
				float offsetWhole = 0.1f;
				// _activeUser was filled by the activeUser reads above. Halo heights rise linearly
				// from offsetWhole at index 0 to 75% of the user's height at index offsetStep;
				// with height 1.8 and calcSum 12, offsetStep is 10, offsetAmount is 0.125 and
				// sphere 4 gets 0.6.
				float offsetComplete = this._activeUser.realHeight * 0.75f;
				float offsetStep = calcSum - 2;
				float offsetAmount = (offsetWhole - offsetComplete) / -offsetStep;

				// Walks the segments backward from the target; v3Last is the segment end nearer
				// the target, and finalIndex is the last sphere index reached so far.
				for(int i = this.corners.Length - 2; i > -1; i--)
				{
					//Progress object setup
					finalSubIndex = finalIndex < 0 ? 0 : finalIndex;
					// finalSubIndex is the previous segment's last index, so this segment places
					// that sphere again. With two corners 3.2 apart and interval 0.5, int(6.4) is
					// 6, and the two subtractions below leave 4, so spheres 0 to 4 are used.
					finalIndex += (int)(Vector3.Distance(this.corners[i], v3Last) / this.intervalSize);

					// These subtractions at the user's end keep the last spheres from running past
					// the foot position.
					if(i == 0)
					{
						finalIndex--;
						if(this.corners.Length == 2)
						{
							finalIndex--;
						}
					}

					//Create object if it doesnt exist
					if(this._existingProgress.Count <= finalIndex)
					{
						// The pool grows on demand; each new sphere is a child of the mark, named
						// by its index, and gets the sphere material.
						for(int k = this._existingProgress.Count; k <= finalIndex; k++)
						{
							this._existingProgress.Add(new ProgressObject(this.progressPrefab.InstantiateTo(this.transform, k.ToString(), true, true, true).transform, this._showHalo));
							this._existingProgress[k].SetMaterials(this._currentSphereMaterial);
						}
					}

					vDir = (this.corners[i] - v3Last).normalized;
					vInterval = vDir * tInterval;

					// On the segment touching the target, j starts at 1, so the interval next to
					// the target stays empty; later segments start at 0 from their corner.
					if(i == this.corners.Length - 2)
					{
						j = 1;
					}
					else
					{
						j = 0;
					}

					for(int k = finalSubIndex; k <= finalIndex; k++, j++)
					{
						// Each sphere sits (j * interval + halfSize) from v3Last toward
						// corners[i], minus tInterval; with interval 0.5, j 2 and phase 0.4 that
						// is 1.25 - 0.2 = 1.05.
						if(!this._existingProgress[k].activeInHierarchy)//Only enable when necessary
						{
							this._existingProgress[k].SetActive(true);
						}

						//Height offset
						if(this._existingProgress[k].showHalo)
						{
							if(offsetStep > 0f)
							{
								// haloHeight must be set before scale below, because the scale
								// setter reads it to size or hide the halo; -1 hides the halo when
								// the ramp has no steps.
								this._existingProgress[k].haloHeight = offsetAmount * k + offsetWhole;
							}
							else
							{
								this._existingProgress[k].haloHeight = -1f;
							}
						}
						//Position
						this._existingProgress[k].position = v3Last + (vDir * (j * this.intervalSize + this._halfSize) - vInterval);

						//Scale
						if(k == finalSubIndex && i == this.corners.Length - 2)
						{
							// As the row slides one interval toward the target over the phase,
							// this shrink at the front and the grow at each segment's end hide the
							// jump when the phase wraps to 0.
							this._existingProgress[k].scale = UnityEngine.Vector3.Lerp(UnityEngine.Vector3.one, UnityEngine.Vector3.zero, this._localProgress);
						}
						else if(k == finalIndex)
						{
							this._existingProgress[k].scale = UnityEngine.Vector3.Lerp(UnityEngine.Vector3.zero, UnityEngine.Vector3.one, this._localProgress);
						}
						else
						{
							this._existingProgress[k].scale = UnityEngine.Vector3.one;
						}

						//Rotation
						if(needsRecalculate)
						{
							// Orientation changes only on rebuild frames, the only time vDir can
							// change.
							this._existingProgress[k].sphere.rotation = Quaternion.LookRotation(vDir);
						}
					}

					v3Last = this.corners[i];
				}

				//If it changed the path length it needs to hide the existing and not used objects
				if(finalIndex < this._existingProgress.Count)
				{
					// Max keeps the start at zero or above; a path shorter than one interval gives
					// finalIndex 0 - 2 = -2.
					for(int k = Math.Max(finalIndex + 1, 0); k < this._existingProgress.Count; k++)
					{
						if(this._existingProgress[k] != null && this._existingProgress[k].activeInHierarchy)
						{
							this._existingProgress[k].SetActive(false);
						}
					}
				}
			}
			else
			{
				//Hides all existing progress objects
				for(int i = 0; i < this._existingProgress.Count; i++)
				{
					if(this._existingProgress[i].activeInHierarchy)//Only disable when necessary
					{
						this._existingProgress[i].SetActive(false);
					}
				}
			}

			if(this._colorChanged)
			{
				this.SetColor(_halo.color);
				this._colorChanged = false;
			}
		}

		/// <summary>
		/// Hides both arrows when showDirectionArrow is off; otherwise updates only the arrow of
		/// the configured style.
		/// </summary>
		private void UpdateDirectionArrow()
		{
			if(this.showDirectionArrow)
			{
				if(this._directionArrowStyle == DirectionArrowStyle.World)
				{
					if(this._directionArrowInstance != null)
					{
						this.UpdateWorldDirectionArrow();
					}
				}
				else
				{
					if(this._directionUIArrowInstance != null)
					{
						this.UpdateUIDirectionArrow();
					}
				}
			}
			else
			{
				if(this._directionArrowInstance.gameObject.activeInHierarchy)
				{
					this._directionArrowInstance.gameObject.SetActive(false);
				}
				if(this._directionUIArrowInstance.gameObject.activeInHierarchy)
				{
					this._directionUIArrowInstance.gameObject.SetActive(false);
				}
			}
		}

		/// <summary>
		/// Shows the world arrow only while the user looks away from the path and the halo is not
		/// fading out or invisible; reading currentDirection first also fills _activeUser.
		/// </summary>
		private void UpdateWorldDirectionArrow()
		{
			Vector3 dirForward = currentDirection;
			if(Vector3.Dot(this._activeUser.head.transform.forward, dirForward) < this.arrowDotProductFactor)
			{
				if(!this._directionArrowInstance.gameObject.activeInHierarchy)
				{
					if(this._halo.fadeState != Halo.FadeState.FadingOut && this._halo.fadeState != Halo.FadeState.FadeOut && this._halo.fadeState != Halo.FadeState.Invisible)
					{
						this._directionArrowInstance.gameObject.SetActive(true);
					}
				}
				// Casts a ray along the head's horizontal forward, up to MIN_DISTANCE. A hit on an
				// InteractiveCanvas or user device is ignored; any other surface puts the arrow
				// 0.1 in front of the hit. The height is then reset to head level and the arrow
				// points along the path.
				Vector3 headForward = new Vector3(this._activeUser.head.transform.forward.x, 0f, this._activeUser.head.transform.forward.z);

				Vector3 finalPos;
				RaycastHit rayCastHit;
				if(Physics.Raycast(new Ray(this._activeUser.head.transform.position, headForward), out rayCastHit, MIN_DISTANCE))
				{
					if(rayCastHit.collider.GetComponent<InteractiveCanvas>() != null || rayCastHit.collider.GetComponent<IUserDevice>() != null)
					{
						finalPos = this._activeUser.head.transform.position + (headForward * MIN_DISTANCE);
					}
					else
					{
						finalPos = rayCastHit.point + rayCastHit.normal * 0.1f;
					}
				}
				else
				{
					finalPos = this._activeUser.head.transform.position + headForward * MIN_DISTANCE;
				}

				this._directionArrowInstance.SetPositionAndRotation(new Vector3(finalPos.x, this._activeUser.head.transform.position.y, finalPos.z), Quaternion.LookRotation(dirForward, Vector3.up));
			}
			else
			{
				this._directionArrowInstance.gameObject.SetActive(false);
			}
		}

		private void UpdateUIDirectionArrow()
		{
			this._directionUIArrowInstance.Process();
		}
		#region ISavable

		/// <summary>
		/// Restores a saved mark through DrawLine, so it is snapped to the NavMesh and active
		/// again, then applies the saved color; a null node leaves the mark unchanged.
		/// </summary>
		public void LoadFromJSON(Utils.JSON.JSONNode node)
		{
			if(node != null)
			{

				Vector3 position = node["position"].AsObject.ReadVector3();
				this.DrawLine(position, node["showDirectionArrow"].AsBool);

				Utils.JSON.JSONNode colorNode = node["color"].AsObject;
				this.SetColor(colorNode.ReadColor());
			}
		}

		/// <summary>
		/// Returns null when the mark or its object is inactive, so nothing is saved for a hidden
		/// mark.
		/// </summary>
		public Utils.JSON.JSONNode SaveToJSON()
		{
			Utils.JSON.JSONNode json = null;
			if(this.gameObject.activeInHierarchy && this.active)
			{
				json = new Utils.JSON.JSONClass();
				this.transform.SaveTransformPosition(json);
				json["showDirectionArrow"].AsBool = this.showDirectionArrow;
				json["color"].AsObject.WriteColor(color);
			}
			return json;
		}


		#endregion

		/// <summary>
		/// Pairs a pooled sphere with its optional halo, which is the sphere's first child, and
		/// keeps the halo's position, visibility and scale in step with the sphere.
		/// </summary>
		private class ProgressObject
		{
			public Transform sphere;
			public Transform halo;
			public const float __HIDE_HALO_SCALE = 0.1f;

			public Vector3 position
			{
				get
				{
					return this.sphere.position;
				}
				set
				{
					this.sphere.position = value;
					if(this.halo != null)
					{
						this.halo.position = value;
					}
				}
			}

			public bool activeInHierarchy
			{
				get
				{
					return this.sphere.gameObject.activeInHierarchy;
				}
			}

			private Renderer _sphereRenderer;
			private Renderer _haloRenderer;
			public bool showHalo;
			private float _haloHeight = 0f;
			public float haloHeight
			{
				get
				{
					return this._haloHeight;
				}
				set
				{
					if(value != this._haloHeight)
					{
						this._haloHeight = value;
					}
				}
			}

			public Vector3 scale
			{
				get
				{
					return this.sphere.localScale;
				}
				set
				{
					this.sphere.localScale = value;

					//Halo hide
					if(this.showHalo && this.halo != null)
					{
						// The halo shows only when haloHeight is above 0.1, so the ramp's first
						// sphere (exactly 0.1) and the -1 case stay hidden; its width is 0.15 of
						// the sphere scale and its height is the sphere's y times haloHeight.
						if(this._haloHeight > __HIDE_HALO_SCALE)
						{
							this.halo.gameObject.SetActive(true);
							this.halo.localScale = new Vector3(value.x * 0.15f, value.y * this._haloHeight, value.z * 0.15f);
						}
						else
						{
							this.halo.gameObject.SetActive(false);
						}
					}
				}
			}

			public ProgressObject(Transform tr, bool showHalo = false)
			{
				this.showHalo = showHalo;
				this.sphere = tr;
				if(tr.childCount > 0)
				{
					this.halo = tr.GetChild(0);
				}
				else
				{
					this.halo = null;
				}

				//Halo by default is activated
				if(this.halo != null)
				{
					// Without showHalo the halo stays off, because SetActive and the scale setter
					// both check the flag.
					if(!showHalo)
					{
						this.halo.gameObject.SetActive(false);
					}
					this._haloRenderer = this.halo.GetComponent<Renderer>();
				}
				this._sphereRenderer = this.sphere.GetComponent<Renderer>();
			}

			public void SetActive(bool state)
			{
				this.sphere.gameObject.SetActive(state);
				if(this.halo != null)
				{
					this.halo.gameObject.SetActive(state && this.showHalo);
				}
			}

			public void SetMaterials(Material sphereMaterial)
			{
				this.SetSphereMaterial(sphereMaterial);
				if(this.showHalo && this.halo != null)
				{
					this.SetHaloMaterial(sphereMaterial);
				}
			}

			public void SetSphereMaterial(Material sphereMaterial)
			{
				this._sphereRenderer.material = sphereMaterial;
			}

			public void SetHaloMaterial(Material haloMaterial)
			{
				if(this._haloRenderer != null && haloMaterial != null)
				{
					this._haloRenderer.material = haloMaterial;
				}
			}
		}

	}
}
