/*
 * Swaps this object for a replacer with an animated hand-off. Play builds visual-only mesh copies
 * of this object and its directly mesh-rendered children and parents them to the user's hand. Pull
 * then draws the copies to the hand and shrinks them toward the user's body. When that sequence
 * completes, the replacer is shown and this object is hidden. Revert reverses the swap: it
 * reparents the copies beside this object, and Push grows them and then shrinks them into this
 * object's position before destroying them. Both entry points first jump any running sequence to
 * its end through StopAnimation.
 */
using ZALRAZO.Unity;
using UnityEngine;
using ZALRAZO.Unity.XR;
using DG.Tweening;
using System.Collections.Generic;
using ZALRAZO.Core.Unity.Interfaces;

namespace ZALRAZO.Unity
{
    public class ReplaceAnimation : MonoBehaviour, IUserAnimation, IGameObject
    {
        /// <summary>
        /// Kept hidden until a Play sequence completes, and hidden again at the start of Revert.
        /// </summary>
        public GameObject replacer;
        /// <summary>
        /// Null until Play runs and again after a Revert sequence finishes; otherwise it holds the
        /// copies.
        /// </summary>
        private List<GameObject> _instances;

        private Sequence currentSequence = null;

        void Start()
        {
            replacer.SetActive(false);
        }

        /// <summary>
        /// With the default 3 s, phase one moves and rotates every copy for 1.5 s. Phase two starts
        /// at 1.5 s, shrinks the copies in 1.5 s and moves them for 3 s, so the whole sequence
        /// lasts 4.5 s. With no copies it returns an empty sequence.
        /// </summary>
        Sequence Pull(IUser user, float duration = 3.0f)
        {
            if (_instances.Count == 0)
            {
                return DOTween.Sequence();
            }

            Vector3 handLocalPosition = new Vector3(0, 0.1f, 0);
            Vector3 handLocalRotation = Vector3.zero;
            // Aim point halfway between the user's feet and the user's origin, converted into the
            // local space of the hand holding the copies, so the copies sink toward the body after
            // reaching the hand.
            Vector3 target = Vector3.Lerp(user.footPosition, user.transform.position, 0.5f);
            // Every copy is parented to the same hand, so the first copy's parent converts the
            // target for all of them.
            Vector3 destination = _instances[0].transform.parent.InverseTransformPoint(target);
            Sequence sequence = DOTween.Sequence();
            sequence.Append(_instances[0].transform.DOLocalMove(handLocalPosition, duration / 2).SetEase(Ease.OutExpo));
            sequence.Join(_instances[0].transform.DOLocalRotate(handLocalRotation, duration / 2, RotateMode.FastBeyond360));

            // Join starts each tween at the same time as the latest Append, so all copies move in
            // step.
            for (int i = 1; i < _instances.Count; i++)
            {
                sequence.Join(_instances[i].transform.DOLocalMove(handLocalPosition, duration / 2).SetEase(Ease.OutExpo));
                sequence.Join(_instances[i].transform.DOLocalRotate(handLocalRotation, duration / 2, RotateMode.FastBeyond360));
            }

            sequence.Append(_instances[0].transform.DOScale(0.0f, duration / 2).SetEase(Ease.OutQuad));
            sequence.Join(_instances[0].transform.DOLocalMove(destination, duration).SetEase(Ease.OutExpo));
            for (int i = 1; i < _instances.Count; i++)
            {
                sequence.Join(_instances[i].transform.DOScale(0.0f, duration / 2).SetEase(Ease.OutQuad));
                sequence.Join(_instances[i].transform.DOLocalMove(destination, duration).SetEase(Ease.OutExpo));
            }
            
            return sequence;
        }

