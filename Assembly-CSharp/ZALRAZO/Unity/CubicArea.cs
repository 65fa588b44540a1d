using System;
using ZALRAZO.Core.Unity;
using ZALRAZO.Unity.Utils;
using UnityEngine;
using Plane = ZALRAZO.Unity.Utils.Plane;

namespace ZALRAZO.Unity
{
    /// <summary>
    /// Computes the area's points once at Start. If the transform moves later, the planes are not
    /// refreshed.
    /// </summary>
    public class CubicAreaMono : CoreMonoBehaviour
    {
        /// <summary>
        /// Aire cubique utilisée.
        /// </summary>
        public CubicArea area;

        /// <summary>
        /// Démarrage du composant. Calcule les points.
        /// </summary>
        private void Start()
        {
            area.UpdatePoints(transform);
        }
    }

    /// <summary>
    /// Une aire cubique représentée par un ensemble comprenant un nom, une position, une rotation et une taille (comme une boite, et non pas comme un cube).
    /// </summary>
    [Serializable]
    public class CubicArea
    {
        #region Variables

        /// <summary>
        /// Serialized privately so the inspector can edit it while access goes through the center
        /// property.
        /// </summary>
        [SerializeField]
        private Vector3 _center;

        /// <summary>
        /// Le nom de l'aire.
        /// </summary>
        public string name = "MyAreaName";
        
        /// <summary>
        /// La position relative de l'aire.
        /// </summary>
        public Vector3 center
        {
            get => _center;
            set
            {
                _center = value;
            }
        }

        /// <summary>
        /// Retourne le centre de l'aire.
        /// </summary>
        /// <param name="linkedTransform"></param>
        /// <returns></returns>
        public Vector3 GetCenter(Transform linkedTransform)
        {
            // With isLocal and a transform, _center is treated as a local offset. Otherwise it is
            // already a world position.
            if (isLocal && linkedTransform != null)
            {
                return linkedTransform.TransformPoint(_center);
            }
            return _center;
        }

        /// <summary>
        /// La rotation de l'aire.
        /// </summary>
        public Vector3 rotation;

        /// <summary>
        /// La taille de l'aire.
        /// </summary>
        public Vector3 size;

        /// <summary>
        /// Indique si la position et la rotation sont relatives à un objet parent. Permet d'éditer globalement la position de l'aire.
        /// </summary>
        public bool isLocal;

        /// <summary>
        /// La couleur de l'aire pour les Gizmos.
        /// </summary>
        public Color color = Color.red;

        /// <summary>
        /// Les points enregistrés à partir des transformations.
        /// </summary>
        public Vector3[] points = new Vector3[8];

        /// <summary>
        /// Les plans calculés à partir des points.
        /// </summary>
        public Plane[] planes = new Plane[6];

        /// <summary>
        /// Le code de hachage de cette aire pour retrouver rapidement son équivalent dans d'autres structures de données.
        /// </summary>
        public int hash;

        /// <summary>
        /// Fixed buffer of 50 shared across calls. FindInside overwrites it each time, and any
        /// overlaps beyond 50 are dropped.
        /// </summary>
        private readonly Collider[] _insideCollidersCache = new Collider[50];

        #endregion


        #region Methodes

        /// <summary>
        /// Retourne la rotation. Tient compte de la transformation parent.
        /// </summary>
        public Quaternion GetRotation(Transform linkedTransform)
        {
            Quaternion preQuaternion = Quaternion.Euler(rotation);
            if (isLocal && linkedTransform != null)
            {
                // The local rotation is applied inside the parent rotation, as a child's would be.
                // Editing this composition changes every local area's orientation and its gizmo.
                preQuaternion = linkedTransform.rotation * preQuaternion;
            }

            return preQuaternion;
        }

        /// <summary>
        /// Constructeur par défaut.
        /// </summary>
        public CubicArea()
        {
        }

        /// <summary>
        /// Constructeur.
        /// </summary>
        /// <param name="center"></param>
        /// <param name="rotation"></param>
        /// <param name="size"></param>
        /// <param name="isLocalPosition"></param>
        /// <param name="linkedTransform"></param>
        public CubicArea(Vector3 center, Vector3 rotation, Vector3 size, bool isLocalPosition, Transform linkedTransform)
        {
            isLocal = isLocalPosition;
            _center = center;
            this.rotation = rotation;
            this.size = size;
            // The hash covers name, center, rotation and size as they are at construction. Later
            // edits do not update it unless CalculateHash is called again.
            CalculateHash();
            UpdatePoints(linkedTransform);
        }

