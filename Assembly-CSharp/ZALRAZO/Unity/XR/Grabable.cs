using UnityEngine;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core;
using ZALRAZO.Core.Unity.Interfaces;
using ZALRAZO.Core.Unity.Audio;
using ZALRAZO.Unity.XR.UserInventory;
using DG.Tweening;

namespace ZALRAZO.Unity.XR {
    [System.Serializable]
    public class Grabable : IGrabable, ISequence {
        /// <summary>
        /// An action which can be triggered on release
        /// </summary>
        public enum ReleaseAction {
            TryStoreToInventory,
            TryStoreToContainer,
            Nothing
        }

        public enum GrabType {
            Standard,
            StandardWithOffset,
            Anchor
        }

        #region Events
        public event TargetEvent OnGrab;
        public event TargetEvent OnRelease;
        public event EmptyEvent TransformSaved;
        public event EmptyEvent TransformRestored;
        #endregion

        #region IGrabable implementation
        /// <summary>
        /// If true you need to do a manual release using <see cref="DoReleaseUpdate(ITargetInteractive, Vector3?)"/>
        /// </summary>
        public bool useRelease {
            get { return _useRelease; }
            set { _useRelease = value; }
        }
        
        /// <summary>
        /// How long does the Release needs to be triggered until it activates?
        /// </summary>
        public float releaseTime {
            get { return _releaseTime; }
        }

        public bool releaseTimerRunning {get;private set;}
        public ClickDelay.DisplayType releaseDisplayType {get;set;} = ClickDelay.DisplayType.release;

        /// <summary>
        /// The audio clip to use when grabbing
        /// </summary>
        public AdvancedAudioClipID grabClip {
            get { return _grabClip; }
            set { _grabClip = value; }
        }

        /// <summary>
        /// The audio clip to use when releasing
        /// </summary>
        public AdvancedAudioClipID releaseClip {
            get { return _releaseClip; }
            set { _releaseClip = value; }
        }

        /// <summary>
        /// During/after the grab animation, "lock" the grabbed item to a custom object
        /// </summary>
        public GrabType grabType {
            get { return _grabType; }
        }

        /// <summary>
        /// If animated is true, at the end of the animation move the grabbed item to a custom position
        /// </summary>
        public bool overrideGrabPosition {
            get { return _overrideGrabPosition; }
        }

        public bool overrideGrabRotation {
            get { return _overrideGrabRotation; }
        }

        /// <summary>
        /// When true the transform data stored before the grab will be restored
        /// </summary>
        public bool restoreTransformAfterRelease {
            get { return _restoreTransformAfterRelease; }
            set { _restoreTransformAfterRelease = value; }
        }

        /// <summary>
        /// The transform data of the object before it was grabbed
        /// </summary>
        public TransformData transformData {
            get;
            private set;
        }

        public bool hideControllerOnGrab {
            get { return _hideControllerOnGrab; }
            set { _hideControllerOnGrab = value; }
        }

        public bool hideRayOnGrab {
            get { return _hideRayOnGrab; }
            set { _hideRayOnGrab = value; }
        }

        public bool applyLayerOnGrab {
            get { return _applyLayerOnGrab; }
            set { _applyLayerOnGrab = value; }
        }

        /// <summary>
        /// The currently used device when grabbed
        /// </summary>
        public IUserDevice currentDevice {
            get;
            private set;
        }

        /// <summary>
        /// The currently used sequence when grabbed
        /// </summary>
        public Sequence currentSequence {
            get;
            private set;
        }

        #endregion IGrabable implementation

        /// <summary>
        /// How long does the Release needs to be the triggered until it activates?
        /// </summary>
        [SerializeField,Range(0,10)]
        private float _releaseTime = 1F;
        // The starttime of the release timer
        protected float _releaseTimerStartTime = 0F;

        [SerializeField]
        private AdvancedAudioClipID _grabClip;
        
        [SerializeField]
        private AdvancedAudioClipID _releaseClip;

        [SerializeField]
        private GrabType _grabType;

