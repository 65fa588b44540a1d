/*
 * Each frame, manually advances the Input System, then logs how many raycastable graphics the root
 * canvas and each listed nested canvas have registered.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace ZALRAZO.Launcher {
	public class NestedCanvasPerformance : MonoBehaviour {
		[SerializeField]
		private Canvas _rootCanvas;
		[SerializeField]
		private Canvas[] _nestedCanvases;

		void Update() {
			InputSystem.Update();

			var graphicRoot = GraphicRegistry.GetRaycastableGraphicsForCanvas(_rootCanvas);
			Debug.LogFormat(_rootCanvas, "The rootCanvas has {0} registered graphics", graphicRoot.Count);

			// Each message uses its canvas as the context object, so selecting the log entry
			// highlights that canvas.
			for (int i = 0; i < _nestedCanvases.Length; i++) {
				var graphics = GraphicRegistry.GetRaycastableGraphicsForCanvas(_nestedCanvases[i]);
				Debug.LogFormat(_nestedCanvases[i], "The canvas {0} has {1} registered graphics", _nestedCanvases[i].name, graphics.Count);
			}
		}
	}
}
