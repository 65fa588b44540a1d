using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using ZALRAZO.Unity;
using Xunit;

namespace ZALRAZO.Tests.Unity
{
	public class PointingModule : PointerInputModule
	{
		/// <summary>
		/// Left empty so the event system never overwrites the raycast that Point sets.
		/// </summary>
		public override void Process() { }
		public void Point(GameObject target)
		{
			// The final true creates the left-mouse pointer data if it does not exist yet.
			GetPointerData(kMouseLeftId, out PointerEventData data, true);
			data.pointerCurrentRaycast = new RaycastResult { gameObject = target };
		}
	}

	[Collection("PlayerLoop")]
	public class CursorManagerTests : IDisposable
	{
		public CursorManagerTests() { PlayerLoop.Reset(); }
		public void Dispose() { PlayerLoop.Reset(); }

		[Fact]
		public void CursorFollowsWhatThePointerIsOver()
		{
			PointingModule module = new GameObject("events", typeof(EventSystem)).AddComponent<PointingModule>();
			Button button = new GameObject("button", typeof(RectTransform), typeof(Image)).AddComponent<Button>();
			GameObject label = new GameObject("label", typeof(RectTransform));
			label.transform.SetParent(button.transform, false);
			GameObject background = new GameObject("background", typeof(RectTransform));

			CursorManager.Init();
			// Cursor textures load over several frames, so the test waits up to 20 frames.
			for (int i = 0; i < 20 && CursorManager.loading != CursorManager.LoadingState.loaded; i++) PlayerLoop.RunFrame();
			Assert.Equal(CursorManager.LoadingState.loaded, CursorManager.loading);

			module.Point(background);
			CursorManager.ProcessCursor();
			Assert.Equal("DefaultCursor", Cursor.texture.name);

			// The label is a child of the button, so the cursor check has to look up the parent
			// chain.
			module.Point(label);
			CursorManager.ProcessCursor();
			Assert.Equal("UICursor", Cursor.texture.name);

			// A button that is not interactable shows the locked cursor.
			button.interactable = false;
			module.Point(button.gameObject);
			CursorManager.ProcessCursor();
			Assert.Equal("LockedCursor", Cursor.texture.name);

			module.Point(null);
			CursorManager.ProcessCursor();
			Assert.Equal("DefaultCursor", Cursor.texture.name);
		}
	}
}
