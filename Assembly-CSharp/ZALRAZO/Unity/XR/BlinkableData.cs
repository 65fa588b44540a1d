using System;
using ZALRAZO.Unity.XR.Highlight;

namespace ZALRAZO.Unity.XR
{
    using ZALRAZO.Core.Utils.JSON;
    using UnityEngine;
    using UnityEngine.Serialization;

    /// <summary>
    /// Blinkable item data.
    /// </summary>
    [Serializable]
    public class BlinkableData
    {
        /// <summary>
        /// The maximum range for blinking.
        /// </summary>
        protected const float __MAX_RANGE = 20.0f;

        /// <summary>
        /// The version used for saving.
        /// </summary>
        protected const int __BLINKABLE_ITEM_SAVE_VERSION = 1;

        /// <summary>
        /// Delay before start blinking.
        /// </summary>
        [SerializeField, Range(0.0f, __MAX_RANGE), Tooltip("Delay before start blinking")]
        private float _blinkDelay;

        /// <summary>
        /// Whether to include children in blinking calculations.
        /// </summary>
        [SerializeField]
        private bool _includeChildren;

        /// <summary>
        /// Gets or sets the blinking delay in seconds.
        /// </summary>
        public float blinkDelay { get => _blinkDelay; set => _blinkDelay = value; }

        /// <summary>
        /// Blinking time in seconds. -1 for undefined duration.
        /// </summary>
        [SerializeField, Range(-1.0f, __MAX_RANGE), Tooltip("Blinking time in seconds. -1 for undefined duration")]
        private float _blinkDuration = -1.0f;

        /// <summary>
        /// Gets or sets the blink duration in seconds.
        /// </summary>
        public float blinkDuration { get => _blinkDuration; set => _blinkDuration = value; }

        /// <summary>
        /// Speed of blink effect.
        /// </summary>
        [SerializeField, Range(0.0f, __MAX_RANGE), Tooltip("Speed of blink effect")]
        private float _blinkRate = 0.5f;

        /// <summary>
        /// Gets or sets the rate at which blinking occurs.
        /// </summary>
        public float blinkRate { get => _blinkRate; set => _blinkRate = value; }

        /// <summary>
        /// Color of blink.
        /// </summary>
        [SerializeField]
        private Highlight.Color _blinkColor = Highlight.Color.Purple;

        /// <summary>
        /// The highlight color applied during blinking.
        /// </summary>
        public Highlight.Color blinkColor { get => _blinkColor; set => _blinkColor = value; }

        /// <summary>
        /// Gets or sets whether child objects should be included in the blinking effect.
        /// </summary>
        public bool includeChildren { get => _includeChildren; set => _includeChildren = value; }

        /// <summary>
        /// Gets whether this instance is currently blinking.
        /// </summary>
        public bool isBlinking { get; set; }

        /// <summary>
        /// Gets the time at which the blinking started.
        /// </summary>
        public float startTime { get; private set; }

        /// <summary>
        /// Begins the blinking process.
        /// </summary>
        public void DoBlink()
        {
            // Guarded so a repeated call while already blinking keeps the first start time; a
            // caller clearing isBlinking is what allows a later call to restart the timer.
            if (!isBlinking)
            {
                // Time.time is seconds since play started in scaled time, so a paused or slowed
                // time scale stretches the measured blink.
                startTime = Time.time;
                isBlinking = true;
            }
        }

        /// <summary>
        /// Loads the blinkable data from a JSON node.
        /// </summary>
        /// <param name="node">The JSON node to load from.</param>
        /// <returns>Whether the blinking state was loaded.</returns>
        public bool LoadFromJSON(JSONNode node)
        {
            // Only the blinking flag is read back; the version and every setting are ignored, and
            // the caller decides what to do with the returned flag, since isBlinking itself is not
            // set here.
            return node[nameof(isBlinking)].AsBool;
        }

        /// <summary>
        /// Saves the blinkable data to a JSON node.
        /// </summary>
        /// <param name="node">The JSON node to save to.</param>
        public virtual void SaveToJSON(JSONNode node)
        {
            // The version is written so a reader can tell which layout it holds; at present
            // LoadFromJSON does not check it.
            node["version"].AsInt = __BLINKABLE_ITEM_SAVE_VERSION;
            // Only the flag is stored, not startTime, so a restored blink cannot resume its
            // timing.
            node[nameof(isBlinking)].AsBool = isBlinking;
        }
    }
}