        /// <summary>
        /// Assumes at least one copy exists; Revert calls it only in that case. With the default 3
        /// s, the copies grow for 1.5 s and then move, turn and shrink for 1.5 s, so the whole
        /// sequence takes 3 s.
        /// </summary>
        Sequence Push(IUser user, GameObject parent, float duration = 3.0f)
        {
            Sequence sequence = DOTween.Sequence();
            sequence.Append(_instances[0].transform.DOScale(1.0f, duration / 2).SetEase(Ease.OutExpo));
            for (int i = 1; i < _instances.Count; i++)
            {
                sequence.Join(_instances[i].transform.DOScale(1.0f, duration / 2).SetEase(Ease.OutExpo));
            }
            
            // The target is this object's localPosition, which matches the copies' local space
            // because Revert reparents them to this object's parent.
            sequence.Append(_instances[0].transform.DOLocalMove(parent.transform.localPosition, duration / 2).SetEase(Ease.OutExpo));
            sequence.Join(_instances[0].transform.DOLocalRotate(parent.transform.localRotation.eulerAngles, duration / 2, RotateMode.FastBeyond360));
            sequence.Join(_instances[0].transform.DOScale(0.0f, duration / 2).SetEase(Ease.OutExpo));
            for (int i = 1; i < _instances.Count; i++)
            {
                sequence.Join(_instances[i].transform.DOLocalMove(parent.transform.localPosition, duration / 2).SetEase(Ease.OutExpo));
                sequence.Join(_instances[i].transform.DOLocalRotate(parent.transform.localRotation.eulerAngles, duration / 2, RotateMode.FastBeyond360));
                sequence.Join(_instances[i].transform.DOScale(0.0f, duration / 2).SetEase(Ease.OutExpo));
            }

            return sequence;
        }

        public void Play(Side side, IUser user)
        {
            StopAnimation();
            // A fresh list is made on every call; copies held from an earlier Play are no longer
            // tracked here.
            _instances = new List<GameObject>(transform.childCount);

            int count = 0;

            // Only direct children are checked, and children without a MeshRenderer get no copy.
            for (int i = 0; i < transform.childCount; ++i)
            {
                Transform child = transform.GetChild(i);
                if (child.GetComponent<MeshRenderer>() != null)
                {
                    _instances.Add(new GameObject(string.Format("{0}(Animation)", child.name)));
                    // The world pose is set before parenting, and assigning parent keeps that
                    // world pose, so each copy starts exactly over its source.
                    _instances[count].transform.SetPositionAndRotation(child.transform.position, child.transform.rotation);
                    _instances[count].transform.parent = user.GetHand(side).transform;
                    MeshUtils.CopyMeshFromTo(child.gameObject, _instances[count]);
                    // Relies on CopyMeshFromTo leaving a MeshRenderer on the copy.
                    _instances[count].GetComponent<MeshRenderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                    // Strips every behaviour so the copy is only visual; Unity's Destroy takes
                    // effect at the end of the frame.
                    foreach (MonoBehaviour mb in _instances[count].GetComponents<MonoBehaviour>())
                    {
                        Destroy(mb);
                    }

                    count++;
                }
            }

            // This object itself is copied too when it has a mesh, and that copy is always added
            // last.
            if (transform.GetComponent<MeshRenderer>() != null)
            {
                _instances.Add(new GameObject(string.Format("{0}(Animation)", transform.name)));
                _instances[count].transform.SetPositionAndRotation(transform.position, transform.rotation);
                _instances[count].transform.parent = user.GetHand(side).transform;
                MeshUtils.CopyMeshFromTo(gameObject, _instances[count]);
                _instances[count].GetComponent<MeshRenderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                foreach (MonoBehaviour mb in _instances[count].GetComponents<MonoBehaviour>())
                {
                    Destroy(mb);
                }

                count++;
            }

            currentSequence = Pull(user);
            // The copies are hidden rather than destroyed so that Revert can animate them back.
            currentSequence.OnComplete(() =>
            {
                replacer.SetActive(true);
                gameObject.SetActive(false);
                for (int i = 0; i < _instances.Count; i++)
                {
                    _instances[i].SetActive(false);
                }
            });
        }

        public void Revert(Side side, IUser user)
        {
            StopAnimation();
            replacer.SetActive(false);
            gameObject.SetActive(true);

            // Null when Play has never run or a previous Revert already finished and cleared the
            // copies; empty when Play found no mesh to copy.
            if (_instances != null && _instances.Count > 0)
            {
                for (int i = 0; i < _instances.Count; i++)
                {
                    _instances[i].SetActive(true);
                    _instances[i].transform.parent = transform.parent.transform;
                    // Always starts from the right hand, whatever side is passed in.
                    _instances[i].transform.position = user.rightHand.transform.position;
                }

                Sequence sequence = Push(user, gameObject);
                // Once finished, the copies are destroyed and the list cleared, so a second Revert
                // only reactivates this object.
                sequence.OnComplete(() =>
                {
                    for (int i = 0; i < _instances.Count; i++)
                    {
                        Destroy(_instances[i]);
                    }

                    _instances = null;
                });

                this.currentSequence = sequence;
            }
        }

        void StopAnimation()
        {
            if (currentSequence != null)
            {
                // Jumps the sequence to its end state; currentSequence keeps pointing at it
                // afterwards.
                currentSequence.Complete();
            }
        }
    }
}
