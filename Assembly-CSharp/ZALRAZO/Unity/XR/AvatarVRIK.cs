/*
 * Drives an IK solver from the active user's tracked head and hands. After one frame, AsyncInit
 * builds a detached root holding Head, RightHand and LeftHand target transforms, then assigns the
 * active user, whose setter fetches the IVRIK_Wrapper on this object and hands it those targets.
 * Each Update copies head and hand poses onto the targets, keeps this object under the head at the
 * user's floor height, and sets each arm weight to 0 or 1 using a TransformNoiseReduction fed with
 * that hand. Teleports call ForceRefresh, which snaps the targets and resets the solver.
 */
using System.Collections;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.AsyncInit;
using ZALRAZO.Core.Utils;
using Log = ZALRAZO.Core.Utils.Log;
using UnityEngine;
using UnityEngine.Serialization;

namespace ZALRAZO.Unity.XR
{
    public class AvatarVRIK : SimpleAsyncInitable, IAvatarVRIK_Wrapper
    {
        /// <summary>
        /// Read once in the human setter together with referenceHead and referenceBottom to measure
        /// the model, so all three must be assigned before a user is set.
        /// </summary>
        [SerializeField] [FormerlySerializedAs("referenceHeadTop")]
        private Transform _referenceHeadTop;
        [SerializeField] [FormerlySerializedAs("referenceHead")] 
        private Transform _referenceHead;
        [SerializeField] [FormerlySerializedAs("referenceBottom")] 
        private Transform _referenceBottom;

        // Anthropometry
        private float _modelTotalHeight;
        private float _modelNeckToHeadHeight;

        // local
        private Transform _localRoot;
        /// <summary>
        /// Solver targets created in AsyncInit under their own root rather than under the avatar,
        /// so moving the avatar does not move them.
        /// </summary>
        private Transform _localHead;
        private Transform _localLeftHand;
        private Transform _localRightHand;
        
        // reference (IK Bone)
        private Transform _headIK;
        /// <summary>
        /// Optional child named IK under the user's head and hands; when found, its pose is used as
        /// the target, otherwise Update and UpdateArm fall back to the tracked transform.
        /// </summary>
        private Transform _leftHandIK;
        private Transform _rightHandIK;
        

        /// <summary>
        /// Farthest the averaged hand position may be from the head, in world units, for that arm
        /// to get weight 1 while noise reduction is enabled.
        /// </summary>
        public float handToHeadMaxDistance = 1.0f;

        /// <summary>
        /// When false, arm weights are always 1 and the hand-to-head range check is skipped.
        /// </summary>
        [Header("Transform Noise Reduction")]
        public bool enableNr = true;

        /// <summary>
        /// Per-hand filters; UpdateArm updates them every frame even with enableNr off, and
        /// OnDrawGizmos draws their averaged positions.
        /// </summary>
        public TransformNoiseReduction nrRightHand;
        public TransformNoiseReduction nrLeftHand;
        
        public Transform referenceHeadTop
        {
            get => _referenceHeadTop;
            set => _referenceHeadTop = value;
        }

        public Transform referenceHead
        {
            get => _referenceHead;
            set => _referenceHead = value;
        }

        public Transform referenceBottom
        {
            get => _referenceBottom;
            set => _referenceBottom = value;
        }

        public IHuman human {
            get
            {
                return _human;
            } 
            private set
            {
                // Assigning the same user again returns early, so the lookups below run only on a
                // change; null is stored but leaves ik and the IK bones as they were.
                if(_human == value) return;
                _human = value;
                
                if (_human == null) return;
                // Assigning ik runs its setter, which passes the local targets to the solver, so
                // AsyncInit must create them before setting human.
                ik = GetComponent<IVRIK_Wrapper>();

                // Find returns null when there is no IK child, which selects the tracked-pose
                // fallback.
                _headIK = human.head.transform.Find("IK");
                _rightHandIK = human.rightHand.transform.Find("IK");
                _leftHandIK = human.leftHand.transform.Find("IK");
                
                //if is human model can detect settings or any thing else
                _modelTotalHeight = Mathf.Abs(referenceHeadTop.position.y - referenceBottom.position.y);
                // Absolute world-space Y differences: with head top at 1.8, head at 1.6 and bottom
                // at 0 they give 1.8 and 0.2, taken from the model's pose at the moment the user
                // is assigned.
                _modelNeckToHeadHeight = Mathf.Abs(referenceHeadTop.position.y - referenceHead.position.y);
            }
        }
        
