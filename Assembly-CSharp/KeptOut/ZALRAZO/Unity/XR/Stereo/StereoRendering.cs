/*
 * Builds one face of a MultiFacer display. Under the owner's cameraRig, it creates a quad
 * ProjectionScreen with the owner's material, plus a camera cloned from the owner's prefabs. That
 * camera gets an OffAxisProjection tied to the screen and to this component. Left and right
 * reference transforms under the camera are moved every Update to half the owner's eye separation
 * on each side of the rig. The rect sets the camera's viewport.
 */
using UnityEngine;

namespace ZALRAZO.Unity.XR.Stereo
{
    [AddComponentMenu("ZALRAZO/XR/Stereo/Stereo Rendering")]
    public class StereoRendering : MonoBehaviour
    {
        public enum Type { Front, Back, Right, Left, Top, Bottom, Cap }

        public bool stereo = true;

        public Type type;
        public bool invert;
        public Rect _rect = new Rect();
        /// <summary>
        /// Stored before the camera exists and applied by Initialize; afterwards it is pushed to
        /// the camera at once.
        /// </summary>
        public Rect rect { get { return _rect; } set { _rect = value; UpdateRect(); } }

        private MultiFacer _owner = null;
        private ProjectionScreen _screen = null;
        public ProjectionScreen screen { get { return _screen; } }
        private Camera _camera = null;
        public new Camera camera { get { return _camera; } }

        private Transform _rightReference = null;
        private Transform _leftReference = null;

        public Transform rightReference { get { return _rightReference; } }
        public Transform leftReference { get { return _leftReference; } }

        private void Start()
        {
            if (_owner == null)
            {
                _owner = GetComponentInParent<MultiFacer>();
                // Default set-up for a component placed by hand: a unit-sized screen named
                // "StereoRendering".
                Initialize(_owner, "StereoRendering", 1f, 1f);
            }
        }

        public void Initialize(MultiFacer sender, string name, float width = 1f, float height = 1f)
        {
            _owner = sender;

            transform.parent = _owner.cameraRig.transform;
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;

            var quad = GameObject.CreatePrimitive(PrimitiveType.Quad);
            quad.name = name;
            quad.GetComponent<MeshCollider>().enabled = false;
            quad.GetComponent<MeshRenderer>().material = sender.material;

            // The screen must exist before CreateCamera, which hands _screen to the camera's
            // OffAxisProjection.
            _screen = quad.AddComponent<ProjectionScreen>();
            _screen.Initialize(sender);
            _screen.width = width;
            _screen.height = height;
            _screen.pivot = TransformPivot.Create(_screen.transform);

            _camera = CreateCamera("Camera");
            // A rect set before Initialize could not reach a camera, so it is applied here; the
            // default empty rect leaves the prefab's viewport unchanged.
            if (_rect != new Rect())
            {
                UpdateRect();
            }

            // Both references start at the camera's origin; UpdateEyeSeparation moves them every
            // frame.
            _rightReference = new GameObject().transform;
            _rightReference.parent = _camera.transform;
            _rightReference.localPosition = Vector3.zero;
            _rightReference.localRotation = Quaternion.identity;
            _rightReference.name = string.Format("{0}@{1}", "Right", _camera.name);

            _leftReference = new GameObject().transform;
            _leftReference.parent = _camera.transform;
            _leftReference.localPosition = Vector3.zero;
            _leftReference.localRotation = Quaternion.identity;
            _leftReference.name = string.Format("{0}@{1}", "Left", _camera.name);
        }

        private void Update()
        {
            UpdateEyeSeparation();
        }

        private Camera CreateCamera(string name)
        {
            // Clones the child named "Camera" under the owner's prefabs, names the copy
            // "name@thisName" and activates it.
            var copy = Object.Instantiate(_owner.prefabs.transform.Find("Camera").gameObject) as GameObject;

            copy.transform.parent = transform;

            copy.transform.localPosition = Vector3.zero;
            copy.transform.localRotation = Quaternion.identity;

            copy.name = string.Format("{0}@{1}", name, transform.name);
            copy.SetActive(true);

            var component = copy.AddComponent<OffAxisProjection>();
            component.screen = _screen;
            component.rendering = this;
            return copy.GetComponent<Camera>();
        }

        private void UpdateEyeSeparation()
        {
            // Both references are reset to the rig position first, so the translations below do
            // not build up from frame to frame.
            rightReference.position = _owner.cameraRig.transform.position;
            leftReference.position = _owner.cameraRig.transform.position;

            if (stereo)
            {
                // For example, a separation of 0.064 places right 0.032 along the rig's right axis
                // and left 0.032 the other way; invert swaps the sides. With stereo off, both stay
                // at the rig centre.
                var separation = _owner.eyeSeparation;
                if (invert)
                {
                    separation *= -1;
                }

                var oldr = new Vector3(_owner.cameraRig.transform.right.x, _owner.cameraRig.transform.right.y, _owner.cameraRig.transform.right.z);
                rightReference.Translate(oldr * separation / 2f, Space.World);
                leftReference.Translate(oldr * -separation / 2f, Space.World);
            }
        }

        private void UpdateRect()
        {
            if (_camera)
            {
               // Camera.rect is the normalised viewport, with 0 to 1 on each axis.
               _camera.rect = rect;
            }
        }
    }
}
