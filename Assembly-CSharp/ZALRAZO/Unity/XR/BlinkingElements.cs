using System;
using System.Collections.Generic;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.Extensions;
using ZALRAZO.Core.Unity.Interfaces;
using ZALRAZO.Core.Utils.JSON;
using ZALRAZO.Unity.XR.Highlight;
using UnityEngine;
using UnityEngine.Assertions;
using Color = UnityEngine.Color;

namespace ZALRAZO.Unity.XR
{
	/// <summary>
	/// Class that manages elements that will change color on a given mode. Good for gaze created and non proxy elements.
	/// </summary>
	public class BlinkingElements : IBlinkableElements
	{
		/// <summary>
		/// Entries are kept unique by game object; each one holds its own colour, outline mode and
		/// child flag.
		/// </summary>
		private List<ColorTuple> _elements;

		public bool active { get; private set; }
		public int elementsCount => _elements.Count;
		public bool state { get; private set; }

		public float blinkRate = 0.5f;
		/// <summary>
		/// A negative value means blinking never times out; any value above -1 stops it that many
		/// seconds after Start.
		/// </summary>
		public float maxBlinkTime = -1;
		public Transform distanceCheckTransform;
		public float blinkMinimalDistance = 2;

		/// <summary>
		/// Both timestamps use Time.time seconds. StopBlink sets them to infinity so no timed event
		/// fires until Start runs again.
		/// </summary>
		private float _startTime;
		private float _nextBlinkEvent = float.PositiveInfinity;
		private bool _timeLimitReached;

		public BlinkingElements(float blinkRate = 0.5f, float maxBlinkTime = -1)
		{
			_elements = new List<ColorTuple>();
			active = true;
			this.blinkRate = blinkRate;
			this.maxBlinkTime = maxBlinkTime;
			Start();
		}

		public BlinkingElements() : this(GlobalXRSettings.blinkFrequency, GlobalXRSettings.blinkMaxTime)
		{
		}

		/// <summary>
		/// Calls the init of the blinking system
		/// </summary>
		public void Start()
		{
			active = true;
			_startTime = Time.time;
			state = false; // Always start on False
			// Zero makes the Blink call below act at once, so the first phase shows the outline
			// instead of waiting one blinkRate.
			_nextBlinkEvent = 0;
			Blink();
		}

