/*
 * Mirrors the active user's head and hands onto three marker transforms under a separate root
 * object, and keeps this component's own transform under the user's head at floor level. Start
 * builds the marker hierarchy and subscribes to NotifyManager messages. The active user arrives
 * either through an "active_user_change" message or by lazy lookup in Update. Assigning the user
 * caches optional "IK" child transforms and measures the model's heights from the reference
 * transforms. Each Update then copies the head and hand poses onto the markers and repositions
 * this object, and teleport messages from the current user trigger the same repositioning.
 */
using ZALRAZO.Unity.Interfaces;
using ZALRAZO.Unity.XR.Interfaces;
using ZALRAZO.Utils;
using UnityEngine;
using UnityEngine.Serialization;
using ILogging = ZALRAZO.Utils.Log.ILogging;

namespace ZALRAZO.Unity.XR
{
    public class AvatarVRIK : MonoBehaviour, IAvatarVRIK_Wrapper, Unity.IGameObject
    {
        [SerializeField]
        [FormerlySerializedAs("referenceHeadTop")]
        private Transform _referenceHeadTop;

        [SerializeField]
        [FormerlySerializedAs("referenceHead")]
        private Transform _referenceHead;

        [SerializeField]
        [FormerlySerializedAs("referenceBottom")]
        private Transform _referenceBottom;

        private float _modelTotalHeight;
        private float _modelNeckToHeadHeight;

        public Transform referenceHeadTop
        {
            get { return _referenceHeadTop; }
            set { _referenceHeadTop = value; }
        }

        public Transform referenceHead
        {
            get { return _referenceHead; }
            set { _referenceHead = value; }
        }

        public Transform referenceBottom
        {
            get { return _referenceBottom; }
            set { _referenceBottom = value; }
        }

        public float handToHeadMaxDistance = 1;

        private IHuman _human;

        /// <summary>
        /// Root object created in Start; it holds the Head, RightHand and LeftHand markers, which
        /// Update moves every frame.
        /// </summary>
        private Transform localRoot;

        private Transform localHead;
        private Transform localLeftHand;
        private Transform localRightHand;

        private Transform headIK;
        private Transform leftHandIK;
        private Transform rightHandIK;

        public IHuman human
        {
            get
            {
                return _human;
            }
            private set
            {
                // Heights and IK lookups are recomputed only when a different user is assigned, so
                // assigning the same user again changes nothing.
                if (_human != value)
                {
                    _human = value;

                    if (_human != null)
                    {
                        // Find returns null when no child named "IK" exists, and Update then falls
                        // back to the raw head or hand transform.
                        headIK = human.head.transform.Find("IK");
                        rightHandIK = human.rightHand.transform.Find("IK");
                        leftHandIK = human.leftHand.transform.Find("IK");
                        // All three reference transforms must be assigned before a non-null user
                        // is set, or these reads throw. Example: head top y 1.8 and bottom y 0
                        // give 1.8; with head y 1.6 the neck-to-head height is 0.2.
                        _modelTotalHeight =
                            Mathf.Abs((referenceHeadTop.position.y - referenceBottom.position.y));
                        _modelNeckToHeadHeight =
                            Mathf.Abs((referenceHeadTop.position.y - referenceHead.position.y));
                    }
                }
            }
        }

        [Header("Transform Noise Reduction")]
        public bool enableNr = true;

        public TransformNoiseReduction nrRightHand;
        public TransformNoiseReduction nrLeftHand;

        private void Start()
        {
            GameObject localRootGO = new GameObject("VRIK@" + this.name);
            localRoot = localRootGO.transform;
            // Only the root's starting position is set here, and the markers' poses come entirely
            // from Update.
            localRoot.position = transform.position;

            GameObject localHeadGO = new GameObject("Head");
            localHead = localHeadGO.transform;
            localHead.parent = localRootGO.transform;

            GameObject localRightHandGO = new GameObject("RightHand");
            localRightHand = localRightHandGO.transform;
            localRightHand.parent = localRootGO.transform;

            GameObject localLeftHandGO = new GameObject("LeftHand");
            localLeftHand = localLeftHandGO.transform;
            localLeftHand.parent = localRootGO.transform;

            // Unsubscribed in OnDestroy so the manager keeps no handler for a destroyed component.
            NotifyManager.instance.OnMessage += OnMessage;
        }

