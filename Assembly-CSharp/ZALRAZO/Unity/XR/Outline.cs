/*
 * Draws an outline around renderers by appending two per-component material copies, a mask and a
 * fill, to each eligible renderer, and by stripping them again when deactivated. Init collects the
 * renderers and appends the materials, then writes smoothed normals into UV channel 3 of each
 * readable mesh. It takes them from the NotifyManager.highlight.outlineData cache keyed by
 * GenerateCustomHashCode, or computes them and adds them to that cache. Property setters only
 * raise _needsUpdate, and Update pushes color, width and ZTest to the materials once Init has run.
 * The active setter switches between Init or CheckMaterials and DisableOutline.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using ZALRAZO.Unity;
using ZALRAZO.Core.Unity.Validator;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Utils.IO;

namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// Outline effect implementation
    /// </summary>
    [DisallowMultipleComponent]
    public class Outline : CoreMonoBehaviour
    {
        /// <summary>
        /// This folder is joined to appExePath in GetSaveFolder on every platform except Android
        /// and WebGL.
        /// </summary>
        public const string SAVE_FOLDER = "ZALRAZO/Outline/";
        public const string OUTLINE_FILE = "outline.dat";

        #region Static Utility Methods
        /// <summary>
        /// Number of vertex and normal samples that GenerateCustomHashCode mixes into the hash.
        /// </summary>
        private const float __OFFSET_SUP_10 = 10.0f;
        /// <summary>
        /// Builds a cache key from the mesh name, the counts of vertices, vertex buffers, submeshes
        /// and submesh-0 indices, and ten sampled vertices and normals. Each step multiplies the
        /// running hash by 7 before adding. Meshes that agree on all of these get the same key and
        /// so share cached smoothed normals.
        /// </summary>
        public static int GenerateCustomHashCode(Mesh mesh)
        {
            int hash = 13; // initial prime number
            int size = mesh.vertexCount;

            hash = hash * 7 + mesh.name.GetHashCode();
            hash = hash * 7 + size;
            hash = hash * 7 + mesh.vertexBufferCount;
            hash = hash * 7 + mesh.subMeshCount;
            // Only submesh 0 contributes its index count.
            var indices = mesh.GetTriangles(0);
            hash = hash * 7 + indices.Length;

            List<Vector3> verts = new List<Vector3>(size);
            mesh.GetVertices(verts);

            List<Vector3> normals = new List<Vector3>(size);
            mesh.GetNormals(normals);

            // This is the sampling stride. With 1000 vertices the offset is 100 and samples fall
            // at 0, 100, ..., 900. With fewer than 10 vertices the stride truncates to 0 and all
            // ten samples read index 0.
            float offset = size / __OFFSET_SUP_10;
            for (int i = 0; i < __OFFSET_SUP_10; ++i)
            {
                // The count checks skip sampling for meshes without vertices or normals. The
                // largest index, 9 times the truncated stride, stays below the vertex count.
                if (verts.Count > 0) hash = hash * 7 + verts[i * (int)offset].GetHashCode();
                if (normals.Count > 0) hash = hash * 7 + normals[i * (int)offset].GetHashCode();
            }

            return hash;
        }

        /// <summary>
        /// Get the current save folder of the outline datas
        /// </summary>
        /// <returns></returns>
        public static string GetSaveFolder()
        {
            // Android and WebGL read from streaming assets under ZALRAZO/Outline; every other
            // platform uses SAVE_FOLDER beside appExePath.
            switch (Application.platform)
            {
                case RuntimePlatform.Android:
                case RuntimePlatform.WebGLPlayer:
                    return PathEx.CombineAndNormalize(Application.streamingAssetsPath, "ZALRAZO", "Outline");
            }
            return PathEx.CombineAndNormalize(XREnvironment.appExePath, SAVE_FOLDER);
        }
        #endregion //Static Utility Methods

        #region Private Members
        /// <summary>
        /// Shader property IDs shared by all outlines and looked up once; 0 marks an ID that has
        /// not been fetched yet.
        /// </summary>
        static int _shaderKey_OutlineColor = 0;
        static int _shaderKey_ZTest = 0;
        static int _shaderKey_OutlineWidth = 0;
        [SerializeField]
        private Color _outlineColor = Color.white;
        public bool includeChildren = true;
        /// <summary>
        /// The Range attribute limits only the Inspector slider, and the outlineWidth setter
        /// accepts any value.
        /// </summary>
        [SerializeField, Range(0f, 10f)]
        private float _outlineWidth = 2f;
        /// <summary>
        /// Filled by CheckMaterials and reused by DisableOutline to strip the added materials.
        /// </summary>
        private Renderer[] _renderers;
        private Material _outlineMaskMaterial;
        private Material _outlineFillMaterial;
        /// <summary>
        /// _initDone gates Update so no material properties are pushed before Init. _needsUpdate is
        /// raised by Init and by the setters, and cleared once Update applies it.
        /// </summary>
        private bool _initDone;
        private bool _needsUpdate;
        #endregion //Private Members

        #region Config
        /// <summary>
        /// Optional: custom outline settings linked to this outline
        /// </summary>
        [Optional]
        public OutlineCustomSettings linkedCustomSettings;

        [SerializeField]
        private OutlineMode _outlineMode;

        /// <summary>
        /// Checks if the renderer has been destroyed, is on the UI layer or is a sprite renderer
        /// </summary>
        /// <param name="renderer"></param>
        /// <returns></returns>
        private bool IsRendererDestroyedOrWrongLayer(Renderer renderer)
        {
            // Layer 5 is Unity's built-in UI layer. Renderers on it, and sprite renderers, never
            // receive outline materials or smoothed normals.
            return
                  renderer == null ||
                  renderer.gameObject.layer == 5 ||
                  renderer is SpriteRenderer
                ;
        }
        #endregion //Config

        #region Public Properties
        /// <summary>
        /// Outline Mode
        /// </summary>
        public OutlineMode outlineMode 
        { 
            get { return _outlineMode; }
            set 
            {
                _outlineMode = value;
                // The setter only flags the change, and Update applies it on the next frame once
                // Init has run.
                _needsUpdate = true;
            }
        }

        /// <summary>
        /// Outline Color
        /// </summary>
        public Color outlineColor 
        {
            get { return _outlineColor; }
            set 
            {
                _outlineColor = value;
                _needsUpdate = true;
            }
        }

        /// <summary>
        /// Outline Width
        /// </summary>
        public float outlineWidth 
        {
            get { return _outlineWidth; }
            set 
            {
                _outlineWidth = value;
                _needsUpdate = true;
            }
        }

        public override bool active
        {
            get
            {
                return _active;
            }
            set
            {
                // Only a change of value does any work.
                if (_active != value)
                {
                    _active = value;
                    if (_active)
                    {
                        // After a first Init, reactivation only re-collects renderers and
                        // re-appends the materials DisableOutline removed; smoothed normals are
                        // not rebuilt.
                        if (_initDone)
                        {
                            CheckMaterials();
                        }
                        else
                        {
                            Init();
                        }
                    }
                    else
                    {
                        DisableOutline();
                    }
                }
            }
        }
        #endregion //Public Properties

        #region Public Methods
        /// <summary>
        /// Init the outline actual meshes
        /// </summary>
        public void Init()
        {
            // CheckMaterials runs before LoadSmoothNormals. Raising _needsUpdate makes the next
            // Update write color, width and ZTest into the fresh materials.
            _initDone = true;

            CheckMaterials();
            LoadSmoothNormals();
            _needsUpdate = true;

            // _active is written directly, so calling Init from the active setter does not
            // re-enter the setter.
            _active = true;
        }
        #endregion //Public Methods

        #region Plugins Methods
        private void Update()
        {
            if (_initDone && _needsUpdate)
            {
                _needsUpdate = false;
                UpdateMaterialProperties();
            }
        }

        private void DisableOutline()
        {
            // When disabled before any Init, CheckMaterials first collects the renderers,
            // appending the outline materials, and the loop below then strips them again.
            if (!_initDone && _renderers == null)
            {
                CheckMaterials();
            }

            if (_renderers != null)
            {
                for (int i = 0; i < _renderers.Length; ++i)
                {
                    if (!IsRendererDestroyedOrWrongLayer(_renderers[i]))
                    {
                        if (_renderers[i] != null)
                        {
                            // Remove outline shaders
                            var sharedMtls = _renderers[i].sharedMaterials;
                            // -1 means not found. Example: [Body, OutlineMask (Instance),
                            // OutlineFill (Instance)] gives maskIndex 1, fillIndex 2 and
                            // newMtlCount 1, so the renderer keeps [Body].
                            int fillIndex = -1;
                            int maskIndex = -1;
                            int newMtlCount = sharedMtls.Length;
                            for (int j = 0; j < sharedMtls.Length; ++j)
                            {
                                if (sharedMtls[j] != null)
                                {
                                    string mtlName = sharedMtls[j].name;
                                    if (mtlName.Contains("OutlineMask"))
                                    {
                                        maskIndex = j;
                                        newMtlCount--;
                                    }
                                    else if (mtlName.Contains("OutlineFill"))
                                    {
                                        fillIndex = j;
                                        newMtlCount--;
                                    }

                                    // Scanning stops once one mask and one fill are found. Only
                                    // those two entries are left out of the new array, and the
                                    // other materials keep their order.
                                    if (fillIndex > -1 && maskIndex > -1)
                                        break;
                                }
                            }

                            Material[] newMtls = new Material[newMtlCount];
                            int newIndex = 0;
                            for (int j = 0; j < sharedMtls.Length; ++j)
                            {
                                if (j != fillIndex && j != maskIndex)
                                {
                                    newMtls[newIndex] = sharedMtls[j];
                                    newIndex++;
                                }
                            }
                            _renderers[i].materials = newMtls;
                        }
                    }
                }
            }
        }

        private void OnDestroy()
        {
            // Releases the material copies made with Instantiate in CheckMaterials.
            Destroy(_outlineMaskMaterial);
            Destroy(_outlineFillMaterial);
        }
        #endregion //Plugins Methods

        #region Loading outline smoothed data
        private void CheckMaterials()
        {
            if (includeChildren)
            {
                // GetComponentsInChildren without its includeInactive argument skips inactive
                // objects. LoadSmoothNormals passes true and so also covers inactive ones.
                _renderers = GetComponentsInChildren<Renderer>();
            }
            else if (TryGetComponent(out Renderer componentRend))
            {
                _renderers = new Renderer[] { componentRend };
            }
            else
            {
                // An empty array keeps the loop below valid when there is no renderer.
                _renderers = System.Array.Empty<Renderer>();
            }

            // Instantiate outline materials
            if (_outlineMaskMaterial == null || _outlineFillMaterial == null)
            {
                // Pooled materials are copied, so the color, width and ZTest set on this outline
                // change neither the pooled asset nor other outlines.
                if (_outlineMaskMaterial == null)
                    _outlineMaskMaterial = Instantiate(Pool<Material>.Get("OutlineMask", typeof(MaterialPool)));
                if (_outlineFillMaterial == null)
                    _outlineFillMaterial = Instantiate(Pool<Material>.Get("OutlineFill", typeof(MaterialPool)));
                // The instance names contain OutlineMask and OutlineFill, the substrings that both
                // the append loop below and DisableOutline use to recognise these materials.
                if (_outlineMaskMaterial) _outlineMaskMaterial.name = "OutlineMask (Instance)";
                if (_outlineFillMaterial) _outlineFillMaterial.name = "OutlineFill (Instance)";
            }

            for (int i = 0; i < _renderers.Length; ++i)
            {
                if (!IsRendererDestroyedOrWrongLayer(_renderers[i]))
                {
                    OutlineCustomSettings customSettings;
                    // Renderers carrying a Canvas are skipped, as are those whose
                    // OutlineCustomSettings has noOutline set; a renderer without
                    // OutlineCustomSettings gets the outline.
                    if (!_renderers[i].TryGetComponent<Canvas>(out var _))
                    {
                        if (!_renderers[i].TryGetComponent<OutlineCustomSettings>(out customSettings) || !customSettings.noOutline)
                        {
                            if (_renderers[i].isPartOfStaticBatch)
                            {
                                Debug.LogWarningFormat("The renderer {0} of object {1} is static and batched with other renderers. The outline may not work properly", name, _renderers[i].name);
                            }

                            // Append outline shaders
                            bool needFillShader = false;
                            bool needMaskShader = false;
                            var sharedMtls = _renderers[i].sharedMaterials;
                            var newMtlCount = sharedMtls.Length;
                            for (int j = 0; j < sharedMtls.Length; ++j)
                            {
                                if (sharedMtls[j] != null)
                                {
                                    string mtlName = sharedMtls[j].name;
                                    // Each flag is set when a material with the matching name is
                                    // already on the renderer, so existing outline materials are
                                    // not added a second time.
                                    if (mtlName.Contains("OutlineMask"))
                                        needMaskShader = true;
                                    else if (mtlName.Contains("OutlineFill"))
                                        needFillShader = true;
                                }
                            }

                            if (!needMaskShader)
                                newMtlCount++;
                            if (!needFillShader)
                                newMtlCount++;

                            // If only one of the two materials is already present, the count grows
                            // by one. Only the missing material is appended, and the existing
                            // entry stays where it was.
                            if (!needFillShader || !needMaskShader)
                            {
                                // Example: with two ordinary materials and neither outline
                                // material present, the new count is 4, the mask goes to slot 2
                                // and the fill to slot 3.
                                Material[] newMtls = new Material[newMtlCount];
                                _renderers[i].sharedMaterials.CopyTo(newMtls, 0);
                                // The mask must come before the fill: when both are missing, the
                                // last two slots hold mask then fill.
                                int slot = sharedMtls.Length;
                                if (!needMaskShader)
                                    newMtls[slot++] = _outlineMaskMaterial;
                                if (!needFillShader)
                                    newMtls[slot] = _outlineFillMaterial;
                                _renderers[i].materials = newMtls;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loads the smooth normals of all child meshes and saves them in the UV3 of the used meshes
        /// </summary>
        private void LoadSmoothNormals()
        {
            MeshFilter[] meshFilters;
            SkinnedMeshRenderer[] skinnedMeshRenderers;
            if (includeChildren)
            {
                meshFilters = GetComponentsInChildren<MeshFilter>(true);
                skinnedMeshRenderers = GetComponentsInChildren<SkinnedMeshRenderer>(true);
            }
            else
            {
                MeshFilter componentFilter = GetComponent<MeshFilter>();
                meshFilters = componentFilter != null ? new MeshFilter[] { componentFilter } : new MeshFilter[0];
                SkinnedMeshRenderer componentRend = GetComponent<SkinnedMeshRenderer>();
                skinnedMeshRenderers = componentRend != null ? new SkinnedMeshRenderer[] { componentRend } : new SkinnedMeshRenderer[0];
            }

            for (int i = 0; i < meshFilters.Length; ++i)
            {
                Mesh sharedMesh = meshFilters[i].sharedMesh;
                // A mesh is processed only when its filter's GameObject also has a Renderer that
                // passes the layer and sprite checks.
                if (meshFilters[i].TryGetComponent(out Renderer rend))
                {
                    bool hasCustomSettings = false;
                    if (!IsRendererDestroyedOrWrongLayer(rend) && !hasCustomSettings)
                        ProcessMeshData(sharedMesh, rend);
                }
            }

            for (int i = 0; i < skinnedMeshRenderers.Length; ++i)
            {
                Mesh sharedMesh = skinnedMeshRenderers[i].sharedMesh;
                if (skinnedMeshRenderers[i].TryGetComponent(out Renderer rend))
                {
                    bool hasCustomSettings = false;
                    if (!IsRendererDestroyedOrWrongLayer(rend) && !hasCustomSettings)
                        ProcessMeshData(sharedMesh, rend);
                }
            }
        }

        private void ProcessMeshData(Mesh sharedMesh, Renderer renderer)
        {
            // Non-readable meshes are skipped, because reading vertices and normals and writing
            // UVs need CPU-side mesh data.
            if (sharedMesh != null && sharedMesh.isReadable)
            {
                var guid = GenerateCustomHashCode(sharedMesh);
                if (NotifyManager.highlight.outlineData != null && NotifyManager.highlight.outlineData.ContainsKey(guid))
                {
                    // A cached entry whose normal count differs from the vertex count is dropped
                    // and rebuilt. Removing it first keeps the later Dictionary.Add from throwing
                    // on a duplicate key.
                    if (sharedMesh.vertexCount != NotifyManager.highlight.outlineData[guid].smoothedNormals.Count)
                    {
                        string rendMesh = string.Format("{0}=>{1}", renderer.name, sharedMesh.name);
                        Debug.LogWarningFormat("[{0}]: Count don't match {1}=>{2} [hash={3}]", rendMesh, sharedMesh.vertexCount, NotifyManager.highlight.outlineData[guid].smoothedNormals.Count, guid);
                        NotifyManager.highlight.outlineData.Remove(guid);
                        PushNewDataToCache(sharedMesh, guid);
                    }
                    else
                    {
                        // On a cache hit, the stored smoothed normals go straight into UV channel
                        // 3 without being recomputed.
                        sharedMesh.SetUVs(3, NotifyManager.highlight.outlineData[guid].smoothedNormals);
                    }
                }
                else
                {
                    string rendMesh = string.Format("{0}=>{1}", renderer.name, sharedMesh.name);
                    Debug.LogWarningFormat("[{0}]: Count not find the cache {1}", rendMesh, guid);
                    // The shared cache dictionary is created lazily, with an initial capacity of
                    // 100.
                    if (NotifyManager.highlight.outlineData == null)
                        NotifyManager.highlight.outlineData = new Dictionary<int, OutlineData>(100);
                    PushNewDataToCache(sharedMesh, guid);
                }
            }
        }

        private void PushNewDataToCache(Mesh mesh, int guid)
        {
            List<Vector3> verts = new List<Vector3>(mesh.vertexCount);
            mesh.GetVertices(verts);

            List<Vector3> normals = new List<Vector3>(mesh.vertexCount);
            mesh.GetNormals(normals);

            // Smoothed normals are computed from positions and normals, written to UV channel 3 of
            // the shared mesh (which affects every renderer using that mesh), and stored in the
            // cache under the key.
            List<Vector3> smoothNormals = OutlineData.SmoothNormals(verts, normals);
            mesh.SetUVs(3, smoothNormals);
            NotifyManager.highlight.outlineData.Add(guid,
                new OutlineData(
                    guid,
                    smoothNormals
                )
            );
        }
        #endregion //Loading outline smoothed data

        /// <summary>
        /// Updates outline properties
        /// </summary>
        private void UpdateMaterialProperties()
        {
            // Materials missing at this point are recreated by CheckMaterials before any property
            // is set.
            if (_outlineFillMaterial == null || _outlineFillMaterial == null || _outlineMaskMaterial == null || _outlineMaskMaterial == null)
            {
                CheckMaterials();
            }

            if (_shaderKey_OutlineColor == 0)
                _shaderKey_OutlineColor = Shader.PropertyToID("_OutlineColor");

            if (_shaderKey_ZTest == 0)
                _shaderKey_ZTest = Shader.PropertyToID("_ZTest");

            if (_shaderKey_OutlineWidth == 0)
                _shaderKey_OutlineWidth = Shader.PropertyToID("_OutlineWidth");

            // Only the fill material receives the color, and the width likewise goes to the fill
            // alone.
            _outlineFillMaterial.SetColor(_shaderKey_OutlineColor, _outlineColor);

            // The mask and fill ZTest pair selects which parts of the outline draw through or
            // behind occluders. In SilhouetteOnly the width is forced to 0.
            switch (_outlineMode)
            {
                case OutlineMode.OutlineAll:
                    {
                        _outlineMaskMaterial.SetFloat(_shaderKey_ZTest, (int)CompareFunction.Always);
                        _outlineFillMaterial.SetFloat(_shaderKey_ZTest, (int)CompareFunction.Always);
                        _outlineFillMaterial.SetFloat(_shaderKey_OutlineWidth, _outlineWidth);
                        break;
                    }
                // OutlineVisible differs from OutlineAll only in the fill's ZTest: LessEqual
                // instead of Always, while OutlineHidden uses Greater with the mask still at
                // Always.
                case OutlineMode.OutlineVisible:
                    {
                        _outlineMaskMaterial.SetFloat(_shaderKey_ZTest, (int)CompareFunction.Always);
                        _outlineFillMaterial.SetFloat(_shaderKey_ZTest, (int)CompareFunction.LessEqual);
                        _outlineFillMaterial.SetFloat(_shaderKey_OutlineWidth, _outlineWidth);
                        break;
                    }
                case OutlineMode.OutlineHidden:
                    {
                        _outlineMaskMaterial.SetFloat(_shaderKey_ZTest, (int)CompareFunction.Always);
                        _outlineFillMaterial.SetFloat(_shaderKey_ZTest, (int)CompareFunction.Greater);
                        _outlineFillMaterial.SetFloat(_shaderKey_OutlineWidth, _outlineWidth);
                        break;
                    }
                case OutlineMode.OutlineAndSilhouette:
                    {
                        // Both silhouette modes give the mask LessEqual instead of Always.
                        _outlineMaskMaterial.SetFloat(_shaderKey_ZTest, (int)CompareFunction.LessEqual);
                        _outlineFillMaterial.SetFloat(_shaderKey_ZTest, (int)CompareFunction.Always);
                        _outlineFillMaterial.SetFloat(_shaderKey_OutlineWidth, _outlineWidth);
                        break;
                    }
                case OutlineMode.SilhouetteOnly:
                    {
                        _outlineMaskMaterial.SetFloat(_shaderKey_ZTest, (int)CompareFunction.LessEqual);
                        _outlineFillMaterial.SetFloat(_shaderKey_ZTest, (int)CompareFunction.Greater);
                        _outlineFillMaterial.SetFloat(_shaderKey_OutlineWidth, 0f);
                        break;
                    }
            }
        }
    }
}
