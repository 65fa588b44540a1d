// Stand-in for Unity's UnityEngine.InputSystem.UI.InputSystemUIInputModule: no pointer events, so nothing was hit.
using UnityEngine.EventSystems;

namespace UnityEngine.InputSystem.UI
{
	public class InputSystemUIInputModule : BaseInputModule
	{
		public override void Process() { }
		public RaycastResult GetLastRaycastResult(int pointerOrTouchId) => default;
	}
}
