/*
 * An invisible user wall that never blocks but raises UnityEvents as a user enters, moves, stays
 * and leaves. Each collision report assigns the user through attachedUser, whose setter compares
 * it with the stored user. A different user fires exit for the old one and enter for the new one,
 * and the same user fires move. Update fires stay every frame while the trigger is active and a
 * user is inside. Exceptions from listeners are logged so the sequence carries on.
 */
using UnityEngine;
using ZALRAZO.Core.Unity.Interfaces;

namespace ZALRAZO.Unity.XR
{
    [AddComponentMenu("ZALRAZO/Environment/Trigger [IUserWall]")]
    public class Trigger : MonoBehaviour, IUserWall, IActivable
    {
        public bool visible { get; set; }
        [System.Serializable]
        public class OnTriggerType : UnityEngine.Events.UnityEvent<IUser> { }
        public OnTriggerType OnTriggerEnter;
        public OnTriggerType OnTriggerExit;
        public OnTriggerType OnTriggerMove; // Occurs when the user actually moves inside the trigger box
        public OnTriggerType OnTriggerStay;

        [SerializeField]
        private bool _active = true;

        /// <summary>
        /// True between an enter and the matching exit; only the attachedUser setter changes it.
        /// </summary>
        private bool _isInside;
        private Vector3 ptOnBounds = Vector3.zero;
        private BoxCollider boxCollider;
        private IUser _attachedUser;

        public bool active
        {
            set { _active = value; }

            get { return _active; }
        }

        public bool isInside
        {
            get { return _isInside; }
        }

        public IUser attachedUser
        {
            set
            {
                // Assigning the same user again is not a change; it is treated as movement in the
                // else branch.
                if (_attachedUser != value)
                {
                    if (_attachedUser != null)
                    {
                        try
                        {
                            OnTriggerExit?.Invoke(_attachedUser);
                        }
                        catch (System.Exception e)
                        {
                            Debug.LogException(e);
                        }

                        // Cleared only after the exit listeners run, so they still see isInside as
                        // true.
                        _isInside = false;
                    }

                    // For example, with user A attached, reporting B fires exit(A) then enter(B);
                    // reporting B again fires move(B); assigning null fires only exit(B).
                    _attachedUser = value;
                    if (_attachedUser != null)
                    {

                        try
                        {
                            OnTriggerEnter?.Invoke(_attachedUser);
                        }
                        catch (System.Exception e)
                        {
                            Debug.LogException(e);
                        }

                        // Set only after the enter listeners run, so they still see isInside as
                        // false.
                        _isInside = true;
                    }
                }
                else if (_attachedUser != null)
                {
                    try
                    {
                        OnTriggerMove?.Invoke(_attachedUser);
                    }
                    catch (System.Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
			}

            get { return _attachedUser; }
        }

        void Start()
        {
            boxCollider = GetComponent<BoxCollider>();
        }
		void Update()
		{
            // Only stay checks the active flag; enter, exit and move fire from the setter
            // regardless of it.
            if (active && attachedUser != null && isInside)
            {
                try
                {
                    OnTriggerStay?.Invoke(_attachedUser);
                }
                catch (System.Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
        void OnDrawGizmos()
        {
            // Draws a sphere at ptOnBounds only while a user is attached and Start found a
            // BoxCollider.
            if (attachedUser != null && boxCollider != null)
            {
                var color = Color.red;
                color.a = 0.8f;
                var radius = 0.05f;

                Gizmos.color = color;
                Gizmos.DrawSphere(ptOnBounds, radius);
            }
        }

        public bool OnCollision(IUser user, RaycastHit hit)
        {
            attachedUser = user;
            // Records the user and always returns false, unlike Wall, which returns true.
            return false;
        }

        public float friction
        {
            get { return 0; }
        }
    }
}