        [SerializeField]
        private bool _overrideGrabPosition;

        [SerializeField]
        private Vector3 _leftGrabPositionOffset = Vector3.zero;
        [SerializeField]
        private Vector3 _rightGrabPositionOffset = Vector3.zero;

        [SerializeField]
        private bool _overrideGrabRotation;

        [SerializeField]
        private Vector3 _leftGrabRotationOffset = Vector3.zero;
        [SerializeField]
        private Vector3 _rightGrabRotationOffset = Vector3.zero;

        [SerializeField]
        [Tooltip("When true the transform data stored before the grab will be restored")]
        private bool _restoreTransformAfterRelease;

        [SerializeField]
        private bool _useRelease;

        [SerializeField]
        private bool _hideControllerOnGrab = true;

        [SerializeField]
        private bool _hideRayOnGrab = true;

        [SerializeField]
        private  bool _applyLayerOnGrab = true;

        [SerializeField]
        private Transform _grabAnchor;

        /// <summary>
        /// Runs once per frame while held. A first Release press starts the timer; keeping it held
        /// past _releaseTime fires StoreOrRelease, and letting go early cancels. Returns true only
        /// on the frame the release succeeds.
        /// </summary>
        public bool DoReleaseUpdate(ITargetInteractive target, Vector3? clickDelayPosition = null) {
            bool released = false;

            //Release
            if (useRelease && !currentDevice.IsDestroyed() && !currentDevice.activeUser.IsDestroyed() && !currentDevice.activeUser.locked) {
                // One timestamp is shared by the start, the progress and the expiry check, so all
                // three agree within a frame.
                float time = Time.time;
                
                //Grabing
                if (currentDevice.input.IsButtonDown(ButtonID.Release)) {
                    // The release was triggered the first time, start the release timer
                    releaseTimerRunning = true;
                    _releaseTimerStartTime = time;

                    ClickDelayInstances.instance.GetClickDelay(currentDevice.activeUser, currentDevice.side).SetActive(true, releaseDisplayType,currentDevice.activeUser);
                }

                if (releaseTimerRunning) {
                    // Without an explicit position the progress indicator follows the target
                    // itself.
                    Vector3 pos = clickDelayPosition == null ? target.transform.position : clickDelayPosition.Value;
                    // Progress is elapsed over _releaseTime, e.g. 0.5s into a 1s hold gives 0.5.
                    // It can pass 1 on the frame before release fires, and with _releaseTime at 0
                    // it divides by zero.
                    ClickDelayInstances.instance.GetClickDelay(currentDevice.activeUser, currentDevice.side).SetProgress((time - _releaseTimerStartTime) / _releaseTime, pos);

                    if (currentDevice.input.IsButtonPressed(ButtonID.Release)) {
                        // Strictly greater, so the hold must exceed _releaseTime; with 0 the
                        // release fires on the first frame the button is still pressed after going
                        // down.
                        if (time - _releaseTimerStartTime > _releaseTime) {
                            // Time to release has passed, release
                            releaseTimerRunning = false;

                            ClickDelayInstances.instance.GetClickDelay(currentDevice.activeUser, currentDevice.side).SetActive(false, releaseDisplayType);
                            // The timer and indicator are reset before storing, so a failed store
                            // does not leave the indicator stuck on.
                            released = StoreOrRelease(target);
                        }
                    } else {
                        // The release wan't held down long enough, stop
                        releaseTimerRunning = false;
                        ClickDelayInstances.instance.GetClickDelay(currentDevice.activeUser, currentDevice.side).SetActive(false, releaseDisplayType);
                    }
                }
            }
            return released;
        }

        public bool Grab(ITargetInteractive target, IUserDevice device, bool animated = true) {
            return Grab(target, device.side, device.activeUser, animated);
        }
        
        static readonly Vector3 _vivePositionOffset = new Vector3(0, -0.0731f, 0.039f);
        static readonly Vector3 _viveOrientationOffset = new Vector3(58, 0, 0);