        /// <summary>
        /// Constructeur par copie.
        /// </summary>
        /// <param name="area"></param>
        public CubicArea(CubicArea area)
        {
            isLocal = area.isLocal;
            _center = area._center;
            rotation = area.rotation;
            size = area.size;
            CalculateHash();
            // Copies the source's cached points and planes instead of recomputing them, so the
            // copy keeps the source's world placement.
            CopyPoints(area);
        }

        /// <summary>
        /// Retourne un point aléatoire dans l'aire.
        /// </summary>
        /// <returns>Un point aléatoire dans l'aire.</returns>
        public Vector3 GetRandomPoint()
        {
            // Walks three edges from corner 0: 0→1 along x, 1→3 along y, then 0→4 along z. Each
            // step adds a uniform offset, so the point is uniform inside the box. This depends on
            // the corner layout in UpdatePoints.
            Vector3 diff = points[1] - points[0];
            float magnitude = diff.magnitude;
            Vector3 pos2 = points[0] + diff.normalized * UnityEngine.Random.Range(0.0f, magnitude);

            diff = points[3] - points[1];
            magnitude = diff.magnitude;
            Vector3 pos3 = pos2 + diff.normalized * UnityEngine.Random.Range(0.0f, magnitude);

            diff = points[4] - points[0];
            magnitude = diff.magnitude;
            return pos3 + diff.normalized * UnityEngine.Random.Range(0.0f, magnitude);
        }

        /// <summary>
        /// Met à jour les points de l'aire.
        /// </summary>
        /// <param name="linkedTransform"></param>
        public void UpdatePoints(Transform linkedTransform)
        {
            // Half extents. For example, a size of (2,4,6) gives corners at ±1, ±2, ±3 from the
            // center before rotation.
            Vector3 preSize = size / 2.0f;
            Vector3 preOffsetedPos = GetCenter(linkedTransform);
            // Serialized arrays can deserialize empty, so they are reallocated before any index is
            // written.
            if (points.Length == 0)
            {
                points = new Vector3[8];
            }

            if (planes.Length == 0)
            {
                planes = new Plane[6];
            }

            Quaternion preRotQuaternion = GetRotation(linkedTransform);
            Vector3 preForward = preRotQuaternion * Vector3.forward;
            Vector3 preUp = preRotQuaternion * Vector3.up;
            Vector3 preRight = preRotQuaternion * Vector3.right;
            
            // Indices 0 to 3 are the +z face and 4 to 7 the −z face. Note that 5 and 7 are not
            // ordered like 1 and 3. The plane triples and GetRandomPoint rely on this exact order.
            points[0] = preOffsetedPos + ApplyRotation(preForward, preUp, preRight, new Vector3(-preSize.x, -preSize.y, preSize.z));
            points[1] = preOffsetedPos + ApplyRotation(preForward, preUp, preRight, new Vector3(preSize.x, -preSize.y, preSize.z));
            points[2] = preOffsetedPos + ApplyRotation(preForward, preUp, preRight, new Vector3(-preSize.x, preSize.y, preSize.z));
            points[3] = preOffsetedPos + ApplyRotation(preForward, preUp, preRight, new Vector3(preSize.x, preSize.y, preSize.z));
            points[4] = preOffsetedPos + ApplyRotation(preForward, preUp, preRight, new Vector3(-preSize.x, -preSize.y, -preSize.z));
            points[5] = preOffsetedPos + ApplyRotation(preForward, preUp, preRight, new Vector3(preSize.x, preSize.y, -preSize.z));
            points[6] = preOffsetedPos + ApplyRotation(preForward, preUp, preRight, new Vector3(-preSize.x, preSize.y, -preSize.z));
            points[7] = preOffsetedPos + ApplyRotation(preForward, preUp, preRight, new Vector3(preSize.x, -preSize.y, -preSize.z));
            // Each triple's winding fixes which way that face's normal points. isInside assumes
            // every face normal points the same way relative to the interior, so reordering a
            // triple flips that face's test.
            UpdateOrCreatePlane(ref planes[0], points[0], points[1], points[2]);
            UpdateOrCreatePlane(ref planes[1], points[2], points[5], points[6]);
            UpdateOrCreatePlane(ref planes[2], points[1], points[7], points[5]);
            UpdateOrCreatePlane(ref planes[3], points[0], points[2], points[6]);
            UpdateOrCreatePlane(ref planes[4], points[4], points[6], points[7]);
            UpdateOrCreatePlane(ref planes[5], points[0], points[4], points[7]);
        }

