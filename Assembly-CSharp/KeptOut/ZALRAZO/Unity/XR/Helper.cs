/*
 * Shows a short-lived marker: Place scales it up from zero over 0.2 seconds, holds it for lifetime
 * seconds, shrinks it to zero over 0.2 seconds and destroys the GameObject, all in one DOTween
 * sequence. Between those tweens, Update eases the scale toward a factor based on the distance to
 * the active user. Kill and Complete give outside control over that sequence.
 */
using DG.Tweening;
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    public class Helper : MonoBehaviour, ZALRAZO.Unity.ISequence
    {
        /// <summary>
        /// log10 of the distance to the active user, never below 1: at 100 units the factor is 2
        /// and at 5 units it is 1; with no user it is 1.
        /// </summary>
        private float scaleFactor
        {
            get
            {
                float scaleFactor = 1f;
                IUser user = NotifyManager.instance.activeUser;
                if (user != null)
                {
                    scaleFactor = Mathf.Max(Mathf.Log10(Vector3.Distance(transform.position, user.transform.position)), 1f);
                }
                return scaleFactor;
            }
        }

        public float lifetime = 10f;
        private Sequence currentSequence;
        private bool destroying = false;
        private bool creating = false;

        private void Update()
        {
            if (!creating && !destroying)
            {
                // Closes a Time.deltaTime fraction of the remaining gap each frame, about one
                // sixtieth at 60 frames per second; skipped while a scale tween runs so the two
                // don't fight.
                transform.localScale = Vector3.Lerp(transform.localScale, Vector3.one * scaleFactor, Time.deltaTime);
            }
        }

        public void Place(Vector3 hitNormal, Vector3 hitPoint)
        {
            transform.localScale = Vector3.zero;
            // The target scale is read once, at placement.
            var appear = transform.DOScale(Vector3.one * scaleFactor, 0.2f)
                .OnStart(() =>
                {
                    creating = true;
                })
                .OnComplete(() =>
                {
                    creating = false;
                });
            // Inside the sequence the delay starts after the appear tween finishes, so the marker
            // stays at full size for lifetime seconds.
            var disappear = transform.DOScale(Vector3.zero, .2f)
                .SetDelay(lifetime)
                .OnStart(() => {
                    destroying = true;
                })
                .OnComplete(() =>
                {
                    Destroy(gameObject);
                });

            var sequence = DOTween.Sequence();
            sequence.Append(appear);
            sequence.Append(disappear);

            currentSequence = sequence;
        }

        /// <summary>
        /// Killing without completing skips the remaining callbacks, including the one that
        /// destroys the GameObject.
        /// </summary>
        public void Kill(bool complete = false)
        {
            if (currentSequence != null)
                currentSequence.Kill(complete);
        }

        /// <summary>
        /// Completing with callbacks runs the remaining OnComplete handlers, and one of them
        /// destroys the GameObject.
        /// </summary>
        public void Complete(bool withCallbacks = true)
        {
            if (currentSequence != null)
                currentSequence.Complete(withCallbacks);
        }
    }
}
