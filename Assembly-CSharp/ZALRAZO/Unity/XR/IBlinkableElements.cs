/*
 * Declares a collection of highlightable game objects that can be started, blinked, stopped,
 * cleared and round-tripped through JSON. Elements are added one at a time or validated as a list.
 * Each takes a highlight color, a child-inclusion flag and an outline mode.
 */
using System.Collections.Generic;
using ZALRAZO.Core.Utils.JSON;
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    public interface IBlinkableElements
    {
        void Start();

        void Blink();

        void StopBlink();

        /// <summary>
        /// The defaults are a cyan highlight, children included and OutlineAll. The IGameObject
        /// overload below uses the same defaults.
        /// </summary>
        void ValidateElements(List<GameObject> objects, Highlight.Color color = Highlight.Color.Cyan, bool includeChilds = true, OutlineMode outlineMode = OutlineMode.OutlineAll);

        void ValidateElements(IReadOnlyList<Core.Unity.Interfaces.IGameObject> objects, Highlight.Color color = Highlight.Color.Cyan, bool includeChilds = true, OutlineMode outlineMode = OutlineMode.OutlineAll);

        void AddElement(GameObject go, Highlight.Color color = Highlight.Color.Cyan, bool includeChilds = true, OutlineMode outlineMode = OutlineMode.OutlineAll);

        /// <summary>
        /// This overload takes a UnityEngine Color instead of a Highlight.Color and has no color
        /// default, so callers must pass one.
        /// </summary>
        void AddElement(GameObject go, Color color, bool includeChilds = true, OutlineMode outlineMode = OutlineMode.OutlineAll);

        bool Contains(GameObject go);

        void RemoveElement(GameObject go);

        void Clear();

        void LoadFromJSON(JSONNode node);

        JSONNode SaveToJSON();
    }
}