        /// <summary>
        /// Met ou crée des plans.
        /// </summary>
        private void UpdateOrCreatePlane(ref Plane plane, Vector3 p1, Vector3 p2, Vector3 p3)
        {
            // Plane entries of a fresh array are null, and are created here on first use. Later
            // updates reuse the same instances.
            if (plane == null)
            {
                plane = new Plane(p1, p2, p3);
            }
            else
            {
                plane.UpdatePoints(p1, p2, p3);
            }
        }

        /// <summary>
        /// Copie les points à partir d'une aire cubique.
        /// </summary>
        /// <param name="cubicArea"></param>
        private void CopyPoints(CubicArea cubicArea)
        {
            points = new Vector3[8];
            planes = new Plane[6];
            for (int i = 0; i < 8; i++)
            {
                points[i] = cubicArea.points[i];
            }

            for (int i = 0; i < 6; i++)
            {
                // Requires the source to have all six planes built. A null plane here throws.
                planes[i] = cubicArea.planes[i].Clone() as Plane;
            }
        }

        /// <summary>
        /// Retourne si un point est dans l'aire cubique.
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        public bool isInside(Vector3 point)
        {
            // Lazy fallback for planes that were never built. Passing null makes center and
            // rotation world-space even when isLocal is set.
            if (planes == null || planes.Length == 0 || planes[0] == null)
            {
                UpdatePoints(null);
            }
            
            bool isInside = true;

            for (int i = 0; i < 6; i++)
            {
                // A point counts as inside only if no plane reports it on the tested side. One hit
                // on any of the six faces rejects it.
                if (planes[i].GetSide(point, 1000.0f))
                {
                    isInside = false;
                    break;
                }
            }

            return isInside;
        }

        /// <summary>
        /// Trouve tous les colliders qui sont dans cette aire.
        /// </summary>
        /// <param name="linkedTransform"></param>
        /// <returns></returns>
        public Collider[] FindInside(Transform linkedTransform)
        {
            // The buffer is cleared first so that entries left from a previous larger result read
            // as null. Callers must stop at the first null.
            for (int i = 0; i < _insideCollidersCache.Length; i++)
            {
                _insideCollidersCache[i] = null;
            }
            // The box query is oriented with the area's rotation.
            Physics.OverlapBoxNonAlloc(GetCenter(linkedTransform), size / 2.0f, _insideCollidersCache, GetRotation(linkedTransform));
            return _insideCollidersCache;
        }
        
        /// <summary>
        /// Applique la transformation en rotation un vecteur selon les axes demandés.
        /// </summary>
        private Vector3 ApplyRotation(Vector3 f, Vector3 u, Vector3 r, Vector3 p)
        {
            // Expresses the local offset p in the rotated basis r, u, f.
            return (p.x * r) + (p.y * u) + (p.z * f);
        }

        /// <summary>
        /// Calcule un code de hachage à partir des données géométriques actuelles.
        /// </summary>
        /// <returns>Le code de hachage tenant compte des données géométriques.</returns>
        public int CalculateHash()
        {
            // Multiply-and-add hash over the fields. int overflow simply wraps in the default
            // unchecked context. name must be non-null or this throws.
            hash = 13;
            hash = (hash * 7) + name.GetHashCode();
            hash = (hash * 7) + _center.GetHashCode();
            hash = (hash * 7) + rotation.GetHashCode();
            hash = (hash * 7) + size.GetHashCode();
            return hash;
        }
        
