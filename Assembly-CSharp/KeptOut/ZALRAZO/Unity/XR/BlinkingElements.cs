/*
 * Keeps a set of GameObjects and toggles an outline highlight on them through
 * NotifyManager.highlight, one toggle each time Blink is called after its next scheduled time.
 * Callers add entries with AddElement or replace the whole set with a ValidateElements overload,
 * then call Blink repeatedly, for example once per frame, because the class has no update loop of
 * its own. Each toggle drops destroyed entries and skips elements whose interactive target is in
 * the active targets of a device of the active or collaborative user. Elements are only turned on
 * when they are beyond blinkMinimalDistance from distanceCheckTransform. StopBlink, Clear and an
 * optional time limit stop the blinking, and SaveToJSON and LoadFromJSON carry the timing state
 * but not the element list.
 */
using ZALRAZO.Unity.XR.Highlight;
using System.Collections.Generic;
using UnityEngine;
using ZALRAZO.Utils.JSON;
using Color = UnityEngine.Color;

namespace ZALRAZO.Unity.XR
{
    public class BlinkingElements
    {
        /// <summary>
        /// Input record for the ValidateElements overload that takes per-object settings; the
        /// highlight color enum is converted to an outline Color once, in the constructor, so the
        /// stored color field is already final.
        /// </summary>
        public struct ValidationData
        {
            public UnityEngine.GameObject gameObject;
            public UnityEngine.Color color;
            public Outline.Mode outlineMode;
            public bool includeChilds;

            public ValidationData(UnityEngine.GameObject gameObject, Highlight.Color color = Highlight.Color.White, bool includeChilds = true, Outline.Mode outlineMode = Outline.Mode.OutlineAll)
            {
                this.gameObject = gameObject;
                this.color = Highlighter.HighlightColorToOutlineColor(color);
                this.includeChilds = includeChilds;
                this.outlineMode = outlineMode;
            }
        }

        /// <summary>
        /// One blinking entry: the target GameObject, its outline settings and the interactive
        /// target used for the device check. Equality and hash code depend on the GameObject alone,
        /// so two entries with different colors for the same object count as equal, and an entry
        /// also compares equal to its bare GameObject, which Contains relies on.
        /// </summary>
        private class ColorTuple : System.IEquatable<ColorTuple>, System.IEquatable<GameObject>
        {
            public Color color;
            public Outline.Mode outlineMode;
            public GameObject go;
            public ITargetInteractive interactiveTarget { get; private set; }
            public bool includeChilds;

            /// <summary>
            /// Overload for enum colors; it converts the color first, then does the same setup as
            /// the Color overload.
            /// </summary>
            public ColorTuple(GameObject go, Highlight.Color color, bool includeChilds, Outline.Mode outlineMode)
            {
                Color outlineColor = Highlighter.HighlightColorToOutlineColor(color);
                Ctor_Internal(go, outlineColor, includeChilds, outlineMode);
            }
            public ColorTuple(GameObject go, Color color, bool includeChilds, Outline.Mode outlineMode)
            {
                Ctor_Internal(go, color, includeChilds, outlineMode);
            }

            /// <summary>
            /// Looks up the interactive target on the object first and, when IsDestroyed reports
            /// none there, in its parents; the result can still be absent, and Blink then
            /// highlights the object without any device check.
            /// </summary>
            private void Ctor_Internal(GameObject go, Color color, bool includeChilds, Outline.Mode outlineMode)
            {
                this.go = go;
                interactiveTarget = go.GetComponent<ITargetInteractive>();
                if (interactiveTarget.IsDestroyed())
                {
                    interactiveTarget = go.GetComponentInParent<ITargetInteractive>();
                }
                this.color = color;
                this.includeChilds = includeChilds;
                this.outlineMode = outlineMode;
            }
            /// <summary>
            /// Switches the highlight off but leaves the entry in the list; callers remove it
            /// themselves.
            /// </summary>
            public void StopBlink()
            {
                NotifyManager.highlight.Off(go);
            }

            /// <summary>
            /// Matches by GameObject whether it is given another entry or a GameObject; any other
            /// type is unequal.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }
                if (obj == this)
                {
                    return true;
                }
                if (obj is ColorTuple)
                {
                    return (go == (obj as ColorTuple).go);
                }
                if (obj is GameObject)
                {
                    return (go == (obj as GameObject));
                }
                return false;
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

