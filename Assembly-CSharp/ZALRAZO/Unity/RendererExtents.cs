/*
 * Does the same as the collider version but reads Renderer bounds, which follow visible geometry.
 * GetHierarchyBounds merges the renderer boxes of an object and its children. The Min and Max mark
 * methods widen a reference point, axis by axis, to the lowest or highest renderer edge among the
 * given transforms. A transform without a Renderer counts as a single point at its position.
 */
using UnityEngine;

namespace ZALRAZO.Unity {
    public class RendererExtents : BasicExtents {
        public static Bounds GetHierarchyBounds(GameObject activeGO) {
            Renderer[] rList = activeGO.GetComponentsInChildren<Renderer>();
            Bounds bounds;
            // The box starts from an actual renderer box so the pivot is not included; the
            // object's own renderer is preferred, then the first one in its hierarchy.
            if (activeGO.GetComponent<Renderer>()) {
                bounds = activeGO.GetComponent<Renderer>().bounds;
            }
            else if (rList.Length > 0) {
                bounds = rList[0].bounds;
            }
            else {
                bounds = new Bounds(activeGO.transform.position, Vector3.zero);
            }

            // rList includes the object's own renderer, so encapsulating it again adds nothing.
            foreach (var c in rList) {
                bounds.Encapsulate(c.bounds);
            }
            return bounds;
        }

        public static Vector3 GetMinMarkPosition(Vector3 referencePosition, Transform[] transformList) {
            // The result starts at referencePosition and only decreases, so an empty list returns
            // the reference point as it was.
            Vector3 tempPosition = referencePosition;

            foreach (var t in transformList) {
                Bounds tempBounds = new Bounds(t.position, Vector3.zero);
                if (t.GetComponent<Renderer>()) {
                    tempBounds = t.GetComponent<Renderer>().bounds;
                }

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
                if (t.GetComponent<Renderer>()) {
                    tempBounds = t.GetComponent<Renderer>().bounds;
                }
                // A transform at y=3 whose renderer has extents.y 1 gives 4, which replaces a
                // reference y of 2.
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
    }
}
