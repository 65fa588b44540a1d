/*
 * A world-space radial progress indicator that turns to face its user and can be recorded and
 * replayed. SetActive shows or hides it, resets the fill, picks the icon for a DisplayType and
 * turns it toward the user's head. SetProgress drives the fill amount and can move the indicator.
 * While recording, SaveData stores each frame's pose, scale and visibility. During replay,
 * LoadData loads frames and ReplayUpdateReplaying blends between the two loaded frames. The log
 * helpers compile away unless DEBUG_CLICKDELAY is defined.
 */
using ZALRAZO.Unity;
using ZALRAZO.Core.Unity.Validator;
using ZALRAZO.Core.Utils.JSON;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.UI;
using ZALRAZO.Unity.XR;
using ZALRAZO.Core.Utils.Log;
using ZALRAZO.Core.Utils;
using ZALRAZO.Core.Unity;

namespace ZALRAZO.Unity.XR
{
    public class ClickDelay : ReplayableBase
    {
        [SerializeField, Required] private Image _image = default;
        [SerializeField, Required] private Image _icon = default;
        [SerializeField, Required] private Sprite _handSprite = default;
        [SerializeField, Required] private Sprite _infoSprite = default;
        [SerializeField, Required] private Sprite _lookupSprite = default;
        [SerializeField, Required] private Sprite _questionSprite = default;
        [SerializeField, Required] private Sprite _trashSprite = default;
        [SerializeField, Required] private Sprite _releaseSprite = default;

        public IUser activeUser;

        /// <summary>
        /// One recorded frame; two frames compare equal when all four fields match, and GetHashCode
        /// mixes the same four fields so it agrees with Equals.
        /// </summary>
        private class FrameData
        {
            public Vector3 position;
            public Quaternion rotation;
            public Vector3 scale;
            public bool visible;

            public override bool Equals(object obj)
            {
                bool equal = obj is FrameData;
                if (equal)
                {
                    if (this.position != (obj as FrameData).position) equal = false;
                    if (this.rotation != (obj as FrameData).rotation) equal = false;
                    if (this.scale != (obj as FrameData).scale) equal = false;
                    if (this.visible != (obj as FrameData).visible) equal = false;
                }

                return equal;
            }

            public override int GetHashCode()
            {
                int hash = 23;
                hash = hash * 13 + position.GetHashCode();
                hash = hash * 13 + rotation.GetHashCode();
                hash = hash * 13 + scale.GetHashCode();
                hash = hash * 13 + visible.GetHashCode();
                return hash;
            }

            public override string ToString()
            {
                // Visibility is left out of the text, so two frames that differ only in visibility
                // print the same.
                return string.Format("{0} Transform: {1} {2} {3}", ReplayManager.prefix, position, rotation, scale);
            }
        }

        public override OrderingLevel orderingLevel => OrderingLevel.Ordered;
        public override string asyncInitFamily => "103_GENERAL_BEHAVIOURS";

        private void Start()
        {
            SetProgress(0, null);
        }

        public enum DisplayType { hand, trash, question, lookup, info, release};
        /// <summary>
        /// A null user keeps the previous activeUser, so callers can re-show the indicator without
        /// passing the user again.
        /// </summary>
        public void SetActive(bool value, DisplayType displayType = DisplayType.hand, IUser user = null)
        {
            if (user != null) activeUser = user;
            SetProgress(0, null);
            gameObject.SetActive(value);

            // A value outside the enum leaves the previous icon in place.
            switch (displayType)
            {
                case DisplayType.hand: _icon.sprite = _handSprite; break;
                case DisplayType.trash: _icon.sprite = _trashSprite; break;
                case DisplayType.question: _icon.sprite = _questionSprite; break;
                case DisplayType.lookup: _icon.sprite = _lookupSprite; break;
                case DisplayType.info: _icon.sprite = _infoSprite; break;
                case DisplayType.release: _icon.sprite = _releaseSprite; break;
            }

            // Only a shown indicator is turned, and LookAtUser also checks this object's
            // activeInHierarchy.
            if (value)
            {
                LookAtUser();
            }
        }

        private void LookAtUser()
        {
            // Skips the turn when the object is inactive in the hierarchy or the user has been
            // destroyed; otherwise LookAt points the forward axis at the head.
            if (gameObject.activeInHierarchy && !IGameObjectHelper.IsDestroyed(activeUser))
            {
                transform.LookAt(activeUser.head.transform);
            }
        }

        public void SetProgress(float progress, Vector3? position = null)
        {
            // Unity keeps fillAmount within 0 to 1, so a progress of 0.5 fills half the ring and
            // 1.5 shows a full ring.
            _image.fillAmount = progress;
            if (position.HasValue)
            {
                transform.position = position.Value;
            }
        }

        public override void ReplayUpdate()
        {
            LookAtUser();
        }

        public void ReplayUpdateReplaying()
        {
            // Ratio blends from fd1 to fd2; for example, a ratio of 0.25 places the indicator a
            // quarter of the way from fd1's position to fd2's. Visibility is not blended and comes
            // from fd1 alone.
            if (data.lastFrameLoaded)
            {
                transform.SetPositionAndRotation(Vector3.Lerp(data.fd1.position, data.fd2.position, data.ratio), Quaternion.Lerp(data.fd1.rotation, data.fd2.rotation, data.ratio));
                transform.localScale = Vector3.Lerp(data.fd1.scale, data.fd2.scale, data.ratio);
                gameObject.SetActive(data.fd1.visible);
            }
        }

        public void SaveData(long tick, long subtick)
        {
            FrameData frameData = new FrameData()
            {
                position = transform.position,
                rotation = transform.rotation,
                scale = transform.lossyScale,
                visible = gameObject.activeInHierarchy,
            };

            data.SaveFrame(tick, subtick, frameData);
        }

        public void LoadData(long tick, long subtick, float ratio)
        {
            data.LoadFrame(tick, subtick, ratio);
        }

        private ReplayData<FrameData> data = new ReplayData<FrameData>();
        /// <summary>
        /// A value that is not a ReplayData&lt;FrameData&gt; sets data to null.
        /// </summary>
        public IReplayData replayData { get { return data; } set { data = value as ReplayData<FrameData>; } }

        /// <summary>
        /// Calls to this method and the next two are removed at compile time unless
        /// DEBUG_CLICKDELAY is defined.
        /// </summary>
        [Conditional("DEBUG_CLICKDELAY")]
        public static void Log(string format, params object[] paramList)
        {
            logger.Info(format, paramList);
        }

        [Conditional("DEBUG_CLICKDELAY")]
        public static void LogWarning(string format, params object[] paramList)
        {
            logger.Warn(format, paramList);
        }

        [Conditional("DEBUG_CLICKDELAY")]
        public static void LogError(string format, params object[] paramList)
        {
            logger.Error(format, paramList);
        }

        private static ZALRAZO.Core.Utils.Log.ILogger _logger;
        public static ZALRAZO.Core.Utils.Log.ILogger logger
        {
            get
            {
                // Stays null while no ILogging is available, so each later read tries the lookup
                // again.
                if (_logger == null)
                {
                    var logging = Implementator.Get<ILogging>();
                    if (logging != null)
                    {
                        _logger = logging.Get("UnityLogger", "CLICKDELAY");
                    }
                }

                return _logger;
            }
        }
    }
}
