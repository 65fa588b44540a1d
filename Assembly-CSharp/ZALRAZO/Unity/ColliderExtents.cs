/*
 * Builds world-space boxes from Collider bounds. GetHierarchyBounds merges the colliders of an
 * object and its children into one box. The Min and Max mark methods move a reference point
 * outward, axis by axis, to the lowest or highest collider edge among the given transforms.
 */
using UnityEngine;

namespace ZALRAZO.Unity {
    public class ColliderExtents : BasicExtents {
        public static Bounds GetHierarchyBounds(GameObject activeGO) {
            Collider[] cList = activeGO.GetComponentsInChildren<Collider>();
            Bounds bounds;
            // The box starts from a real collider rather than from the transform, so the pivot
            // point is not pulled into the merged box; if the object has no collider, the first
            // one found below it is used.
            if (activeGO.GetComponent<Collider>()) {
                bounds = GetColliderBounds(activeGO.GetComponent<Collider>());
            }
            else if (cList.Length > 0) {
                bounds = GetColliderBounds(cList[0]);
            }
            else {
                // If there are no colliders at all, the result is a zero-size box at the object's
                // position.
                bounds = new Bounds(activeGO.transform.position, Vector3.zero);
            }

            // cList also contains the object's own collider, so that collider is encapsulated a
            // second time, which leaves the box unchanged.
            foreach (var c in cList) {
                bounds.Encapsulate(GetColliderBounds(c));
            }
            return bounds;
        }

        public static Vector3 GetMinMarkPosition(Vector3 referencePosition, Transform[] transformList) {
            // Each axis is lowered on its own, starting from referencePosition, so the result is
            // never above it on any axis, and an empty list returns it unchanged.
            Vector3 tempPosition = referencePosition;

            foreach (var t in transformList) {
                Bounds tempBounds = new Bounds(t.position, Vector3.zero);
                if (t.GetComponent<Collider>()) {
                    tempBounds = GetColliderBounds(t.GetComponent<Collider>());
                }

                // The edge is measured from the transform position, not from the bounds center: a
                // transform at x=2 with extents.x 0.5 gives 1.5.
                if ((t.position.x - tempBounds.extents.x) < tempPosition.x) {
                    tempPosition.x = (t.position.x - tempBounds.extents.x);
                }
                if ((t.position.y - tempBounds.extents.y) < tempPosition.y) {
                    tempPosition.y = (t.position.y - tempBounds.extents.y);
                }
                if ((t.position.z - tempBounds.extents.z) < tempPosition.z) {
                    tempPosition.z = (t.position.z - tempBounds.extents.z);
                }
            }
            
            return tempPosition;
        }

        public static Vector3 GetMaxMarkPosition(Vector3 referencePosition, Transform[] transformList) {
            Vector3 tempPosition = referencePosition;

            foreach (var t in transformList) {
                Bounds tempBounds = new Bounds(t.position, Vector3.zero);
                if (t.GetComponent<Collider>()) {
                    tempBounds = GetColliderBounds(t.GetComponent<Collider>());
                }
                if ((t.position.x + tempBounds.extents.x) > tempPosition.x) {
                    tempPosition.x = (t.position.x + tempBounds.extents.x);
                }
                if ((t.position.y + tempBounds.extents.y) > tempPosition.y) {
                    tempPosition.y = (t.position.y + tempBounds.extents.y);
                }
                if ((t.position.z + tempBounds.extents.z) > tempPosition.z) {
                    tempPosition.z = (t.position.z + tempBounds.extents.z);
                }
            }

            return tempPosition;
        }

        static Bounds GetColliderBounds(Collider myCollider) {
            return myCollider.bounds;
        }
    }
}