        /// <summary>
        /// Current entries; Blink removes null or destroyed ones as it meets them and iterates
        /// backwards so that removals don't shift indices it has yet to visit.
        /// </summary>
        private List<ColorTuple> _elements;
        /// <summary>
        /// False after StopBlink; Blink uses it together with _timeLimitReached to decide whether
        /// to restart.
        /// </summary>
        public bool active { get; private set; }
        public Transform distanceCheckTransform; //if checkDistance then the method will check if this transform exists or not
        /// <summary>
        /// Time.time at the last Start; set to positive infinity by StopBlink so the time-limit
        /// check in Blink cannot fire while stopped.
        /// </summary>
        private float _startTime;

        public int elementsCount
        {
            get { return _elements.Count; }
        }

        /// <summary>
        /// True while the last toggle turned highlights on; the next due Blink turns them off, and
        /// the reverse.
        /// </summary>
        public bool state{ get; private set; }
        /// <summary>
        /// Seconds between toggles, so a full on-off cycle takes twice this: 0.5 gives one second
        /// per cycle.
        /// </summary>
        public float blinkRate = 0.5f;

        public float maxBlinkTime = -1f; // When negative, it will not be used
        /// <summary>
        /// Elements that are this close to distanceCheckTransform or closer are not turned on.
        /// </summary>
        public float blinkMinimalDistance = 2f;

        /// <summary>
        /// Time.time at or after which Blink next toggles; 0 makes the next call fire at once, and
        /// positive infinity blocks toggling.
        /// </summary>
        private float _nextBlinkEvent = float.PositiveInfinity;
        /// <summary>
        /// Set when maxBlinkTime has elapsed; it keeps Blink from restarting on its own until
        /// StopBlink or Clear resets it.
        /// </summary>
        private bool _timeLimitReached;

        /// <summary>
        /// Starts immediately, so the constructor itself runs a first Blink, which reads the active
        /// user from NotifyManager.instance.
        /// </summary>
        public BlinkingElements(float blinkRate = 0.5f, float maxBlinkTime = -1)
        {
            _elements = new List<ColorTuple>();
            active = true;
            this.blinkRate = blinkRate;
            this.maxBlinkTime = maxBlinkTime;
            Start();
        }

        /// <summary>
        /// Takes the blink rate and the time limit from GlobalXRSettings.
        /// </summary>
        public BlinkingElements() : this(GlobalXRSettings.blinkFrequency, GlobalXRSettings.blinkMaxTime)
        {}

        /// <summary>
        /// Resets the timing and makes the next toggle a turn-on: with state false and
        /// _nextBlinkEvent at 0, the Blink call below lights the elements right away.
        /// </summary>
        public void Start()
        {
            active = true;
            _startTime = Time.time;
            state = false;
            _nextBlinkEvent = 0;
            Blink();
        }

