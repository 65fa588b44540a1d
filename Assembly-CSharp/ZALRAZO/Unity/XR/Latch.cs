/*
 * Turns a latch between 0 and 90 degrees around its local Z axis and keeps it in step with an
 * ILockable found on target. A trigger press on an accepted device starts the opposite animation
 * and changes the lockable. Update polls the lockable's locked flag and, when it changes, plays
 * the matching animation without touching the lockable again. The inProgress flag lets one tween
 * run at a time, and Kill and Complete act on the last tween started.
 */
using ZALRAZO.Unity;
using ZALRAZO.Unity.XR;
using UnityEngine;
using DG.Tweening;
using ZALRAZO.Core.Unity.Interfaces;

namespace ZALRAZO.Unity.XR
{
    [AddComponentMenu("ZALRAZO/Target/Latch [ITargetDefault]")]
    public class Latch : TargetBase, ITargetDefault, ISequence
    {
        #region Fields
        public GameObject target;

        /// <summary>
        /// Cached on first read of lockable; it is looked up again on each read while target has no
        /// ILockable.
        /// </summary>
        private ILockable _lockable;
        private Sequence _currentSequence = null;

        /// <summary>
        /// The locked value seen on the previous Update, used to detect changes.
        /// </summary>
        private bool previousState;

        private bool inProgress = false;
        #endregion

        #region Properties
        public ILockable lockable
        {
            get
            {
                if(_lockable == null && target != null)
                {
                    _lockable = target.GetComponent<ILockable>();
                }

                return _lockable;
            }
        }
        #endregion

        #region Methods
        private void Start()
        {
            if(lockable == null)
            {
                Debug.LogErrorFormat("{0} Target must implement ILockable", ReplayManager.prefix);
            }
        }

        private void Update()
        {
            if (target != null)
            {
                // After a trigger Lock, the lockable turns locked in OnStart. The next Update sees
                // the change and calls Lock(true), which returns null because inProgress is still
                // set.
                if (lockable.locked != previousState)
                {
                    if (lockable.locked)
                    {
                        Lock(true);
                    }
                    else
                    {
                        Unlock(true);
                    }
                }
                previousState = lockable.locked;
            }
        }

        private Sequence Lock(bool update = false)
        {
            if (!inProgress)
            {
                inProgress = true;
                Sequence rotateSequence = DOTween.Sequence();
                Vector3 endValue = new Vector3(0, 0, 90);
                // Half-second ease-out-expo rotation to 90 degrees on local Z; Unlock uses the
                // same tween back to 0.
                rotateSequence.Append(transform.DOLocalRotate(endValue, 0.5f).SetEase(Ease.OutExpo));
                // Lock changes the lockable when the tween starts, Unlock only when it completes.
                // With update true the call is skipped because the lockable already holds the new
                // state.
                rotateSequence.OnStart(delegate() {
                    if (!update)
                    {
                        lockable.Lock();
                    }
                });
                rotateSequence.OnComplete(delegate() {
                    inProgress = false;
                });
                _currentSequence = rotateSequence;
                return rotateSequence;
            }

            // A call made while another tween is running is ignored and returns null.
            return null;
        }

        private Sequence Unlock(bool update = false)
        {
            if (!inProgress)
            {
                inProgress = true;
                Sequence rotateSequence = DOTween.Sequence();
                Vector3 endValue = new Vector3(0, 0, 0);
                rotateSequence.Append(transform.DOLocalRotate(endValue, 0.5f).SetEase(Ease.OutExpo));
                // inProgress is cleared here, or by Kill when the sequence is killed without
                // completing.
                rotateSequence.OnComplete(delegate() {
                    if (!update)
                    {
                        lockable.Unlock();
                    }
                    inProgress = false;
                });
                _currentSequence = rotateSequence;
                return rotateSequence;        
            }

            return null;
        }

        #region XR interactions
        /*Handle pointer event for XR system */
        public override bool OnPointer(PointerEvent pointer, IUserDevice userDevice = null)
        {
            return Target.ValidateInteraction(pointer, this, typeof(ITargetDefault), userDevice);
        }

        protected override bool DoInteract(IUserDevice userDevice)
        {
            if (Target.ValidateDevice(this, typeof(ITargetDefault), userDevice))
            {
                // Returns true once the trigger check passes, even if a running tween makes Lock
                // or Unlock ignore the call.
                if (userDevice.input.IsButtonDown(ButtonID.Trigger))
                {
                    if (lockable.locked)
                    {
                        this.Unlock(false);
                    }
                    else
                    {
                        this.Lock(false);
                    }
                    return true;
                }
            }
            return false;
        }
        #endregion

        public void Kill(bool complete = false)
        {
            if (_currentSequence != null)
            {
                _currentSequence.Kill(complete);
                // With complete true, DOTween jumps the tween to its end; either way new Lock or
                // Unlock calls are accepted afterwards.
                inProgress = false;
            }
        }

        public void Complete(bool withCallbacks = true)
        {
            if (_currentSequence != null)
            {
                // With withCallbacks true, OnComplete runs, so an Unlock started by a trigger
                // still unlocks the lockable and clears inProgress.
                _currentSequence.Complete(withCallbacks);
            }
        }
        #endregion
    }
}
