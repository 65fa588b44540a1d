/*
 * Keeps one shared root GameObject under which other transforms are parented, optionally inside
 * nested category objects built from a slash-separated path. The first access to root or SetParent
 * creates the singleton, whose constructor creates the root. A destroyed root is recreated on the
 * next access. Category transforms are cached in a static dictionary keyed by the full path and
 * rebuilt when their cached transform is destroyed.
 */
#nullable enable
using ZALRAZO.Core.Unity;
using System.Collections.Generic;
using UnityEngine;

namespace ZALRAZO.Unity
{
    public class DynamicParent
    {
        public static DynamicParent? instance { get; private set; }

        private static Transform? _root;
        public static Transform root
        {
            get
            {
                if (instance == null)
                {
                    // The constructor assigns instance and builds the anchor, so _root is set by
                    // the time it is returned below.
                    new DynamicParent();
                }
                else if (_root.IsComponentDestroyed())
                {
                    instance.SetupAnchor();
                }
                return _root;
            }
        }

        private static Dictionary<string, Transform>? _categories;


        public DynamicParent()
        {
            // A later instance neither replaces the singleton nor clears the category cache, but
            // it still makes sure the anchor exists.
            if (instance == null)
            {
                instance = this;
                _categories = new Dictionary<string, Transform>();
            }

            SetupAnchor();
        }

        ~DynamicParent()
        {
            if (instance == this)
            {
                Debug.Log("Destroying the current instance of DynamicParent");
                instance = null;
            }
        }

        internal void SetupAnchor()
        {
            if (_root.IsComponentDestroyed())
            {
                _root = new GameObject("__DYNAMIC_ROOT").transform;
                Debug.Log("Creating the new anchor for the DynamicParent", _root);
            }
        }

        public static void SetParent(Transform transformToParent, string categoryID = "")
        {
            if (instance == null)
            {
                Debug.Log("Unable to find an instance of the DynamicParent, creating a new one");
                new DynamicParent();
            }
            else if (_root.IsComponentDestroyed())
            {
                instance.SetupAnchor();
            }
            if (!string.IsNullOrEmpty(categoryID))
            {
                // Cached transforms are checked; if the root is rebuilt, destroyed cached categories
                // are rebuilt under the new root.
                if (!_categories.TryGetValue(categoryID, out Transform? parentRoot) || parentRoot.IsComponentDestroyed())
                {
                    // For example "FX/Sparks" yields root/__DYNAMIC_FX/__DYNAMIC_Sparks. Splitting
                    // first keeps each name free of '/', so Find matches a direct child by name.
                    string[] subCategories = categoryID.Split('/');
                    parentRoot = root;
                    for (int i = 0; i < subCategories.Length; i++)
                    {
                        string categoryName = $"__DYNAMIC_{subCategories[i]}";
                        // Existing children with the same name are reused, so objects created
                        // under a previous cache entry are not duplicated.
                        Transform child = parentRoot.Find(categoryName);
                        if (child == null)
                        {
                            child = new GameObject(categoryName).transform;
                            child.SetParent(parentRoot);
                        }
                        parentRoot = child;
                    }
                    // The full path is the cache key, so "FX" and "FX/Sparks" are cached
                    // separately even though they share the "FX" object.
                    _categories[categoryID] = parentRoot;
                }
                transformToParent.SetParent(parentRoot);
            }
            else
            {
                transformToParent.SetParent(root);
            }
        }
    }
}
