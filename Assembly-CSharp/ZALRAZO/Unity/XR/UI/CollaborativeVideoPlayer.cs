/*
 * Plays a video from a URL in a singleton window with a time slider and a play/pause button whose
 * sprite shows the next action. Show sizes the window, creates on first use the render texture the
 * player draws into, and starts playback. DoUpdate keeps the slider in step with playback, and
 * moving the slider seeks the player. Hiding stops playback, while a focus change or the Escape
 * key pauses it.
 */
using System.Collections;

using ZALRAZO.Core;
using ZALRAZO.Unity.UI;
using ZALRAZO.Unity.XR;
using ZALRAZO.Core.Unity.Validator;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using ZALRAZO.Core.Unity;
using UnityEngine.InputSystem;

namespace ZALRAZO.Unity.XR.UI
{
    public class CollaborativeVideoPlayer : UIWindow
    {
        public static CollaborativeVideoPlayer instance
        {
            get; private set;
        }

        [SerializeField, Required]
        private VideoPlayer _videoPlayer = null;
        [SerializeField, Required]
        private Slider _timeSlider = null;
        [SerializeField, Required]
        private Button _playButton = null;
        [SerializeField, Interface(typeof(ITextMeshProUGUI_Wrapper))]
        private UnityEngine.Object _header = null;
        [SerializeField, Required]
        private Sprite _playSprite = null;
        [SerializeField, Required]
        private Sprite _pauseSprite = null;

        /// <summary>
        /// Created on the first Show from the player's rect size and reused for every later video.
        /// </summary>
        private RenderTexture _renderTexture;

        [SerializeField, Required, Range(0.1f, 1.0f)]
        private float _flexibleWidth = 0.4f;
        public float flexibleWidth => _flexibleWidth;

        public override string asyncInitFamily => "106_GENERAL_UIS";

        /// <summary>
        /// The first window to wake registers itself as the shared instance; any later one destroys
        /// its own GameObject.
        /// </summary>
        public override void Awake()
        {
            if (instance.IsDestroyed())
            {
                instance = this;

                base.Awake();
            }
            else
            {
                Destroy(gameObject);
            }
        }

        public override IEnumerator AsyncInit()
        {
            _timeSlider.onValueChanged.AddListener(OnValueChanged);

            yield return base.AsyncInit();
        }

        /// <summary>
        /// Runs on focus changes in both directions; once init is done, any playing video is
        /// paused.
        /// </summary>
        void OnApplicationFocus(bool focused)
        {
            if (asyncInitDone)
            {
                if (_videoPlayer.isPlaying)
                {
                    _playButton.image.sprite = _playSprite;
                    _videoPlayer.Pause();
                }
            }
        }

        public override void DoUpdate()
        {
            base.DoUpdate();

            // On met a jour la progression en mode non manuel
            if (_videoPlayer.isPlaying)
            {
                // Writes the fraction played without notifying, so OnValueChanged does not seek
                // back to the same point; for example, 30 s into a 120 s video gives 0.25.
                _timeSlider.SetValueWithoutNotify((float)(_videoPlayer.time / _videoPlayer.length));
            }
            
            if(Keyboard.current != null && Keyboard.current.escapeKey.wasPressedThisFrame)
            {
                if (_videoPlayer.isPlaying)
                {
                    _playButton.image.sprite = _playSprite;
                    _videoPlayer.Pause();
                }
            }
        }

        /// <summary>
        /// Static entry point that works on the shared instance, so a window must have registered
        /// in Awake before it is called.
        /// </summary>
        public static void Show(string url, string title)
        {
            instance.transform.SetAsLastSibling();

            (instance._header as ITextMeshProUGUI_Wrapper).text = $"Lecture en cours de  \"{title}\"";

            instance.Resize();
            instance.Show();

            if (instance._renderTexture.IsNull())
            {
                RectTransform rect = instance._videoPlayer.transform as RectTransform;
                // Uses the rect's size delta truncated to whole pixels and a 24-bit depth buffer.
                instance._renderTexture = new RenderTexture((int)rect.sizeDelta.x, (int)rect.sizeDelta.y, 24, RenderTextureFormat.Default)
                {
                    name = "VideoPlayer"
                };
                instance._videoPlayer.targetTexture = instance._renderTexture;
                instance._videoPlayer.GetComponent<RawImage>().texture = instance._renderTexture;
            }

            instance._videoPlayer.url = url;
            instance._videoPlayer.Play();
            instance._playButton.image.sprite = instance._pauseSprite;
        }

        public override void Hide(bool result = true)
        {
            _videoPlayer.Stop();

            base.Hide(result);
        }

        /// <summary>
        /// In cave mode the width is 95% of the parent canvas width, and it is left unchanged when
        /// the parent has no Canvas. Otherwise it is the screen width times _flexibleWidth, for
        /// example 1920 × 0.4 = 768.
        /// </summary>
        protected void Resize()
        {
            if(XREnvironment.isCave)
            {
                if(transform.parent.TryGetComponent(out Canvas canvas))
                {
                    float parentWidth = (canvas.transform as RectTransform).sizeDelta.x;
                    Debug.LogFormat("ParentWidth = {0}", parentWidth);

                    _stretchComponent.fixedWidth = parentWidth * 0.95f;
                }
            }
            else
            {
                _stretchComponent.fixedWidth = Screen.width * _flexibleWidth;
            }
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
        /// Seeks only when a video is playing or paused; a value of 0.5 on a 120 s video moves to
        /// 60 s.
        /// </summary>
        private void OnValueChanged(float newValue)
        {
            if (_videoPlayer.isPlaying || _videoPlayer.isPaused)
            {
                double time = _videoPlayer.length * newValue;
                _videoPlayer.time = time;
            }
        }
    }
}
