/*
 * Slides an FAQ prompt up from below the bottom-right corner of its parent once the launcher has
 * initialized and no other popup is showing, then slides it back down after a timeout or when the
 * user acts on it. Asynchronous initialization records the panel height and parks the panel
 * off-screen, and Update drives showing and hiding frame by frame. Each slide is a DOTween
 * sequence kept in _currentSequence, so Kill and Complete act on the latest one. Each new slide
 * kills the previous one first.
 */
using ZALRAZO.Launcher.UI;
using DG.Tweening;
using UnityEngine;
using ZALRAZO.Unity.XR.UI;
using ZALRAZO.Unity.Validator;

using ZALRAZO.Launcher;
using ZALRAZO.Unity;

namespace ZALRAZO.Launcher.UI
{
    public class FAQPrompt : MonoBehaviour, IAsyncInitable, ISequence
    {
        /// <summary>
        /// Seconds after showing before the prompt hides on its own; Update also hides it after 15
        /// seconds once every button manifest is updated.
        /// </summary>
        const float __DISPLAY_TIME = 30;

        public static FAQPrompt instance { get; private set; }

        [SerializeField] [Required] LauncherApplications _launcherApplication;
        [SerializeField] FAQPopup _faqPopup;

        [SerializeField] [Required] Transform _videoPopup;

        Sequence _currentSequence;
        /// <summary>
        /// Set by ShowPopup and never cleared, so the prompt slides in at most once per instance.
        /// </summary>
        bool _wasShownOnce;
        /// <summary>
        /// Height captured in AsyncInit before the anchors change; the hidden position sits this
        /// height plus 60 units below the anchor.
        /// </summary>
        float _popupHeight;
        bool _displayed;

        float _launchTime;

        public void Awake()
        {
            AsyncInitializerManager.Register(this);
        }

        public string asyncInitFamily => "504_LOADING_FAQ";

        public bool asyncInitDone { get; private set; }

        public System.Collections.IEnumerator AsyncInit()
        {
            yield return null;

            instance = this;

            RectTransform self = this.transform as RectTransform;

            _popupHeight = self.sizeDelta.y;

            self.pivot = new Vector2(1, 0);
            self.anchorMin = new Vector2(1, 0);
            self.anchorMax = new Vector2(1, 0);
            // Parks the panel below its bottom-right anchor: with a height of 200, y becomes -200
            // - 10 - 50 = -260.
            self.anchoredPosition = new Vector2(0, -_popupHeight - 10 - 50);

            asyncInitDone = true;
        }

        void Update()
        {
            // Nothing is shown or hidden while focus is lost; the Time.time checks simply take
            // effect on the first focused frame.
            if (!LauncherStatic.isFocusLost)
            {
                // Display popup after initialization, as long as there is not another popup displaying
                if (asyncInitDone && !_wasShownOnce && !VRToolsPopup.instance.visible && !SelfUpdatePopup.instance.visible && !LauncherUpdatePrompt.instance.visible && !InternetSlowWindow.isDisplayed)
                {
                    ShowPopup();
                }

                // Hide popup after the display time, or sooner once all button manifests are updated
                if (_displayed)
                {
                    // Example: if the prompt is shown at t=5, it hides once t passes 35, or once t
                    // passes 20 if all manifests are updated by then.
                    if (Time.time > _launchTime + __DISPLAY_TIME
                        || (_launcherApplication.allButtonManifestsUpdated && Time.time > _launchTime + 15f))
                    {
                        HidePopup();
                    }
                }
            }
        }

        private void ShowPopup()
        {
            _launchTime = Time.time;

            // Stops any running slide so two tweens never drive anchoredPosition at the same time.
            Kill();

            _videoPopup.gameObject.SetActive(false);

            // The video link is shown only if some resource targets the same system as the
            // launcher application; the first match is enough.
            for (int i = 0; i < LauncherStatic.applicationCustomData.resources.Count; i++)
            {
                ResourceItem resource = LauncherStatic.applicationCustomData.resources[i];
                if (resource != null && resource.system == _launcherApplication.target)
                {
                    _videoPopup.gameObject.SetActive(true);
                    break;
                }
            }

            Sequence s = DOTween.Sequence();

            UIStretchToParent.PropagateToChildren(this.transform);

            RectTransform self = this.transform as RectTransform;
            // Set here with the correct sizedelta
            self.pivot = new Vector2(1, 0);
            self.anchorMin = new Vector2(1, 0);
            self.anchorMax = new Vector2(1, 0);
            self.anchoredPosition = new Vector2(0, -_popupHeight - 10 - 50);

            // Slides from the parked position to the corner over one second.
            s.Append(self.DOAnchorPos(new Vector2(0, 0), 1f));

            _currentSequence = s;

            _wasShownOnce = true;
            _displayed = true;
        }

        private void HidePopup()
        {
            // The guard makes repeated calls from the timeout, the close button and OpenFAQ do
            // nothing once the prompt is already hiding.
            if (_displayed)
            {
                Kill();

                Sequence s = DOTween.Sequence();
                RectTransform self = this.transform as RectTransform;
                s.Append(self.DOAnchorPos(new Vector2(0, -_popupHeight - 10 - 50), 1f));

                _currentSequence = s;
                _wasShownOnce = true;
                _displayed = false;

                // The object is hidden only after the slide-out finishes, so killing the sequence
                // without completing it skips this.
                s.OnComplete(() => { this.gameObject.HideElement(); });
            }
        }

        public void OpenFAQ()
        {
            _faqPopup.Show();

            HidePopup();
        }

        public void OnClickOpenVideos()
        {
            _launcherApplication.GoToVideosGrid();
            // Only the video link is turned off; the prompt itself stays until its timer or a
            // close call hides it.
            _videoPopup.gameObject.SetActive(false);

            UIStretchToParent.PropagateToChildren(this.transform);
        }

        public void ClosePopup()
        {
            HidePopup();
        }

        /// <summary>
        /// With complete set to true, the tween jumps to its end before being killed.
        /// </summary>
        public void Kill(bool complete = false)
        {
            if (_currentSequence != null)
            {
                _currentSequence.Kill(complete);
            }
        }

        public void Complete(bool withCallbacks = true)
        {
            if (_currentSequence != null)
            {
                _currentSequence.Complete(withCallbacks);
            }
        }

        public void OnDestroy()
        {
            AsyncInitializerManager.Unregister(this);
        }
    }
}
