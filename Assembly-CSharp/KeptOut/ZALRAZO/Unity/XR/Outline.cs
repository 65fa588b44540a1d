/*
 * Outlines this object's renderers, and its children's when includeChildren is set, by appending a
 * mask and a fill material instance to each renderer's material list; deactivation strips them
 * again. The first activation runs Init, which also writes smoothed normals into UV channel 3 of
 * each readable mesh, using a shared cache keyed by GenerateCustomHashCode. Mode, colour and width
 * setters only raise needsUpdate, and Update pushes the values to the two materials at most once
 * per frame. The material instances belong to this component and are destroyed with it.
 */
using ZALRAZO.Unity.Validator;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    [DisallowMultipleComponent]
    public class Outline : MonoBehaviour, IActivable
    {
        /// <summary>
        /// Relative folder that GetSaveFolder joins to the application path.
        /// </summary>
        public const string __SAVE_FOLDER = "ZALRAZO/Outline/";
        public const string __OUTLINE_FILE = "outline.dat";
        /// <summary>
        /// Number of vertices and normals sampled by GenerateCustomHashCode.
        /// </summary>
        private const float __OFFSET_SUP_10 = 10f;

        [SerializeField] private Color outlineColor = Color.white;
        public bool includeChildren = true;
        /// <summary>
        /// The range limits the inspector slider only; the OutlineWidth setter stores any value.
        /// </summary>
        [SerializeField] [Range(0f, 10f)] private float outlineWidth = 2f;
        [SerializeField] private Mode outlineMode;
        /// <summary>
        /// Shader property IDs shared by all instances and looked up lazily; 0 is read as not yet
        /// looked up.
        /// </summary>
        private static int _SHADER_KEY_OutlineColor = 0;
        private static int _SHADER_KEY_ZTest = 0;
        private static int _SHADER_KEY_OutlineWidth = 0;

        /// <summary>
        /// Snapshot taken in CheckMaterials; renderers added later are not outlined until it runs
        /// again.
        /// </summary>
        private Renderer[] renderers;

        /// <summary>
        /// Per-component copies of the pooled materials, so colour and depth settings stay local to
        /// this outline.
        /// </summary>
        private Material outlineMaskMaterial;
        private Material outlineFillMaterial;
        /// <summary>
        /// Set by Init; tells the active setter whether to run full initialisation or only re-add
        /// materials.
        /// </summary>
        private bool _initDone;

        /// <summary>
        /// Raised by the property setters and Init, cleared by Update when the materials are
        /// refreshed.
        /// </summary>
        private bool needsUpdate;

        [Optional] public OutlineCustomSettings linkedCustomSettings;

        /// <summary>
        /// Combines name, vertex count, vertex buffer count, submesh count, triangle count of
        /// submesh 0 and ten sampled vertices and normals, each step as hash * 7 + value, wrapping
        /// on overflow in the default unchecked context. Samples use a stride of vertexCount / 10
        /// truncated: 25 vertices give 2.5, cast to 2, so indices 0, 2, ..., 18; under 10 vertices
        /// the stride is 0 and vertex 0 is sampled ten times. Empty vertex or normal lists are
        /// skipped.
        /// </summary>
        public static int GenerateCustomHashCode(Mesh mesh)
        {
            int hash = 13;
            int vertexCount = mesh.vertexCount;
            hash = (hash * 7) + mesh.name.GetHashCode();
            hash = (hash * 7) + vertexCount;
            hash = (hash * 7) + mesh.vertexBufferCount;
            hash = (hash * 7) + mesh.subMeshCount;
            var triangles = mesh.GetTriangles(0);
            hash = (hash * 7) + triangles.Length;
            var vertices = new List<Vector3>(vertexCount);
            mesh.GetVertices(vertices);
            var normales = new List<Vector3>(vertexCount);
            mesh.GetNormals(normales);
            float offset = vertexCount / __OFFSET_SUP_10;
            for (int i = 0; i < __OFFSET_SUP_10; i++)
            {
                if (vertices.Count > 0)
                {
                    hash = (hash * 7) + vertices[i * (int)offset].GetHashCode();
                }
                if (normales.Count > 0)
                {
                    hash = (hash * 7) + normales[i * (int)offset].GetHashCode();
                }
            }
            return hash;
        }

        public static string GetSaveFolder()
        {
            return Path.Combine(XREnvironment.appExePath, __SAVE_FOLDER);
        }

        /// <summary>
        /// These setters do not touch the materials directly; a change shows after the next Update.
        /// </summary>
        public Mode OutlineMode
        {
            get { return outlineMode; }
            set
            {
                outlineMode = value;
                needsUpdate = true;
            }
        }

        public Color OutlineColor
        {
            get { return outlineColor; }
            set
            {
                outlineColor = value;
                needsUpdate = true;
            }
        }

        public float OutlineWidth
        {
            get { return outlineWidth; }
            set
            {
                outlineWidth = value;
                needsUpdate = true;
            }
        }

        /// <summary>
        /// Each mode maps to a pair of depth-test settings in UpdateMaterialProperties.
        /// </summary>
        public enum Mode
        {
            OutlineAll,
            OutlineVisible,
            OutlineHidden,
            OutlineAndSilhouette,
            SilhouetteOnly
        }

        [SerializeField]
        private bool _active = false;

        /// <summary>
        /// Acts only on a change: the first activation runs Init, later ones re-add missing
        /// materials, and deactivation strips them; assigning the current value does nothing.
        /// </summary>
        public bool active
        {
            get
            {
                return _active;
            }
            set
            {
                if (_active != value)
                {
                    _active = value;
                    if (_active)
                    {
                        if (_initDone == false)
                        {
                            Init();
                        }
                        else
                        {
                            CheckMaterials();
                        }
                    }
                    else
                    {
                        DisableOutline();
                    }
                }
            }
        }

        // Public methods

        public void Init()
        {
            // Marked done first; Init sets _active directly rather than through the setter, so
            // after a direct call active reads true and setting it true again has no effect.
            _initDone = true;
            CheckMaterials();
            LoadSmoothNormals();
            // Enable outline
            needsUpdate = true;
            _active = true;
        }

        /// <summary>
        /// Several setter calls in one frame collapse into a single material refresh.
        /// </summary>
        private void Update()
        {
            if (needsUpdate)
            {
                needsUpdate = false;
                UpdateMaterialProperties();
            }
        }

        // Private methods
        private bool IsRendererDestroyedOrWrongLayer(Renderer renderer)
        {
            // Null and destroyed renderers, objects on layer 5 (Unity's built-in UI layer) and
            // sprite renderers are all excluded from outlining.
            if (renderer == null || ReferenceEquals(renderer, null) || renderer.gameObject.layer == 5 || renderer is SpriteRenderer)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Removes the first material named like OutlineMask and the first named like OutlineFill
        /// from each valid renderer.
        /// </summary>
        private void DisableOutline()
        {
            // Before any init, CheckMaterials is what fills renderers; it also appends the outline
            // materials, which the loop below then removes.
            if (_initDone == false && renderers == null)
            {
                CheckMaterials();
            }

            if (renderers != null)
            {
                //Remove outline materials
                for (int i = 0; i < renderers.Length; i++)
                {
                    if (!IsRendererDestroyedOrWrongLayer(renderers[i]) && renderers[i] != null)
                    {
                        // Remove outline shaders
                        Material[] oldMaterials = renderers[i].sharedMaterials;

                        // Indices stay -1 when a material is absent and the scan stops once both
                        // are found; each hit shrinks the new array by one.
                        int flagOutlineFill = -1;
                        int flagOutlineMask = -1;
                        int outputSize = oldMaterials.Length;

                        for (int j = 0; j < oldMaterials.Length; j++)
                        {
                            if(oldMaterials[j] != null)
                            { 
                                string matName = oldMaterials[j].name;
                                if (matName.Contains("OutlineMask"))
                                {
                                    flagOutlineMask = j;
                                    --outputSize;
                                }
                                else if (matName.Contains("OutlineFill"))
                                {
                                    flagOutlineFill = j;
                                    --outputSize;
                                }

                                if (flagOutlineFill > -1 && flagOutlineMask > -1)
                                {
                                    break;
                                }
                            }
                        }
                        // Remaining materials keep their order: [Body, OutlineMask (Instance),
                        // OutlineFill (Instance)] gives mask 1, fill 2, size 1, and the result
                        // [Body].
                        Material[] newMaterials = new Material[outputSize];

                        int index = 0;
                        for (int j = 0; j < oldMaterials.Length; j++)
                        {
                            if (j != flagOutlineFill && j != flagOutlineMask)
                            {
                                newMaterials[index] = oldMaterials[j];
                                ++index;
                            }
                        }
                        renderers[i].materials = newMaterials;
                    }
                }
            }
        }

        void OnDestroy()
        {

            // Only the two instances owned by this component are destroyed; renderers keep
            // whatever material list they had.
            Destroy(outlineMaskMaterial);
            Destroy(outlineFillMaterial);
        }
        /// <summary>
        /// Refreshes the renderer list, creates the two material instances when missing, and
        /// appends whichever of them a renderer lacks.
        /// </summary>
        private void CheckMaterials()
        {
            if (includeChildren)
            {
                renderers = GetComponentsInChildren<Renderer>();
            }
            else
            {
                var r = GetComponent<Renderer>();
                if (r != null)
                {
                    renderers = new Renderer[1] { r };
                }
                else
                {
                    renderers = new Renderer[0];
                }
            }

            // Instantiate outline materials
            if (outlineMaskMaterial == null || outlineFillMaterial == null)
            {
                if (outlineMaskMaterial == null)
                {
                    // Copies of the pooled materials, so property changes here do not reach the
                    // pool's originals.
                    outlineMaskMaterial =
                        Instantiate(Pool<Material>.Get("OutlineMask", typeof(MaterialPool)));
                }

                if (outlineFillMaterial == null)
                {
                    outlineFillMaterial =
                        Instantiate(Pool<Material>.Get("OutlineFill", typeof(MaterialPool)));
                }

                // Renamed so the name checks here and in DisableOutline, which look for
                // OutlineMask and OutlineFill, recognise them.
                if (outlineMaskMaterial)
                {
                    outlineMaskMaterial.name = "OutlineMask (Instance)";
                }

                if (outlineFillMaterial)
                {
                    outlineFillMaterial.name = "OutlineFill (Instance)";
                }
            }

            // Append outline shaders
            for (int i = 0; i < renderers.Length; i++)
            {
                if (!IsRendererDestroyedOrWrongLayer(renderers[i]))
                {
                    if (renderers[i].isPartOfStaticBatch)
                    {
                        // Outlining still proceeds; the warning only reports the static batching.
                        Debug.LogWarningFormat("The renderer {0} of object {1} is static and batched with other renderers. The outline may not work properly", this.name, renderers[i].name);
                    }
                    bool booleanFill = false;
                    bool booleanMask = false;
                    // Presence is decided by name, so any material whose name contains those words
                    // counts as already present.
                    var materials = renderers[i].sharedMaterials;
                    int outputSize = materials.Length;
                    for (int j = 0; j < materials.Length; j++)
                    {
                        if (materials[j] != null)
                        {

                            string matName = materials[j].name;
                            if (matName.Contains("OutlineMask"))
                            {
                                booleanMask = true;
                            }
                            else if (matName.Contains("OutlineFill"))
                            {
                                booleanFill = true;
                            }
                        }
                    }
                    if(!booleanMask)
                    {
                        outputSize++;
                    }
                    if(!booleanFill)
                    {
                        outputSize++;
                    }

                    // Adds only the missing materials; one already present stays where it was.
                    if ((booleanFill == false || booleanMask == false))
                    {
                        // [Body] becomes [Body, mask, fill] of size 3; [Body, OutlineFill
                        // (Instance)] becomes [Body, OutlineFill (Instance), mask].
                        Material[] newMaterials = new Material[outputSize];
                        renderers[i].sharedMaterials.CopyTo(newMaterials, 0);
                        // Mask goes before fill, at the end of the existing list.
                        int slot = materials.Length;
                        if (!booleanMask)
                            newMaterials[slot++] = outlineMaskMaterial;
                        if (!booleanFill)
                            newMaterials[slot] = outlineFillMaterial;
                        renderers[i].materials = newMaterials;
                    }
                }
            }
        }

        /// <summary>
        /// Readable meshes on renderers that pass the layer and type check get smoothed normals in
        /// UV channel 3; unreadable meshes are skipped and get none.
        /// </summary>
        private void LoadSmoothNormals()
        {
            // Retrieve or generate smooth normals
            MeshFilter[] meshFilters;
            if (includeChildren)
            {
                meshFilters = GetComponentsInChildren<MeshFilter>();
            }
            else
            {
                var r = GetComponent<MeshFilter>();
                if (r != null)
                {
                    meshFilters = new MeshFilter[1] { r };
                }
                else
                {
                    meshFilters = new MeshFilter[0];
                }
            }

            for (int i = 0; i < meshFilters.Length; i++)
            {
                var meshFilter = meshFilters[i];

                // The shared mesh is written to, so every object using the same mesh gets the new
                // UV channel.
                var mesh = meshFilter.sharedMesh;
                if (mesh != null && mesh.isReadable)
                {
                    var renderer = meshFilter.GetComponent<Renderer>();
                    if (!IsRendererDestroyedOrWrongLayer(renderer))
                    {
                        // A cached entry is used only when its normal count matches the mesh's
                        // vertex count; otherwise it is evicted and rebuilt, which covers two
                        // meshes sharing a hash.
                        var key = GenerateCustomHashCode(mesh);
                        if (NotifyManager.highlight.outlineData != null 
                            && NotifyManager.highlight.outlineData.ContainsKey(key))
                        {
                            if (mesh.vertexCount != NotifyManager.highlight.outlineData[key].smoothedNormals.Count)
                            {
                                string meshCheck = string.Format("{0}=>{1}", meshFilter.name, mesh.name);
                                Debug.LogWarningFormat("[{0}]: Count don't match {1}=>{2} [hash={3}]",
                                    meshCheck,
                                    mesh.vertexCount,
                                    NotifyManager.highlight.outlineData[key].smoothedNormals.Count, key);

                                NotifyManager.highlight.outlineData.Remove(key);

                                PushNewDataToCache(mesh, key);
                            }
                            else
                            {
                                mesh.SetUVs(3, NotifyManager.highlight.outlineData[key].smoothedNormals);
                            }
                        }
                        else
                        {
                            string meshCheck = string.Format("{0}=>{1}", meshFilter.name, mesh.name);
                            Debug.LogWarningFormat("[{0}]: Count not find the cache {1}", meshCheck, key);

                            // The shared cache is created on the first miss with room for 100
                            // entries.
                            if (NotifyManager.highlight.outlineData == null)
                            {
                                NotifyManager.highlight.outlineData = new Dictionary<int, OutlineData>(100);
                            }

                            PushNewDataToCache(mesh, key);
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Computes smoothed normals from the mesh's positions and normals, writes them to UV
        /// channel 3 and caches them. The cache must exist and the key be absent, since
        /// Dictionary.Add throws on a duplicate; both callers ensure this.
        /// </summary>
        private void PushNewDataToCache(Mesh mesh, int guid)
        {
            var vertexContainer = new List<Vector3>(mesh.vertexCount);
            mesh.GetVertices(vertexContainer);
            var normalContainer = new List<Vector3>(mesh.vertexCount);
            mesh.GetNormals(normalContainer);
            var smoothNormals = OutlineData.SmoothNormals(vertexContainer, normalContainer);
            mesh.SetUVs(3, smoothNormals);
            NotifyManager.highlight.outlineData.Add(guid, new OutlineData(guid, smoothNormals));
        }

        /// <summary>
        /// Recreates missing materials, then sets the fill colour and the per-mode depth tests and
        /// width.
        /// </summary>
        private void UpdateMaterialProperties()
        {
            // The == null test also catches destroyed materials through Unity's overloaded
            // comparison; ReferenceEquals catches plain null references.
            if (outlineFillMaterial == null || ReferenceEquals(outlineFillMaterial, null) || outlineMaskMaterial == null || ReferenceEquals(outlineMaskMaterial, null))
            {
                CheckMaterials();
            }
            if (_SHADER_KEY_OutlineColor == 0)
            {
                _SHADER_KEY_OutlineColor = Shader.PropertyToID("_OutlineColor");
            }
            if (_SHADER_KEY_ZTest == 0)
            {
                _SHADER_KEY_ZTest = Shader.PropertyToID("_ZTest");
            }
            if (_SHADER_KEY_OutlineWidth == 0)
            {
                _SHADER_KEY_OutlineWidth = Shader.PropertyToID("_OutlineWidth");
            }

            outlineFillMaterial.SetColor(_SHADER_KEY_OutlineColor, outlineColor);

            // Fill ZTest Always draws everywhere, LessEqual only where not behind other geometry,
            // Greater only where behind it; OutlineAndSilhouette and SilhouetteOnly set the mask
            // to LessEqual instead of Always, and SilhouetteOnly uses width 0.
            switch (outlineMode)
            {
                case Mode.OutlineAll:
                    outlineMaskMaterial.SetFloat(_SHADER_KEY_ZTest, (float)UnityEngine.Rendering.CompareFunction.Always);
                    outlineFillMaterial.SetFloat(_SHADER_KEY_ZTest, (float)UnityEngine.Rendering.CompareFunction.Always);
                    outlineFillMaterial.SetFloat(_SHADER_KEY_OutlineWidth, outlineWidth);
                    break;

                case Mode.OutlineVisible:
                    outlineMaskMaterial.SetFloat(_SHADER_KEY_ZTest, (float)UnityEngine.Rendering.CompareFunction.Always);
                    outlineFillMaterial.SetFloat(_SHADER_KEY_ZTest, (float)UnityEngine.Rendering.CompareFunction.LessEqual);
                    outlineFillMaterial.SetFloat(_SHADER_KEY_OutlineWidth, outlineWidth);
                    break;

                case Mode.OutlineHidden:
                    outlineMaskMaterial.SetFloat(_SHADER_KEY_ZTest, (float)UnityEngine.Rendering.CompareFunction.Always);
                    outlineFillMaterial.SetFloat(_SHADER_KEY_ZTest, (float)UnityEngine.Rendering.CompareFunction.Greater);
                    outlineFillMaterial.SetFloat(_SHADER_KEY_OutlineWidth, outlineWidth);
                    break;

                case Mode.OutlineAndSilhouette:
                    outlineMaskMaterial.SetFloat(_SHADER_KEY_ZTest, (float)UnityEngine.Rendering.CompareFunction.LessEqual);
                    outlineFillMaterial.SetFloat(_SHADER_KEY_ZTest, (float)UnityEngine.Rendering.CompareFunction.Always);
                    outlineFillMaterial.SetFloat(_SHADER_KEY_OutlineWidth, outlineWidth);
                    break;

                case Mode.SilhouetteOnly:
                    outlineMaskMaterial.SetFloat(_SHADER_KEY_ZTest, (float)UnityEngine.Rendering.CompareFunction.LessEqual);
                    outlineFillMaterial.SetFloat(_SHADER_KEY_ZTest, (float)UnityEngine.Rendering.CompareFunction.Greater);
                    outlineFillMaterial.SetFloat(_SHADER_KEY_OutlineWidth, 0);
                    break;
            }
        }
    }
}
