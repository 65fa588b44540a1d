/*
 * Represents a rectangular projection surface on a quad. Setting width or height rescales the
 * transform, sets the material's texture tiling to the same value and recomputes a rect centred on
 * the origin. Corner getters give world-space corners, which gizmos draw as spheres and edges. The
 * screen attaches itself at zero local pose under its owner's projectionScreenRig, either when a
 * StereoRendering calls Initialize or, for a screen placed by hand, in Start.
 */
using UnityEngine;

namespace ZALRAZO.Unity.XR.Stereo
{
    [AddComponentMenu("ZALRAZO/XR/Stereo/Projection Screen")]
    public class ProjectionScreen : MonoBehaviour
    {
        public TransformPivot pivot;

        /// <summary>
        /// Writing this field directly, for example from the inspector, skips the setter, so scale,
        /// tiling and rect are not updated.
        /// </summary>
        public float _width = 0;

        public float width { get { return _width; } set { _width = value;
                var scale = transform.localScale;
                scale.x = _width;
                transform.localScale = scale;

                // Tiling equals the size; for example, a width of 3 repeats the texture three
                // times across.
                var scale2 = _mat.mainTextureScale;
                scale2.x = _width;
                // Needs _mat, which Awake fills.
                _mat.mainTextureScale = scale2;
                RecalcRec();
            } }

        public float _height = 0;

        public float height { get { return _height; } set { _height = value;
                var scale = transform.localScale;
                scale.y = _height;
                transform.localScale = scale;

                var scale2 = _mat.mainTextureScale;
                scale2.y = _height;
                _mat.mainTextureScale = scale2;
                RecalcRec();
            } }

        private Rect _rect = new Rect();
        public Rect rect { get { return _rect; } }

        public Vector3 topLeft {
            get {
                // Dividing by the local scale gives a local coordinate; after the setters it is
                // 0.5, the quad's edge. TransformPoint then reapplies the scale, giving the world
                // corner at plus or minus half the width.
                var screenPos = new Vector3(-width / transform.localScale.x / 2f, height / transform.localScale.y / 2f);
                screenPos = transform.TransformPoint(screenPos);
                return screenPos;
            }
        }

        public Vector3 topRight {
            get {
                var screenPos = new Vector3(width / transform.localScale.x / 2f, height / transform.localScale.y / 2f);
                screenPos = transform.TransformPoint(screenPos);
                return screenPos;
            }
        }

        public Vector3 bottomLeft {
            get {
                var screenPos = new Vector3(-width / transform.localScale.x / 2f, -height / transform.localScale.y / 2f);
                screenPos = transform.TransformPoint(screenPos);
                return screenPos;
            }
        }

        public Vector3 bottomRight {
            get {
                var screenPos = new Vector3(width / transform.localScale.x / 2f, -height / transform.localScale.y / 2f);
                screenPos = transform.TransformPoint(screenPos);
                return screenPos;
            }
        }

        private void OnDrawGizmos()
        {
            float size = 0.05f;


            Color c = Color.red;
            c.a = 0.8f;
            Gizmos.color = c;
            Gizmos.DrawSphere(topLeft, size);
            Gizmos.DrawSphere(topRight, size);
            Gizmos.DrawSphere(bottomLeft, size);
            Gizmos.DrawSphere(bottomRight, size);



            c = Color.blue;
            Gizmos.color = c;
            Gizmos.DrawLine(topLeft, topRight);
            Gizmos.DrawLine(bottomLeft, bottomRight);
            Gizmos.DrawLine(bottomLeft, topLeft);
            Gizmos.DrawLine(bottomRight, topRight);

        }

        private void RecalcRec()
        {
           // Centred rect; for example, width 4 and height 2 give x from -2 to 2 and y from -1 to
           // 1.
           _rect.xMin = -width/2;
            _rect.xMax = width/2;
            _rect.yMin = -height/2;
            _rect.yMax = height/2;
        }

        private MultiFacer _owner = null;
        public MultiFacer owner { get { return _owner; } }

        private Material _mat = null;
        private void Awake()
        {
            // Renderer.material returns a per-renderer instance, so tiling changes affect this
            // screen alone.
            _mat = GetComponent<Renderer>().material;
        }

        public void Initialize(MultiFacer sender)
        {
            _owner = sender;

            transform.parent = _owner.projectionScreenRig.transform;

            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
        }

        private void Start()
        {
            // Reached when no StereoRendering initialised this screen: it adopts the parent
            // MultiFacer, then restores the world pose that Initialize zeroes, so the placed
            // position is kept.
            if(_owner == null)
            {
                _owner = GetComponentInParent<MultiFacer>();
                var placedPosition = transform.position;
                var placedRotation = transform.rotation;
                Initialize(_owner);
                transform.SetPositionAndRotation(placedPosition, placedRotation);
            }
        }

        public void Show()
        {
            GetComponent<MeshRenderer>().enabled = true;
        }

        public void Hide()
        {
            GetComponent<MeshRenderer>().enabled = false;
        }
    }
}
