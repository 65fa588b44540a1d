/*
 * Runs the help assistant's dialog panel. Once audio data is ready, it loads every
 * UserHelpHUDDialog labelled "userHelpHUDDialogs" and their entry references. Callers can then
 * start a dialog by name, and each shown entry plays its clip and advances either on a display
 * timer or through ValidateCurrentStep. UpdateHUD pauses or resumes the audio according to
 * Time.timeScale and fills the timer image from lastEntryShowTime. Current-dialog changes are
 * announced on OnDialogChanged, as the new dialog then the previous one, and every shown entry on
 * OnUIUpdated, which the collaborative copy of the panel follows.
 */
#pragma warning disable 649

using System;
using System.Collections;
using System.Collections.Generic;
using ZALRAZO.Core;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.Audio;
using ZALRAZO.Core.Unity.Extensions;
using ZALRAZO.Core.Unity.Interfaces;
using ZALRAZO.Core.Unity.UI;
using ZALRAZO.Core.Unity.Utils;
using ZALRAZO.Unity.XR.UI;
using DG.Tweening;
using UnityEngine;

namespace ZALRAZO.Unity.XR {
    public class UserHelpHUD : UserHUDPanel, ISequence {
        public const string UNIQUE_PROMPTS = "UniquePrompts";

        /// <summary>
        /// A global switch read by StartDialog. While it is false, no dialog can start.
        /// </summary>
        public static bool enableLena { get; set; } = true;
        
        [SerializeField] private UserHelpHUDScreen _screen;
        [SerializeField] private Vector2 _classicPivot = new Vector2(1, 1);
        [SerializeField] private Vector2 _vrPivot = new Vector2(.45f, .4f);

        private AudioSource _audioSource;
        private List<UserHelpHUDDialog> _dialogs;
        
        private UserHelpHUDDialog _currentDialog;
        public UserHelpHUDDialog currentDialog {
            get => _currentDialog;
            private set {
                var previousDialog = _currentDialog;
                _currentDialog = value;
                try {
                    // Listeners receive the new dialog at index 0 and the previous one at index 1.
                    OnDialogChanged?.Invoke(new object[] {value, previousDialog});
                }
                catch (Exception e) {
                    Debug.LogException(e);
                }
            }
        }
        public event ObjectsEvent OnDialogChanged;
        public event EmptyEvent OnUIUpdated;
        /// <summary>
        /// The value is -1 before anything is shown and 0 while the show tween runs, after which it
        /// holds Time.time. UpdateHUD leaves the timer empty until it is above 0.
        /// </summary>
        internal float lastEntryShowTime { get; private set; } = -1;
        public event StringsEvent HighlightButtons;
        private StringsEvent _forwardHighlightButtons;

        public override IEnumerator Init() {
            _screen.Init(transform);
            // The forwarding delegate is kept in a field so that OnDestroy can remove exactly the
            // same instance.
            _forwardHighlightButtons = buttons => HighlightButtons?.Invoke(buttons);
            _screen.HighlightButtons += _forwardHighlightButtons;
            
            _audioSource = gameObject.GetComponentOrAdd<AudioSource>();
            // Audio goes to the first mixer group matching "Character" and plays non-spatially and
            // only once, never on awake.
            _audioSource.outputAudioMixerGroup =
                AudioManager.instance.masterAudioMixer.FindMatchingGroups("Character")[0];
            _audioSource.spatialBlend = 0;
            _audioSource.loop = false;
            _audioSource.playOnAwake = false;
            var rt = transform.GetChild(0) as RectTransform;
            var stretch = rt.GetComponent<UIStretchToParent>();
            // Classic users get _classicPivot and all other user types get _vrPivot.
            if (NotifyManager.instance.activeUser.userType == UserType.Classic) {
                stretch.customPivot = _classicPivot;
            }
            else {
                stretch.customPivot = _vrPivot;
            }
            UIStretchToParent.PropagateToChildren(transform);
            // The hide tween is started and then completed with callbacks, so the panel begins in
            // its hidden end state.
            HideAnimation();
            Complete(true);
            _dialogs = new List<UserHelpHUDDialog>(50);
            // Loads references now if audio data is already loaded, and otherwise waits for the
            // AudioDataLoaded event.
            if (AudioDataLoader.dataLoaded) {
                AudioDataLoader_AudioDataInitialized();    
            }
            else {
                AudioDataLoader.AudioDataLoaded += AudioDataLoader_AudioDataInitialized;    
            }

            NotifyManager.instance.OnMessage += OnMessage;
            yield return null;
        }

