/*
 * In Start, assigns render queue values from _materialsQueues to the renderer's materials by
 * index.
 */
using ZALRAZO.Core.Unity;
using System.Collections.Generic;
using UnityEngine;

namespace ZALRAZO.Unity
{
    [AddComponentMenu("Rendering/SetRenderQueue")]
    public class SetRenderQueue : CoreMonoBehaviour
    {
        [Tooltip("Add one queue for each material, queues are applied to materials instances in the list order at Awake.")]
        [SerializeField]
        private List<int> _materialsQueues = new List<int>(2020);

        //-- debug
        public Material[] temp_Materials = new Material[0];
        //-- end


        protected void Start()
        {
            if (TryGetComponent(out Renderer renderer))
            {
                // Renderer.materials returns per-renderer instances, so shared materials keep
                // their queues.
                SetMaterialsRenderQueue(renderer.materials);
            }
        }

        /// <summary>
        /// Set shards materials by queue in _materialsQueues list.
        /// </summary>
        /// <param name="mats"></param>
        public void SetMaterialsRenderQueue(Material[] mats)
        {
            // Stops at the shorter of the two lists. The field's constructor argument is a
            // capacity, so the list starts empty and nothing is set until entries are added; e.g.
            // three materials with two queues set only the first two.
            if (_materialsQueues.Count > 0)
                for (int i = 0; i < mats.Length && i < _materialsQueues.Count; i++)
                    mats[i].renderQueue = _materialsQueues[i];
        }
    }
}
