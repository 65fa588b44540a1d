/*
 * Gives lazily cached access to the Canvas and GraphicRaycaster on a serialized UI transform, plus
 * a serialized canvas type.
 */
using ZALRAZO.Core.Unity.Validator;
using UnityEngine;
using UnityEngine.UI;
using ZALRAZO.Core.Unity;

namespace ZALRAZO.Unity.XR.UI
{
    [ZALRAZOCustomEditor]
    public class UICanvas : CoreMonoBehaviour
    {
        public enum CanvasType
        {
            classic,
            openxr,
            /// <summary>
            /// Unity saves this enum as its integer, so scenes store 3 here; no member has the
            /// value 2.
            /// </summary>
            vrAndroid = 3,
        }

        [SerializeField] private CanvasType _canvasType;
        public CanvasType canvasType => _canvasType;

        [SerializeField] [Required] private Transform _uiTransform;

        private Canvas _canvas;
        public Canvas canvas
        {
            get
            {
                // Returns null while the transform is unassigned or has no Canvas, and the lookup
                // repeats on every access until one is found.
                if (_canvas == null && _uiTransform != null)
                {
                    _canvas = _uiTransform.GetComponent<Canvas>();
                }
                return _canvas;
            }
        }
        
        private GraphicRaycaster _graphicRaycaster;
        public GraphicRaycaster graphicRaycaster
        {
            get
            {
                // Under Unity's null check a destroyed raycaster counts as null, so the next
                // access looks it up again.
                if (_graphicRaycaster == null && _uiTransform != null)
                {
                    _graphicRaycaster = _uiTransform.GetComponent<GraphicRaycaster>();
                }
                return _graphicRaycaster;
            }
        }
    }
}
