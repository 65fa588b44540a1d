/*
 * Adds a child transform set at mountpointOffset and rotated by mountpointOrientation, created in
 * AsyncInit and returned by GetOffset.
 */
using System.Collections;
using UnityEngine;

namespace ZALRAZO.Unity.XR.Mountpoint
{
    public class MountpointOffset : MountpointInteractive
    {
        public Vector3 mountpointOffset = Vector3.zero;
        public Vector3 mountpointOrientation = Vector3.zero;
        Transform _offset;

        protected override void OnDrawGizmos()
        {
            if (drawGizmo)
            {
                Gizmos.color = Color.magenta;
                // Unit scale means the sphere follows the offset along rotated local axes but
                // ignores this transform's scale.
                Gizmos.matrix = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one);
                Gizmos.DrawSphere(Vector3.zero + mountpointOffset, gizmoSize);
            }
        }

        public override IEnumerator AsyncInit()
        {
            GameObject offset = new GameObject("__MountpointOffset");
            _offset = offset.transform;
            _offset.SetParent(transform);
            // The offset values are read only once here; later edits do not move the child, and
            // GetOffset returns null until this has run.
            _offset.localPosition = mountpointOffset;
            _offset.localEulerAngles = mountpointOrientation;

            yield return base.AsyncInit();
        }

        public Transform GetOffset()
        {
            return _offset;
        }
    }
}
