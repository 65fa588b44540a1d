/*
 * Logging helpers on a component that passes itself as the context object. Calls to Log, Warn and
 * Error are removed at call sites unless a matching DEBUG_LEVEL symbol is defined, while
 * ComponentName is always compiled.
 */
using System.Diagnostics;
using UnityEngine;

namespace ZALRAZO.Unity
{
    public class DebugLog : MonoBehaviour
    {
        [Conditional("DEBUG_LEVEL_LOG")]
        public void Log(string text)
        {
            UnityEngine.Debug.Log(text, this);
        }

        [Conditional("DEBUG_LEVEL_WARN")]
        [Conditional("DEBUG_LEVEL_LOG")]
        public void Warn(string text)
        {
            UnityEngine.Debug.LogWarning(text, this);
        }

        /// <summary>
        /// Error survives at any of the three levels, Warn at LOG or WARN, and Log only at LOG, so
        /// each level also keeps everything more severe.
        /// </summary>
        [Conditional("DEBUG_LEVEL_LOG")]
        [Conditional("DEBUG_LEVEL_WARN")]
        [Conditional("DEBUG_LEVEL_ERROR")]
        public void Error(string text)
        {
            UnityEngine.Debug.LogError(text, this);
        }

        public void ComponentName(MonoBehaviour monoBehaviour)
        {
            UnityEngine.Debug.LogFormat(this, "{0}<{1}>", monoBehaviour.name, monoBehaviour.GetType().Name);
        }
    }
}