        /// <summary>
        /// Méthode générique permettant de tracer l'aire seulement si elle est sélectionnée.
        /// </summary>
        /// <param name="cubicArea">L'aire à tracer.</param>
        /// <param name="transform">La transformation parent d'où la position vient.</param>
        /// <param name="cachedSettings">Les paramètres keepMeUpdated utilisés pour ne recalculer que lorsque nécessaire les points.</param>
        public static void GenericOnDrawGizmos(CubicArea cubicArea, Transform transform,
            ref CubicAreaEditorCachedSettings cachedSettings)
        {
            if (cubicArea == null)
            {
                // A placeholder unit box at the transform is drawn when there is no area. It is
                // discarded after the call.
                cubicArea = new CubicArea(transform.position, transform.eulerAngles, Vector3.one, false, transform);
                cachedSettings = new CubicAreaEditorCachedSettings(Vector3.one, transform.rotation, transform.position);
            }

            Gizmos.color = cubicArea.color;
            // Points are recomputed only when size, rotation or center differ from the cached
            // values, so static areas do no work each frame.
            if (cachedSettings.lastSize != cubicArea.size || cachedSettings.lastRot != cubicArea.GetRotation(transform) || cachedSettings.lastPos != cubicArea.GetCenter(transform))
            {
                cachedSettings.UpdateData(cubicArea, transform);
                cubicArea.UpdatePoints(transform);
            }
            // The previous Gizmos matrix is saved here and restored below, so later gizmo drawing
            // is unaffected.
            Matrix4x4 previousMatrix = Gizmos.matrix;
            Gizmos.matrix = Matrix4x4.TRS(cubicArea.GetCenter(transform), cubicArea.GetRotation(transform), Vector3.one);
            Gizmos.DrawWireCube(Vector3.zero, cubicArea.size);

            Gizmos.matrix = previousMatrix;
        }
        
        /// <summary>
        /// Méthode générique permettant de tracer l'aire seulement si elle est sélectionnée. On utilise des Gizmos.DrawCube.
        /// </summary>
        /// <param name="cubicArea">L'aire à tracer.</param>
        /// <param name="transform">La transformation parent d'où la position vient.</param>
        /// <param name="cachedSettings">Les paramètres keepMeUpdated utilisés pour ne recalculer que lorsque nécessaire les points.</param>
        public static void GenericOnDrawFullGizmos(CubicArea cubicArea, Transform transform,
            ref CubicAreaEditorCachedSettings cachedSettings)
        {
            if (cubicArea == null)
            {
                // Same placeholder as the wireframe variant.
                cubicArea = new CubicArea(transform.position, transform.eulerAngles, Vector3.one, false, transform);
                cachedSettings = new CubicAreaEditorCachedSettings(Vector3.one, transform.rotation, transform.position);
            }

            Gizmos.color = cubicArea.color;
            if (cachedSettings.lastSize != cubicArea.size || cachedSettings.lastRot != cubicArea.GetRotation(transform) || cachedSettings.lastPos != cubicArea.GetCenter(transform))
            {
                cachedSettings.UpdateData(cubicArea, transform);
                cubicArea.UpdatePoints(transform);
            }
            // Same matrix save and restore as above, with a solid cube instead of a wire.
            Matrix4x4 previousMatrix = Gizmos.matrix;
            Gizmos.matrix = Matrix4x4.TRS(cubicArea.GetCenter(transform), cubicArea.GetRotation(transform), Vector3.one);
            Gizmos.DrawCube(Vector3.zero, cubicArea.size);

            Gizmos.matrix = previousMatrix;
        }

        #endregion
    }

    /// <summary>
    /// Les paramètres keepMeUpdated d'une aire pour ne pas recalculer trop souvent ses points.
    /// </summary>
    public struct CubicAreaEditorCachedSettings
    {
        /// <summary>
        /// Dernière taille.
        /// </summary>
        public Vector3 lastSize;

        /// <summary>
        /// Dernière rotation.
        /// </summary>
        public Quaternion lastRot;

        /// <summary>
        /// Dernière position.
        /// </summary>
        public Vector3 lastPos;

        /// <summary>
        /// Constructeur pour initialiser les paramètres.
        /// </summary>
        /// <param name="lastSize"></param>
        /// <param name="lastRot"></param>
        /// <param name="lastPos"></param>
        public CubicAreaEditorCachedSettings(Vector3 lastSize, Quaternion lastRot, Vector3 lastPos)
        {
            this.lastSize = lastSize;
            this.lastRot = lastRot;
            this.lastPos = lastPos;
        }

        /// <summary>
        /// Mettre à jour les données des paramètres keepMeUpdated à partir d'une aire et de la transformation parent.
        /// </summary>
        /// <param name="cubicArea"></param>
        /// <param name="linkedTransform"></param>
        public void UpdateData(CubicArea cubicArea, Transform linkedTransform = null)
        {
            // Must be given the same transform the caller compares against. Otherwise the cache
            // never matches and points are rebuilt every call.
            lastSize = cubicArea.size;
            lastRot = cubicArea.GetRotation(linkedTransform);
            lastPos = cubicArea.GetCenter(linkedTransform);
        }
    }
}
