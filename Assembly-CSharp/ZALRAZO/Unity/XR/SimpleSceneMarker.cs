/*
 * Drives a navigation marker that shows a ground ping when the active user is near and a stick
 * when farther away. The ping renderer's material exposes color, size, ring count and edge
 * thickness.
 */
using ZALRAZO.Core.Unity.Validator;
using UnityEngine;

namespace ZALRAZO.Unity.XR {
	public class SimpleSceneMarker : NavigationMarkFinalTargetObject {
		[SerializeField, Range(0, 20), Required]
		private float _pingShowDistance = 5;
		
		[SerializeField, Required] 
		private Renderer _pingRenderer;
		[SerializeField, Required] 
		private GameObject _stick;

		public override Color color {
			get => base.color;
			set {
				base.color = value;
				// Renderer.material gives this renderer its own material instance, so these
				// changes affect only this marker.
				_pingRenderer.material.color = value;
			}
		}

		public float pingSize {
			// The scale is always uniform, so the getter reads only x.
			get => _pingRenderer.transform.localScale.x;
			set => _pingRenderer.transform.localScale = new Vector3(value, value, value);
		}
		
		public int pingRings {
			get => _pingRenderer.material.GetInt("_NumRings");
			set => _pingRenderer.material.SetInt("_NumRings", value);
		}
		
		public Vector2 pingThickness {
			get {
				float x = _pingRenderer.material.GetFloat("_Edge0Thickness");
				float y = _pingRenderer.material.GetFloat("_Edge1Thickness");
				return new Vector2(x, y);
			}
			set {
				_pingRenderer.material.SetFloat("_Edge0Thickness", value.x);
				_pingRenderer.material.SetFloat("_Edge1Thickness", value.y);
			}
		}
		
		/// <summary>
		/// With _pingShowDistance 5: at distance 5 the ping shows and the stick hides. At 7 the
		/// stick shows unless minDistanceReached, which also sets fadeState to Invisible.
		/// </summary>
		internal override void DoUpdate() {
			if (active && asyncInitDone) {
				bool isPlayer = minDistanceReached;
				float distance = Vector3.Distance(NotifyManager.instance.activeUser.footPosition, transform.position);

				_pingRenderer.gameObject.SetActive(distance <= _pingShowDistance);
				_stick.SetActive(distance > _pingShowDistance && !isPlayer);

				if (isPlayer) {
					fadeState = FadeState.Invisible;
				}
				else {
					fadeState = FadeState.Visible;
				}
			}
		}
	}
}
