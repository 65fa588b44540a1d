/*
 * Snapshots a Transform's world and local pose, its scale and its parent, and later puts the
 * Transform back. CopyFrom records the source and all its values, then raises TransformSaved.
 * Restore reparents to the saved parent and then either tweens with a DOTween sequence or sets
 * rotation, position and scale at once. It uses local targets while the saved parent still exists
 * and world targets when it is gone, then raises TransformRestored. The running sequence is kept
 * so Kill and Complete can stop or finish it from outside. Exceptions from event handlers are
 * logged and swallowed, so a failing listener cannot abort a save or restore.
 */
using System;
using ZALRAZO.Core.Unity.Interfaces;
using DG.Tweening;
using UnityEngine;

namespace ZALRAZO.Core.Unity
{
    public class TransformData : ISequence
    {
        public Transform source;
        public Vector3 position;
        public Vector3 localPosition;
        public Quaternion rotation;
        public Quaternion localRotation;
        public Vector3 eulerAngles;
        public Vector3 localEulerAngles;
        public Vector3 scale;
        public Vector3 localScale;
        public Transform parent;
        public Vector3 right;
        public Vector3 up;
        public Vector3 forward;

        /// <summary>
        /// True tweens the restore and false snaps it.
        /// </summary>
        public bool animated = true;

        /// <summary>
        /// Holds the sequence only while an animated restore runs; its OnComplete sets it back to
        /// null.
        /// </summary>
        private Sequence _currentSequence;

        public event EmptyEvent TransformSaved;
        public event EmptyEvent TransformRestored;
        
        public TransformData() { }

        public TransformData(Transform transform) : this()
        {
            CopyFrom(transform);
        }

        /// <summary>
        /// Overwrites every earlier value, so Restore always targets the latest snapshot.
        /// </summary>
        public void CopyFrom(Transform transform)
        {
            this.source = transform;
            this.position = transform.position;
            this.localPosition = transform.localPosition;
            this.rotation = transform.rotation;
            this.localRotation = transform.localRotation;
            this.eulerAngles = transform.eulerAngles;
            this.localEulerAngles = transform.localEulerAngles;
            // lossyScale is only an approximate world scale, and it is used only when restoring
            // without a parent.
            this.scale = transform.lossyScale;
            this.localScale = transform.localScale;
            this.parent = transform.parent;
            this.right = transform.right;
            this.up = transform.up;
            this.forward = transform.forward;

            try
            {
                TransformSaved?.Invoke();
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        public void Restore()
        {
            if (source)
            {
                // Stops tweens that target the source before reparenting and starting new ones.
                source.DOKill();
                // A destroyed saved parent compares equal to null, so this unparents the source.
                source.SetParent(parent);
                if (animated)
                {
                    float moveDistance = Vector3.Distance(source.position, position);
                    // Duration is the world distance clamped to 1–5 seconds: 0.3 units gives 1 s,
                    // 3 units 3 s, 12 units 5 s; rotation and scale reuse it even when position is
                    // unchanged.
                    float movementDuration = Mathf.Clamp(moveDistance, 1, 5);

                    #region Rotation
                    Sequence seq = DOTween.Sequence();
                    // Without the saved parent the object is unparented, so world values are the targets.
                    bool hasParent = !parent.IsComponentDestroyed();

                    seq.Append((hasParent ? source.DOLocalRotate(localRotation.eulerAngles, movementDuration) : source.DORotate(rotation.eulerAngles, movementDuration)).SetEase(Ease.InBack));
                    #endregion

                    #region Position & scale
                    seq.Join((hasParent ? source.DOLocalMove(localPosition, movementDuration) : source.DOMove(position, movementDuration)).SetEase(Ease.InBack));
                    // DOScale drives localScale, so the saved local scale is the target under the
                    // parent and the saved lossy scale when unparented.
                    seq.Join(source.DOScale(hasParent ? localScale : scale, movementDuration).SetEase(Ease.InBack));
                    #endregion

                    // Runs only if the sequence completes; a Kill without completion skips it, so
                    // TransformRestored does not fire and _currentSequence keeps the dead
                    // sequence.
                    seq.OnComplete(() =>
                    {
                        _currentSequence = null;
                        if (!parent.IsComponentDestroyed())
                            source.SetParent(parent);

                        try
                        {
                            TransformRestored?.Invoke();
                        }
                        catch (Exception ex)
                        {
                            Debug.LogException(ex);
                        }
                    });
                    _currentSequence = seq;
                }
                else
                {
                    // Instant path: local values under a living parent, world values otherwise.
                    if (!parent.IsComponentDestroyed())
                    {
                        source.SetParent(parent);
                        source.SetLocalPositionAndRotation(localPosition, localRotation);
                        source.localScale = localScale;
                    }
                    else
                    {
                        source.SetPositionAndRotation(position, rotation);
                        // With no parent, localScale equals world scale, so writing the saved
                        // lossy scale here reproduces the recorded size.
                        source.localScale = scale;
                    }

                    try
                    {
                        TransformRestored?.Invoke();
                    }
                    catch (Exception ex)
                    {
                        Debug.LogException(ex);
                    }
                }
            }
        }

        /// <summary>
        /// Only drops the source reference; Restore then does nothing, and the saved values remain.
        /// </summary>
        public void Clear()
        {
            source = null;
        }

        /// <summary>
        /// Truthiness tests only for null, so a cleared instance is still true.
        /// </summary>
        public static implicit operator bool(TransformData instance) => instance != null;

        /// <summary>
        /// No-op when no animated restore is running; with complete true DOTween jumps to the end,
        /// which fires OnComplete and TransformRestored.
        /// </summary>
        public virtual void Kill(bool complete = false)
        {
            _currentSequence?.Kill(complete);
        }

        /// <summary>
        /// Finishes the running sequence at once; withCallbacks decides whether OnComplete, and
        /// with it TransformRestored, runs.
        /// </summary>
        public virtual void Complete(bool withCallbacks = true)
        {
            _currentSequence?.Complete(withCallbacks);
        }
    }
}
