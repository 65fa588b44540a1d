using System;
using System.Collections;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using TMPro;
using ZALRAZO.Tests.Cave;
using ZALRAZO.Unity;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.Cave;
using ZALRAZO.Unity.XR.Cave.UI;

namespace ZALRAZO.Tests.XR
{
	[Collection("PlayerLoop")]
	public class CaveTests : IDisposable
	{
		/// <summary>
		/// MultiFacer reads a fixed data file; its content is kept so Dispose can restore it, or
		/// delete a file the test created.
		/// </summary>
		readonly string _file = MultiFacer.GetDataFilePath();
		readonly string _kept;

		public CaveTests()
		{
			PlayerLoop.Reset();
			_kept = File.Exists(_file) ? File.ReadAllText(_file) : null;
		}

		public void Dispose()
		{
			if (_kept != null) File.WriteAllText(_file, _kept);
			else File.Delete(_file);
			PlayerLoop.Reset();
		}

		[Fact]
		public void MultiFacerSavesACustomRoomAndLoadsItBack()
		{
			MultiFacer.SaveType(MultiFacerType.Custom, new MultiFacer.CaveSettings { width = 3, height = 2.5f, depth = 4, displayCount = 5, capAngle = 29 });

			Assert.True(MultiFacer.LoadType(out MultiFacerType type, out MultiFacer.CaveSettings settings));
			Assert.Equal(MultiFacerType.Custom, type);
			Assert.Equal(3, settings.width);
			Assert.Equal(4, settings.depth);
			Assert.Equal(5, settings.displayCount);
			Assert.Equal(29, settings.capAngle);
		}

		// A rig with its two rig children, a material and a camera prefab; it builds its views on activation.
		static MultiFacer CreateRig()
		{
			GameObject rig = new GameObject("Rig");
			// The rig is inactive while prefabs and material are assigned, so the views are built
			// on activation with both in place.
			rig.SetActive(false);
			new GameObject("CameraRig").transform.parent = rig.transform;
			new GameObject("ProjectionScreenRig").transform.parent = rig.transform;
			GameObject prefabs = new GameObject("Prefabs");
			new GameObject("Camera").AddComponent<Camera>().transform.parent = prefabs.transform;
			MultiFacer multiFacer = rig.AddComponent<MultiFacer>();
			multiFacer.prefabs = prefabs;
			multiFacer.material = new Material((Shader)null);
			rig.SetActive(true);
			return multiFacer;
		}

		[Fact]
		public void CaveViewsGetTheirOwnSlotAndKeepARectSetBeforeTheyAreBuilt()
		{
			// Three displays and no collaborative screen: no two walls share a slot.
			MultiFacer.SaveType(MultiFacerType.Custom, new MultiFacer.CaveSettings { displayCount = 3, collaborativePosition = 0 });
			MultiFacer multiFacer = CreateRig();
			Assert.NotEmpty(multiFacer.views);
			// No two views share a horizontal start, so each has its own slot.
			Assert.Equal(multiFacer.views.Count, multiFacer.views.Select(v => v.rect.x).Distinct().Count());

			// A rect given before the view is built reaches its camera.
			StereoRendering view = new GameObject("View").AddComponent<StereoRendering>();
			// The rect is set before Initialize builds the camera.
			view.rect = new Rect(0.5f, 0, 0.5f, 1);
			view.Initialize(multiFacer, "View", 1, 1);
			Assert.Equal(0.5f, view.camera.rect.x);
			Assert.Equal(0.5f, view.camera.rect.width);
		}

		[Fact]
		public void CaveSettingsResetWithNoUserLoadedResetsEveryControl()
		{
			UICave ui = PlayerLoop.CreateSceneObject(typeof(UICave)).GetComponent<UICave>();
			// The two dropdown transforms get a TMP_Dropdown and its wrapper for AsyncInit to use.
			foreach (string name in new[] { "_navigationTypeTransform", "_forwardTypeTransform" })
			{
				Transform dropdown = ProjectorsTests.Field<Transform>(ui, name);
				dropdown.gameObject.AddComponent<TMP_Dropdown>();
				dropdown.gameObject.AddComponent<TextMeshProDropdown_Wrapper>();
			}
			ui.gameObject.SetActive(true);
			// AsyncInit is drained in place instead of run over frames.
			for (IEnumerator init = ui.AsyncInit(); init.MoveNext();) { }
			ui.systemCenterToggle.isOn = false;
			ui.trackedHeadToggle.isOn = true;

			ui.OnClickReset();

			Assert.True(ui.systemCenterToggle.isOn);
			Assert.False(ui.trackedHeadToggle.isOn);
		}

		[Fact]
		public void OffAxisProjectionFramesAScreenSeenOffCentre()
		{
			GameObject quad = GameObject.CreatePrimitive(PrimitiveType.Quad);
			ProjectionScreen screen = quad.AddComponent<ProjectionScreen>();
			screen.width = 2;
			screen.height = 2;
			quad.transform.position = new Vector3(0.5f, 0, 2);
			Camera camera = new GameObject("Eye").AddComponent<Camera>();
			camera.nearClipPlane = 1;
			camera.farClipPlane = 101;
			camera.gameObject.AddComponent<OffAxisProjection>().screen = screen;

			// One frame lets OffAxisProjection build the matrix.
			PlayerLoop.RunFrame();

			// Seen from the eye the wall spans x tangents -0.25..0.75 and y tangents -0.5..0.5.
			Matrix4x4 m = camera.projectionMatrix;
			// With near 1, far 101, l = -0.25, r = 0.75, b = -0.5, t = 0.5: m00 = 2/(r-l) = 2, m02
			// = (r+l)/(r-l) = 0.5, m11 = 2/(t-b) = 2, m22 = -(101+1)/(101-1) = -1.02.
			Assert.Equal(2f, m[0, 0], 4);
			Assert.Equal(0.5f, m[0, 2], 4);
			Assert.Equal(2f, m[1, 1], 4);
			Assert.Equal(-1.02f, m[2, 2], 4);
			Assert.Equal(-1f, m[3, 2], 4);
		}
	}
}
