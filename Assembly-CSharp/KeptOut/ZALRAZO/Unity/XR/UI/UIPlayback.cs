/*
 * Mirrors ReplayManager state onto the replay UI each frame and forwards button and slider actions
 * to it. Update copies the tick and load figures while the manager exists and is enabled, and
 * shows the slider only while it is Replaying. Slider changes are buffered by OnProgressChange and
 * sent as a seek only when ApplyProgress is called.
 */
using ZALRAZO.Unity.UI;
using UnityEngine;
using UnityEngine.UI;

namespace ZALRAZO.Unity.XR.UI {
    public class UIPlayback : MonoBehaviour {
        public Slider progress;

        public UIValue tick;

        [Header("Buttons")]
        public Button ButtonOpen;
        public Button ButtonRecord;
        public Button ButtonGoToStart;
        public Button ButtonGoToEnd;
        public Button ButtonPlay;
        public Button ButtonPause;
        public Button ButtonNext;
        public Button ButtonPrevious;

        [Header("Load data")]
        public UIValue tickMin;
        public UIValue tickMax;
        public UIValue timeMatchMin;
        public UIValue timeMatchMax;
        public UIValue ratio;
        public UIValue previousTick;
        public UIValue offsetElapsedTime;

        /// <summary>
        /// loading is true during Update, so a slider change raised by Update's own writes is not
        /// taken as user input.
        /// </summary>
        bool loading = false,
            editingProgress;

        float applyProgressValue;

        /// <summary>
        /// While true, Update stops overwriting the slider's range and value, so a drag is not
        /// reset each frame.
        /// </summary>
        public void EditProgress(bool value) {
            editingProgress = value;
        }

        void Update() {
            // Set before the writes because Slider.value raises onValueChanged at once, which
            // calls OnProgressChange.
            loading = true;

            if(ReplayManager.instance != null && ReplayManager.instance.enabled) {

                var isReplaying = ReplayManager.instance.state == ReplayManager.State.Replaying;

                // UPDATE STATUS
                tick.value = ReplayManager.currentTick;
                progress.gameObject.SetActive(isReplaying);
                if(isReplaying) {
                    if(!editingProgress) {
                        progress.minValue = ReplayManager.instance.firstTick;
                        progress.maxValue = ReplayManager.instance.lastTick;
                        progress.value = ReplayManager.currentTick;
                    }
                    tickMin.value = ReplayManager.instance.load.tickMin;
                    tickMax.value = ReplayManager.instance.load.tickMax;
                    timeMatchMin.value = ReplayManager.instance.load.timeMatchMin;
                    timeMatchMax.value = ReplayManager.instance.load.timeMatchMax;
                    ratio.value = ReplayManager.instance.load.ratio;
                    previousTick.value = ReplayManager.instance.load.previousTick;
                    offsetElapsedTime.value = ReplayManager.instance.load.elapsedTime;
                }
            }
            loading = false;
        }

        public void OnProgressChange(float value) {
            if(!loading) {
                applyProgressValue = value;
            }
        }

        /// <summary>
        /// The float is truncated to a tick: 1234.7 seeks to 1234.
        /// </summary>
        public void ApplyProgress() {
            if(!loading) {
                ReplayManager.instance.Replay((long)applyProgressValue);
            }
        }

        public void Load() {

        }

        /// <summary>
        /// Restarts through Replay from tick 0.
        /// </summary>
        public void Record() {
            ReplayManager.instance.Replay(0);
        }

        public void GoToStart() {
        }

        public void GoToEnd() {
        }

        /// <summary>
        /// Speed 1 is normal playback and speed 0 holds the current tick.
        /// </summary>
        public void Play() {
            ReplayManager.instance.speed = 1;
        }

        public void Pause() {
            ReplayManager.instance.speed = 0;
        }

        public void Previous() {
        }

        public void Next() {
        }
    }
}
