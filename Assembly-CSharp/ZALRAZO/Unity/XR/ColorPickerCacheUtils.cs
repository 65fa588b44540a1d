/*
 * Builds and keeps, for each colorable, a list of color cache entries, one for each distinct
 * editable material, keyed by a hash of the material name. SetupCache scans renderers for shared
 * materials whose name contains "_editable". It gives each renderer its own material instances and
 * adds entries to the nearest owning colorable. RefreshCachedMaterialReferences relinks entries to
 * live materials, including entries built by LoadFromJSON with a null material. SaveToJSON reads
 * the entry's material name, so an entry needs a material before it is saved.
 */
using System.Collections.Generic;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Utils.IO;
using ZALRAZO.Core.Utils.JSON;
using ZALRAZO.Unity.XR.SaveSystem;
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
	public static class ColorPickerCacheUtils
	{
		/// <summary>
		/// Without an explicit array, only active child renderers are scanned. Inactive ones are
		/// not included because the search is not told to include them.
		/// </summary>
		public static void SetupCache(IColorable colorable, MeshRenderer[] meshRenderers = null)
		{
			if (meshRenderers == null)
				meshRenderers = colorable.transform.GetComponentsInChildren<MeshRenderer>();
			
			for (int i = 0; i < meshRenderers.Length; i++)
			{
				for (int j = 0; j < meshRenderers[i].sharedMaterials.Length; j++)
				{
					if (meshRenderers[i].sharedMaterials[j].name.Contains("_editable"))
					{
						// The owner is the nearest colorable above this renderer, which can be a
						// nested colorable rather than the one passed in.
						IColorable ownerColorable = meshRenderers[i].GetComponentInParent<IColorable>();
						
						if (!ownerColorable.IsDestroyed())
						{
							if (ownerColorable.cachedColorData == null)
								ownerColorable.cachedColorData = new List<ColorPickerCache>();

							// Reading materials instantiates per-renderer copies named like
							// "Wood_editable (Instance)". Stripping the suffix back to
							// "Wood_editable" makes the hash match the shared material's name.
							meshRenderers[i].materials[j].name = meshRenderers[i].materials[j].name.Replace(" (Instance)", string.Empty);
							
							int hash = MaterialHash(meshRenderers[i].materials[j].name);

							bool found = false;
							// Entries are deduplicated by hash. Two renderers sharing one editable
							// material yield a single entry, holding the first renderer's
							// instance.
							for (int k = 0; k < ownerColorable.cachedColorData.Count; k++)
							{
								if (ownerColorable.cachedColorData[k].hash == hash)
								{
									found = true;
									break;
								}
							}

							if (!found)
								ownerColorable.cachedColorData.Add(new ColorPickerCache(meshRenderers[i].materials[j], hash));
						}
					}
				}
			}
		}

		/// <summary>
		/// Points each cache entry back at a shared material with the same name, or with the same
		/// hash for an entry loaded from JSON. If several renderers match, the last one found wins.
		/// </summary>
		public static void RefreshCachedMaterialReferences(IColorable colorable)
		{
			// Inactive renderers are included so that hidden parts still get relinked.
			MeshRenderer[] meshRenderers = colorable.gameObject.GetComponentsInChildren<MeshRenderer>(true);

			for (int i = 0; i < colorable.cachedColorData.Count; i++)
			{
				for (int j = 0; j < meshRenderers.Length; j++)
				{
					for (int k = 0; k < meshRenderers[j].sharedMaterials.Length; k++)
					{
						Material shared = meshRenderers[j].sharedMaterials[k];
						bool sameMaterial = colorable.cachedColorData[i].material == null
							? MaterialHash(shared.name) == colorable.cachedColorData[i].hash
							: shared.name == colorable.cachedColorData[i].material.name;
						if (sameMaterial)
							colorable.cachedColorData[i].material = shared;
					}
				}
			}
		}

		/// <summary>
		/// A cache entry's key, from the material name alone.
		/// </summary>
		private static int MaterialHash(string materialName)
		{
			// Equal names always give equal keys, and 91 is added to the string hash with
			// unchecked wraparound. Names whose string hashes collide share a key, and SetupCache
			// then keeps only one of them.
			return 13 * 7 + materialName.GetHashCode();
		}

		/// <summary>
		/// Source and destination entries are paired by index. This relies on SetupCache producing
		/// both lists in the same order and count.
		/// </summary>
		public static void CloneColorableData(IColorable source, IColorable destination)
		{
			var rends = destination.gameObject.GetComponentsInChildren<MeshRenderer>(true);
			SetupCache(destination, rends);

			if (source.cachedColorData != null)
			{
				for (int i = 0; i < source.cachedColorData.Count; i++)
				{
					destination.cachedColorData[i].currentColor = source.cachedColorData[i].currentColor;

					for (int j = 0; j < rends.Length; j++)
					{
						for (int k = 0; k < rends[j].sharedMaterials.Length; k++)
						{
							// After SetupCache, the destination's shared materials are its renamed
							// instances, so their names can match the source material name.
							if (rends[j].sharedMaterials[k].name == source.cachedColorData[i].material.name)
							{
								// Each match gets a fresh copy of the source material, carrying
								// the source's properties over to the destination.
								destination.cachedColorData[i].material = new Material(source.cachedColorData[i].material);

								// sharedMaterials hands back an array copy, so the whole array
								// must be reassigned for the change to reach the renderer.
								Material[] sharedMats = rends[j].sharedMaterials;
								sharedMats[k] = destination.cachedColorData[i].material;
								rends[j].sharedMaterials = sharedMats;
							}
						}
					}
				}
			}
		}

		public static ColorPickerCache LoadFromJSON(JSONNode node)
		{
			// No material is restored here. Only the hash links the entry back, and
			// RefreshCachedMaterialReferences must run before the material is used.
			ColorPickerCache cache = new ColorPickerCache(null, node["hash"].AsInt)
			{
				hasBeenEdited = node["hasBeenEdited"].AsBool,
			};

			JSONNode description = node["defaultColor"].AsObject;
			cache.defaultColor = description.ReadJSONNode();
			
			description = node["currentColor"].AsObject;
			cache.currentColor = description.ReadJSONNode();

			return cache;
		}
		
		public static JSONNode SaveToJSON(this ColorPickerCache colorPicker)
		{
			VersionsSaveFile.GetAllVersionConsts(colorPicker.GetType());
			
			JSONClass jSONNode = new JSONClass();
			jSONNode["hash"].AsInt = colorPicker.hash;
			jSONNode["hasBeenEdited"].AsBool = colorPicker.hasBeenEdited;
			
			JSONNode colorNode = jSONNode["defaultColor"].AsObject;
			colorPicker.defaultColor.WriteJSONNode(colorNode);

			colorNode = jSONNode["currentColor"].AsObject;
			colorPicker.currentColor.WriteJSONNode(colorNode);

			// The material name is written, but LoadFromJSON reads only the hash, the edited flag
			// and the two colors.
			jSONNode["materialName"] = colorPicker.material.name;

			return jSONNode;
		}
	}
}