        public void Blink()
        {
            // Blinking restarts by itself once elements exist after an explicit StopBlink or a
            // Clear, which also resets the time limit. It stays stopped once the time limit has
            // elapsed.
            if (!active && !_timeLimitReached && _elements.Count > 0)
            {
                Start();
            }

            // The limit applies whenever maxBlinkTime is above -1; with maxBlinkTime 10 and
            // _startTime 5, the first call at Time.time 15 or later switches everything off and
            // marks the limit as reached.
            if (maxBlinkTime > -1 && Time.time >= _startTime + maxBlinkTime)
            {
                StopBlink();
                _timeLimitReached = true;
                return;
            }

            if (Time.time >= _nextBlinkEvent)
            {
                // The user's device lookups happen once per toggle, before either branch runs.
                IUser activeUser = NotifyManager.instance.activeUser;
                IUserDevice activeUserDeviceLeft = activeUser.GetDevice(Side.Left);
                IUserDevice activeUserDeviceRight = activeUser.GetDevice(Side.Right);

                // Turn-off pass: objects without an interactive target are switched off directly;
                // the rest are switched off only when no device of the active or collaborative
                // user holds their target, so held elements keep their current highlight.
                if (state)
                {
                    //Turn off
                    for (int i = _elements.Count - 1; i >= 0; --i)
                    {
                        if (_elements[i] == null || _elements[i].go.IsComponentDestroyed())
                        {
                            _elements.RemoveAt(i);
                            continue;
                        }

                        if (_elements[i].interactiveTarget.IsDestroyed())
                        {
                            NotifyManager.highlight.Off(_elements[i].go);
                            continue;
                        }

                        // InteractiveTargetContainingDevice returns null when neither hand lists
                        // the target; the fallback below then tries the collaborative user.
                        IUserDevice device = InteractiveTargetContainingDevice(_elements[i].interactiveTarget, activeUserDeviceLeft, activeUserDeviceRight);
                        if (device.IsDestroyed())
                        {
                            IUser anotherUser = NotifyManager.instance.collaborativeUser;
                            if (!anotherUser.IsDestroyed()) //if it IS NOT destroyed
                            {
                                // The collaborative user's devices are kept apart, so later
                                // elements are still checked against the active user's devices.
                                IUserDevice otherUserDeviceLeft = anotherUser.GetDevice(Side.Left);
                                IUserDevice otherUserDeviceRight = anotherUser.GetDevice(Side.Right);
                                device = InteractiveTargetContainingDevice(_elements[i].interactiveTarget, otherUserDeviceLeft, otherUserDeviceRight);
                            }
                            if (device.IsDestroyed()) //if we havent found anything
                            {
                                NotifyManager.highlight.Off(_elements[i].go);
                            }
                        }
                    }
                    //for each element
                }
                else
                {
                    //Turn on
                    for (int i = _elements.Count - 1; i >= 0; --i)
                    {
                        if (_elements[i] == null || _elements[i].go.IsComponentDestroyed())
                        {
                            _elements.RemoveAt(i);
                            continue;
                        }
                        if (_elements[i].interactiveTarget.IsDestroyed()) // in case the game object doesnt have its IInteractiveTarget, we ignore the device check
                        {
                            // Without a target, only the distance test decides: with
                            // blinkMinimalDistance 2, an object 3 units from
                            // distanceCheckTransform is lit and one 1.5 units away is not, and a
                            // destroyed distanceCheckTransform lets it light at any distance.
                            if (CheckDistance(_elements[i].go.transform))
                            {
                                NotifyManager.highlight.OnOutline(_elements[i].go, _elements[i].color, _elements[i].outlineMode, includeChilds: _elements[i].includeChilds);
                            }
                        }
                        else
                        {
                            // Distance is measured from the interactive target's transform, which
                            // can be a parent of the highlighted object.
                            if (CheckDistance(_elements[i].interactiveTarget.transform))
                            {
                                IUserDevice device = InteractiveTargetContainingDevice(_elements[i].interactiveTarget, activeUserDeviceLeft, activeUserDeviceRight);
                                if (device.IsDestroyed())
                                {
                                    IUser anotherUser = NotifyManager.instance.collaborativeUser;
                                    if (!anotherUser.IsDestroyed()) //if it IS NOT destroyed
                                    {
                                        IUserDevice otherUserDeviceLeft = anotherUser.GetDevice(Side.Left);
                                        IUserDevice otherUserDeviceRight = anotherUser.GetDevice(Side.Right);
                                        device = InteractiveTargetContainingDevice(_elements[i].interactiveTarget, otherUserDeviceLeft, otherUserDeviceRight);
                                    }
                                    if (device.IsDestroyed()) //if we havent found anything
                                    {
                                        // Lit only when no device of either user holds the target,
                                        // mirroring the turn-off pass.
                                        NotifyManager.highlight.OnOutline(_elements[i].go, _elements[i].color, _elements[i].outlineMode, includeChilds: _elements[i].includeChilds);
                                    }
                                }
                            }
                        }
                    }
                }

                // The state flips and the next toggle is scheduled even when the list is empty, so
                // an element added later waits for the next due call.
                state = !state;
                _nextBlinkEvent = Time.time + blinkRate;
            }
        }
        /// <summary>
        /// Checks left before right and returns the first device whose active targets contain the
        /// target, or null when neither does or both devices are null.
        /// </summary>
        private IUserDevice InteractiveTargetContainingDevice(ITargetInteractive target, IUserDevice left, IUserDevice right)
        {
            IUserDevice returnValue = null;
            if (left != null && left.activeTargets.Contains(target))
            {
                returnValue = left;
            }
            else if (right != null && right.activeTargets.Contains(target))
            {
                returnValue = right;
            }
            return returnValue;
        }
        /// <summary>
        /// True means far enough to highlight: either there is no reference transform to measure
        /// from, or the transform is strictly more than blinkMinimalDistance away.
        /// </summary>
        private bool CheckDistance(Transform transformToCheck)
        {
            return distanceCheckTransform.IsComponentDestroyed() || Vector3.Distance(transformToCheck.position, distanceCheckTransform.position) > blinkMinimalDistance;
        }

        /// <summary>
        /// Switches every element off but keeps them listed; the infinite _nextBlinkEvent and
        /// _startTime block toggling and the time limit until Start runs again.
        /// </summary>
        public void StopBlink()
        {
            active = false;
            // Cleared here so that the Blink call which reaches the limit can set it afterwards; a
            // StopBlink from a caller therefore allows the automatic restart again.
            _timeLimitReached = false;
            _nextBlinkEvent = float.PositiveInfinity;
            _startTime = float.PositiveInfinity;
            for (int i = 0; i < _elements.Count; ++i)
            {
                NotifyManager.highlight.Off(_elements[i].go);
            }
        }

