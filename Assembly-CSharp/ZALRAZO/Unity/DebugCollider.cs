/*
 * Draws the colliders of this object and, optionally, of its descendants as editor gizmos, using
 * the component's colour, fill mode, side and scale settings. OnDrawGizmosSelected and
 * OnDrawGizmos share the selected flag, and OnDrawGizmos uses it with condition to decide whether
 * to draw. CustomDrawGizmos then handles box, sphere, capsule and mesh colliders in that order,
 * and recurses into children that have no DebugCollider of their own.
 */
using UnityEngine;

namespace ZALRAZO.Unity
{
    /// <summary>
    /// Draws the box, sphere, capsule and mesh colliders of this object, and optionally of its
    /// children, as editor gizmos.
    /// </summary>
    [AddComponentMenu("ZALRAZO/Debug/Debug Collider")]
    public class DebugCollider : MonoBehaviour
    {
        /// <summary>
        /// Selected draws only when the selected flag was set during the same repaint, NotSelected
        /// only when it was not, and Always ignores the flag.
        /// </summary>
        public enum Condition
        {
            Selected = 0,
            NotSelected = 1,
            Always = 2
        };

        /// <summary>
        /// Inside passes a negated size, radius or scale to the solid draw call. This mirrors the
        /// shape through its centre and reverses its face winding, so the faces seen from within
        /// the shape are drawn.
        /// </summary>
        public enum Type
        {
            Outside = 0,
            Inside = 1,
            Both = 2
        };

        /// <summary>
        /// Faces draws only the solid shapes and WireFrame only the outlines. Full draws both,
        /// because the code tests mode != WireFrame and mode != Faces separately.
        /// </summary>
        public enum Mode
        {
            Faces = 0,
            WireFrame = 1,
            Full = 2
        };

        /// <summary>
        /// Indexed by CapsuleCollider.direction, where 0 is X, 1 is Y and 2 is Z.
        /// </summary>
        static Vector3[] _capsuleDirections = new Vector3[] {Vector3.right, Vector3.up, Vector3.forward};

        public Condition condition = Condition.Always;
        public bool includeChildren = true;
        public bool includeDisabled;
        public Type type;
        public Mode mode = Mode.Full;
        public Color color;
        /// <summary>
        /// Every drawn size is multiplied by (1 + scaleOffset), so 0.1 draws shapes ten percent
        /// larger and -1 shrinks them to nothing.
        /// </summary>
        public float scaleOffset;
        /// <summary>
        /// Set by OnDrawGizmosSelected and read and cleared by OnDrawGizmos, so it only holds for
        /// the current editor repaint.
        /// </summary>
        bool selected;

        /// <summary>
        /// Unity calls Reset when the component is added or reset in the inspector, so new
        /// components start half-transparent green.
        /// </summary>
        void Reset()
        {
            color = UnityEngine.Color.green;
            color.a = 0.5f;
        }

        void OnDrawGizmosSelected()
        {
            selected = true;
        }

        void OnDrawGizmos()
        {
            // The selected flag is cleared even when the component is disabled, so it never
            // carries over into a later repaint.
            if (enabled)
            {
                // A condition outside the three listed values matches no case, so nothing is
                // drawn.
                switch (condition)
                {
                    case Condition.Selected:
                        if (selected)
                            CustomDrawGizmos(gameObject);
                        break;
                    case Condition.NotSelected:
                        if (!selected)
                            CustomDrawGizmos(gameObject);
                        break;
                    case Condition.Always:
                        CustomDrawGizmos(gameObject);
                        break;
                }
            }

            selected = false;
        }

