/*
 * Tracks the default and current color of one editable material on a colorable object, and binds
 * that record to renderer materials. SetupCache scans renderers for materials whose name contains
 * "_editable", gives each its own instanced material and adds one cache per distinct name, keyed
 * by 91 plus the name's string hash. RefreshCachedMaterialReferences and CloneColorableData later
 * rebind or copy those caches by material name. The JSON pair saves and restores the colors and
 * hash without the material, which is rebound by hash afterwards. Caches compare equal by hash
 * alone, so two caches built from the same material name count as one.
 */
using ZALRAZO.Utils.JSON;
using System;
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
	/// <summary>
	/// The class that houses all the interaction of a colorable material
	/// </summary>
	[System.Serializable]
    public class ColorPickerCache : IEquatable<int>
    {
        /// <summary>
        /// Marker substring that SetupCache looks for in a shared material's name to decide whether
        /// that material gets a cache.
        /// </summary>
        public static readonly string EDITABLE_STRING = "_editable";

        /// <summary>
        /// Identity key, 13 * 7 plus the material name's string hash as SetupCache computes it; it
        /// drives GetHashCode, both Equals overloads and the operators.
        /// </summary>
        public int hash { get; private set; }
        /// <summary>
        /// Set by UpdateCurrentColor even when the color does not change, copied by CopyData and
        /// saved to JSON.
        /// </summary>
        public bool hasBeenEdited { get; private set; }

        /// <summary>
        /// Color read from the material when the cache was created; the constructor starts
        /// currentColor from it.
        /// </summary>
        public MonoColorStruct defaultColor { get; private set; }
        public MonoColorStruct currentColor { get; private set; }
        public Material material { get; private set; }

        /// <summary>
        /// A null material, as LoadFromJSON passes, gives a white default with empty names;
        /// otherwise the default takes the material's color and carries its name as materialName.
        /// </summary>
        public ColorPickerCache(Material material, int hash)
        {
            this.hash = hash;
            hasBeenEdited = false;
            this.material = material;
            if (material != null)
            {
                defaultColor = new MonoColorStruct("", material.color, material.name);
            }
            else
            {
                defaultColor = new MonoColorStruct("", Color.white, "");
            }
            currentColor = defaultColor;
        }

        /// <summary>
        /// Update the current color with the given monocolor
        /// </summary>
        /// <param name="newColor">the color to set</param>
        /// <param name="applyToMaterial">optional, also change the editable's material value</param>
        public void UpdateCurrentColor(MonoColorStruct newColor, bool applyToMaterial = false)
        {
            hasBeenEdited = true;
            // MonoColorStruct equality looks only at name and materialName, so a new value that
            // differs just in color compares equal and is neither stored nor applied.
            if (currentColor != newColor)
            {
                currentColor = newColor;
                // The material is only touched when asked and when one is bound; a cache loaded
                // from JSON has none until it is rebound.
                if (applyToMaterial && material != null)
                {
                    material.color = currentColor.color;
                }
            }
        }

        /// <summary>
        /// Create another instance of the material and set the cache's reference
        /// </summary>
        public void DuplicateMaterial()
        {
            if (material != null)
            {
                // Only this reference is replaced; renderers keep the old material, so later
                // changes made with applyToMaterial reach only the copy.
                material = new Material(material);
            }
        }

        /// <summary>
        /// Copy another cache's data to this cache
        /// </summary>
        /// <param name="source">Another cache's data</param>
        public void CopyData(ColorPickerCache source)
        {
            // This cache keeps its own hash and material; only the colors and the edited flag come
            // from the source, and the copied current color is then pushed to this cache's
            // material.
            defaultColor = source.defaultColor;
            currentColor = source.currentColor;
            hasBeenEdited = source.hasBeenEdited;
            if (material != null)
            {
                material.color = currentColor.color;
            }
        }

        /// <summary>
        /// Returns the stored key, so hashing stays consistent with Equals, which also compares
        /// only the hash.
        /// </summary>
        public override int GetHashCode()
        {
            return hash;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (obj == this)
            {
                return true;
            }

            ColorPickerCache cacheData = obj as ColorPickerCache;
            if (cacheData == null)
            {
                return false;
            }

            return hash == cacheData.hash;
        }

        /// <summary>
        /// Lets a cache be compared directly with a material hash, as passed to
        /// IColorable.UpdateColor.
        /// </summary>
        public bool Equals(int other)
        {
            return hash == other;
        }

        /// <summary>
        /// ReferenceEquals avoids recursing into this operator: two nulls are equal, one null is
        /// not, and otherwise only the hashes are compared.
        /// </summary>
        public static bool operator ==(ColorPickerCache lhs, ColorPickerCache rhs)
        {
            // Reference stuff
            if (ReferenceEquals(lhs, rhs))
            {
                return true;
            }

            if (ReferenceEquals(lhs, null) || ReferenceEquals(rhs, null))
            {
                return false;
            }

            // Hash value
            return lhs.hash == rhs.hash;
        }

        public static bool operator !=(ColorPickerCache lhs, ColorPickerCache rhs)
        {
            return !(lhs == rhs);
        }

        /// <summary>
        /// Rebinds each cache to the renderer material with the same name, for example after the
        /// object's materials were replaced. Where several materials share a name, the last match
        /// wins. A cache without a material, as loaded from JSON, is matched by its hash.
        /// </summary>
        public static void RefreshCachedMaterialReferences(IColorable colorable)
        {
            // Passing true includes inactive children, unlike SetupCache's own default scan.
            MeshRenderer[] meshRenderers = colorable.gameObject.GetComponentsInChildren<MeshRenderer>(true);
            for (int color = 0; color < colorable.cachedColorData.Count; color++)
            {
                for (int meshRenderer = 0; meshRenderer < meshRenderers.Length; meshRenderer++)
                {
                    for (int meshMaterial = 0; meshMaterial < meshRenderers[meshRenderer].sharedMaterials.Length; meshMaterial++)
                    {
                        // A cache without a material recomputes SetupCache's hash from each
                        // material name; for example, a name whose string hash is 100 matches a
                        // cache hash of 191. A bound cache matches by exact name instead. The
                        // loops never stop early, so a later match overwrites an earlier one.
                        if (colorable.cachedColorData[color].material == null ? (13 * 7) + meshRenderers[meshRenderer].sharedMaterials[meshMaterial].name.GetHashCode() == colorable.cachedColorData[color].hash : meshRenderers[meshRenderer].sharedMaterials[meshMaterial].name == colorable.cachedColorData[color].material.name)
                        {
                            colorable.cachedColorData[color].material = meshRenderers[meshRenderer].sharedMaterials[meshMaterial];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Instanciate and copy the cached colors of a source to a destination
        /// </summary>
        public static void CloneColorableData(IColorable source, IColorable destination)
        {
            // SetupCache runs on the destination first so that its list holds caches with
            // instanced materials. The copy loop then indexes that list by the source's positions,
            // so both lists must line up in order and length.
            MeshRenderer[] meshRenderers = destination.gameObject.GetComponentsInChildren<MeshRenderer>(true);
            SetupCache(destination, meshRenderers);

            if (source.cachedColorData != null)
            {
                for (int savedCacheData = 0; savedCacheData < source.cachedColorData.Count; savedCacheData++)
                {
                    // Only currentColor is copied; the destination keeps its own default color and
                    // edited flag.
                    destination.cachedColorData[savedCacheData].currentColor = source.cachedColorData[savedCacheData].currentColor;

                    for (int meshRenderer = 0; meshRenderer < meshRenderers.Length; meshRenderer++)
                    {
                        for (int meshMaterial = 0; meshMaterial < meshRenderers[meshRenderer].sharedMaterials.Length; meshMaterial++)
                        {
                            // Matching uses the source cache's material name, so the source caches
                            // need bound materials.
                            if (meshRenderers[meshRenderer].sharedMaterials[meshMaterial].name == source.cachedColorData[savedCacheData].material.name)
                            {
                                // Each match makes a new copy of the source material, which
                                // carries the source's current material state, and assigns it to
                                // the destination cache.
                                destination.cachedColorData[savedCacheData].material = new Material(source.cachedColorData[savedCacheData].material);

                                // Unity's sharedMaterials getter returns a copy of the array, so
                                // the slot is changed in that copy and the whole array is assigned
                                // back for the renderer to use it.
                                Material[] rendererMaterials = meshRenderers[meshRenderer].sharedMaterials;
                                rendererMaterials[meshMaterial] = destination.cachedColorData[savedCacheData].material;
                                meshRenderers[meshRenderer].sharedMaterials = rendererMaterials;

                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Without an array, only active children are scanned. Each cache is added to the
        /// IColorable found from its renderer upward, which need not be the colorable passed in.
        /// Existing caches are never removed or rebound.
        /// </summary>
        public static void SetupCache(IColorable colorable, MeshRenderer[] meshRenderers = null)
        {
            if (meshRenderers == null)
            {
                meshRenderers = colorable.transform.GetComponentsInChildren<MeshRenderer>();
            }

            for (int meshR = 0; meshR < meshRenderers.Length; meshR++)
            {
                for (int m = 0; m < meshRenderers[meshR].sharedMaterials.Length; m++)
                {
                    if (meshRenderers[meshR].sharedMaterials[m].name.Contains(EDITABLE_STRING))
                    {
                        IColorable colorableObject = meshRenderers[meshR].GetComponentInParent<IColorable>();

                        if (!colorableObject.IsDestroyed())
                        {
                            if (colorableObject.cachedColorData == null)
                            {
                                colorableObject.cachedColorData = new System.Collections.Generic.List<ColorPickerCache>();
                            }

                            // Renderer.materials hands back instanced copies whose names end in "
                            // (Instance)". Stripping that suffix and writing the name back keeps
                            // the name, and so the hash, equal to the shared material's, which
                            // lets the name-based matching elsewhere find it.
                            string materialName = meshRenderers[meshR].materials[m].name.Replace(" (Instance)", "");
                            meshRenderers[meshR].materials[m].name = materialName;

                            int hash = 13;
                            hash = (hash * 7) + materialName.GetHashCode();

                            // A name already seen, on this or another renderer, reuses the first
                            // cache, so every slot with that name shares one entry whose material
                            // is the first instance.
                            bool alreadyExists = false;
                            for (int c = 0; c < colorableObject.cachedColorData.Count; c++)
                            {
                                if (colorableObject.cachedColorData[c].hash == hash)
                                {
                                    alreadyExists = true;
                                    break;
                                }
                            }

                            if (!alreadyExists)
                            {
                                colorableObject.cachedColorData.Add(new ColorPickerCache(meshRenderers[meshR].materials[m], hash));
                            }
                        }
                    }
                }
            }
        }

        #region Json
        /// <summary>
        /// The cache comes back with no material, and its hash is restored so that
        /// RefreshCachedMaterialReferences can rebind it by name hash.
        /// </summary>
        public static ColorPickerCache LoadFromJSON(JSONNode node)
        {
            ColorPickerCache colorData = new ColorPickerCache(null, node["hash"].AsInt)
            {
                hasBeenEdited = node["hasBeenEdited"].AsBool
            };

            JSONNode child = node["defaultColor"].AsObject;
            colorData.defaultColor = MonoColorStruct.ReadJSONNode(child);

            child = node["currentColor"].AsObject;
            colorData.currentColor = MonoColorStruct.ReadJSONNode(child);

            return colorData;
        }

        /// <summary>
        /// Writes the hash, the flag, both colors and the bound material's name; a material must be
        /// bound because its name is read.
        /// </summary>
        public JSONNode SaveToJSON()
        {
            JSONNode node = new JSONClass();

            node["hash"].AsInt = hash;
            node["hasBeenEdited"].AsBool = hasBeenEdited;

            JSONNode child = node["defaultColor"].AsObject;
            defaultColor.WriteJSONNode(child);

            child = node["currentColor"].AsObject;
            currentColor.WriteJSONNode(child);

            node["materialName"] = material.name;

            return node;
        }
        #endregion
    }
}