        /// <summary>
        /// Makes the list match objects: entries that are missing from it or whose GameObject is
        /// destroyed are switched off and dropped, then missing live objects are added with the
        /// given settings. Entries already present keep their original color, mode and child flag,
        /// and a GameObject listed twice is added once, because the second check finds the first
        /// addition.
        /// </summary>
        public void ValidateElements(List<GameObject> objects, Highlight.Color color = Highlight.Color.White, bool includeChilds = true, Outline.Mode outlineMode = Outline.Mode.OutlineAll)
        {
            //first remove existing elements that are not in the received list
            for (int i = _elements.Count - 1; i >= 0; i--)
            {
                //search trhough the list
                bool found = false;
                // A destroyed entry never counts as found, so it is removed even if it is still
                // listed.
                if (!_elements[i].go.IsComponentDestroyed())
                {
                    for (int j = 0; j < objects.Count; ++j)
                    {
                        if (_elements[i].go == objects[j])
                        {
                            found = true;
                            break; //stop loop
                        }
                    }
                }
                if (!found)
                {
                    _elements[i].StopBlink();
                    _elements.RemoveAt(i);
                }
            }

            //for each object look if its in the current list of blinking elements and add it if its not
            for (int i = 0; i < objects.Count; i++)
            {
                bool found = false;
                for (int j = 0; j < _elements.Count; j++)
                {
                    if (objects[i].IsComponentDestroyed() == false && _elements[j].go == objects[i])
                    {
                        found = true;
                        break; //stop loop
                    }
                }
                if (!found && objects[i].IsComponentDestroyed() == false)
                {
                    _elements.Add(new ColorTuple(objects[i], color, includeChilds, outlineMode));
                }
            }
        }

        /// <summary>
        /// Same synchronization for IGameObject wrappers; destroyed wrappers are ignored in both
        /// passes, so an entry whose only match is a destroyed wrapper is removed.
        /// </summary>
        public void ValidateElements(IReadOnlyList<IGameObject> objects, Highlight.Color color = Highlight.Color.White, bool includeChilds = true, Outline.Mode outlineMode = Outline.Mode.OutlineAll)
        {
            //first remove existing elements that are not in the received list
            for (int i = _elements.Count - 1; i >= 0; i--)
            {
                //search trhough the list
                bool found = false;
                if (!_elements[i].go.IsComponentDestroyed())
                {
                    for (int j = 0; j < objects.Count; ++j)
                    {
                        if (objects[j].IsDestroyed())
                            continue;
                        if (_elements[i].go == objects[j].gameObject)
                        {
                            found = true;
                            break; //stop loop
                        }
                    }
                }
                if (!found)
                {
                    _elements[i].StopBlink();
                    _elements.RemoveAt(i);
                }
            }

            //for each object look if its in the current list of blinking elements and add it if its not
            for (int i = 0; i < objects.Count; i++)
            {
                bool found = false;
                for (int j = 0; j < _elements.Count; j++)
                {
                    if (!objects[i].IsDestroyed() && _elements[j].go == objects[i].gameObject)
                    {
                        found = true;
                        break; //stop loop
                    }
                }
                // Like the other overloads, the add step here skips destroyed entries.
                if (!found && !objects[i].IsDestroyed())
                {
                    _elements.Add(new ColorTuple(objects[i].gameObject, color, includeChilds, outlineMode));
                }
            }
        }

        /// <summary>
        /// Per-object variant: each new entry takes its own color, mode and child flag from its
        /// ValidationData, and, as in the other overloads, existing entries are not updated.
        /// </summary>
        public void ValidateElements(List<ValidationData> objects)
        {
            //first remove existing elements that are not in the received list
            for (int i = _elements.Count - 1; i >= 0; i--)
            {
                //search trhough the list
                bool found = false;
                if (!_elements[i].go.IsComponentDestroyed())
                {
                    for (int j = 0; j < objects.Count; ++j)
                    {
                        if (objects[j].gameObject.IsComponentDestroyed())
                            continue;
                        if (_elements[i].go == objects[j].gameObject)
                        {
                            found = true;
                            break; //stop loop
                        }
                    }
                }
                if (!found)
                {
                    _elements[i].StopBlink();
                    _elements.RemoveAt(i);
                }
            }

            //for each object look if its in the current list of blinking elements and add it if its not
            for (int i = 0; i < objects.Count; i++)
            {
                bool found = false;
                for (int j = 0; j < _elements.Count; j++)
                {
                    if (_elements[j].go == objects[i].gameObject)
                    {
                        found = true;
                        break; //stop loop
                    }
                }
                if (!found && !objects[i].gameObject.IsComponentDestroyed())
                {
                    _elements.Add(new ColorTuple(objects[i].gameObject, objects[i].color, objects[i].includeChilds, objects[i].outlineMode));
                }
            }
        }