        private void OnDestroy() {
            _screen.HighlightButtons -= _forwardHighlightButtons;
        }

        private void AudioDataLoader_AudioDataInitialized() {
            StartCoroutine(LoadReferences());
        }

        private void OnMessage(MonoBehaviour sender, string message, params object[] parameters) {
            // A RESTART message from NotifyManager resets the shared per-entry display counts.
            if (sender == NotifyManager.instance && message == Message.RESTART) {
                UserHelpHUDDialogEntry.ResetDisplayCount();
            }
        }

        private bool _referencesLoaded = false;
        /// <summary>
        /// Loads the labelled dialogs first, then each dialog's entry references in turn.
        /// _referencesLoaded only becomes true after all of them, and UpdateHUD does nothing before
        /// that.
        /// </summary>
        private IEnumerator LoadReferences() {
            yield return AddressablesUtils.LoadAllAddressablesWithLabel<UserHelpHUDDialog>("userHelpHUDDialogs",
                result => { _dialogs.Add(result); });
            
            for (var i = 0; i< _dialogs.Count; i++) {
                yield return _dialogs[i].LoadReferences();
            }
            _referencesLoaded = true;
        }

        public override void UpdateHUD() {
            if (_referencesLoaded && currentDialog != null && currentDialog.currentEntry != null) {
                if (currentDialog.currentEntry.audioClip != null) {
                    // This only applies to entries with an audio clip. Playing audio pauses while
                    // timeScale is below 1 and resumes once it is back to 1 or more.
                    if (_audioSource.isPlaying) {
                        if (Time.timeScale < 1)
                            _audioSource.Pause();
                    }
                    else {
                        if (Time.timeScale >= 1)
                            _audioSource.UnPause();
                    }
                }
                _screen.timeImage.gameObject.SetActive(currentDialog.currentEntry.displayTime > 0);
                if (currentDialog.currentEntry.displayTime > 0) {
                    var alpha = 0f;
                    if (lastEntryShowTime > 0) {
                        // Example: a displayTime of 4 seconds with the entry shown 1 second ago
                        // gives 0.25. The value is clamped to 0..1.
                        alpha = Mathf.Clamp((Time.time - lastEntryShowTime) / currentDialog.currentEntry.displayTime, 0, 1);    
                    }
                    
                    _screen.timeImage.fillAmount = alpha;
                    // Timed entries advance on their own once the timer fills, unless the entry's
                    // wait flag is set. This relies on ValidateCurrentStep being safe while a
                    // dialog is current.
                    if (alpha >= 1 && currentDialog.currentEntry.wait == false) {
                        ValidateCurrentStep();
                    }
                }
            }
        }

        public void ValidateCurrentStep() {
            // Requires a current dialog. A sequence tries only the entry right after the current
            // one, and if that entry shows, the UI is refreshed. Otherwise the panel hides and the
            // dialog is marked hidden. currentDialog is then cleared, which raises OnDialogChanged
            // with null, and highlights are cleared by passing null.
            if (currentDialog.isSequence && currentDialog.ShowNextEntry() != null) {
                UpdateUI(currentDialog);
            }
            else {
                HideAnimation();
                currentDialog.HideDialog();
                currentDialog = null;
                try {
                    HighlightButtons?.Invoke(null);
                }catch (Exception e) {
                    Debug.LogException(e);
                }
            }
        }