		/// <summary>
		/// Procces the blinking cycle to turn on or off the objects.
		/// </summary>
		public void Blink()
		{
			// Adding elements after a StopBlink or a Clear restarts the cycle here, which also
			// resets the timeout clock. It stays stopped once the time limit has elapsed.
			if (!active && !_timeLimitReached && _elements.Count > 0)
			{
				Start();
			}

			// With maxBlinkTime 5 and a start at time 10, the blink stops on the first call at or
			// after time 15.
			if (maxBlinkTime > -1 && Time.time >= _startTime + maxBlinkTime)
			{
				StopBlink();
				_timeLimitReached = true;
				return;
			}

			if (Time.time >= _nextBlinkEvent)
			{
				// The local user's devices are checked first, then the collaborative user's, so an
				// object held by either keeps its current highlight.
				IUserDevice left = NotifyManager.instance.activeUser.GetDevice(Side.Left);
				IUserDevice right = NotifyManager.instance.activeUser.GetDevice(Side.Right);

				IUser collab = NotifyManager.instance.collaborativeUser;
				IUserDevice collabLeft = null;
				IUserDevice collabRight = null;

				if (!collab.IsDestroyed())
				{
					collabLeft = collab.GetDevice(Side.Left);
					collabRight = collab.GetDevice(Side.Right);
				}

				#region Blink OFF

				if (state)
				{
					// The loop runs backwards so that RemoveAt does not skip the entry after a
					// removed one.
					for (int i = _elements.Count - 1; i > -1; i--)
					{
						if (_elements[i] == null || _elements[i].go.IsComponentDestroyed())
						{
							_elements.RemoveAt(i);
							continue;
						}

						// Color proxy stuff
						if (!_elements[i].interactiveTarget.IsDestroyed())
						{
							// Check if a user is interacting with it (other than the on who created this blink)
							IUserDevice deviceInteracting = InteractiveTargetContainingDevice(_elements[i].interactiveTarget, left, right);
							if (deviceInteracting.IsDestroyed())
							{
								if (!collab.IsDestroyed())
								{
									deviceInteracting = InteractiveTargetContainingDevice(_elements[i].interactiveTarget, collabLeft, collabRight);
								}

								if (deviceInteracting.IsDestroyed())
								{
									// Turn off highlight of that object
									NotifyManager.highlight.Off(_elements[i].go);
								}
							}
						}
						else
						{
							// Objects with no interactive target cannot be held, so they are
							// always switched off in this phase.
							NotifyManager.highlight.Off(_elements[i].go);
						}
					}
				}

				#endregion

				#region Blink ON

				else
				{
					for (int i = _elements.Count - 1; i > -1; i--)
					{
						if (_elements[i] == null || _elements[i].go.IsComponentDestroyed())
						{
							_elements.RemoveAt(i);
							continue;
						}

						// Color proxy stuff
						if (!_elements[i].interactiveTarget.IsDestroyed())
						{
							// Check if user is close enough to the element to continue color animation
							if (CheckDistance(_elements[i].interactiveTarget.transform))
							{
								// Check if a user is interacting with it (other than the on who created this blink)
								IUserDevice deviceInteracting = InteractiveTargetContainingDevice(_elements[i].interactiveTarget, left, right);
								if (deviceInteracting.IsDestroyed())
								{
									if (!collab.IsDestroyed())
									{
										deviceInteracting = InteractiveTargetContainingDevice(_elements[i].interactiveTarget, collabLeft, collabRight);
									}

									if (deviceInteracting.IsDestroyed())
									{
										// Turn on highlight of that object
										NotifyManager.highlight.OnOutline(_elements[i].go, _elements[i].color, _elements[i].outlineMode, 10, _elements[i].includeChilds);
									}
								}
							}
						}
						else
						{
							// Here we should also check the distance between the game object created the blink and the game object parsed
							// so we only blink the object if the distance is close enough.
							if (CheckDistance(_elements[i].go.transform))
							{
								// The same distance rule applies to plain objects, using the
								// object's own transform.
								NotifyManager.highlight.OnOutline(_elements[i].go, _elements[i].color, _elements[i].outlineMode, 10, _elements[i].includeChilds);
							}
						}
					}
				}

				#endregion

				// Set the rate at which all the objects should blink.
				state = !state;
				_nextBlinkEvent = Time.time + blinkRate;
			}
		}

		/// <summary>
		/// Returns null when neither device has the target in its activeTargets; the left device
		/// wins if both hold it.
		/// </summary>
		private IUserDevice InteractiveTargetContainingDevice(ITargetInteractive target, IUserDevice left, IUserDevice right)
		{
			IUserDevice device = null;
			if (left != null && left.activeTargets.Contains(target))
			{
				device = left;
			}
			else if (right != null && right.activeTargets.Contains(target))
			{
				device = right;
			}

			return device;
		}

		private bool CheckDistance(Transform transformToCheck)
		{
			// If no reference transform is set, the check always passes and every element can
			// blink.
			return distanceCheckTransform.IsComponentDestroyed() || Vector3.Distance(transformToCheck.position, distanceCheckTransform.position) > blinkMinimalDistance;
		}

