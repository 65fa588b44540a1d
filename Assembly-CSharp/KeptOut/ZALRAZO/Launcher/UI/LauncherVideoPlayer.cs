/*
 * Plays a video from a URL in a popup, drawing into a render texture shown by a RawImage, with a
 * play/pause button and a seek slider. Show opens the popup, creates the texture on first use and
 * starts playback. Update moves the slider with the playback time, and dragging the slider seeks.
 * Escape and an application focus event both pause playback, while Hide stops it.
 */
using ZALRAZO.Unity;
using ZALRAZO.Unity.UI;
using ZALRAZO.Unity.UIManager;
using ZALRAZO.Unity.Validator;
using ZALRAZO.Unity.XR;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace ZALRAZO.Launcher.UI
{
    public class LauncherVideoPlayer : PopupBase
    {
        public override string asyncInitFamily => "501_LOADING_UI_APPS";

        public static LauncherVideoPlayer instance { get; private set; }

        [SerializeField, Required]
        private VideoPlayer _videoPlayer;

        [SerializeField, Required]
        private Slider _timeSlider;

        [SerializeField, Required]
        private Button _playButton;

        [SerializeField, Required]
        private Transform _headerTransform;
        private ITextMeshProUGUI_Wrapper _header;

        [SerializeField, Required]
        private Sprite _playSprite;

        [SerializeField, Required]
        private Sprite _pauseSprite;

        private RenderTexture _renderTexture;

        public override void Awake()
        {
            base.Awake();
            instance = this;
        }

        protected override IEnumerator InternalInit()
        {
            yield return null;
            _header = _headerTransform.GetComponent<ITextMeshProUGUI_Wrapper>();

            _timeSlider.onValueChanged.AddListener(OnValueChanged);
            // Pauses on a focus event only after async init has finished and while playing; the
            // button then shows the play sprite.
            ReplayManager.preDefaultTime.delegateEvents.OnApplicationFocus += (value) =>
            {
                if (asyncInitDone && _videoPlayer.isPlaying)
                {
                    _playButton.image.sprite = _playSprite;
                    _videoPlayer.Pause();
                }
            };
        }


        internal static void Show(string url, string title)
        {
            // Closes the FAQ prompt first. Requires both popup instances to exist and this one to
            // have run InternalInit, so that _header is set.
            FAQPrompt.instance.ClosePopup();
            instance._header.text = $"Lecture en cours de  \"{title}\"";
            instance.FinalizeShow();

            // Created only once, sized from the player's rect: e.g. a 1280×720 rect gives a
            // 1280×720 ARGB32 texture with a 24-bit depth buffer. Later calls reuse it even if the
            // rect has changed.
            if (instance._renderTexture == null)
            {
                RectTransform rectTransform = instance._videoPlayer.transform as RectTransform;
                instance._renderTexture = new RenderTexture((int)rectTransform.sizeDelta.x, (int)rectTransform.sizeDelta.y, 24, RenderTextureFormat.ARGB32);
                instance._renderTexture.name = nameof(VideoPlayer);
                instance._videoPlayer.targetTexture = instance._renderTexture;
                instance._videoPlayer.GetComponent<RawImage>().texture = instance._renderTexture;
            }
            instance._videoPlayer.url = url;
            instance._videoPlayer.Play();
            instance._playButton.image.sprite = instance._pauseSprite;
        }

        public void Hide()
        {
            // Stops rather than pauses, so nothing keeps playing behind the closed popup.
            _videoPlayer.Stop();
            Hide(true);
        }

        public void PlayPause()
        {
            if (_videoPlayer.isPlaying)
            {
                _playButton.image.sprite = _playSprite;
                _videoPlayer.Pause();
            }
            else
            {
                _playButton.image.sprite = _pauseSprite;
                _videoPlayer.Play();
            }
        }

        /// <summary>
        /// Seeks to the slider's fraction of the clip length, e.g. 0.5 on a 120 s clip jumps to 60
        /// s. Ignored unless the video is playing or paused.
        /// </summary>
        private void OnValueChanged(float newValue)
        {
            if (_videoPlayer.isPlaying || _videoPlayer.isPaused)
            {
                var time = _videoPlayer.length * newValue;
                _videoPlayer.time = time;
            }
        }

        private void Update()
        {
            if (_videoPlayer.isPlaying)
            {
                // SetValueWithoutNotify keeps this sync from firing OnValueChanged and seeking
                // back into the clip.
                _timeSlider.SetValueWithoutNotify((float)(_videoPlayer.time / _videoPlayer.length));
            }

            // Escape only pauses playback; it does not close the popup.
            if (asyncInitDone && Input.GetKeyDown(KeyCode.Escape))
            {
                if (_videoPlayer.isPlaying)
                {
                    _playButton.image.sprite = _playSprite;
                    _videoPlayer.Pause();
                }
            }
        }
    }
}
