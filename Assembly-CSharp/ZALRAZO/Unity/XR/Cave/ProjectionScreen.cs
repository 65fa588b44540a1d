/*
 * Represents a quad used as a projection surface. Width and height drive its local scale, its
 * material's texture tiling and a centred rect that OffAxisProjection reads as the screen's
 * extents. The corner properties give the world positions of the quad's corners, used for gizmos.
 * An owning MultiFacer either calls Initialize, which parents the screen at the origin of its
 * projection rig, or Start finds the owner among the parents and reparents while keeping the
 * placed world pose.
 */
using ZALRAZO.Unity.Utils;
using UnityEngine;

namespace ZALRAZO.Unity.XR.Cave
{
    public class ProjectionScreen : ZALRAZO.Core.Unity.CoreMonoBehaviour
    {
        public TransformPivot pivot;

        [SerializeField] private float _width;

        /// <summary>
        /// Needs _mat, which Awake sets and which AddComponent runs at once on an active object.
        /// Tiling equals the size, so the texture repeats once per unit.
        /// </summary>
        public float width
        {
            get => _width;
            set
            {
                _width = value;
                var scale = transform.localScale;
                scale.x = width;
                transform.localScale = scale;
				var textureScale = _mat.mainTextureScale; 
				textureScale.x = width;
                _mat.mainTextureScale = textureScale;
                RecalcRec();
            }
        }

        [SerializeField] private float _height;

        public float height
        {
            get => _height;
            set
            {
                _height = value;
                var scale = transform.localScale;
                scale.y = _height;
                transform.localScale = scale;
				var textureScale = _mat.mainTextureScale; 
				textureScale.y = height;
                _mat.mainTextureScale = textureScale;
                RecalcRec();
            }
        }

        /// <summary>
        /// Centred on the screen origin and recomputed only by the width and height setters. Width
        /// 2 and height 1 give x -1..1 and y -0.5..0.5.
        /// </summary>
        Rect _rect;
        public Rect rect => _rect;

        public Vector3 topLeft
        {
            get
            {
                // Dividing by the local scale undoes the scaling that TransformPoint applies.
                // Width 2 at scale.x 2 gives local x -0.5, which maps to a world offset of half
                // the width.
                var p = new Vector3(-width / transform.localScale.x / 2.0f, height / transform.localScale.y / 2.0f);
                p = transform.TransformPoint(p);
                return p;
            }
        }

        public Vector3 topRight
        {
            get
            {
                var p = new Vector3(width / transform.localScale.x / 2.0f, height / transform.localScale.y / 2.0f);
                p = transform.TransformPoint(p);
                return p;
            }
        }

        public Vector3 bottomLeft
        {
            get
            {
                var p = new Vector3(-width / transform.localScale.x / 2.0f, -height / transform.localScale.y / 2.0f);
                p = transform.TransformPoint(p);
                return p;
            }
        }

        public Vector3 bottomRight
        {
            get
            {
                var p = new Vector3(width / transform.localScale.x / 2.0f, -height / transform.localScale.y / 2.0f);
                p = transform.TransformPoint(p);
                return p;
            }
        }

		void OnDrawGizmos() 
		{
			var c = Color.red;
            c.a = 0.8f;
            var s = 0.05f;

            Gizmos.color = c;
            Gizmos.DrawSphere(topLeft, s);
            Gizmos.DrawSphere(topRight, s);
            Gizmos.DrawSphere(bottomLeft, s);
            Gizmos.DrawSphere(bottomRight, s);

            c = Color.blue;
            Gizmos.color = c;
            Gizmos.DrawLine(topLeft, topRight);
            Gizmos.DrawLine(bottomLeft, bottomRight);
            Gizmos.DrawLine(bottomLeft, topLeft);
            Gizmos.DrawLine(bottomRight, topRight);
		}

        void RecalcRec()
        {
            _rect.xMin = -width / 2.0f;
            _rect.xMax = width / 2.0f;

            _rect.yMin = -height / 2.0f;
            _rect.yMax = height / 2.0f;
        }

        public MultiFacer owner { get; private set; }

        Material _mat; 

        void Awake()
        {
            _mat = GetComponent<Renderer>().material; 
        }

        public void Initialize(MultiFacer sender)
        {
            owner = sender;
            transform.parent = owner.projectionScreenRig.transform; 
            transform.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);
        }

        void Start()
        {
            if (owner == null)
            {
                owner = GetComponentInParent<MultiFacer>();
                // The world pose is saved first because Initialize zeroes the local pose under the
                // rig.
                var placedPosition = transform.position;
                var placedRotation = transform.rotation;
                Initialize(owner);
                transform.SetPositionAndRotation(placedPosition, placedRotation);
            }
        }

        /// <summary>
        /// Only the renderer is toggled, so the screen still takes part in projection while hidden.
        /// </summary>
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