		/// <summary>
		/// Turns off the blinking saved in the system.
		/// </summary>
		public void StopBlink()
		{
			// Deactivating here lets the next Blink call with elements present restart through
			// Start.
			active = false;
			_timeLimitReached = false;
			_nextBlinkEvent = Mathf.Infinity;
			_startTime = Mathf.Infinity;

			IUserDevice left = NotifyManager.instance.activeUser.GetDevice(Side.Left);
			IUserDevice right = NotifyManager.instance.activeUser.GetDevice(Side.Right);

			IUser collab = NotifyManager.instance.collaborativeUser;
			IUserDevice collabLeft = null;
			IUserDevice collabRight = null;

			if (!collab.IsDestroyed())
			{
				collabLeft = collab.GetDevice(Side.Left);
				collabRight = collab.GetDevice(Side.Right);
			}

			// Entries are not pruned here, unlike in Blink; a held object keeps its highlight
			// after the stop.
			for (int i = 0; i < _elements.Count; i++)
			{
				// Color proxy stuff
				if (!_elements[i].interactiveTarget.IsDestroyed())
				{
					// Check if a user is interacting with it (other than the on who created this blink)
					IUserDevice deviceInteracting = InteractiveTargetContainingDevice(_elements[i].interactiveTarget, left, right);
					if (deviceInteracting.IsDestroyed())
					{
						if (!collab.IsDestroyed())
						{
							deviceInteracting = InteractiveTargetContainingDevice(_elements[i].interactiveTarget, collabLeft, collabRight);
						}

						if (deviceInteracting.IsDestroyed())
						{
							// Turn off highlight of that object
							NotifyManager.highlight.Off(_elements[i].go);
						}
					}
				}
				else
				{
					NotifyManager.highlight.Off(_elements[i].go);
				}
			}
		}

#region Validation

		public struct ValidationData
		{
			public GameObject gameObject;
			public Color color;
			public OutlineMode outlineMode;
			public bool includeChilds;

			public ValidationData(GameObject gameObject, Highlight.Color color = Highlight.Color.Cyan, bool includeChilds = true, OutlineMode outlineMode = OutlineMode.OutlineAll)
			{
				this.gameObject = gameObject;
				this.color = Highlighter.HighlightColorToColor(color);
				this.includeChilds = includeChilds;
				this.outlineMode = outlineMode;
			}
		}

		/// <summary>
		/// Function that validates than blink each selected object. Don't loss progress on already sinalized object
		/// </summary>
		/// <param name="objects"> Objects to blink.</param>
		/// <param name="color"> Color to Blink. </param>
		/// <param name="includeChilds">Highlight all the child of current object</param>
		/// <param name="outlineMode">The config of de outlineing mode</param>
		public void ValidateElements(List<GameObject> objects, Highlight.Color color = Highlight.Color.Cyan, bool includeChilds = true, OutlineMode outlineMode = OutlineMode.OutlineAll)
		{
			// Remove all gameobjects that are not in the list.
			for (int i = _elements.Count - 1; i > -1; i--)
			{
				bool exists = false;
				if (!_elements[i].go.IsComponentDestroyed())
				{
					for (int o = 0; o < objects.Count; o++)
					{
						//This is to avoid repetitions
						if (_elements[i].go == objects[o])
						{
							exists = true;
						}
					}
				}

				// Destroyed entries never match, so they are removed here as well.
				if (!exists)
				{
					_elements[i].StopBlink();
					_elements.RemoveAt(i);
				}
			}

			// Add all gameobjects that do exist.
			for (int i = 0; i < objects.Count; i++)
			{
				bool exists = false;
				for (int e = 0; e < _elements.Count; e++)
				{
					// Null or destroyed inputs are skipped, and an input that appears twice is
					// added only once because the first copy is already in the list.
					if (!objects[i].IsComponentDestroyed() && _elements[e].go == objects[i])
					{
						//This is to avoid repetitions
						exists = true;
						// We found a match so stop looking.
						break;
					}
				}

				if (!exists && !objects[i].IsComponentDestroyed())
				{
					_elements.Add(new ColorTuple(objects[i], color, includeChilds, outlineMode));
				}
			}
		}