        public IVRIK_Wrapper ik
        {
            get => _ik;
            set
            {
                _ik = value;
                // Every assignment pushes the current local head and hand targets into the new
                // solver.
                _ik?.SetSolverData(_localHead, _localLeftHand, _localRightHand);
            }
        }




        public override string asyncInitFamily => XRAsyncInitFamiliesData.AVATAR;
        private IHuman _human;
        private IVRIK_Wrapper _ik;
        
        /// <summary>
        /// Waits one frame, builds the target hierarchy, then assigns the user; this order lets the
        /// ik setter find existing targets.
        /// </summary>
        public override IEnumerator AsyncInit()
        {
            // Use wait for one frame to ensure the manager is correctly initialized
            yield return null;
         
            //Create a clone
            GameObject localTransform = new GameObject("VRIK@" + name);
            _localRoot = localTransform.transform;
            // The root only gets a starting position; afterwards only its children are moved.
            _localRoot.position = transform.position;

            GameObject localHead = new GameObject("Head");
            _localHead = localHead.transform;
            _localHead.parent = localTransform.transform;
            
            GameObject localRightHand = new GameObject("RightHand");
            _localRightHand = localRightHand.transform;
            _localRightHand.parent = localTransform.transform;
            
            GameObject localLeftHand = new GameObject("LeftHand");
            _localLeftHand = localLeftHand.transform;
            _localLeftHand.parent = localTransform.transform;

            human = NotifyManager.instance.activeUser;
            
            
            NotifyManager.instance.activeUser.OnUserTeleport += OnUserTeleport;
            asyncInitDone = true;
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            // Unsubscribes only while an active user is assigned, matching the subscription made
            // on that user in AsyncInit.
            if (NotifyManager.isActiveUserAssigned)
                NotifyManager.instance.activeUser.OnUserTeleport -= OnUserTeleport;
        }

        public void ForceRefresh()
        {
            // Does nothing if the user is destroyed; otherwise snaps the head target to the raw
            // tracked head, repositions the avatar and calls ResetSolver.
            if (IGameObjectHelper.IsDestroyed(human)) return;

            _localHead.SetPositionAndRotation(human.head.transform.position, human.head.transform.rotation);
            SetPosition(human);
            ik.ResetSolver();
        }

        private void OnUserTeleport(Teleport.State state)
        {
            ForceRefresh();
        }

        private void SetPosition(IHuman human)
        {
            // Compute Y Value for position
            if(human.head != null)
            {
                // Keeps X and Z under the tracked head but takes Y from the user's root: a head at
                // (2, 1.7, 3) with root Y 0 puts the avatar at (2, 0, 3).
                Vector3 vectorPosition = human.head.transform.position;
                vectorPosition.y = human.transform.position.y;
                transform.position = vectorPosition;
            }
        }

        private void Update()
        {
            // Idle until AsyncInit finishes; a user missing at init is picked up here once
            // NotifyManager exists.
            if (!asyncInitDone || !active)
                return;

            if (human == null && NotifyManager.isInstantiated)
                human = NotifyManager.instance.activeUser;

            if (human == null)
                return;

            // The head target follows the head's IK child when present, else the tracked head.
            if (_headIK == null)
                _localHead.SetPositionAndRotation(human.head.transform.position, human.head.transform.rotation);
            else
                _localHead.SetPositionAndRotation(_headIK.position, _headIK.rotation);
            SetPosition(human);

            // Set arm weight
            ik.SetSolverRightArmWeights(UpdateArm(_localRightHand, _rightHandIK, human.rightHand.transform, -human.rightHand.transform.right, human.rightHand.transform.forward, nrRightHand));
            // The right hand looks along its negated right axis and the left along its right axis,
            // both using the hand's forward as up.
            ik.SetSolverLeftArmWeights(UpdateArm(_localLeftHand, _leftHandIK, human.leftHand.transform, human.leftHand.transform.right, human.leftHand.transform.forward, nrLeftHand));
        }