        /// <summary>
        /// Starts grab process on the target
        /// </summary>
        /// <param name="target">Target to grab</param>
        /// <param name="side">The side to start the grab from</param>
        /// <param name="user">The user doing the grabbing</param>
        /// <param name="animated">Animate the grab?</param>
        /// <param name="newDevice">If this isn't null, detach this device rather than the targets, or create this rather than one from the target.</param>
        /// <returns>Returns true if successful</returns>
        public bool Grab(ITargetInteractive target, Side side, IUser user, bool animated = true, IUserDevice newDevice = null) {
            // Saving is suspended for the whole grab and re-enabled on every exit path, including
            // the early null-user return.
            NotifyManager.SendMessage(target as MonoBehaviour, Message.SAVE_SYSTEM_DISABLE_SAVE);

            if (user == null) {
                NotifyManager.SendMessage(target as MonoBehaviour, Message.SAVE_SYSTEM_ENABLE_SAVE);
                return false;
            }

            // Any position or rotation override forces the non-animated path, because only that
            // path (and the completion callback) applies the offsets.
            animated &= !_overrideGrabPosition && !_overrideGrabRotation;

            bool grabbed = false;

            // Store transform data
            transformData = new TransformData(target.transform);
            try {
                if (TransformSaved != null) {
                    TransformSaved();
                }
            } catch (System.Exception exception) {
                Debug.LogException(exception);
            }

            AdvancedAudioClip clip = null;
            // Falls back from the configured clip to a shared "GrabGeneric" resource, and finally
            // builds one through the audio manager, so a sound is always passed on.
            if (!AdvancedAudioClipResources.TryGetAudioClip(grabClip.clipID, out clip)) {
                bool found = AdvancedAudioClipResources.TryGetAudioClip("GrabGeneric", out clip);

                if (!found) {
                    clip = AudioManagerBase.GetAudioClip("GrabGeneric", AudioGroup.SFX, 1f, 1f, 0.1f, 10f, 1f, false);
                }
            }

            // Grab target
            if (newDevice != null) {
                // get new device to use and attach it to the user
                currentDevice = user.Grab(side, newDevice.gameObject, _applyLayerOnGrab, animated, clip);
            } else {
                // get device from target and attach it to the user
                currentDevice = user.Grab(side, target.gameObject, _applyLayerOnGrab, animated, clip);
            }

            // A null device means the user refused the grab; nothing is hidden, locked or animated
            // and false is returned.
            if (currentDevice != null) {
                // hide tracked controller
                if (_hideControllerOnGrab) {
                    user.SetControllerVisible(side, !_hideControllerOnGrab);
                }

                // toggle ray visibility
                if (_hideRayOnGrab) {
                    user.SetRayVisible(side, !_hideRayOnGrab);
                }

                // Locks the ray on the grabbing side until the sequence completes, where the same
                // side is unlocked.
                if (currentDevice.side == Side.Left) {
                    NotifyManager.instance.activeUser.leftRayLocked = true;
                } else {
                    NotifyManager.instance.activeUser.rightRayLocked = true;
                }

                try {
                    if (OnGrab != null) {
                        OnGrab(target, currentDevice);
                    }
                } catch (System.Exception exception) {
                    Debug.LogException(exception);
                }

                // disable target collider
                target.SetColliderActive(false);

                //grabbing
                Sequence flow = DOTween.Sequence();

                // Anchor grab: the anchor is placed between the device and its old parent, moved
                // under the hand, and tweened to a local offset (non-zero only for Vive users)
                // while the device rides along inside it.
                if (_grabType == GrabType.Anchor && !_grabAnchor.IsComponentDestroyed()) {
                    _grabAnchor.SetParent(currentDevice.transform.parent);
                    currentDevice.transform.SetParent(_grabAnchor);
                    GameObject hand = user.GetHand(currentDevice.side);

                    if (hand != null) {
                        _grabAnchor.parent = hand.transform;
                    }

                    Vector3 pos = Vector3.zero;
                    Vector3 rot = Vector3.zero;

                    if (user.userType == UserType.ViveUser) {
                        pos = _vivePositionOffset;
                        rot = _viveOrientationOffset;
                    }

                    // All tweens last 1 second and are joined so they run in parallel.
                    flow.Append(_grabAnchor.DOLocalMove(pos, 1f).SetEase(Ease.OutExpo));
                    flow.Join(_grabAnchor.DOLocalRotate(rot, 1f).SetEase(Ease.OutExpo));
                    flow.Join(_grabAnchor.DOScale(Vector3.one, 1f).SetEase(Ease.OutExpo));
                    flow.Join(currentDevice.transform.DOScale(Vector3.one, 1f).SetEase(Ease.OutExpo));
                } else if (!animated) {
                    // move target (from hand to whatever it was parented to before grabbing)
                    GameObject hand = user.GetHand(side);
                    if (hand != null) {
                        currentDevice.transform.SetParent(hand.transform);
                    } else {
                        currentDevice.transform.SetParent(user.transform);
                    }

                    // clear transform
                    Vector3 position = Vector3.zero;
                    Vector3 rotation = Vector3.zero;

                    // Offsets apply only for StandardWithOffset; other types tween to the hand's
                    // local origin.
                    if (_grabType == GrabType.StandardWithOffset) {
                        position = _overrideGrabPosition ? (side == Side.Left ? _leftGrabPositionOffset : _rightGrabPositionOffset) : Vector3.zero;
                        rotation = _overrideGrabRotation ? (side == Side.Left ? _leftGrabRotationOffset : _rightGrabRotationOffset) : Vector3.zero;
                    }

                    flow.Append(currentDevice.transform.DOLocalMove(position, 1f));
                    flow.Join(currentDevice.transform.DOLocalRotate(rotation, 1f));
                    flow.Join(currentDevice.transform.DOScale(Vector3.one, 1f));
                } else {
                    // Animated standard grab only normalises the scale; placement is left to the
                    // user's own grab animation.
                    flow.Append(currentDevice.transform.DOScale(Vector3.one, 1f));
                }

                // disable device controls during animations
                flow.OnStart(() => {
                    // Device input is off for the length of the tween and is restored in
                    // OnComplete, so killing the sequence before completion leaves the device
                    // inactive.
                    currentDevice.active = false;
                });

                // enable device controls
                flow.OnComplete(() => {
                    currentDevice.active = true;

                    if (_grabType == GrabType.Anchor) {
                        if (!_grabAnchor.IsComponentDestroyed()) {
                            // Undoes the anchor nesting: the device goes back under the hand and
                            // the anchor becomes its child, keeping the offset it reached.
                            currentDevice.transform.SetParent(_grabAnchor.parent);
                            _grabAnchor.SetParent(currentDevice.transform);
                        }
                    } else if (_grabType == GrabType.StandardWithOffset) {
                        Vector3 position = _overrideGrabPosition ? (side == Side.Left ? _leftGrabPositionOffset : _rightGrabPositionOffset) : Vector3.zero;
                        Vector3 rotation = _overrideGrabRotation ? (side == Side.Left ? _leftGrabRotationOffset : _rightGrabRotationOffset) : Vector3.zero;

                        // Snaps to the final offset, because the animated path never tweened to
                        // it.
                        currentDevice.transform.localPosition = position;
                        currentDevice.transform.localEulerAngles = rotation;
                    }

                    // Re-applies visibility after the animation, in case it changed while the
                    // sequence ran.
                    user.SetControllerVisible(side, !_hideControllerOnGrab);
                    user.SetRayVisible(side, !_hideRayOnGrab);

                    if (currentDevice.side == Side.Left) {
                        NotifyManager.instance.activeUser.leftRayLocked = false;
                    } else {
                        NotifyManager.instance.activeUser.rightRayLocked = false;
                    }
                });

                // save it
                currentSequence = flow;

                grabbed = true;
            }
            
            NotifyManager.SendMessage(target as MonoBehaviour, Message.SAVE_SYSTEM_ENABLE_SAVE);
            
            return grabbed;
        }