        /// <summary>
        /// Ignores null and GameObjects already listed, so a second call with another color leaves
        /// the first entry's settings in place; the new entry is only lit at the next due turn-on
        /// in Blink.
        /// </summary>
        public void AddElement(GameObject go, Highlight.Color color = Highlight.Color.White, bool includeChilds = true, Outline.Mode outlineMode = Outline.Mode.OutlineAll)
        {
            if (go != null && _elements != null && !Contains(go))
            {
                _elements.Add(new ColorTuple(go, color, includeChilds, outlineMode));
            }
        }
        /// <summary>
        /// Same as above, but with a ready outline Color, so no enum conversion takes place.
        /// </summary>
        public void AddElement(GameObject go, Color color, bool includeChilds = true, Outline.Mode outlineMode = Outline.Mode.OutlineAll)
        {
            if (go != null && _elements != null && !Contains(go))
            {
                _elements.Add(new ColorTuple(go, color, includeChilds, outlineMode));
            }
        }

        /// <summary>
        /// Uses ColorTuple.Equals(GameObject), so only object identity counts, not color or mode.
        /// </summary>
        public bool Contains(GameObject go)
        {
            bool found = false;
            for (int i = 0; i < _elements.Count; ++i)
            {
                if (_elements[i].Equals(go))
                {
                    found = true;
                    break;
                }
            }
            return found;
        }

        /// <summary>
        /// Stops at the first match; AddElement and ValidateElements don't add a second entry for
        /// an object already listed, so that entry is the only one.
        /// </summary>
        public void RemoveElement(GameObject go)
        {
            //stop the blink on this game object
            for (int i = 0; i < _elements.Count; ++i)
            {
                if (_elements[i].go == go)
                {
                    _elements[i].StopBlink();
                    _elements.RemoveAt(i);
                    break;
                }
            }
        }

        /// <summary>
        /// Switches off and drops every entry; active is left unchanged.
        /// </summary>
        public void Clear()
        {
            //stop the blink on each game object
            for (int i = 0; i < _elements.Count; ++i)
            {
                _elements[i].StopBlink();
            }
            _elements.Clear();
            _timeLimitReached = false;
        }

        /// <summary>
        /// Restores timing into this instance: Start first resets and activates it, then the saved
        /// values overwrite what Start set, and a closing Blink applies them with the loaded rate
        /// and limit.
        /// </summary>
        public void LoadFromJSON(ZALRAZO.Utils.JSON.JSONNode node)
        {
            Start();
            // Saved timestamps are offsets from Time.time at the save, so they line up in a session
            // whose clock restarted.
            this._startTime = Time.time + node["_startTime"].AsFloat;
            // Read after Start's own Blink has toggled the state, so the saved phase takes effect.
            this.state = node["state"].AsBool;
            this._nextBlinkEvent = Time.time + node["_nextBlinkEvent"].AsFloat;
            this.blinkMinimalDistance = node["blinkMinimalDistance"].AsFloat;
            this.blinkRate = node["blinkRate"].AsFloat;
            this.maxBlinkTime = node["maxBlinkTime"].AsFloat;
            Blink();
        }

        /// <summary>
        /// Returns null for a stopped instance; otherwise a node holding time offsets and settings
        /// only, without the element list.
        /// </summary>
        public JSONNode SaveToJSON()
        {
            JSONNode node = null;
            if(this.active == true) {
                node = new JSONClass();
                // Stored relative to now: saved at Time.time 100 with _nextBlinkEvent 100.3, this
                // writes 0.3, and a load at Time.time 2 restores 2.3.
                node["_startTime"].AsFloat = this._startTime - Time.time;
                node["state"].AsBool = this.state;
                node["_nextBlinkEvent"].AsFloat = this._nextBlinkEvent - Time.time;
                node["blinkMinimalDistance"].AsFloat = this.blinkMinimalDistance;
                node["blinkRate"].AsFloat = this.blinkRate;
                node["maxBlinkTime"].AsFloat = maxBlinkTime;
            }
            return node;
        }


    }
}
