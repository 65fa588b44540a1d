namespace ZALRAZO.Unity.XR
{
    using System;
    using ZALRAZO.Core.Unity.Validator;
    using UnityEngine;

    /// <summary>
    /// Ray device data.
    /// </summary>
    [Serializable]
    public class RayData : InteractionMedium
    {
        /// <summary>
        /// The visual indicator of the ray.
        /// </summary>
        [SerializeField, Optional]
        private GameObject _ray;

        /// <summary>
        /// Gets the ray game object.
        /// </summary>
        public GameObject ray
        {
            get
            {
                return _ray;
            }
        }

        /// <summary>
        /// Gets the ray transform.
        /// </summary>
        public Transform transform
        {
            get
            {
                // Null when no ray is assigned. Unity's overloaded equality also treats a
                // destroyed object as null here.
                if (ray != null)
                {
                    return ray.transform;
                }

                return null;
            }
        }

        /// <summary>
        /// Backing field for visible.
        /// </summary>
        protected bool _visible = true;

        /// <summary>
        /// If it is visible or not.
        /// </summary>
        public override bool visible
        {
            get
            {
                return _visible;
            }
            set
            {
                // The flag is stored even with no ray assigned, so the getter reports the
                // requested state rather than any object's actual state.
                _visible = value;
                if (ray != null)
                {
                    // Hides the whole ray object and its children, not just the renderer.
                    ray.SetActive(_visible);
                }
            }
        }
    }
}