        /// <summary>
        /// Performs release action
        /// </summary>
        /// <returns>True if release successful</returns>
        public virtual bool StoreOrRelease(ITargetInteractive target) {
            // Order matters: container store first, then the inventory decision, then the physical
            // release, and finally the inventory add once the object has been let go.
            bool released = false;
            bool performedReleaseAction = false;
            bool performTransformRestore = true;

            // container states: default -> stored? -> container.state -> ReleaseAction
            IContainerItem containerItem = target.gameObject.GetComponent<IContainerItem>();

            if (!containerItem.IsDestroyed()) {
                if (containerItem.state != ContainerItemState.Stored) {
                    // A successful container store counts as the release action and blocks both
                    // the transform restore and the inventory return.
                    performedReleaseAction = containerItem.Store();
                }
            }

            // inventory states: default -> stored? -> inventory.storeBehaviour/storingToInventory/InventoryState -> DeviceRemovedFromInventory
            bool tryPerformInventoryRestore = false;
            IUserInventoryItem inventoryItem = target.gameObject.GetComponent<IUserInventoryItem>();
            if (!inventoryItem.IsDestroyed()) {
                // Items already in the inventory and not in transit are sent back to it on
                // release, and never get their transform restored.
                if (inventoryItem.inventoryData.storedInsideInventory && !inventoryItem.inventoryData.storingToInventory) {
                    tryPerformInventoryRestore = true;
				}
                performTransformRestore = !inventoryItem.inventoryData.storedInsideInventory;
			}

            if (tryPerformInventoryRestore && !containerItem.IsDestroyed()) {
                // A container drop-off or a completed container store overrides the inventory
                // return.
                if (containerItem.state == ContainerItemState.DropOff || performedReleaseAction) {
                    tryPerformInventoryRestore = false;
				}
			}

            // Falls back to a device on the target itself when the grabbing device is gone.
            IUserDevice device = currentDevice;
            if (device.IsDestroyed()) {
                device = target.gameObject.GetComponent<IUserDevice>();
			}

            if (!device.IsDestroyed()) {
                ClickDelayInstances.instance.ForceHideClickDelay(currentDevice);
                IUser owner = device.activeUser;

                AdvancedAudioClip clip = null;
                if (!AdvancedAudioClipResources.TryGetAudioClip(releaseClip.clipID, out clip)) {
                    bool found = AdvancedAudioClipResources.TryGetAudioClip("ReleaseGeneric", out clip);
                    if (!found) {
                        clip = AudioManagerBase.GetAudioClip("ReleaseGeneric", AudioGroup.SFX, 1f, 1f, 0.1f, 10f, 1f, false);
                    }
                }

                if (!owner.IsDestroyed()) {
                    
                    // Release target and set drop position/rotation
                    IUserDevice storedDevice = owner.Release(device.gameObject, true, clip);
                    IUserDevice otherDevice = owner.GetDevice(storedDevice.side);

                    // Release counts as successful only if the owner hands back a live device for
                    // the same side.
                    released = !otherDevice.IsDestroyed();
                    if (released) {
                        // Put back restored items
                        target.SetColliderActive(true);
                        owner.SetRayVisible(otherDevice.side, owner.useClick);
                        owner.SetGrabVisible(otherDevice.side, owner.useGrab);
                        owner.SetControllerVisible(otherDevice.side, true);
                        
                        // Update container state to released provided they weren't stored and they didn't get collected into his inventory
                        if (!containerItem.IsDestroyed()) {
                            // Stored and DropOff states are kept; any other state goes back to
                            // Container.
                            if (containerItem.state != ContainerItemState.Stored && containerItem.state != ContainerItemState.DropOff) {
                                containerItem.state = ContainerItemState.Container;
                            }
                        }

                        // Restore transform data (so that if the object was attahed to some other movable object it is uneffected if it isn't put into his inventory)
                        if (_restoreTransformAfterRelease && !performedReleaseAction && !tryPerformInventoryRestore && performTransformRestore) {
                            RestoreTransform(target);
                        }

                        try {
                            if (OnRelease != null) {
                                OnRelease(target, otherDevice);
                            }
                        } catch (System.Exception exception) {
                            Debug.LogException(exception);
                        }

                        if (released && tryPerformInventoryRestore) {
                            // put target in inventory
                            inventoryItem.inventoryData.storeBehaviour = StoreBehaviour.StashSlot;
                            // -1 is passed as the slot index, with the stash-slot behaviour set
                            // just before.
                            owner.inventory.Add(inventoryItem, -1);
                        }
                    }
                }
            }
            return released;
        }
        
