/*
 * Holds the collision hit of a movement and turns a desired displacement into one that slides
 * along the hit surface.
 */
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    public class Translation
    {
        public RaycastHit hitCollision;
        public Vector3 lastValidPosition;

        private Vector3 _composite;
        private Vector3 _newDirection;
        private Vector3 _newDirectionNormalized;

        public Vector3 composite
        {
            get { return _composite; }
        }

        public Vector3 newDirection
        {
            get { return _newDirection; }
        }

        public Vector3 newDirectionNormalized
        {
            get { return _newDirectionNormalized; }
        }

        /// <summary>
        /// Reads hitCollision.normal, so the hit must be set first. Two cross products project diff
        /// onto the surface plane: with normal (0,1,0) and diff (1,1,0), composite is (0,0,-1) and
        /// newDirection is (1,0,0). A diff parallel to the normal yields zero.
        /// </summary>
        public void ComputeTangent(Vector3 diff)
        {
            _composite = Vector3.Cross(hitCollision.normal, diff);
            _newDirection = Vector3.Cross(composite, hitCollision.normal);
            _newDirectionNormalized = newDirection.normalized;
        }
    }


}
