/*
 * Sets up one face of a multi-screen rig: a quad ProjectionScreen, a camera cloned from the
 * owner's prefabs with an OffAxisProjection bound to that screen, and left and right eye reference
 * transforms under the camera. Each Update places those references around the camera rig's
 * position using the owner's eye separation, and OffAxisProjection reads them to build per-eye
 * matrices. Initialize must run before Update uses the references. Start calls it with a 1 by 1
 * screen when no owner has.
 */
using System;
using ZALRAZO.Unity.Utils;
using UnityEngine;

namespace ZALRAZO.Unity.XR.Cave
{
    public class StereoRendering : ZALRAZO.Core.Unity.CoreMonoBehaviour, IStereoRendering
    {
        public enum Type
        {
            Front,
            Back,
            Right,
            Left,
            Top,
            Bottom,
            Cap
        }

        public Type type;

        /// <summary>
        /// Swaps the side each eye reference is offset to.
        /// </summary>
        [SerializeField] private bool _invert;

        public bool invert
        { 
            get => _invert;
            set => _invert = value;
        }

        [SerializeField] private Rect _rect;
        public Rect rect
        {
            get => _rect;
            // The value is stored even before the camera exists. Initialize applies any
            // non-default value once the camera is created.
            set
            {
                _rect = value;
                UpdateRect();
            }
        }

        public ProjectionScreen screen { get; private set; }

        public Camera camera { get; private set; }

		public Transform rightReference { get; private set; }
		public Transform leftReference {  get; private set; }

		MultiFacer _owner;

        void Start()
        {
            if (_owner == null)
            {
                _owner = GetComponentInParent<MultiFacer>();
                Initialize(_owner, "StereoRendering", 1, 1);
            }
        }

        public void Initialize(MultiFacer sender, string name, float width, float height)
        {
			_owner = sender;
            transform.parent = _owner.cameraRig.transform; 
            transform.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);

            // The quad's collider is disabled and the quad takes the owner's material.
            var ps = GameObject.CreatePrimitive(PrimitiveType.Quad);
            ps.name = name;
            ps.GetComponent<MeshCollider>().enabled = false;
            ps.GetComponent<MeshRenderer>().material = sender.material;
            // The screen must exist before CreateCamera, which hands it to the OffAxisProjection.
            screen = ps.AddComponent<ProjectionScreen>();
            screen.Initialize(sender);
            screen.width = width;
            screen.height = height;
            screen.pivot = TransformPivot.Create(screen.transform);

            camera = CreateCamera("Camera");
            if (!_rect.Equals(new Rect()))
            {
                UpdateRect();
            }
            rightReference = new GameObject().transform;
            rightReference.parent = camera.transform;
            rightReference.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);
            rightReference.name = $"Right@{camera.name}";

            leftReference = new GameObject().transform;
            leftReference.parent = camera.transform;
            leftReference.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);
            leftReference.name = $"Left@{camera.name}";
        }

        void Update()
        {
            UpdateEyeSeparation();
        }

        Camera CreateCamera(string name)
        {
            // Clones the child named "Camera" under the owner's prefabs, activates it and attaches
            // an OffAxisProjection to it.
            var go = Instantiate(_owner.prefabs.transform.Find("Camera").gameObject);
            go.transform.parent = transform;
            go.transform.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);
            go.name = $"{name}@{transform.name}";
            go.SetActive(true);
            var oap = go.AddComponent<OffAxisProjection>();
            oap.screen = screen;
            oap.rendering = this;
            return go.GetComponent<Camera>();
        }

        public bool stereo = true;

        void UpdateEyeSeparation()
        {
            // Both references restart at the rig position every frame, so offsets never build up.
            // With eyeSeparation 0.064, the right reference moves +0.032 along the rig's right
            // axis and the left one -0.032, or the reverse when invert is set.
            rightReference.position = _owner.cameraRig.transform.position;
            leftReference.position = _owner.cameraRig.transform.position;
            if (stereo)
            {
                var separation = _owner.eyeSeparation;
                if (invert)
                {
                    separation = -separation;
                }

                var rightAxis = _owner.cameraRig.transform.right;
                rightReference.Translate(rightAxis * separation / 2.0f, Space.World);
                leftReference.Translate(rightAxis * -separation / 2.0f, Space.World);
            }
        }

        void UpdateRect()
        {
            if (camera)
            {
                camera.rect = rect;
            }
        }
    }
}
