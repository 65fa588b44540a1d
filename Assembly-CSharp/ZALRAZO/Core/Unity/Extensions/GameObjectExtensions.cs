using System.Text;
using UnityEngine;

namespace ZALRAZO.Core.Unity.Extensions
{
    public static class GameObjectExtensions
    {
        public static T GetComponentOrAdd<T>(this GameObject gameObject) where T : Component
        {
            T component = gameObject.GetComponent<T>();
            return component != null ? component : gameObject.AddComponent<T>();
        }

        /// <summary>
        /// The names from the root down to this object, e.g. "Root/Panel/Button".
        /// </summary>
        public static string Path(this GameObject gameObject, string separator = "/")
        {
            StringBuilder path = new StringBuilder(gameObject.name);
            for (Transform parent = gameObject.transform.parent; parent != null; parent = parent.parent)
                path.Insert(0, parent.name + separator);
            return path.ToString();
        }

        /// <summary>
        /// The first descendant with the given name, depth first; inactive ones only when includeInactive.
        /// </summary>
        public static GameObject FindInChildren(this GameObject gameObject, string name, bool includeInactive = true)
        {
            foreach (Transform child in gameObject.transform)
            {
                if (!includeInactive && !child.gameObject.activeInHierarchy)
                    continue;
                if (child.name == name)
                    return child.gameObject;
                GameObject found = child.gameObject.FindInChildren(name, includeInactive);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>
        /// A prefab asset belongs to no scene.
        /// </summary>
        public static bool IsPrefab(this GameObject gameObject)
        {
            return !gameObject.scene.IsValid();
        }

        /// <summary>
        /// Instantiates the prefab under parent, keeping its local pose when localTransform is true (else its world pose); a name renames the copy and andSetActive or initActive activates it.
        /// </summary>
        public static GameObject InstantiateTo(this GameObject prefab, Transform parent, string name = null, bool andSetActive = false, bool localTransform = true, bool initActive = false)
        {
            GameObject instance = Object.Instantiate(prefab, parent, !localTransform);
            if (!string.IsNullOrEmpty(name))
                instance.name = name;
            if (andSetActive || initActive)
                instance.SetActive(true);
            return instance;
        }

        public static GameObject InstantiateTo(this GameObject prefab, GameObject parent, string name = null, bool andSetActive = false, bool localTransform = true, bool initActive = false)
        {
            return prefab.InstantiateTo(parent.transform, name, andSetActive, localTransform, initActive);
        }
    }
}
