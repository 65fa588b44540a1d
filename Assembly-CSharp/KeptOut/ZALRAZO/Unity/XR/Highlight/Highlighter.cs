/*
 * Draws and tracks outline highlights on scene objects through their Outline components. Solid
 * highlights go through On, OnOutline and Off, which push and remove HighlightState entries in
 * highlightStack; the newest entry for an object is the one GetColor reports. Blinking goes
 * through BlinkStart and BlinkStop: each id keys a BlinkRecord in blinkList, and a coroutine polls
 * that record to toggle the outline. Both paths drive the same Outline component on an object, so
 * switching either one off hides the outline for the other. Init must be run as a coroutine before
 * outlineData is read, because outlineData stays null until then.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using System.Linq;

using ZALRAZO.Unity.Serialization;
using ZALRAZO.Utils;
using ZALRAZO.Utils.Log;

namespace ZALRAZO.Unity.XR.Highlight
{
    public class Highlighter : MonoBehaviour
    {
        /// <summary>
        /// Filled lazily by the logger property; stays null while no ILogging implementation is
        /// available.
        /// </summary>
        private static ZALRAZO.Utils.Log.ILogger _logger = null;

        /// <summary>
        /// Entries are appended and searched from the end, so the last entry for an object is its
        /// current state; earlier entries for the same object remain below it.
        /// </summary>
        List<HighlightState> highlightStack = new List<HighlightState>();
        /// <summary>
        /// Keyed by the id BlinkStart returns. A blink is live only while its key is present, which
        /// InternalBlink checks on every pass.
        /// </summary>
        SortedList<int, BlinkRecord> blinkList = new SortedList<int, BlinkRecord>();

        /// <summary>
        /// Keyed by the hash code of each entry's guid, not by the guid itself; null until
        /// LoadAllOutlineData completes.
        /// </summary>
        public Dictionary<int, OutlineData> outlineData;
        /// <summary>
        /// Waits one frame before and after loading the outline data file, so callers must run it
        /// to completion as a coroutine before using outlineData.
        /// </summary>
        public IEnumerator Init()
        {
            yield return null;
            yield return LoadAllOutlineData();
            yield return null;
        }

        /// <summary>
        /// Transparent black, returned by GetColor for an object with no highlight entry.
        /// </summary>
        private UnityEngine.Color NO_COLOR = new UnityEngine.Color(0f, 0f, 0f, 0f);

        /// <summary>
        /// Snapshot of the parameters of one highlight request; the outline code reads go, color,
        /// outlineMode and includeChildren from it.
        /// </summary>
        private class HighlightState
        {
            public GameObject go;
            public UnityEngine.Color color;
            public bool includeChildren = true;
            public bool animated = true;
            public Outline.Mode outlineMode;

            private HighlightState()
            {
                color = UnityEngine.Color.clear;
            }

            /// <summary>
            /// Copies every setting from state when one is given; otherwise color is clear, both
            /// flags are true and outlineMode is the enum's default value. Off uses the
            /// single-argument form only to carry the object to InternalOff_Outline.
            /// </summary>
            public HighlightState(GameObject go, HighlightState state = null)
                : this()
            {
                this.go = go;

                if (state != null)
                {
                    color = state.color;
                    includeChildren = state.includeChildren;
                    animated = state.animated;
                    outlineMode = state.outlineMode;
                }
            }

            public HighlightState(GameObject go, UnityEngine.Color color, bool includeChildren = true, bool animated = true, Outline.Mode outlineMode = Outline.Mode.OutlineAll)
                : this()
            {
                this.go = go;
                this.color = color;
                this.includeChildren = includeChildren;
                this.animated = animated;
                this.outlineMode = outlineMode;
            }
        }

        /// <summary>
        /// Maps a palette Color to a fill tint with alpha 1. Color.none gives fully transparent
        /// black, and a value with no case keeps r, g and b at 0 with alpha 1, which is opaque
        /// black.
        /// </summary>
        public static UnityEngine.Color HighlightColorToUnityColor(Color color)
        {
            UnityEngine.Color ret = new UnityEngine.Color
            {
                a = 1.0f
            };
            switch (color)
            {
                case Color.none:
                    ret.r = 0f;
                    ret.g = 0f;
                    ret.b = 0f;
                    ret.a = 0f;
                    break;
                case Color.red:
                    ret.r = 0.9f;
                    ret.g = 0.2f;
                    ret.b = 0.2f;
                    break;
                case Color.orange:
                    ret.r = 0.5f;
                    ret.g = 0.25f;
                    ret.b = 0f;
                    break;
                case Color.yellow:
                    ret.r = 0.70588237f;
                    ret.g = 0.70588237f;
                    ret.b = 0.15294118f;
                    break;
                case Color.green:
                    ret.r = 0.2f;
                    ret.g = 0.75f;
                    ret.b = 0.2f;
                    break;
                case Color.blue:
                    ret.r = 0f;
                    ret.g = 0.4f;
                    ret.b = 0.74f;
                    break;
                case Color.pink:
                    ret.r = 1.0f;
                    ret.g = 0.0f;
                    ret.b = 0.27450982f;
                    break;
                case Color.purple:
                    ret.r = 0.78431374f;
                    ret.g = 0.0f;
                    ret.b = 1.0f;
                    break;
                case Color.darkred:
                    ret.r = 0.29411766f;
                    ret.g = 0.0f;
                    ret.b = 0.0f;
                    break;
                case Color.darkorange:
                    ret.r = 0.29411766f;
                    ret.g = 0.11764706f;
                    ret.b = 0.0f;
                    break;
                case Color.darkyellow:
                    ret.r = 0.29411766f;
                    ret.g = 0.27450982f;
                    ret.b = 0.0f;
                    break;
                case Color.darkgreen:
                    ret.r = 0.0f;
                    ret.g = 0.29411766f;
                    ret.b = 0.0f;
                    break;
                case Color.darkaqua:
                    ret.r = 0.0f;
                    ret.g = 0.29411766f;
                    ret.b = 0.29411766f;
                    break;
                case Color.darkblue:
                    ret.r = 0.0f;
                    ret.g = 0.0f;
                    ret.b = 0.29411766f;
                    break;
                case Color.darkpurple:
                    ret.r = 0.27450982f;
                    ret.g = 0.0f;
                    ret.b = 0.29411766f;
                    break;
                case Color.darkpink:
                    ret.r = 0.29411766f;
                    ret.g = 0.0f;
                    ret.b = 0.078431375f;
                    break;
                case Color.white:
                    ret = UnityEngine.Color.white;
                    break;
                case Color.charge:
                    ret.r = 0.102f;
                    ret.g = 0.8588f;
                    ret.b = 0.7882f;
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Outline palette used by the Color overloads of On and BlinkStart. It follows the same
        /// rules as the fill palette: alpha is 1 except for none, and unmatched values give opaque
        /// black. For example, Color.orange gives (1, 0.55, 0, 1).
        /// </summary>
        public static UnityEngine.Color HighlightColorToOutlineColor(Color color)
        {
            UnityEngine.Color ret = new UnityEngine.Color
            {
                a = 1.0f
            };
            switch (color)
            {
                case Color.none:
                    ret.r = 0;
                    ret.g = 0;
                    ret.b = 0;
                    ret.a = 0;
                    break;
                case Color.red:
                    ret.r = 1f;
                    ret.g = 0;
                    ret.b = 0;
                    break;
                case Color.orange:
                    ret.r = 1f;
                    ret.g = 0.55f;
                    ret.b = 0;
                    break;
                case Color.yellow:
                    ret.r = 1f;
                    ret.g = 1f;
                    ret.b = 0;
                    break;
                case Color.green:
                    ret.r = 0;
                    ret.g = 1f;
                    ret.b = 0;
                    break;
                case Color.blue:
                    ret.r = 0;
                    ret.g = 0;
                    ret.b = 1f;
                    break;
                case Color.pink:
                    ret.r = 1f;
                    ret.g = 0.56f;
                    ret.b = 1f;
                    break;
                case Color.purple:
                    ret.r = 0.62f;
                    ret.g = 0.0f;
                    ret.b = 1f;
                    break;
                case Color.darkred:
                    ret.r = 1f;
                    ret.g = 0.47058824f;
                    ret.b = 0.47058824f;
                    break;
                case Color.darkorange:
                    ret.r = 1f;
                    ret.g = 0.55f;
                    ret.b = 0.47058824f;
                    break;
                case Color.darkyellow:
                    ret.r = 1f;
                    ret.g = 1f;
                    ret.b = 0.47058824f;
                    break;
                case Color.darkgreen:
                    ret.r = 0.47058824f;
                    ret.g = 1f;
                    ret.b = 0.47058824f;
                    break;
                case Color.darkaqua:
                    ret.r = 0.47058824f;
                    ret.g = 0.8235294f;
                    ret.b = 1f;
                    break;
                case Color.darkblue:
                    ret.r = 0.47058824f;
                    ret.g = 0.47058824f;
                    ret.b = 1f;
                    break;
                case Color.darkpurple:
                    ret.r = 0.27450982f;
                    ret.g = 0.0f;
                    ret.b = 0.29411766f;
                    break;
                case Color.darkpink:
                    ret.r = 0.29411766f;
                    ret.g = 0.0f;
                    ret.b = 0.078431375f;
                    break;
                case Color.white:
                    ret = UnityEngine.Color.white;
                    break;
                case Color.charge:
                    ret.r = 0.102f;
                    ret.g = 0.8588f;
                    ret.b = 0.7882f;
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Converts through the outline palette, then behaves exactly as the UnityEngine.Color
        /// overload.
        /// </summary>
        public void On(GameObject go, Color color, bool includeChildren = true, bool animated = true, Outline.Mode outlineMode = Outline.Mode.OutlineAll)
        {
            UnityEngine.Color outlineColor = HighlightColorToOutlineColor(color);
            On(go, outlineColor, includeChildren, animated, outlineMode);
        }

        /// <summary>
        /// Creates the Outline on first use and links any OutlineCustomSettings on the same object;
        /// an existing Outline keeps whatever link it already has. With custom settings present,
        /// each of colour, mode, width and includeChildren takes the caller's value only when its
        /// useDevice flag is set, and the stored value otherwise. For example, with useDeviceColor
        /// false a red request still draws in settings.color.
        /// </summary>
        private void SwitchOn_Outline(GameObject go, UnityEngine.Color color, Outline.Mode mode, float outlineWidth, bool includeChildren)
        {
            Outline outline = go.GetComponent<Outline>();
            bool jeton = false;
            if (outline == null)
            {
                outline = go.AddComponent<Outline>();
                outline.linkedCustomSettings = go.GetComponent<OutlineCustomSettings>();
                jeton = true;
            }

            if (outline.linkedCustomSettings == null)
            {
                outline.includeChildren = includeChildren;
                outline.OutlineColor = color;
                outline.OutlineMode = mode;
                outline.OutlineWidth = outlineWidth;
            }
            else {
                outline.includeChildren = outline.linkedCustomSettings.useDeviceIncludeChildren ? includeChildren : outline.linkedCustomSettings.includeChildren;
                outline.OutlineColor = outline.linkedCustomSettings.useDeviceColor ? color : outline.linkedCustomSettings.color;
                outline.OutlineMode = outline.linkedCustomSettings.useDeviceMode ? mode : outline.linkedCustomSettings.mode;
                outline.OutlineWidth = outline.linkedCustomSettings.useDeviceWidth ? outlineWidth : outline.linkedCustomSettings.width;
            }

            // A newly added component is initialized only after its properties are set, so Init
            // sees them; an existing one is simply reactivated.
            if (jeton)
                outline.Init();
            else
                outline.active = true;
        }

        /// <summary>
        /// Only deactivates the component; it stays on the object and is reused by the next
        /// SwitchOn_Outline.
        /// </summary>
        private void SwitchOff_Outline(GameObject go)
        {
            Outline outline = go.GetComponent<Outline>();

            if (outline != null)
                outline.active = false;
        }

        /// <summary>
        /// Objects on layer 5 (the UI layer) are never outlined. A null or destroyed object is
        /// skipped.
        /// </summary>
        private void InternalOn_Outline(HighlightState state, float outlineWidth = 10)
        {
            if (state == null || state.go == null || state.go.layer == 5) //Layer = 5 => UI
                return;

            // Width defaults to 10, and only OnOutline passes another value, so On and blinking
            // always draw at 10.
            SwitchOn_Outline(state.go, state.color, state.outlineMode, outlineWidth, state.includeChildren);
        }

        /// <summary>
        /// Same guards as InternalOn_Outline. Only state.go is read, so any state for the object
        /// switches its outline off.
        /// </summary>
        private void InternalOff_Outline(HighlightState state)
        {
            if (state == null || state.go == null || state.go == null || state.go.layer == 5) //Layer = 5 => UI
                return;

            SwitchOff_Outline(state.go);
        }

        /// <summary>
        /// Replaces the object's visible highlight. The current entry's outline is switched off,
        /// but the entry stays in the stack under the new one. So after On(red), On(blue), Off, no
        /// outline is shown while GetColor still returns red.
        /// </summary>
        public void On(GameObject go, UnityEngine.Color color, bool includeChildren = true, bool animated = true, Outline.Mode outlineMode = Outline.Mode.OutlineAll)
        {
            HighlightState currentHighlightState = highlightStack.FindLast(hd => hd.go == go);

            if (currentHighlightState != null)
            {
                InternalOff_Outline(currentHighlightState);
            }

            HighlightState newHighlightState = new HighlightState(go, color, includeChildren, animated, outlineMode);

            highlightStack.Add(newHighlightState);

            InternalOn_Outline(newHighlightState);
        }

        /// <summary>
        /// Same as On, but lets the caller set the outline width; animated is always stored as
        /// true.
        /// </summary>
        public void OnOutline(GameObject go, UnityEngine.Color color, Outline.Mode outlineMode = Outline.Mode.OutlineAll, float outlineWidth = 10f, bool includeChildren =  true)
        {
            HighlightState currentHighlightState = highlightStack.FindLast(hd => hd.go == go);

            if (currentHighlightState != null)
            {
                InternalOff_Outline(currentHighlightState);
            }

            HighlightState newHighlightState = new HighlightState(go, color, includeChildren, true, outlineMode);

            highlightStack.Add(newHighlightState);

            InternalOn_Outline(newHighlightState, outlineWidth);
        }

        /// <summary>
        /// Removes only the newest entry for the object, yet always switches its outline off, even
        /// when no entry existed or older entries remain.
        /// </summary>
        public void Off(GameObject go)
        {
            HighlightState currentHighlightState = highlightStack.FindLast(hd => hd.go == go);

            if (currentHighlightState != null)
            {
                highlightStack.Remove(currentHighlightState);
                currentHighlightState = null;
            }

            InternalOff_Outline(new HighlightState(go));

            HighlightState newHighlightState = highlightStack.FindLast(hd => hd.go == go);
        }

        /// <summary>
        /// Converts through the outline palette, then defers to the UnityEngine.Color overload.
        /// </summary>
        public int BlinkStart(GameObject go, Color color, Outline.Mode outlineMode = Outline.Mode.OutlineAll, float waitTime = .5f, float maxTime = 0f, EmptyEvent OnComplete = null, bool includeChildren = true)
        {
            UnityEngine.Color outlineColor = HighlightColorToOutlineColor(color);
            return BlinkStart(go, outlineColor, outlineMode, waitTime, maxTime, OnComplete, includeChildren);
        }

        /// <summary>
        /// Starts a coroutine that toggles the outline every waitTime seconds. A maxTime of 0 or
        /// less means it runs until BlinkStop is called. Returns the id to pass to BlinkStop.
        /// </summary>
        public int BlinkStart(GameObject go, UnityEngine.Color color, Outline.Mode outlineMode = Outline.Mode.OutlineAll, float waitTime = .5f, float maxTime = 0f, EmptyEvent OnComplete = null, bool includeChildren = true)
        {
            // counter is static, so ids keep increasing across all Highlighter instances.
            BlinkRecord.counter++;
            HighlightState state = new HighlightState(go, color, includeChildren, false, outlineMode);

            BlinkRecord record = new BlinkRecord();
            // The record must be in blinkList before StartCoroutine, because the coroutine's first
            // pass runs inside that call and would end at once if the id were missing. waitTime
            // and maxTime are set before that pass reads them.
            blinkList.Add(BlinkRecord.counter, record);
            record.waitTime = waitTime;
            record.maxTime = maxTime;
            record.coroutine = StartCoroutine(InternalBlink(state, BlinkRecord.counter));
            // Assigned after the first pass, which works because that pass always yields after
            // switching the outline on.
            record.OnComplete = OnComplete;
            return BlinkRecord.counter;
        }

        /// <summary>
        /// Only removes the record; the coroutine notices on its next pass and switches the outline
        /// off.
        /// </summary>
        public bool BlinkStop(int id)
        {
            bool ret = false;
            BlinkRecord record = null;

            // Returns false for an id that was never issued, or that was already stopped or
            // expired.
            if (blinkList.TryGetValue(id, out record))
            {
                blinkList.Remove(id);
                ret = true;
            }

            return ret;
        }

        /// <summary>
        /// Per-blink bookkeeping. value records whether the outline is currently on, and pass
        /// counts loop iterations.
        /// </summary>
        private class BlinkRecord
        {
            public static int counter = 0;
            public Coroutine coroutine;
            public bool value;
            public int pass;
            public float waitTime = .5f;
            private float _startTime;
            public float startTime { get { return _startTime; } }
            /// <summary>
            /// Seconds since the record was built, measured on Time.timeSinceLevelLoad.
            /// </summary>
            public float elapsedTime { get { return Time.timeSinceLevelLoad - startTime; } }
            public float maxTime = 0;
            public EmptyEvent OnComplete;

            public BlinkRecord()
            {
                _startTime = Time.timeSinceLevelLoad;
            }
        }

        /// <summary>
        /// Each pass toggles the outline and then sleeps waitTime; the loop ends when the id leaves
        /// blinkList or maxTime has elapsed. With waitTime 0.5 and maxTime 2, the outline goes on
        /// at 0, off at 0.5, on at 1 and off at 1.5, and the pass near 2 stops before toggling.
        /// Frame timing makes these points approximate.
        /// </summary>
        private IEnumerator InternalBlink(HighlightState state, int id)
        {
            BlinkRecord record = null;
            BlinkRecord blink = null;

            while (true)
            {
                if (!blinkList.TryGetValue(id, out record))
                    break;

                blink = record;

                if (blink.maxTime > 0 && blink.elapsedTime >= blink.maxTime)
                {
                    // Removes the record so the id is no longer live, just as a manual stop would.
                    BlinkStop(id);
                    break;
                }

                blink.pass++;

                if (!blink.value)
                {
                    InternalOn_Outline(state);
                    blink.value = true;
                }
                else
                {
                    InternalOff_Outline(state);
                    blink.value = false;
                }

                // waitTime is reread from the record on every pass.
                yield return new WaitForSeconds(blink.waitTime);
            }

            // Leaves the outline off whichever way the loop ended, then clears the coroutine
            // reference and runs OnComplete. An exception from the callback is logged rather than
            // escaping the coroutine.
            if (blink != null && blink.value)
            {
                InternalOff_Outline(state);
                blink.value = false;
            }

            if (blink != null)
            {
                blink.coroutine = null;
                try
                {
                    blink.OnComplete?.Invoke();
                }
                catch (System.Exception e)
                {
                    UnityEngine.Debug.LogException(e);
                }
            }
        }

        /// <summary>
        /// Scans from the end so the newest entry for the object wins; blinks never enter the stack
        /// and do not affect the result.
        /// </summary>
        public UnityEngine.Color GetColor(GameObject go)
        {
            for (int i = highlightStack.Count - 1; i >= 0; i--)
            {
                if (highlightStack[i].go == go)
                    return highlightStack[i].color;
            }

            return NO_COLOR;
        }

        /// <summary>
        /// Looks the logger up through Implementator on first use and caches it. While no ILogging
        /// is registered it returns null and retries on the next access.
        /// </summary>
        public static ZALRAZO.Utils.Log.ILogger logger
        {
            get
            {
                if (_logger == null)
                {
                    ILogging logging = Implementator.Get<ILogging>();
                    if (logging != null)
                    {
                        _logger = logging.Get("UnityLogger", "HIGHLIGHT");
                    }
                }
                return _logger;
            }
        }

        /// <summary>
        /// Calls to these three methods are compiled out unless DEBUG_HIGHLIGHT is defined where
        /// they are called.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG_HIGHLIGHT")]
        public static void Log(string format, params object[] paramList)
        {
            logger.Info(format, paramList);
        }
        [System.Diagnostics.Conditional("DEBUG_HIGHLIGHT")]
        public static void LogWarning(string format, params object[] paramList)
        {
            logger.Warn(format, paramList);
        }
        [System.Diagnostics.Conditional("DEBUG_HIGHLIGHT")]
        public static void LogError(string format, params object[] paramList)
        {
            logger.Error(format, paramList);
        }

        /// <summary>
        /// Comparer for faster dictionaries
        /// </summary>
        private class IntComparer : IEqualityComparer<int>
        {
            public bool Equals(int x, int y) => x == y;
            public int GetHashCode(int obj) => obj;
        }

        /// <summary>
        /// Reads outline.dat from Outline's save folder in binary form; with no result, the
        /// dictionary is left empty. Entries are keyed by guid.GetHashCode(), and Dictionary.Add
        /// throws on a repeated key, so two entries whose guids share a hash code stop the load.
        /// </summary>
        private IEnumerator LoadAllOutlineData()
        {
            string filePath = System.IO.Path.Combine(Outline.GetSaveFolder(), @"outline.dat");

            BaseFileAsyncLoader fileLoader = new BaseFileAsyncLoader(filePath, Serialization.FileType.BINARY, 2);
            yield return fileLoader.Load();
            yield return null;

            if (fileLoader.result == null)
            {
                outlineData = new Dictionary<int, OutlineData>(0, new IntComparer());
            }
            else
            {
                OutlineDataFile o = fileLoader.result as OutlineDataFile;
                outlineData = new Dictionary<int, OutlineData>(o.data.Count, new IntComparer());
                for (int i = 0; i < o.data.Count; ++i)
                {
                    outlineData.Add(o.data[i].guid.GetHashCode(), o.data[i]);
                }
            }

            yield return null;
        }
    }
}