        /// <summary>
        /// Each collider is drawn in the object's local space, and Gizmos.matrix is restored
        /// afterwards so later gizmos are not offset.
        /// </summary>
        void CustomDrawGizmos(GameObject gameObject)
        {
            //BOX COLLIDER
            foreach (BoxCollider collider in gameObject.GetComponents<BoxCollider>())
            {
                // The null check drops entries for colliders that Unity reports as destroyed.
                if (collider != null)
                {
                    // Disabled colliders are drawn only when includeDisabled is set.
                    if ((includeDisabled) || (!includeDisabled && collider.enabled))
                    {
                        Gizmos.color = color;
                        // The previous matrix is saved so it can be restored after this collider.
                        // Without that, a parent's matrix would stay in place for later gizmos.
                        Matrix4x4 preTransform = Gizmos.matrix;
                        // The collider's center and size are in local space, so the object's
                        // local-to-world matrix places, rotates and scales them to match the
                        // object.
                        Gizmos.matrix = gameObject.transform.localToWorldMatrix;

                        if (mode != Mode.WireFrame)
                        {
                            if (type == Type.Outside || type == Type.Both)
                                Gizmos.DrawCube(collider.center, collider.size * (1 + scaleOffset));
                            if (type == Type.Inside || type == Type.Both)
                                Gizmos.DrawCube(collider.center, -collider.size * (1 + scaleOffset));
                        }

                        if (mode != Mode.Faces)
                        {
                            // The wire outline always uses the positive size, whatever type is
                            // set.
                            Gizmos.DrawWireCube(collider.center, collider.size * (1 + scaleOffset));
                        }

                        // Restoring the matrix here keeps the next collider or child starting from
                        // the same base matrix.
                        Gizmos.matrix = preTransform;
                    }
                }
            }

            //SPHERE COLLIDER
            foreach (SphereCollider collider in gameObject.GetComponents<SphereCollider>())
            {
                if (collider != null)
                {
                    if ((includeDisabled) || (!includeDisabled && collider.enabled))
                    {
                        Gizmos.color = color;
                        Matrix4x4 preTransform = Gizmos.matrix;
                        Gizmos.matrix = gameObject.transform.localToWorldMatrix;

                        if (mode != Mode.WireFrame)
                        {
                            if (type == Type.Outside || type == Type.Both)
                                Gizmos.DrawSphere(collider.center, collider.radius * (1 + scaleOffset));
                            if (type == Type.Inside || type == Type.Both)
                                Gizmos.DrawSphere(collider.center, -collider.radius * (1 + scaleOffset));
                        }

                        if (mode != Mode.Faces)
                        {
                            Gizmos.DrawWireSphere(collider.center, collider.radius * (1 + scaleOffset));
                        }

                        Gizmos.matrix = preTransform;
                    }
                }
            }

            //CAPSULE COLLIDER
            foreach (CapsuleCollider collider in gameObject.GetComponents<CapsuleCollider>())
            {
                if (collider != null)
                {
                    if ((includeDisabled) || (!includeDisabled && collider.enabled))
                    {
                        Gizmos.color = color;
                        Matrix4x4 preTransform = Gizmos.matrix;
                        Gizmos.matrix = gameObject.transform.localToWorldMatrix;
                        // The capsule is drawn as its bounding box. For direction 1, height 2 and
                        // radius 0.5, this gives a box of 1 by 2 by 1.
                        Vector3 boxSize = collider.height * _capsuleDirections[collider.direction] + (Vector3.one - _capsuleDirections[collider.direction]) * (collider.radius * 2);

                        if (mode != Mode.WireFrame)
                        {
                            if (type == Type.Outside || type == Type.Both)
                                Gizmos.DrawCube(collider.center, boxSize * (1 + scaleOffset));
                            if (type == Type.Inside || type == Type.Both)
                                Gizmos.DrawCube(collider.center, -boxSize * (1 + scaleOffset));
                        }

                        if (mode != Mode.Faces)
                        {
                            // Only the bounding box is drawn, so the rounded ends of the capsule
                            // are not shown.
                            Gizmos.DrawWireCube(collider.center, boxSize * (1 + scaleOffset));
                        }

                        Gizmos.matrix = preTransform;
                    }
                }
            }

            //MESH COLLIDER
            foreach (MeshCollider collider in gameObject.GetComponents<MeshCollider>())
            {
                if (collider != null)
                {
                    if ((includeDisabled) || (!includeDisabled && collider.enabled))
                    {
                        Gizmos.color = color;
                        Matrix4x4 preTransform = Gizmos.matrix;
                        Gizmos.matrix = gameObject.transform.localToWorldMatrix;

                        if (mode != Mode.WireFrame)
                        {
                            if (type == Type.Outside || type == Type.Both)
                                Gizmos.DrawMesh(collider.sharedMesh, Vector3.zero, Quaternion.identity, Vector3.one * (1 + scaleOffset));
                            if (type == Type.Inside || type == Type.Both)
                            {
                                // Negating all three axes of the scale mirrors the mesh and
                                // reverses its face winding, matching the Inside handling of the
                                // other shapes.
                                Gizmos.DrawMesh(collider.sharedMesh, Vector3.zero, Quaternion.identity, Vector3.one * -(1 + scaleOffset));
                            }
                        }

                        if (mode != Mode.Faces)
                        {
                            Gizmos.DrawWireMesh(collider.sharedMesh, Vector3.zero, Quaternion.identity, Vector3.one * (1 + scaleOffset));
                        }

                        Gizmos.matrix = preTransform;
                    }
                }
            }

            //CHILD
            if (includeChildren)
            {
                // Enumerating a Transform yields only its direct children, and the recursive call
                // reaches deeper levels. The includeChildren and other settings used there are
                // always this component's, even for grandchildren.
                foreach (Transform child in gameObject.transform)
                {
                    // A child with its own DebugCollider draws itself, so it is skipped here to
                    // avoid drawing it twice.
                    if (child.GetComponent<DebugCollider>() == null)
                    {
                        // The child is drawn with this component's colour, mode and type settings,
                        // and its own children are checked the same way.
                        CustomDrawGizmos(child.gameObject);
                    }
                }
            }
        }
    }
}
