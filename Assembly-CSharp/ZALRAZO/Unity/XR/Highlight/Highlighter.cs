/*
 * Outlines game objects by driving their Outline components and records each request on a stack of
 * HighlightState entries. On and OnOutline push a new entry for an object after turning off the
 * outline of that object's latest earlier entry. Off removes only the latest entry, and GetColor
 * reads the latest entry. Blinks run as coroutines keyed by an increasing id in a sorted list, and
 * they never touch the stack. Init must finish before Off is called, because it creates the
 * reusable state that Off fills in. Init also loads the per-guid outline data from a binary file.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;


using ZALRAZO.Core;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.Serialization;
using ZALRAZO.Core.Utils;
using ZALRAZO.Core.Utils.IO;
using ZALRAZO.Core.Utils.Log;

using UnityEngine;

using Debug = UnityEngine.Debug;
using ILogger = ZALRAZO.Core.Utils.Log.ILogger;

namespace ZALRAZO.Unity.XR.Highlight
{
    using Types = ZALRAZO.Unity.XR.Highlight;
    public class Highlighter : MonoBehaviour
    {
        #region Private member
        /// <summary>
        /// Can hold several entries for the same object. Lookups scan from the end, so the most
        /// recently added entry for an object wins.
        /// </summary>
        readonly List<HighlightState> _highlightStack = new List<HighlightState>();
        /// <summary>
        /// Maps each blink id to its record. A key being present is what keeps its blink coroutine
        /// running: removing it is how a blink is stopped.
        /// </summary>
        readonly SortedList<int, BlinkRecord> _blinkList = new SortedList<int, BlinkRecord>();
        /// <summary>
        /// Fully transparent black, returned by GetColor for objects with no entry on the stack.
        /// </summary>
        UnityEngine.Color _noColor = new UnityEngine.Color(0, 0, 0, 0);
        /// <summary>
        /// Reused by every Off call instead of allocating a new state. It stays null until Init
        /// runs, so calling Off earlier throws.
        /// </summary>
        HighlightState _offHighlightStateCached = null;
        /// <summary>
        /// Filled lazily by the logger property.
        /// </summary>
        static ILogger _logger = null;
        #endregion

        #region Private class
        private class HighlightState
        {
            public GameObject go;
            public UnityEngine.Color color;
            public OutlineMode outlineMode;

            public bool includeChildren = true;
            public bool animated = true;

            public HighlightState()
            {
                color = UnityEngine.Color.clear;
            }

            /// <summary>
            /// With a null state, only go is assigned and the other fields keep their defaults from
            /// the parameterless constructor and the field initializers.
            /// </summary>
            public HighlightState(GameObject go, HighlightState state = null) : this()
            {
                Update(go, state);
            }

            public HighlightState(GameObject go, UnityEngine.Color color, bool includeChildren = true, bool animated = true, OutlineMode outlineMode = OutlineMode.OutlineAll) : this()
            {
                Update(go, color, includeChildren, animated, outlineMode);
            }

            public void Update(GameObject go, UnityEngine.Color color, bool includeChildren = true, bool animated = true, OutlineMode outlineMode = OutlineMode.OutlineAll)
            {
                this.go = go;
                this.color = color;
                this.includeChildren = includeChildren;
                this.animated = animated;
                this.outlineMode = outlineMode;
            }

            /// <summary>
            /// With a null state, only go changes and the other fields keep whatever they held
            /// before. This is enough for Off, whose outline switch-off reads only go.
            /// </summary>
            public void Update(GameObject go, HighlightState state = null)
            {
                this.go = go;
                if (state != null)
                {
                    this.color = state.color;
                    this.includeChildren = state.includeChildren;
                    this.animated = state.animated;
                    this.outlineMode = state.outlineMode;
                }
            }
        }
        class BlinkRecord
        {
            /// <summary>
            /// Static, so ids are shared by all Highlighter instances and are never reused, because
            /// the counter only ever increases.
            /// </summary>
            public static int counter;
            public Coroutine coroutine;
            public float startTime { get; }
            public event EmptyEvent OnComplete;
            /// <summary>
            /// True while the blink has its outline switched on; it flips on every toggle.
            /// </summary>
            public bool value;
            public int pass;
            public float elapsedTime
            {
                get
                {
                    return Time.timeSinceLevelLoad - startTime;
                }
            }
            /// <summary>
            /// waitTime is the number of seconds between toggles. A maxTime of zero or less means
            /// the blink runs until BlinkStop is called.
            /// </summary>
            public float waitTime = 0.5f;
            public float maxTime = 0;

            public BlinkRecord()
            {
                startTime = Time.timeSinceLevelLoad;
            }

            /// <summary>
            /// Clears the coroutine handle before notifying listeners. A throwing listener is
            /// logged so that it cannot break the ending coroutine.
            /// </summary>
            internal void FinishBlink()
            {
                coroutine = null;
                try
                {
                    OnComplete?.Invoke();
                }
                catch (System.Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
        #endregion

        #region Public member
        public Dictionary<int, OutlineData> outlineData;
        #endregion

        #region Public methods
        /// <summary>
        /// Meant to be run as a coroutine. The cached off-state is created before the file load
        /// starts, so Off works as soon as that line has run.
        /// </summary>
        public IEnumerator Init()
        {
            yield return null;
            _offHighlightStateCached = new HighlightState();

            yield return LoadAllOutlineData();
            yield return null;
        }

        /// <summary>
        /// Any enum value not listed, including ones added later, falls through to interactBlue.
        /// </summary>
        public static UnityEngine.Color HighlightColorToColor(Types.Color color)
        {
            switch (color)
            {
                case Types.Color.Clear:
                    return UnityEngine.Color.clear;
                case Types.Color.Red:
                    return UnityEngine.Color.red;
                case Types.Color.Orange:
                    return ZALRAZOColors.orange;
                case Types.Color.Yellow:
                    return UnityEngine.Color.yellow;
                case Types.Color.Green:
                    return UnityEngine.Color.green;
                case Types.Color.Blue:
                    return UnityEngine.Color.blue;
                case Types.Color.Cyan:
                    return UnityEngine.Color.cyan;
                case Types.Color.Pink:
                    return ZALRAZOColors.pink;
                case Types.Color.Purple:
                    return ZALRAZOColors.purple;
                case Types.Color.SoftRed:
                    return ZALRAZOColors.softRed;
                case Types.Color.SoftOrange:
                    return ZALRAZOColors.softOrange;
                case Types.Color.SoftYellow:
                    return ZALRAZOColors.softYellow;
                case Types.Color.SoftGreen:
                    return ZALRAZOColors.softGreen;
                case Types.Color.SoftCyan:
                    return ZALRAZOColors.softCyan;
                case Types.Color.SoftBlue:
                    return ZALRAZOColors.softBlue;
                case Types.Color.SoftPink:
                    return ZALRAZOColors.softPink;
                case Types.Color.SoftPurple:
                    return ZALRAZOColors.softPurple;
                case Types.Color.White:
                    return UnityEngine.Color.white;
                default:
                    return ZALRAZOColors.interactBlue;
            }
        }

        #region ON/OFF Highlight
        public void On(GameObject go, Types.Color color, bool includeChildren = true, bool animated = true, OutlineMode outlineMode = OutlineMode.OutlineAll)
        {
            UnityEngine.Color realColor = HighlightColorToColor(color);
            On(go, realColor, includeChildren, animated, outlineMode);
        }

        #region Outline
        /// <summary>
        /// Reuses an existing Outline. If there is none, it adds one, unless an
        /// OutlineCustomSettings on the object has noOutline set, in which case none is added. A
        /// newly added Outline is linked to those settings so that later calls can read them.
        /// </summary>
        void SwitchOn_Outline(GameObject go, UnityEngine.Color color, OutlineMode mode, float outlineWidth, bool includeChildren)
        {
            bool needInit = false;
            if (!go.TryGetComponent(out Outline ol))
            {
                go.TryGetComponent(out OutlineCustomSettings cs);
                if (cs == null || !cs.noOutline)
                {
                    ol = go.AddComponent<Outline>();
                    ol.linkedCustomSettings = cs;
                    needInit = true;
                }
            }

            if (!IGameObjectHelper.IsDestroyed(ol))
            {
                // With no settings or inactive settings, the requested values are used as given.
                // Otherwise each use* flag chooses, per property, between the request and the
                // settings. For example, if useDeviceColor is false and the settings color is
                // white, a red request still outlines in white.
                if (ol.linkedCustomSettings == null || !ol.linkedCustomSettings.active)
                {
                    ol.includeChildren = includeChildren;
                    ol.outlineColor = color;
                    ol.outlineMode = mode;
                    ol.outlineWidth = outlineWidth;
                }
                else
                {
                    ol.includeChildren = ol.linkedCustomSettings.useDeviceIncludeChildren ? includeChildren : ol.linkedCustomSettings.includeChildren;
                    ol.outlineColor = ol.linkedCustomSettings.useDeviceColor ? color : ol.linkedCustomSettings.color;
                    ol.outlineMode = ol.linkedCustomSettings.useDeviceMode ? mode : ol.linkedCustomSettings.mode;
                    ol.outlineWidth = ol.linkedCustomSettings.useDeviceWidth ? outlineWidth : ol.linkedCustomSettings.width;
                }

                if (ol.linkedCustomSettings == null || !ol.linkedCustomSettings.noOutline)
                {
                    // A freshly added component is set up through Init, while an existing one is
                    // only re-enabled. noOutline forces it inactive either way.
                    if (needInit)
                        ol.Init();
                    else
                        ol.active = true;
                }
                else
                {
                    ol.active = false;
                }
            }
        }

        /// <summary>
        /// Only deactivates the component and never removes it, so the next switch-on reuses it
        /// with needInit left false.
        /// </summary>
        void SwitchOff_Outline(GameObject go)
        {
            if (go.TryGetComponent(out Outline outline))
            {
                outline.active = false;
            }
        }

        /// <summary>
        /// Skips objects on layer 5, Unity's default UI layer, and objects carrying a Canvas. The
        /// width defaults to 10 for all callers except OnOutline.
        /// </summary>
        void InternalOn_Outline(HighlightState state, float outlineWidth = 10f)
        {
            if (state == null || state.go == null || state.go.layer == 5 || state.go.TryGetComponent(out Canvas _))
                return;

            SwitchOn_Outline(state.go, state.color, state.outlineMode, outlineWidth, state.includeChildren);
        }

        /// <summary>
        /// Unlike the switch-on path, this one checks only the layer and not for a Canvas.
        /// </summary>
        void InternalOff_Outline(HighlightState state)
        {
            // Don't highlight UI 
            if (state == null || state.go == null || state.go == null || state.go.layer == 5)
                return;

            SwitchOff_Outline(state.go);
        }
        #endregion

        /// <summary>
        /// Switching off the previous entry first, then switching on the new one, reuses the same
        /// Outline component with the new color and mode. The earlier entry stays on the stack
        /// underneath.
        /// </summary>
        public void On(GameObject go, UnityEngine.Color color, bool includeChildren = true, bool animated = true, OutlineMode outlineMode = OutlineMode.OutlineAll)
        {
            HighlightState current = _highlightStack.FindLast((HighlightState hd) => { return hd.go == go; });
            if (current != null)
                InternalOff_Outline(current);

            HighlightState state = new HighlightState(go, color, includeChildren, animated, outlineMode);
            _highlightStack.Add(state);
            InternalOn_Outline(state, 10f);
        }

        /// <summary>
        /// Same as On except that the caller sets the width. The stored state always has animated
        /// set to true.
        /// </summary>
        public void OnOutline(GameObject go, UnityEngine.Color color, OutlineMode outlineMode = OutlineMode.OutlineAll, float outlineWidth = 10f, bool includeChildren = true)
        {
            HighlightState current = _highlightStack.FindLast((HighlightState hd) => { return hd.go == go; });
            if (current != null)
                InternalOff_Outline(current);

            HighlightState state = new HighlightState(go, color, includeChildren, true, outlineMode);
            _highlightStack.Add(state);
            InternalOn_Outline(state, outlineWidth);
        }

        /// <summary>
        /// Removes only the latest entry and switches the outline off, even when earlier entries
        /// for the object remain. For example, after On red, On blue and then Off, the outline is
        /// off but GetColor returns red.
        /// </summary>
        public void Off(GameObject go)
        {
            HighlightState current = GetLastHighlightState(go);
            if (current != null)
                _highlightStack.Remove(current);

            _offHighlightStateCached.Update(go, null);
            InternalOff_Outline(_offHighlightStateCached);
        }

        /// <summary>
        /// Returns null when the object has no entry; Off then removes nothing but still switches
        /// the outline off.
        /// </summary>
        HighlightState GetLastHighlightState(GameObject go)
        {
            HighlightState last = null;
            for (int i = _highlightStack.Count - 1; 0 <= i; --i)
            {
                if (_highlightStack[i].go == go)
                {
                    last = _highlightStack[i];
                    break;
                }
            }
            return last;
        }
        #endregion

        #region Blink
        public int BlinkStart(GameObject go, Types.Color color, OutlineMode outlineMode = OutlineMode.OutlineAll, float waitTime = 0.5f, float maxTime = 0f, EmptyEvent OnComplete = null, bool includeChildren = true)
        {
            UnityEngine.Color realColor = HighlightColorToColor(color);
            return BlinkStart(go, realColor, outlineMode, waitTime, maxTime, OnComplete, includeChildren);
        }

        /// <summary>
        /// The record is added to the list before StartCoroutine, because the coroutine runs
        /// synchronously up to its first yield and exits at once if its id is missing. The blink
        /// state is never pushed on the highlight stack. The returned id is the key to pass to
        /// BlinkStop.
        /// </summary>
        public int BlinkStart(GameObject go, UnityEngine.Color color, OutlineMode outlineMode = OutlineMode.OutlineAll, float waitTime = 0.5f, float maxTime = 0f, EmptyEvent OnComplete = null, bool includeChildren = true)
        {
            BlinkRecord.counter++;
            HighlightState state = new HighlightState(go, color, includeChildren, false, outlineMode);
            BlinkRecord br = new BlinkRecord();
            _blinkList.Add(BlinkRecord.counter, br);
            br.waitTime = waitTime;
            br.maxTime = maxTime;

            br.coroutine = StartCoroutine(InternalBlink(state, BlinkRecord.counter));
            br.OnComplete += OnComplete;
            return BlinkRecord.counter;
        }

        /// <summary>
        /// Only removes the record; the coroutine notices on its next wake, so stopping can lag by
        /// up to waitTime.
        /// </summary>
        public bool BlinkStop(int id)
        {
            // Returns false for an unknown id or one whose blink has already ended.
            bool success = false;
            if (_blinkList.TryGetValue(id, out BlinkRecord _))
            {
                _blinkList.Remove(id);
                success = true;
            }

            return success;
        }

        /// <summary>
        /// Each pass first checks that the record still exists and that maxTime has not run out,
        /// then toggles the outline and waits waitTime. For example, with waitTime 0.5 and maxTime
        /// 2, it goes on at 0, off at 0.5, on at 1, off at 1.5, and stops at about 2, subject to
        /// frame timing.
        /// </summary>
        IEnumerator InternalBlink(HighlightState state, int id)
        {
            BlinkRecord blink = null;
            while (true)
            {
                if (!_blinkList.TryGetValue(id, out BlinkRecord blinkRecord))
                    break;

                blink = blinkRecord;
                // elapsedTime is measured from the record's creation using
                // Time.timeSinceLevelLoad.
                if (blink.maxTime > 0 && blink.elapsedTime >= blink.maxTime)
                {
                    BlinkStop(id);
                    break;
                }


                blink.pass++;
                if (!blink.value)
                {
                    InternalOn_Outline(state, 10f);
                    blink.value = true;
                }
                else
                {
                    InternalOff_Outline(state);
                    blink.value = false;
                }

                yield return new WaitForSeconds(blink.waitTime);
            }

            // Switches the outline off only if the last toggle left it on, for example when
            // BlinkStop landed just after an on phase.
            if (blink != null && blink.value)
            {
                InternalOff_Outline(state);
                blink.value = false;
            }

            // blink is null only if the id was gone at the first check. In that case no completion
            // callback fires.
            blink?.FinishBlink();
        }
        #endregion

        /// <summary>
        /// Reads the stack only, so a blinking object with no On entry returns the transparent
        /// color.
        /// </summary>
        public UnityEngine.Color GetColor(GameObject go)
        {
            for (int i = _highlightStack.Count - 1; 0 <= i; --i)
            {
                if (_highlightStack[i].go == go)
                {
                    return _highlightStack[i].color;
                }
            }
            return _noColor;
        }
        #endregion

        #region Logging
        /// <summary>
        /// While no ILogging implementation is available, _logger stays null and the lookup is
        /// retried on every access.
        /// </summary>
        public static ILogger logger
        {
            get
            {
                if (_logger == null)
                {
                    ILogging logging = Core.Utils.Implementator.Get<ILogging>();
                    if (logging != null)
                    {
                        _logger = logging.Get("UnityLogger", "HIGHLIGHT");
                    }
                }
                return _logger;
            }
        }

        /// <summary>
        /// Because of Conditional, calls to these methods, including the evaluation of their
        /// arguments, are removed unless DEBUG_HIGHLIGHT is defined.
        /// </summary>
        [Conditional("DEBUG_HIGHLIGHT")]
        public static void Log(string format, params object[] paramList)
        {
            logger.Info(format, paramList);
        }
        [Conditional("DEBUG_HIGHLIGHT")]
        public static void LogWarning(string format, params object[] paramList)
        {
            logger.Warn(format, paramList);
        }
        [Conditional("DEBUG_HIGHLIGHT")]
        public static void LogError(string format, params object[] paramList)
        {
            logger.Error(format, paramList);
        }
        #endregion

        #region Private methods

        /// <summary>
        /// On the platforms named below, the loader's own Load coroutine is awaited. Elsewhere,
        /// LoadAsync is started and the code polls each frame until inProcess clears. A null result
        /// gives an empty dictionary rather than a null one.
        /// </summary>
        IEnumerator LoadAllOutlineData()
        {
            string pathSave = PathEx.CombineAndNormalize(Outline.GetSaveFolder(), "outline.dat");


            Debug.LogFormat("Reading outline {0} at frame {1}", pathSave, Time.frameCount);
            BaseFileAsyncLoader fileLoader = new BaseFileAsyncLoader(pathSave, Core.Unity.Serialization.FileType.Binary, 2);

            if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.WebGLPlayer) // File decompression is done by the server for WebGL
            {
                yield return fileLoader.Load();
            }
            else
            {
                yield return null;

                fileLoader.LoadAsync();

                yield return new WaitUntil(() => { return !fileLoader.inProcess; });

                yield return null;
            }

            Debug.LogFormat("... done at frame {0}", Time.frameCount);

            if (fileLoader.result == null)
            {
                outlineData = new Dictionary<int, OutlineData>(0, new IntComparer());
            }
            else
            {
                // The as cast gives null if the loaded object is not an OutlineDataFile.
                OutlineDataFile loadFile = fileLoader.result as OutlineDataFile;

                Debug.LogFormat("Loading the outline file with {0} entries", loadFile.data.Count);

                outlineData = new Dictionary<int, OutlineData>(loadFile.data.Count, new IntComparer());
                for (int n = 0; n < loadFile.data.Count; n++)
                {
                    // Keys are the hash codes of the guids. Two guids with the same hash make Add
                    // throw an ArgumentException.
                    outlineData.Add(loadFile.data[n].guid.GetHashCode(), loadFile.data[n]);
                }
            }

            yield return null;
        }
        #endregion
    }
}
