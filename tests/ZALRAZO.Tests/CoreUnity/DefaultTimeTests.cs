using System;
using System.Collections.Generic;
using UnityEngine;
using ZALRAZO.Unity;
using Xunit;

namespace ZALRAZO.Tests.CoreUnity
{
	[Collection("PlayerLoop")]
	public class DefaultTimeTests : IDisposable
	{
		/// <summary>
		/// With a fixed 0.02 step, hub.time reads 0.02 after the first frame and 0.04 after the
		/// second. Dispose sets the step back to 0 for the other tests in the collection.
		/// </summary>
		public DefaultTimeTests() { PlayerLoop.Reset(); PlayerLoop.frameDelta = 0.02f; }
		public void Dispose() { PlayerLoop.frameDelta = 0f; PlayerLoop.Reset(); }

		[Fact]
		public void HubForwardsEachFrameToCodeThenEditorListeners()
		{
			PreDefaultTime hub = PreDefaultTime.instance;
			Assert.True(PreDefaultTime.isInstantiated);
			Assert.Same(hub, PreDefaultTime.instance);

			var calls = new List<string>();
			hub.delegateEvents.OnInitUpdate += () => calls.Add("init");
			hub.delegateEvents.OnUpdate += () => calls.Add("update " + hub.time.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture));
			// This listener is added after the "update" one, so the faults in the expected list
			// come after it.
			hub.delegateEvents.OnUpdate += () => throw new InvalidOperationException("listener fault");
			hub.unityEvents.OnUpdate.AddListener(() => calls.Add("unity update"));
			hub.delegateEvents.OnLateUpdate += () => calls.Add("late");

			PlayerLoop.RunFrames(2);

			// A throwing code listener is logged; the editor listeners of the same message still run.
			Assert.Equal(new[] { "init", "update 0.02", "unity update", "late", "update 0.04", "unity update", "late" }, calls);

			bool destroyed = false;
			// The flag is true only if the hub already reports itself gone while its OnDestroy
			// listeners run.
			hub.delegateEvents.OnDestroy += () => destroyed = !PreDefaultTime.isInstantiated;
			UnityEngine.Object.DestroyImmediate(hub.gameObject);
			Assert.True(destroyed);
		}
	}
}