		public void ValidateElements(IReadOnlyList<IGameObject> objects, Highlight.Color color = Highlight.Color.Cyan, bool includeChilds = true, OutlineMode outlineMode = OutlineMode.OutlineAll)
		{
			// Remove all gameobjects that are not in the list.
			for (int i = _elements.Count - 1; i > -1; i--)
			{
				bool exists = false;
				if (!_elements[i].go.IsComponentDestroyed())
				{
					for (int o = 0; o < objects.Count; o++)
					{
						//This is to avoid repetitions
						if (!objects[o].IsDestroyed() && _elements[i].go == objects[o].gameObject)
						{
							exists = true;
							break;
						}
					}
				}

				if (!exists)
				{
					_elements[i].StopBlink();
					_elements.RemoveAt(i);
				}
			}

			// Add all gameobjects that do exist.
			for (int i = 0; i < objects.Count; i++)
			{
				// Destroyed inputs are skipped, as in the GameObject list version.
				if (objects[i].IsDestroyed())
					continue;

				bool exists = false;
				for (int e = 0; e < _elements.Count; e++)
				{
					if (_elements[e].go == objects[i].gameObject)
					{
						//This is to avoid repetitions
						exists = true;
						// We found a match so stop looking.
						break;
					}
				}

				if (!exists)
				{
					_elements.Add(new ColorTuple(objects[i].gameObject, color, includeChilds, outlineMode));
				}
			}
		}

		/// <summary>
		/// The same reconciliation, but each entry brings its own colour, outline mode and child
		/// flag. Settings on an entry that already exists are not updated.
		/// </summary>
		public void ValidateElements(List<ValidationData> objects)
		{
			// Remove all gameobjects that are not in the list.
			for (int i = _elements.Count - 1; i > -1; i--)
			{
				bool exists = false;
				if (!_elements[i].go.IsComponentDestroyed())
				{
					for (int o = 0; o < objects.Count; o++)
					{
						//This is to avoid repetitions
						if (!objects[o].gameObject.IsComponentDestroyed() && _elements[i].go == objects[o].gameObject)
						{
							exists = true;
							break;
						}
					}
				}

				if (!exists)
				{
					_elements[i].StopBlink();
					_elements.RemoveAt(i);
				}
			}

			// Add all gameobjects that do exist.
			for (int i = 0; i < objects.Count; i++)
			{
				bool exists = false;
				for (int e = 0; e < _elements.Count; e++)
				{
					if (_elements[e].go == objects[i].gameObject)
					{
						//This is to avoid repetitions
						exists = true;
						// We found a match so stop looking.
						break;
					}
				}

				if (!exists && !objects[i].gameObject.IsComponentDestroyed())
				{
					_elements.Add(new ColorTuple(objects[i].gameObject, objects[i].color, objects[i].includeChilds, objects[i].outlineMode));
				}
			}
		}

#endregion

		/// <summary>
		/// Adds an element to blink.
		/// </summary>
		/// <param name="go">The game object that will blink.</param>
		/// <param name="color">The color corresponding to wich blink will produce.</param>
		/// <param name="includeChilds">Highlight all the child of current object</param>
		/// <param name="outlineMode">The config of de outlineing mode</param>
		public void AddElement(GameObject go, Highlight.Color color = Highlight.Color.Cyan, bool includeChilds = true, OutlineMode outlineMode = OutlineMode.OutlineAll)
		{
			// Check for duplicates.
			if (go != null && _elements != null && !Contains(go))
			{
				_elements.Add(new ColorTuple(go, color, includeChilds, outlineMode));
			}
		}

		public void AddElement(GameObject go, Color color, bool includeChilds = true, OutlineMode outlineMode = OutlineMode.OutlineAll)
		{
			// Check for duplicates.
			if (go != null && _elements != null && !Contains(go))
			{
				_elements.Add(new ColorTuple(go, color, includeChilds, outlineMode));
			}
		}

		/// <summary>
		/// Checks if the object is currently blinking
		/// </summary>
		/// <param name="go">GameObject to check</param>
		/// <returns></returns>
		public bool Contains(GameObject go)
		{
			bool contains = false;

			for (int i = 0; i < _elements.Count; i++)
			{
				// Check for duplicates.
				if (_elements[i].Equals(go))
				{
					contains = true;
					break;
				}
			}

			return contains;
		}

		/// <summary>
		/// Removes an element from storrage, stop bliking that object and removes it.
		/// </summary>
		/// <param name="go">The gameobject that will remove.</param>
		public void RemoveElement(GameObject go)
		{
			for (int i = 0; i < _elements.Count; i++)
			{
				if (_elements[i].go == go)
				{
					_elements[i].StopBlink();
					_elements.RemoveAt(i);
					// Only the first match is removed, which is enough because entries are unique.
					break;
				}
			}
		}