        /// <summary>
        /// Restores the transform of the released object
        /// </summary>
        /// <param name="target">Target to restore</param>
        void RestoreTransform(ITargetInteractive target) {
            // The target is inactive and non-collidable while its transform animates back;
            // OnTransformRestored turns both on again.
            target.SetColliderActive(false);
            target.active = false;

            IContainerItem containerItem = target.gameObject.GetComponent<IContainerItem>();
            if (transformData != null || (!containerItem.IsDestroyed() && containerItem.container.IsDestroyed() && containerItem.state == ContainerItemState.Dropping)) {
                // A new lambda is added on every restore.
                transformData.TransformRestored += () => { OnTransformRestored(target); };
                transformData.Restore();
			} else {
                OnTransformRestored(target);
			}
        }

        /// <summary>
        /// Called after the transform data has been restored
        /// </summary>
        /// <param name="target">Target that was restored</param>
        void OnTransformRestored(ITargetInteractive target) {
            target.active = true;
            target.SetColliderActive(true);
            if (transformData != null) {
                transformData.TransformRestored -= () => { OnTransformRestored(target); };
			}
            try {
                if (TransformRestored != null) {
                    TransformRestored();
                }
            } catch (System.Exception exception) {
                Debug.LogException(exception);
            }
        }

        /// <summary>
        /// Gets the override grab position from the specified side
        /// </summary>
        /// <param name="side">Side to query</param>
        /// <returns>Override grab position from the specified side</returns>
        public Vector3 GetOverrideGrabPosition(Side side) {
            return side == Side.Left ? _leftGrabPositionOffset : _rightGrabPositionOffset;
        }

