/*
 * Keeps one hidden, unsaved scene object that holds a list of Unity objects, creating or
 * recovering it on first access through the instance property, so every caller shares the same
 * list.
 */
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace ZALRAZO.Unity
{
    public partial class NavigationHistoryStorage : MonoBehaviour
    {
        static NavigationHistoryStorage _instance;

        const HideFlags __HIDE_FLAGS = HideFlags.HideInHierarchy | HideFlags.DontSave;
        static void InitTemporaryMemory()
        {
            // Unity's overloaded null check also treats a destroyed instance as null, which
            // triggers a fresh lookup.
            if (_instance != null) return;

            // Searching by name first reuses an existing object instead of creating a duplicate.
            var temporaryMemory = GameObject.Find("~NavigationHistoryStorage");
            if (temporaryMemory == null)
            {
                temporaryMemory = new GameObject("~NavigationHistoryStorage");
                _instance = temporaryMemory.AddComponent<NavigationHistoryStorage>();
            }
            else
            {
                _instance = temporaryMemory.GetComponent<NavigationHistoryStorage>();
                if (_instance == null) _instance = temporaryMemory.AddComponent<NavigationHistoryStorage>();
            }

            // Hides the object from the hierarchy and excludes it from saving.
            temporaryMemory.hideFlags = __HIDE_FLAGS;
        }
        public static NavigationHistoryStorage instance
        {
            get
            {
                InitTemporaryMemory();
                return _instance;
            }
        }

        /// <summary>
        /// A capacity of 100 only preallocates; the list still grows past it.
        /// </summary>
        public List<Object> list = new List<Object>(100);
    }
}