        private void UpdateUI(UserHelpHUDDialog dialog) {
            var entry = dialog.currentEntry;
            _screen.UpdateUI(entry);
            // Audio plays only when both the entry's audio wrapper and its clip are set.
            if (entry.audioClip != null && entry.audioClip.clip != null) {
                _audioSource.PlayOneShot(entry.audioClip.clip);
            }

            // Restarts the display timer for the new entry.
            lastEntryShowTime = Time.time;
            try {
                OnUIUpdated?.Invoke();
            }
            catch (Exception e) {
                Debug.LogException(e);
            }
        }

        public bool StartDialog(string dialogName, string entryName = null, bool force = false) {
            var res = false;
            // Starts only when the feature is enabled, the panel is active, and no dialog is
            // current unless force is true. Names match ignoring case. A matching dialog that
            // shows no entry lets the search continue, so the first match that displays wins.
            // ShowAnimation runs before currentDialog is assigned, so OnUIUpdated fires before
            // OnDialogChanged.
            if (enableLena && active && (currentDialog == null || force)) {
                for (var i = 0; i < _dialogs.Count; i++) {
                    if (string.Equals(_dialogs[i].dialogName, dialogName, StringComparison.OrdinalIgnoreCase) && _dialogs[i].DisplayDialog(entryName)) {
                        ShowAnimation(_dialogs[i]);
                        currentDialog = _dialogs[i];
                        
                        res = true;
                        break;
                    }
                }
            }
            
            return res;
        }

        private void ShowAnimation(UserHelpHUDDialog dialog) {
            Kill();

            var rt = transform.GetChild(0) as RectTransform;
            var finalPosition = rt.anchoredPosition;
            var finalAlphaValue = _screen.canvasGroup.alpha;
            // Alpha and anchored position are saved before UpdateUI and put back right after it,
            // before the show tween is built.
            _screen.canvasGroup.alpha = .2f;
            UpdateUI(dialog);
            _screen.canvasGroup.alpha = finalAlphaValue;
            rt.anchoredPosition = finalPosition;
            var stretchToParent = rt.GetComponent<IUIStretch>();
            // The tween starts from the negated right and top margins of the panel's stretch
            // component.
            var startingPosition = new Vector2(-stretchToParent.rightMargin, -stretchToParent.topMargin);
            var seq = DOTweenUIUtils.CreateUnscaledSequence();
            seq.Append(_screen.ShowAnimation(startingPosition));
            // UpdateUI has just stamped Time.time, so the timer is reset to 0 here. This keeps the
            // fill empty until the show tween completes and records the real start time.
            lastEntryShowTime = 0;
            seq.OnComplete(() => lastEntryShowTime = Time.time);
        }

        private void HideAnimation() {
            Kill();
            var rt = transform.GetChild(0) as RectTransform;
            var stretchToParent = rt.GetComponent<IUIStretch>();
            Vector2 destination;
            // Classic users see the panel slide right by its width plus both horizontal margins.
            // Others see it move down by its height plus the parent height times the pivot's y.
            // Example: height 200, parent 1000 and pivot y 0.4 give (0, -600).
            if (NotifyManager.instance.activeUser.userType == UserType.Classic) 
                destination = new Vector2(rt.sizeDelta.x + stretchToParent.leftMargin + stretchToParent.rightMargin, -stretchToParent.topMargin);
            else
                destination = -(rt.sizeDelta.y + (transform as RectTransform).sizeDelta.y * stretchToParent.customPivot.y) * Vector2.up;
            
            _screen.HideAnimation(destination);
        }

        public void MuteDialog() {
            if (currentDialog != null) {
                // Stops the audio only while a dialog is current. The dialog itself stays open.
                if (_audioSource != null && _audioSource.isPlaying)
                    _audioSource.Stop();
            }
        }
        
        public void Kill(bool complete = false) {
            _screen.Kill(complete);
        }

        public void Complete(bool withCallbacks = true) {
            _screen.Complete(withCallbacks);
        }
    }
}