        /// <summary>
        /// Gets the override grab rotation from the specified side
        /// </summary>
        /// <param name="side">Side to query</param>
        /// <returns>Override grab rotation from the specified side</returns>
        public Vector3 GetOverrideGrabRotation(Side side) {
            return side == Side.Left ? _leftGrabRotationOffset : _rightGrabRotationOffset;
        }

        /// <summary>
        /// Sets the override grab position of the specified side to the provided value
        /// </summary>
        public void SetOverrideGrabPosition(Side side, Vector3 value) {
            switch (side) {
                case Side.Left:
                    _leftGrabPositionOffset = value;
                    break;
                default:
                    _rightGrabPositionOffset = value;
                    break;
            }
        }

        /// <summary>
        /// Sets the override grab rotation of the specified side to the provided value
        /// </summary>
        public void SetOverrideGrabRotation(Side side, Vector3 value) {
            switch(side) {
                case Side.Left:
                    _leftGrabRotationOffset = value;
                    break;
                default:
                    _rightGrabRotationOffset = value;
                    break;
            }
        }

        /// <summary>
        /// Kill effects of this grabable
        /// </summary>
        /// <param name="complete">If true the transform will be set back to it's original state, otherwise it will continue where it was.</param>
        public virtual void Kill(bool complete = false) {
            if (currentSequence != null) {
                currentSequence.Kill(complete);
			}

            if (transformData != null) {
                transformData.Kill(complete);
			}
		}

        /// <summary>
        /// Completes effects of this grabable
        /// </summary>
        /// <param name="withCallbacks"></param>
        public void Complete (bool withCallbacks = true) {
            if (currentSequence != null) {
                currentSequence.Complete(withCallbacks);
            }

            if (transformData != null) {
                transformData.Complete(withCallbacks);
            }
        }
    }
}
