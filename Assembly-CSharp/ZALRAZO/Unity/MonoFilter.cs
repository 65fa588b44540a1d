/*
 * Each frame, this component passes the linked transform and its own transform to a position
 * filter and then to a rotation filter. An active flag, exposed through IActivable, gates the
 * filtering.
 */
using ZALRAZO.Core.Unity.Validator;
using ZALRAZO.Core.Unity.Interfaces;
using ZALRAZO.Unity.Filters;
using UnityEngine;

namespace ZALRAZO.Unity {
    public class MonoFilter : MonoBehaviour, IActivable {
        /// <summary>
        /// Serialized so the starting state can be set in the inspector; it defaults to true, so
        /// filtering runs without setup.
        /// </summary>
        [SerializeField] private bool _active = true;
        public bool active { get { return _active; } set { _active = value; } }

        [Required] public Transform linkedTransform;
        public PositionFilter positionFilter = new PositionFilter();
        public RotationFilter rotationFilter = new RotationFilter();

        /// <summary>
        /// Runs every frame and does nothing while inactive or unlinked. Position is filtered
        /// before rotation.
        /// </summary>
        private void Update() {
            if (_active && linkedTransform != null) {
                positionFilter.Update(linkedTransform, transform);
                rotationFilter.Update(linkedTransform, transform);
            }
        }
    }
}
