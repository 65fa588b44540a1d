/*
 * Turns a keyhole target between a locked and an unlocked rotation when one of its associated keys
 * is placed on its mountpoint. DoInteract places the key. The mountpoint's "placed_on_mountpoint"
 * message reaches OnMessage, which starts LockSequence or UnlockSequence: a DOTween rotation of
 * the pivot, which is the tumbler, this transform or the key mountpoint. Each phase goes through
 * the state setter. It plays sounds and, when NotifyManager exists, raises UnityEvents, forwards
 * Lock or Unlock to the ILockable and broadcasts the new phase. In PlaceSwitchRemove mode that
 * broadcast returns to OnMessage, which hands the key back to the user who placed it.
 */
using System;
using System.Collections.Generic;
using ZALRAZO.Unity.XR.Mountpoint;
using DG.Tweening;
using DG.Tweening.CustomPlugins;
using UnityEngine;
using UnityEngine.Events;
using ZALRAZO.Core.Unity.Validator;
using ZALRAZO.Core.Utils.Log;
using ZALRAZO.Unity;
using ZALRAZO.Core.Unity.Interfaces;
using ZALRAZO.Core.Unity;

namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// A keyhole representation on the scene.
    /// </summary>
    [AddComponentMenu("ZALRAZO/Target/Lock [ITargetKey]")]
    public class Lock : TargetBase, ITargetKey
    {
        /// <summary>
        /// Backing field for state. It stays Unknown until a sequence, ManualLock, ManualUnlock or
        /// an outside caller sets it, and while it is Unknown a placed key turns nothing.
        /// </summary>
        [SerializeField]
        private State _state = State.Unknown;
        public Init onStart = Init.DoNothing;
        [Tooltip("PlaceKeyOnly: Clicking on keyHole will place the key in position and allow to call Lock and Unlock methods. Lock and Unlock methods has to be called externally.\n"+
                 "PlaceKeyUnlock_LockRemoveKey: Clicking on keyHole will place the key in position and then unlock. ")]
        public Type lockType;
        [Tooltip("Lockable has to be a ILockable script in order to work with this script.")]
        [Optional]
        public Transform lockableTarget;

        [SerializeField]
        [Required]
        [Tooltip("Key will be placed at the origin of the mountpoint.")]
        MountpointDefault _keyMountpoint;

        [Tooltip("If checked, key (or keyMounpoint if assigned) will be placed as a child of the tumbler and tumbler will rotate instead of the key.")]
        public bool rotateTumbler = false;
        [Optional]
        [Tooltip("If null, this transform will rotate with the key.")]
        public Transform tumbler = null;

        [Tooltip("List of the keys that can open this keyHole and its target")]
        public List<DeviceKey> associatedKeys = new List<DeviceKey>();
        /// <summary>
        /// Euler angles in the pivot's local space; SetAsUnlocked and SetAsLocked capture them from
        /// the current pose.
        /// </summary>
        public Vector3 unlockedRotation;
        public Vector3 lockedRotation;
        /// <summary>
        /// Raised on every real state change with the new state, after the other events, whether or
        /// not NotifyManager exists.
        /// </summary>
        public StateEvent OnEvent;
        [Optional]
        public AudioClip unlockedClip;
        [Optional]
        public AudioClip unlockingClip;
        [Optional]
        public AudioClip lockedClip;
        [Optional]
        public AudioClip lockingClip;

        /// <summary>
        /// These four fire from the state setter only when NotifyManager is instantiated. Listener
        /// exceptions are logged and not rethrown, so the rest of the setter still runs.
        /// </summary>
        public UnityEvent OnUnlocking;
        public UnityEvent OnUnlocked;
        public UnityEvent OnLocking;
        public UnityEvent OnLocked;

        /// <summary>
        /// Passed as the tween duration in seconds, so a value of 2 turns half as fast as 1.
        /// </summary>
        public float unlockingSpeed = 1;
        public Ease unlockingEase = Ease.OutExpo;

        public float lockingSpeed = 1;
        public Ease lockingEase = Ease.OutExpo;

        /// <summary>
        /// Captured by DoInteract when a key is placed. OnMessage uses them in PlaceSwitchRemove
        /// mode to put the key back in that user's hand on that side.
        /// </summary>
        IUser _user = null;
        Side _side;

        ILockable _lockableTarget;

        /// <summary>
        /// The IMountable of the last accepted key device; OnMessage grabs it back through its
        /// IHandheld component.
        /// </summary>
        ZALRAZO.Unity.XR.Mountpoint.IMountable _mountable;
        /// <summary>
        /// Latest sequence from UnlockSequence or LockSequence; Kill and Complete act only on this
        /// one.
        /// </summary>
        Sequence _currentSequence;

        protected virtual void Start()
        {
            // Caches the ILockable once. If the component lacks one, _lockableTarget stays null.
            if (lockableTarget)
            {
                _lockableTarget = lockableTarget.GetComponent<ILockable>();
            }

            // Reparenting the mountpoint under the turning pivot keeps a placed key attached while
            // the tumbler or this transform rotates. Assigning Transform.parent keeps the
            // mountpoint's world pose.
            if (rotateTumbler && _keyMountpoint)
            {
                if (tumbler)
                {
                     _keyMountpoint.transform.parent = tumbler;
                }  
                else
                {
                    // With no tumbler, this transform itself is the pivot, matching
                    // GetPivotRotation.
                    _keyMountpoint.transform.parent = this.transform;
                }
            }

        }

        #region Message
        void OnEnable()
        {
            // Subscribes to the shared message bus, so both key placements and this lock's own
            // broadcasts reach OnMessage.
            ZALRAZO.Unity.XR.NotifyManager.instance.OnMessage += OnMessage;
        }

        void OnDisable()
        {
            // The manager instance can be null by the time this runs, so the unsubscribe happens
            // only when it still exists.
            if (NotifyManager.instance != null)
            {
                ZALRAZO.Unity.XR.NotifyManager.instance.OnMessage -= OnMessage;
            }
        }
        #endregion
        #region Sequence
        public Sequence UnlockSequence()
        {
            // Setting Unlocking first plays the unlocking clip, but only when coming from Locked,
            // and raises the start events before the tween exists.
            state = State.Unlocking;
            
            Sequence newSequence = DOTween.Sequence();
            // Join adds the rotation at the start of the sequence, so the whole sequence lasts
            // unlockingSpeed seconds.
            newSequence.Join(DOInternalRotate(Quaternion.Euler(unlockedRotation), unlockingSpeed).SetEase(unlockingEase));
            // Completing this sequence sets Unlocked, which already calls Unlock on the lockable
            // through the state setter when NotifyManager exists; the call below covers the rest.
            newSequence.OnComplete( () => {
                state = State.Unlocked;

                if (lockableTarget && !NotifyManager.isInstantiated)
                {
                    _lockableTarget.Unlock();
                }
            });

            // Only stored here; the previous sequence is not stopped. This is why OnMessage and
            // the Manual methods call Kill before starting a turn while one is running.
            _currentSequence = newSequence;
            return newSequence;
        }

        public Sequence LockSequence()
        {
            state = State.Locking;
            
            Sequence newSequence = DOTween.Sequence();
            newSequence.Join(DOInternalRotate(Quaternion.Euler(lockedRotation), lockingSpeed).SetEase(lockingEase));
            // Completing this sequence sets Locked, which already calls Lock on the lockable
            // through the state setter when NotifyManager exists; the call below covers the rest.
            newSequence.OnComplete( () => {
                state = State.Locked;

                if (lockableTarget && !NotifyManager.isInstantiated)
                {
                    _lockableTarget.Lock();
                }
            });

            _currentSequence = newSequence;
            return newSequence;
        }

        /// <summary>
        /// In play mode, kills the current turn without completing it, so its OnComplete and final
        /// state never run, then animates from the present angle. Outside play mode no tween runs:
        /// the pivot jumps to the pose, and the ILockable is fetched again because Start has not
        /// run.
        /// </summary>
        public void ManualUnlock()
        {
            if (ZALRAZO.Core.Unity.PlayMode.application.isPlaying)
            {
                Kill();
                UnlockSequence();
            }
            else
            {
                SetPivotRotation(Quaternion.Euler(unlockedRotation));
                if (lockableTarget)
                {
                    _lockableTarget = lockableTarget.GetComponent<ILockable>();
                }
                state = State.Unlocked;

                if (lockableTarget && !NotifyManager.isInstantiated)
                {
                    _lockableTarget.Unlock();
                }
            }
        }

        public void ManualLock()
        {
            if (ZALRAZO.Core.Unity.PlayMode.application.isPlaying)
            {
                Kill();
                LockSequence();
            }
            else
            {
                SetPivotRotation(Quaternion.Euler(lockedRotation));
                if (lockableTarget)
                {
                    _lockableTarget = lockableTarget.GetComponent<ILockable>();
                }
                state = State.Locked;

                if (lockableTarget && !NotifyManager.isInstantiated)
                {
                    _lockableTarget.Lock();
                }
            }
        }

        /// <summary>
        /// Records the pivot's current local rotation as the unlocked pose. If rotateTumbler is off
        /// and there is no mountpoint, identity is recorded.
        /// </summary>
        public void SetAsUnlocked()
        {
            unlockedRotation = GetPivotRotation().eulerAngles;
        }

        public void SetAsLocked()
        {
            lockedRotation = GetPivotRotation().eulerAngles;
        }
        
		/// <summary>
		/// Tweens the pivot's local rotation through GetPivotRotation and SetPivotRotation with
		/// PureQuaternionPlugin, interpolating the quaternion itself rather than Euler angles. The
		/// start value is read when the tween starts, so a reversed turn continues from wherever a
		/// killed one stopped.
		/// </summary>
		Tweener DOInternalRotate(Quaternion rotation, float duration)
		{
		    var t = DOTween.To(
		        PureQuaternionPlugin.Plug(),
		        () => GetPivotRotation(),
		        x => SetPivotRotation(x),
		        rotation,
		        duration);

            // SetTarget ties the tween to the transform that actually moves, so DOTween calls that
            // look up tweens by target find it.
            if (rotateTumbler)
            {
                if (tumbler)
                {
                    t.SetTarget(tumbler);
                }
                else
                {
                    t.SetTarget(this.transform);
                }
            }
            else
            {
                if (_keyMountpoint)
                {
                    t.SetTarget(_keyMountpoint.transform);
                }
            }

            return t;
		}

        /// <summary>
        /// Uses the same pivot choice as SetPivotRotation and DOInternalRotate: the tumbler, else
        /// this transform, when rotateTumbler is on; otherwise the key mountpoint. Returns identity
        /// when there is no pivot.
        /// </summary>
        Quaternion GetPivotRotation()
        {
            Quaternion res = Quaternion.identity;
            if (rotateTumbler)
            {
                if (tumbler)
                {
                    res = tumbler.transform.localRotation;
                }
                else
                {
                    res = transform.localRotation;
                }
            }
            else
            {
                if (_keyMountpoint)
                {
                    res = _keyMountpoint.transform.localRotation;
                }
            }
            
            return res;
        }

        /// <summary>
        /// When rotateTumbler is off, this requires _keyMountpoint to be assigned, since that
        /// branch has no null check.
        /// </summary>
        void SetPivotRotation(Quaternion quaternion)
        {
            if (rotateTumbler)
            {
                if (tumbler)
                {
                    tumbler.transform.localRotation = quaternion;
                }
                else
                {
                    transform.localRotation = quaternion;
                }
            }
            else
            {
                _keyMountpoint.transform.localRotation = quaternion;
            }
        }

        /// <summary>
        /// Acts only while the target is active and the message is non-empty. It handles two cases:
        /// a placement on this lock's mountpoint, which turns the lock, and this lock's own final
        /// broadcast, which returns the key.
        /// </summary>
        void OnMessage(MonoBehaviour sender, string message, params object[] parameters)
        {
            if (active && !String.IsNullOrEmpty(message))
            {
                // A reference comparison, so only placements on this lock's own mountpoint count,
                // and only outside PlaceKeyOnly.
                if (sender == keyMountpoint as MountpointBase &&
                    message == "placed_on_mountpoint" && lockType != Type.PlaceKeyOnly)
                {
                    // A placed key always reverses direction. A resting state starts the opposite
                    // turn, and a turn in progress is killed and reversed from its current angle.
                    // Unknown does nothing.
                    switch (state)
                    {
                        case State.Unlocked:
                            LockSequence();
                            break;
                        case State.Unlocking:
                            Kill();
                            LockSequence();
                            break;
                        case State.Locked:
                            UnlockSequence();
                            break;
                        case State.Locking:
                            Kill();
                            UnlockSequence();
                            break;
                        default:
                            break;
                    }
                }

                // These messages come from the state setter's NotifyManager broadcast, so this
                // path only runs when NotifyManager exists.
                if (sender == this)
                {
                    if (message == "locked" || message == "unlocked" )
                    {
                        // _user is cleared after the grab, so a later lock or unlock without a new
                        // placement does not grab the key again.
                        if (lockType == Type.PlaceSwitchRemove && _user != null)
                        {
                            _mountable.transform.GetComponent<IHandheld>().Grab(_side, _user);
                            _user = null;
                        }
                    }
                }
            }
        }
        #endregion
        #region Props
        /// <summary>
        /// Setting the value it already holds does nothing. Otherwise the steps run in this order:
        /// sound, store, UnityEvent, Lock or Unlock on the target, broadcast, then OnEvent.
        /// </summary>
        public State state {
            set {
                if (_state != value)
                {
                    if (AudioManager.instance)
                    {
                        switch (value)
                        {
                            case State.Unlocking:
                                // state still holds the old value here. Locked to Unlocking plays
                                // the clip, but a reversal from Locking to Unlocking is silent.
                                if (unlockingClip && state == State.Locked)
                                {
                                    AudioManager.instance.PlayOneShot(
                                        this.unlockingClip, this.transform.position, audioGroup:AudioManager.AudioGroup.SFX);
                                }
                                break;
                            case State.Unlocked:
                                if (unlockedClip)
                                {
                                    AudioManager.instance.PlayOneShot(
                                        this.unlockedClip, this.transform.position, audioGroup:AudioManager.AudioGroup.SFX);
                                }
                                break;
                            case State.Locking:
                                if (lockingClip && state == State.Unlocked)
                                {
                                     AudioManager.instance.PlayOneShot(
                                        this.lockingClip, this.transform.position, audioGroup:AudioManager.AudioGroup.SFX);
                                }
                                break;
                            case State.Locked:
                                if (lockedClip)
                                {
                                     AudioManager.instance.PlayOneShot(
                                        this.lockedClip, this.transform.position, audioGroup:AudioManager.AudioGroup.SFX);
                                }
                                break;
                            default:
                                break;
                        }
                    }
                    // Stored after the sound choice, which needs the old state, and before the
                    // events, so listeners read the new state.
                    _state = value;

                    if (NotifyManager.isInstantiated)
                    {
                        switch (_state)
                        {
                            case State.Unlocking:
                                try { OnUnlocking?.Invoke(); }
                                catch (Exception e) { Debug.LogException(e);}
                                NotifyManager.SendMessage(this, "unlocking");
                                break;
                            case State.Unlocked:
                                try { OnUnlocked?.Invoke(); }
                                catch (Exception e) { Debug.LogException(e);}
                                // Unlock runs before the "unlocked" broadcast, so message
                                // listeners find the target already open.
                                if (lockableTarget)
                                {
                                    _lockableTarget.Unlock();
                                }
                                NotifyManager.SendMessage(this, "unlocked");
                                break;
                            case State.Locking:
                                try { OnLocking?.Invoke(); }
                                catch (Exception e) { Debug.LogException(e);}
                                NotifyManager.SendMessage(this, "locking");
                                break;
                            case State.Locked:
                                try { OnLocked?.Invoke(); }
                                catch (Exception e) { Debug.LogException(e);}
                                if (lockableTarget)
                                {
                                    _lockableTarget.Lock();
                                }
                                NotifyManager.SendMessage(this, "locked");
                                break;
                            default:
                                break;
                        }
                    }

                    // Runs whether or not NotifyManager exists; state here is already the new
                    // value.
                    try { OnEvent?.Invoke(state); }
                    catch (Exception e) { Debug.LogException(e);}
                }
            }
            get {
                return _state;
            }
        }

        #region Interface ITargetKey
        /// <summary>
        /// Reads or writes the pivot chosen by rotateTumbler directly, bypassing tweens and the
        /// state setter.
        /// </summary>
        public Quaternion pivotRotation
        {
            get
            {
                return GetPivotRotation();
            }
            set
            {
                SetPivotRotation(value);
            }
        }

        /// <summary>
        /// The setter keeps only a MountpointDefault; any other IMountpoint is stored as null.
        /// </summary>
        public IMountpoint keyMountpoint
        {
            get
            {
                return _keyMountpoint;
            }
            set
            {
                _keyMountpoint = value as MountpointDefault;
            }
        }

        public ILockable lockable
        {
            get
            {
                return _lockableTarget;
            }
            set
            {
                _lockableTarget = value;
            }
        }


        /// <summary>
        /// With complete set to true, the turn jumps to its end and its OnComplete sets the final
        /// state. The default false leaves the pivot mid-turn and the state at Locking or
        /// Unlocking.
        /// </summary>
        public void Kill(bool complete = false)
        {
            if (_currentSequence != null)
            {
                _currentSequence.Kill(complete);
            }   
        }

        /// <summary>
        /// Snaps the running turn to its end; with callbacks, its OnComplete sets Locked or
        /// Unlocked and notifies the target.
        /// </summary>
        public void Complete(bool withCallbacks = true)
        {
            if (_currentSequence != null)
            {
                _currentSequence.Complete(withCallbacks);
            }   
        }

        #endregion
        #endregion

        #region Interface ITargetInteractive
        /// <summary>
        /// Pointer interaction.
        /// </summary>
        public override bool OnPointer(PointerEvent pointer, IUserDevice userDevice = null)
        {
            // Stay succeeds without doing any work; any other unlisted event returns false.
            bool result = false;
            switch (pointer)
            {
                case PointerEvent.Enter:
                    result = OnPointerEnter(userDevice);
                    break;
                case PointerEvent.Stay:
                    result = true; // Do nothing
                    break;
                case PointerEvent.Exit:
                    result = OnPointerExit(userDevice);
                    break;
            }
            return result;
        }

        /// <summary>
        /// Pointer ray started.
        /// </summary>
        protected virtual bool OnPointerEnter(IUserDevice userDevice = null)
        {
            bool result = false;

            // Validation is skipped, and false returned, when the device's active user has been
            // destroyed.
            if (userDevice.activeUser.IsDestroyed() == false)
            {
                result |= Target.ValidateInteraction(PointerEvent.Enter, this, typeof(ITargetKey), userDevice);
            }
            return result;
        }

        /// <summary>
        /// Pointer ray ended.
        /// </summary>
        protected virtual bool OnPointerExit(IUserDevice userDevice = null)
        {
            return Target.ValidateInteraction(PointerEvent.Exit, this, typeof(ITargetKey), userDevice);
        }

        /// <summary>
        /// Interaction with the button.
        /// </summary>
        protected override bool DoInteract(IUserDevice userDevice)
        {
            // Returns true whenever a valid device presses Select, even if its key is not in
            // associatedKeys. Only a listed key gets placed.
            if (Target.ValidateDevice(this, typeof(ITargetKey), userDevice) && userDevice.input.IsButtonDown(ButtonID.Select))
            {
                //If userDevice is not a key, handDevice will be null, and Mountable will not work
                DeviceKey handDevice = userDevice as DeviceKey;
                if (associatedKeys.Contains(handDevice))
                {
                    _mountable = userDevice.transform.GetComponent<IMountable>();

                    // Placing the key raises "placed_on_mountpoint", which OnMessage turns into
                    // the lock or unlock turn. User and side are stored only when a key is
                    // placed, so the next "locked" or "unlocked" may use them.
                    if (_keyMountpoint && _mountable != null)
                    {
                        _user = userDevice.activeUser; 
                        _side = userDevice.side; 
                        _mountable.PlaceOnMountpoint(keyMountpoint);
                    }
                }
                return true;
            }
            return false;
        }

        #endregion

        #region Logs
        /// <summary>
        /// Resolved on first access. If no ILogging implementation is found, it stays null and the
        /// lookup is retried on the next access.
        /// </summary>
        static ZALRAZO.Core.Utils.Log.ILogger _logger = null;
		public static ZALRAZO.Core.Utils.Log.ILogger logger
		{
			get
			{
                if (_logger == null)
                {
					var logging = ZALRAZO.Core.Utils.Implementator.Get<ZALRAZO.Core.Utils.Log.ILogging>();
                    if (logging != null)
                    {
						_logger = logging.Get("UnityLogger", "MOVER");
                    }
                }
				return _logger;
			}
		}

		// ConditionalAttribute in "debug" lets us remove calls to "Log" in release
		[System.Diagnostics.Conditional("DEBUG_MOVER")]
		public static void Log(string format, params object[] paramList)
		{
			logger.Info(format, paramList);
		}

		// ConditionalAttribute in "debug" lets us remove calls to "Log" in release
		[System.Diagnostics.Conditional("DEBUG_MOVER")]
        public static void LogWarning(string format, params object[] paramList)
        {
            logger.Warn(format, paramList);
        }
        #endregion
       

        #region Inner classes
        /// <summary>
        /// Unknown is the value _state starts with.
        /// </summary>
        public enum State
        {
            Unknown = 0,
            Unlocked,
            Unlocking,
            Locked,
            Locking
        }

        /// <summary>
        /// Actions
        /// </summary>
        public enum Type
        {
            /// <summary>
            /// Chosen by lockType; OnMessage reads it to decide whether a placement turns the lock
            /// and whether the key is returned.
            /// </summary>
            PlaceKeyOnly,
            PlaceSwitchRemove
        }

        public enum Init
        {
            DoNothing,
            AnimateLock,
            ImmediateLock,
            AnimateUnlock,
            ImmediateUnlock
        }

        /// <summary>
        /// A concrete subclass of the generic UnityEvent, so Unity can serialize OnEvent and show
        /// it in the Inspector.
        /// </summary>
        [Serializable]
        public class StateEvent : UnityEvent<State>
        {

        }
        #endregion
    }
}