        private void OnDestroy()
        {
            // The Unity object check skips unsubscribing when the manager is already gone, for
            // example during scene teardown.
            if (NotifyManager.instance)
            {
                NotifyManager.instance.OnMessage -= OnMessage;
            }
        }

        private void OnMessage(MonoBehaviour sender, string message, params object[] parameters)
        {
            // The sender check means only the manager itself can switch the tracked user.
            if (message == "active_user_change" && sender is NotifyManager)
            {
                human = NotifyManager.instance.activeUser;
            }

            // Teleports are handled only when the sender is the tracked user's own object.
            if (message == "user_teleport_peri" && sender != null && human != null &&
                sender.gameObject == human.gameObject)
                SetPosition(human);
        }

        private void SetPosition(IHuman human)
        {
            Vector3 realHeadPosition = human.head.transform.position;

            // Keeps the head's horizontal position but uses the user's root height. Example: head
            // at (1, 1.7, 2) with the root at y 0 places this object at (1, 0, 2).
            realHeadPosition.y = human.transform.position.y;
            transform.position = realHeadPosition;
        }

        private void Update()
        {
            // Picks up a user that became active before this component subscribed or without a
            // message reaching it.
            if (human == null && NotifyManager.isInstantiated)
            {
                human = NotifyManager.instance.activeUser;
            }

            if (human != null)
            {
                // The head marker prefers the cached IK child's pose over the head's own transform
                // when one was found.
                if (headIK == null)
                {
                    localHead.SetPositionAndRotation(human.head.transform.position, human.head.transform.rotation);
                }
                else
                {
                    localHead.SetPositionAndRotation(headIK.position, headIK.rotation);
                }

                // The hand markers follow the same rule as the head marker.
                if (rightHandIK == null)
                {
                    localRightHand.SetPositionAndRotation(human.rightHand.transform.position, human.rightHand.transform.rotation);
                }
                else
                {
                    localRightHand.SetPositionAndRotation(rightHandIK.position, rightHandIK.rotation);
                }

                if (leftHandIK == null)
                {
                    localLeftHand.SetPositionAndRotation(human.leftHand.transform.position, human.leftHand.transform.rotation);
                }
                else
                {
                    localLeftHand.SetPositionAndRotation(leftHandIK.position, leftHandIK.rotation);
                }

                // Runs after the markers are updated, so this object follows the head every frame,
                // not only on teleport.
                SetPosition(human);
            }
        }

        [ContextMenu("Calibrate")]
        private void Calibrate()
        {
            Transform humanHead = human.head.transform;
            Transform humanRightHand = human.rightHand.transform;
            var humanLeftHand = human.leftHand.transform;
        }

        private void OnDrawGizmos()
        {
            // localHead exists only after Start has run, so nothing is drawn before then.
            if (localHead)
            {
                Color color = Color.magenta;
                color.a = 0.8f;
                Gizmos.color = color;
                Gizmos.DrawSphere(localHead.transform.position, 0.1f);
                Gizmos.DrawSphere(nrRightHand.position.value, 0.05f);
                Gizmos.DrawSphere(nrLeftHand.position.value, 0.05f);
            }
        }

        #region Logging

        private static ZALRAZO.Utils.Log.ILogger _logger;

        /// <summary>
        /// The logger is created on first use. If no logging implementation is found, it stays null
        /// and the lookup is tried again on the next access.
        /// </summary>
        public static ZALRAZO.Utils.Log.ILogger logger =>
            _logger ??= Implementator.Get<ILogging>()?.Get("UnityLogger", "AVATAR");

        /// <summary>
        /// Calls to these methods are removed at compile time unless DEBUG_AVATAR is defined, so
        /// their arguments are not evaluated either.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG_AVATAR")]
        public static void Log(string format, params object[] paramList)
        {
            logger.Info(format, paramList);
        }

        [System.Diagnostics.Conditional("DEBUG_AVATAR")]
        public static void LogWarning(string format, params object[] paramList)
        {
            logger.Warn(format, paramList);
        }

        [System.Diagnostics.Conditional("DEBUG_AVATAR")]
        public static void LogError(string format, params object[] paramList)
        {
            logger.Error(format, paramList);
        }

        #endregion
    }
}
