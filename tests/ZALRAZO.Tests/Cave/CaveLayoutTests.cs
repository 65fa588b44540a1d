using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using ZALRAZO.Launcher.UI;
using ZALRAZO.Launcher.UI.Settings;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.Cave;

namespace ZALRAZO.Tests.Cave
{
	/// <summary>
	/// xUnit runs the tests of one collection one at a time, never in parallel with each other.
	/// </summary>
	[Collection("PlayerLoop")]
	public class CaveLayoutTests : CaveFileTestBase
	{
		public CaveLayoutTests() : base(MultiFacer.GetDataFilePath()) { }

		[Fact]
		public void CaveLayoutIsSavedAndLaysOutTheOverlays()
		{
			LauncherCaveSettingsScreen screen = WarpingTests.CreatePopup<LauncherCaveSettingsScreen>();

			ProjectorsTests.Field<Button>(screen, "_createCollaborative").onClick.Invoke();
			Assert.Contains(MultiFacerType.Collaborative.ToString(), File.ReadAllText(_file));
			Assert.True(MultiFacer.LoadType(out MultiFacerType type, out MultiFacer.CaveSettings settings));
			Assert.Equal(MultiFacerType.Collaborative, type);
			Assert.False(ProjectorsTests.Field<GameObject>(screen, "_capInclinaison").activeSelf);

			// The cap sliders' values are kept with the capped layout.
			screen.capAngle.value = 0.35f;
			ProjectorsTests.Field<Button>(screen, "_createCapCollaborative").onClick.Invoke();
			Assert.True(MultiFacer.LoadType(out type, out settings));
			Assert.Equal(MultiFacerType.CappedCollaborative, type);
			Assert.Equal(0.35f, settings.capAngle);
			Assert.True(ProjectorsTests.Field<GameObject>(screen, "_capInclinaison").activeSelf);

			// The front overlay takes its place from the saved layout.
			OverlayCaveScreen front = new GameObject("front", typeof(RectTransform)).AddComponent<OverlayCaveScreen>();
			// The side is written into the private field before Init, so that Init places the
			// overlay for that side.
			typeof(OverlayCaveScreen).GetField("_id", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(front, (int)OverlayCaveScreen.Side.front);
			front.Init(settings);
			// For a 1920-pixel screen over 4 displays, width is 480 and the front overlay is
			// expected at x = 2·480 + 240 = 1200.
			float width = Screen.currentResolution.width / settings.displayCount;
			Assert.Equal(new Vector2(2 * width + width / 2f, 0), ((RectTransform)front.transform).anchoredPosition);
			Assert.Same(front, OverlayCaveScreen.GetOverlayCaveScreen(OverlayCaveScreen.Side.front));
		}
	}
}
