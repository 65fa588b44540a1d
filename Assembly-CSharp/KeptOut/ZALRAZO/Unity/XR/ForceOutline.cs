/*
 * Every frame, depending on active, it either asks NotifyManager.highlight to outline this
 * GameObject with the inspector color, mode and lineWidth, or switches the outline off.
 */
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    public class ForceOutline : MonoBehaviour
    {
        public bool active;
        public Color color = Color.white;
        [Range(1f, 20f)]
        public float lineWidth = 10f;
        public Outline.Mode mode;

        private void Update()
        {
            if(active)
                NotifyManager.highlight.OnOutline(gameObject, color, mode, lineWidth);
            else
                NotifyManager.highlight.Off(gameObject);
        }
    }
}
