using System;
using UnityEngine;
using Xunit;
using ZALRAZO.Core.Unity;
using ZALRAZO.License;
using ZALRAZO.Unity.XR;
using HighlightColor = ZALRAZO.Unity.XR.Highlight.Color;

namespace ZALRAZO.Tests.XR
{
	[Collection("PlayerLoop")]
	public class NotifyAndHighlightTests : IDisposable
	{
		public NotifyAndHighlightTests() { PlayerLoop.Reset(); }
		public void Dispose() { PlayerLoop.Reset(); }

		[Fact]
		public void NotifyManagerDeliversTheLicenceStateToAPassLockable()
		{
			NotifyManager.GetOrCreateInstance(true);
			PassLockable lockable = new GameObject("Locked feature").AddComponent<PassLockable>();
			int locks = 0, unlocks = 0;
			lockable.Link(() => locks++, () => unlocks++);

			// The message carries the state, a string and a string array; an expired licence
			// locks.
			NotifyManager.SendMessage(null, "license_state_changed", LicenseState.Expired, "", new string[0]);
			Assert.True(lockable.lockState);

			NotifyManager.SendMessage(null, "license_state_changed", LicenseState.Validated, "Premium", new string[0]);
			Assert.False(lockable.lockState);
			// The counts cover everything since Link: one lock and two unlocks.
			Assert.Equal(1, locks);
			Assert.Equal(2, unlocks);
		}

		// The highlighter of a new NotifyManager, once its Init has found the two outline materials.
		static void StartHighlighter()
		{
			NotifyManager.GetOrCreateInstance(true);
			MaterialPool materials = new GameObject("Pools").AddComponent<MaterialPool>();
			// Named as the highlighter expects to find them in the pool.
			materials.items.Add(new Material((Shader)null) { name = "OutlineMask" });
			materials.items.Add(new Material((Shader)null) { name = "OutlineFill" });
			NotifyManager.highlight.StartCoroutine(NotifyManager.highlight.Init());
			// Waits up to 200 frames for Init to fill outlineData.
			for (int i = 0; i < 200 && NotifyManager.highlight.outlineData == null; i++) PlayerLoop.RunFrame();
		}

		[Fact]
		public void HighlighterOutlinesATargetAndSwitchesItOff()
		{
			StartHighlighter();
			GameObject target = GameObject.CreatePrimitive(PrimitiveType.Cube);

			NotifyManager.highlight.On(target, HighlightColor.Orange);
			Outline outline = target.GetComponent<Outline>();
			Assert.NotNull(outline);
			Assert.Equal(ZALRAZOColors.orange, outline.outlineColor);
			Assert.True(outline.active);

			NotifyManager.highlight.Off(target);
			Assert.False(outline.active);
		}

		[Fact]
		public void OutliningARendererThatHoldsOneOutlineMaterialKeepsItsOwnMaterials()
		{
			StartHighlighter();
			GameObject target = GameObject.CreatePrimitive(PrimitiveType.Cube);
			Material wood = new Material((Shader)null) { name = "Wood" };
			// "OutlineMask (Instance)" is the name Unity gives a copy of OutlineMask; the wood
			// material beside it must survive.
			target.GetComponent<MeshRenderer>().sharedMaterials = new[] { new Material((Shader)null) { name = "OutlineMask (Instance)" }, wood };

			NotifyManager.highlight.On(target, HighlightColor.Orange);

			Assert.Contains(wood, target.GetComponent<MeshRenderer>().sharedMaterials);
		}
	}
}
