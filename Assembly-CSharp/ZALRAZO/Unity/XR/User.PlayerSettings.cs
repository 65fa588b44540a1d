using System;
using ZALRAZO.Core;
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    public static partial class User
    {
        /// <summary>
        /// Serializable per-player settings. Handedness and height sit in private serialized fields
        /// behind properties that raise an event only when the value really changes. Radius and
        /// maxStepHeight are plain fields with no notification.
        /// </summary>
        [Serializable]
        public class PlayerSettings
        {
            /// <summary>
            /// Unity writes serialized fields directly, so loading or inspector edits bypass the
            /// setter and raise no event.
            /// </summary>
            [SerializeField]
            private Handed _handed;

            public Handed handed
            {
                get => _handed;
                set
                {
                    // The field is assigned before the event fires, so handlers read the new
                    // value; assigning the current value raises nothing.
                    if (_handed != value)
                    {
                        _handed = value;
                        
                        // Raise events
                        OnHandedChange?.Invoke();
                    }
                }
            }
            
            [SerializeField]
            private float _height = 1.8f;
            public float height
            {
                get => _height;
                set
                {
                    // Exact float comparison: 1.8f to 1.8f raises nothing, while any tiny
                    // difference raises OnHeightChange.
                    if (_height != value)
                    {
                        // Set height
                        _height = value;

                        // Raise events
                        OnHeightChange?.Invoke();
                    }
                }
            }
            
            /// <summary>
            /// Plain fields; changing them raises no event.
            /// </summary>
            public float radius = 0.2f;

            public float maxStepHeight = 0.5f;
            
            // Events
            public event EmptyEvent OnHandedChange;
            public event EmptyEvent OnHeightChange;
        }
    }
}
