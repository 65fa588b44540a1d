/*
 * Adds a smooth random wobble to an object's local position and rotation around the pose it had at
 * init. AsyncInit stores a seed and the base pose, then sets the flag Update waits for. Each
 * active frame, Update reads six Perlin noise channels, three for translation and three for
 * rotation, and rebuilds the pose from the base plus those offsets. Rotation offsets are Euler
 * degrees applied after the base orientation, so they act in the object's own frame.
 */
using ZALRAZO.Core.Unity.AsyncInit;
using UnityEngine;

namespace ZALRAZO.Unity
{
    public class PerlinNoiseMovement : SimpleAsyncInitable
    {
        private Vector3 _basePosition;
        private Quaternion _baseOrientation;
        private float _seed;

        /// <summary>
        /// Scales time along the noise; higher values wobble faster, and 0 holds a fixed offset.
        /// </summary>
        [SerializeField]
        private float _frequency = 1f;

        /// <summary>
        /// Per-axis amplitude in local units; a component of 0 disables motion on that axis.
        /// </summary>
        [SerializeField]
        private Vector3 _maximumTranslationShake = Vector3.one;

        /// <summary>
        /// Per-axis amplitude in degrees.
        /// </summary>
        [SerializeField]
        private Vector3 _maximumAngularShake = Vector3.one;

        public Vector3 maximumTranslationShake
        {
            get => _maximumTranslationShake;
            set => _maximumTranslationShake = value;
        }

        public Vector3 maximumAngularShake
        {
            get => _maximumAngularShake;
            set => _maximumAngularShake = value;
        }

        public override string asyncInitFamily => ZALRAZOAssetsAsyncInitFamiliesData.GENERAL_BEHAVIOURS;
        public override System.Collections.IEnumerator AsyncInit()
        {
            // A random seed gives each instance its own noise path.
            _seed = Random.value;
            // Offsets are added to the pose captured here, so other changes to the local transform
            // are overwritten each frame.
            _basePosition = transform.localPosition;
            _baseOrientation = transform.localRotation;

            asyncInitDone = true;
            yield return null;
        }

        void Update()
        {
            // The channels use x coordinates seed plus 0 to 5 and share the time coordinate, so
            // each axis follows its own noise row in step with the others.
            if (asyncInitDone && active)
            {
                // PerlinNoise returns about 0 to 1; times 2 minus 1 maps it to -1 to 1, so a
                // maximum of 0.5 gives offsets near -0.5 to 0.5.
                transform.SetLocalPositionAndRotation(
                     _basePosition + new Vector3(
                         _maximumTranslationShake.x * (Mathf.PerlinNoise(_seed + 0f, Time.time * _frequency) * 2 - 1),
                         _maximumTranslationShake.y * (Mathf.PerlinNoise(_seed + 1f, Time.time * _frequency) * 2 - 1),
                         _maximumTranslationShake.z * (Mathf.PerlinNoise(_seed + 2f, Time.time * _frequency) * 2 - 1)),
                     _baseOrientation * Quaternion.Euler(new Vector3(
                         _maximumAngularShake.x * (Mathf.PerlinNoise(_seed + 3f, Time.time * _frequency) * 2 - 1),
                         _maximumAngularShake.y * (Mathf.PerlinNoise(_seed + 4f, Time.time * _frequency) * 2 - 1),
                         _maximumAngularShake.z * (Mathf.PerlinNoise(_seed + 5f, Time.time * _frequency) * 2 - 1))
                     )
                 );
            }
        }
    }
}