		/// <summary>
		/// It Removes and stops all the blinks.
		/// </summary>
		public void Clear()
		{
			for (int i = 0; i < _elements.Count; i++)
			{
				// Highlights are switched off before the list is cleared, otherwise the outlines
				// would stay on the objects.
				_elements[i].StopBlink();
			}

			_elements.Clear();
			_timeLimitReached = false;
		}

		#region Load/Save

		public void LoadFromJSON(JSONNode node)
		{
			// Start is called first so the instance is active and later Blink calls are not
			// skipped; the saved timing values then replace the fresh ones. The element list
			// itself is not restored.
			Start();
			// Saved timestamps are offsets from Time.time at the save, so they line up in a session
			// whose clock restarted.
			_startTime = Time.time + node["_startTime"].AsFloat;
			state = node["state"].AsBool;
			_nextBlinkEvent = Time.time + node["_nextBlinkEvent"].AsFloat;
			blinkMinimalDistance = node["blinkMinimalDistance"].AsFloat;
			blinkRate = node["blinkRate"].AsFloat;
			maxBlinkTime = node["maxBlinkTime"].AsFloat;
			Blink();
		}

		/// <summary>
		/// Returns null while inactive, so a stopped blink is not saved.
		/// </summary>
		public JSONNode SaveToJSON()
		{
			JSONNode node = null;

			if (active)
			{
				node = new JSONClass();
				node["_startTime"].AsFloat = _startTime - Time.time;
				node["state"].AsBool = state;
				node["_nextBlinkEvent"].AsFloat = _nextBlinkEvent - Time.time;
				node["blinkMinimalDistance"].AsFloat = blinkMinimalDistance;
				node["blinkRate"].AsFloat = blinkRate;
				node["maxBlinkTime"].AsFloat = maxBlinkTime;
			}

			return node;
		}

		#endregion

		/// <summary>
		/// Equality and hashing use only the game object, so two tuples with different colours
		/// count as the same entry.
		/// </summary>
		class ColorTuple : IEquatable<ColorTuple>, IEquatable<GameObject>
		{
			public ITargetInteractive interactiveTarget { get; private set; }
			public Color color;
			public OutlineMode outlineMode;
			public GameObject go;
			public bool includeChilds;

			public ColorTuple(GameObject go, Highlight.Color color, bool includeChilds, OutlineMode outlineMode)
			{
				Color realColor = Highlighter.HighlightColorToColor(color);
				Ctor_Internal(go, realColor, includeChilds, outlineMode);
			}

			public ColorTuple(GameObject go, Color color, bool includeChilds, OutlineMode outlineMode)
			{
				Ctor_Internal(go, color, includeChilds, outlineMode);
			}

			void Ctor_Internal(GameObject go, Color color, bool includeChilds, OutlineMode outlineMode){
				this.go = go;
				interactiveTarget = go.GetComponent<ITargetInteractive>();

				if (interactiveTarget.IsDestroyed())
				{
					// Falls back to a parent so that child meshes of a grabbable object still
					// count as held when the parent is grabbed.
					interactiveTarget = go.GetComponentInParent<ITargetInteractive>();
				}

				this.color = color;
				this.includeChilds = includeChilds;
				this.outlineMode = outlineMode;
			}

			/// <summary>
			/// Destroy all the highlights objects.
			/// </summary>
			public void StopBlink()
			{
				NotifyManager.highlight.Off(go);
			}

			public override bool Equals(object obj)
			{
				if (obj == null) return false;
				if (ReferenceEquals(obj, this)) return true;
				if (obj is ColorTuple) return go == (obj as ColorTuple).go;
				return obj is GameObject && go == (obj as GameObject);
			}

			public bool Equals(ColorTuple ct)
			{
				return go == ct.go;
			}

			public bool Equals(GameObject go)
			{
				return this.go == go;
			}

			public override int GetHashCode()
			{
				return go.GetHashCode();
			}
		}
	}
}
