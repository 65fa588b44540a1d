using UnityEngine;
using DG.Tweening;
using ZALRAZO.Core.Unity.Interfaces;
using ZALRAZO.Core.Unity;

namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// Summary : generic script applied to platform between position A and position B
    /// </summary>
    [AddComponentMenu("ZALRAZO/Environment/Platform")]
    public class Platform : MonoBehaviour, ISequence
    {
        public GameObject floor;
        public Vector3 positionA;
        public Vector3 positionB;

        /// <summary>
        /// In units per second. Duration is distance / speed: 3 units at 1.5 takes 2 s.
        /// </summary>
        public float progressSpeed = 1f;
        public Ease progressEase = Ease.OutQuad;
        public float stoppingTime = .5f;
        public Ease stoppingEase = Ease.OutQuad;

        protected Sequence currentSequence;

        private void Reset()
        {
            if (floor == null)
            {
                if (gameObject.GetComponent<IUserFloor>() == null)
                {
                    gameObject.AddComponent<Floor>();
                }
                floor = gameObject;
            }
        }


        /// <summary>
        /// Eases the sequence's time scale to 0 over stoppingTime instead of killing it. The
        /// sequence stays alive.
        /// </summary>
        public void Stop()
        {
            if (currentSequence != null)
            {
                currentSequence.DOTimeScale(0f, stoppingTime)
                    .SetEase(stoppingEase);
            }
        }
        public void GoToA()
        {
            // In edit mode the platform snaps to the position with no tween.
            if (PlayMode.application.isPlaying)
            {
                GoToPosition(positionA);
            }
            else
            {
                transform.position = positionA;
            }
        }
        public void GoToB()
        {
            if (PlayMode.application.isPlaying)
            {
                GoToPosition(positionB);
            }
            else
            {
                transform.position = positionB;
            }
        }

        /// <summary>
        /// Move the platform to a position with Ease an make sure objects above stay on it
        /// </summary>
        /// <param name="position"></param>
        protected void GoToPosition(Vector3 position)
        {
            // The previous move is killed without completing, so the new move starts from the
            // current position.
            Kill(false);

            //We save the current position for the Position Delta Calc
            Vector3 currentPosition = transform.position;

            float duration = Vector3.Distance(currentPosition, position) / progressSpeed;

            //The movement of the platform
            currentSequence = DOTween.Sequence().
                Join(
                    transform
                    .DOMove(position, duration)
                    .SetEase(progressEase));

            //OnUpdate Update user location if needed (User MUST NOT go between two frames)
            currentSequence.OnUpdate(() =>
            {
                //Position Delta Calc
                var delta = base.transform.position - currentPosition;

                //Target all the user and move the one above 
                var user = NotifyManager.instance.activeUser;
                // Only the active user, and only while grounded on this floor, receives the
                // frame's delta, so that user rides along with the platform.
                if ((user.activeFloorData.activeFloor as IGameObject).gameObject == floor && user.isGrounded)
                {
                    user.transform.position += delta;
                }
                //This script is not multi player compatible !

                //We update the current position (to calc the delta for the next frame.
                currentPosition = base.transform.position;
            });
        }

        /// <summary>
        /// Save the current position into the "positionA" value
        /// </summary>
        public void SetAsA()
        {
            positionA = transform.position;
        }
        /// <summary>
        /// Save the current position into the "positionB" value
        /// </summary>
        public void SetAsB()
        {
            positionB = transform.position;
        }

        #region ISequence implementation
        public void Kill(bool complete = false)
        {
            if (currentSequence != null)
            {
                currentSequence.Kill(complete);
                // Also kills any other tweens running on this transform.
                transform.DOKill();
            }
        }
        public void Complete(bool withCallbacks = true)
        {
            if (currentSequence != null)
            {
                currentSequence.Complete(withCallbacks);
            }
        }
        #endregion
    }
}