        /// <summary>
        /// Places the hand target, then returns the arm weight: 1 when the filter's distance flag
        /// is set and its averaged hand lies within handToHeadMaxDistance of the head, always 1
        /// with enableNr off, else 0. With a limit of 1.0 and an averaged hand 0.6 away, a set flag
        /// gives 1.
        /// </summary>
        private float UpdateArm(Transform local, Transform referenceIK, Transform humanHand, Vector3 lookRotationForward, Vector3 lookRotationUp, TransformNoiseReduction nr)
        {
            // Move VRIK Hands
            if (referenceIK == null)
                local.SetPositionAndRotation(humanHand.position, Quaternion.LookRotation(lookRotationForward, lookRotationUp));
            else
                local.SetPositionAndRotation(referenceIK.position, referenceIK.rotation);

            float result = 0f;
            // The filter gets the raw hand, not the IK child, and its averaged position only
            // changes when a batch completes.
            nr.Update(humanHand);
            if(nr.distanceOverload.value || !enableNr)
            {
                if(Vector3.Distance(nr.position.value, _human.head.transform.position) <= handToHeadMaxDistance || !enableNr)
                    result = 1f;
            }
            return result;
        }

        /// <summary>
        /// Editor context-menu action handing the user's tracked head and hands to the solver's
        /// calibration; human and ik must already be set.
        /// </summary>
        [ContextMenu("Calibrate")]
        void Calibrate()
        {
            Transform referenceHead = human.head.transform;
            Transform referenceRightHand = human.rightHand.transform;
            Transform referenceLeftHand = human.leftHand.transform;
            
            ik.Calibrate(referenceHead, referenceRightHand, referenceLeftHand);
        }

        void OnDrawGizmos()
        {
            // Drawn only once AsyncInit has created the head target; the hand spheres show the
            // filtered averages, which lag the real hands.
            if(_localHead)
            {
                Color cr = Color.magenta;
                cr.a = 0.8f;
                Gizmos.color = cr;
                Gizmos.DrawSphere(_localHead.transform.position, 0.1f);
                
                Gizmos.DrawSphere(nrRightHand.position.value, 0.05f);
                Gizmos.DrawSphere(nrLeftHand.position.value, 0.05f);
            }

        } 
        #region Log
        static private Log.ILogger _logger;

        /// <summary>
        /// Created lazily from the registered ILogging; if none is registered it stays null and is
        /// looked up again on the next access.
        /// </summary>
        static public Log.ILogger logger {
            get {
                if(_logger == null) {
                    Log.ILogging logging = Implementator.Get<Log.ILogging>();
                    if(logging != null)
                        _logger = logging.Get("UnityLogger", "AVATAR");
                }
                return _logger;
            }
        }
        /// <summary>
        /// Calls to these methods, including evaluation of their arguments, are compiled out unless
        /// DEBUG_AVATAR is defined.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG_AVATAR")]
        static public void Log(string format, params object[] paramList)
        {
            logger.Info(format, paramList);
        }

        [System.Diagnostics.Conditional("DEBUG_AVATAR")]
        static public void LogWarning(string format, params object[] paramList)
        {
            logger.Warn(format, paramList);
        }

        [System.Diagnostics.Conditional("DEBUG_AVATAR")]
        static public void LogError(string format, params object[] paramList)
        {
            logger.Error(format, paramList);
        }


        #endregion
    }
}
