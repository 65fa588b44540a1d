using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using ZALRAZO.Core.Unity.AsyncInit;
using ZALRAZO.Unity;
using Xunit;

namespace ZALRAZO.Tests.Unity
{
	[Collection("PlayerLoop")]
	public class AreaTests : IDisposable
	{
		public AreaTests()
		{
			PlayerLoop.Reset();
			PlayerLoop.frameDelta = 1f;
			PlayerLoop.CreateSceneObject(typeof(AsyncInitializerManager)).GetComponent<AsyncInitializerManager>().locked = false;
		}
		public void Dispose() { PlayerLoop.frameDelta = 0f; PlayerLoop.Reset(); }

		[Fact]
		public void UserEntersAndLeavesAreasAndTheTimerCountsOnlyTimeInside()
		{
			GameObject go = new GameObject("areas");
			go.transform.position = new Vector3(10, 0, 0);
			AreaManager manager = go.AddComponent<AreaManager>();
			manager.areas = new[]
			{
				new CubicArea { name = "room", size = new Vector3(4, 4, 4), isLocal = true, hash = 1 },
				new CubicArea { name = "desk", center = new Vector3(1, 0, 0), size = new Vector3(1, 1, 1), isLocal = true, hash = 2 },
			};
			for (int i = 0; i < 10 && !manager.asyncInitDone; i++) PlayerLoop.RunFrame();
			Assert.True(manager.asyncInitDone);

			Assert.Same(manager.areas[1], AreaManager.GetFirstArea("desk"));
			Assert.Same(manager.areas[0], manager.GetArea(1));
			Assert.Equal(new[] { "room", "desk" }, manager.GetAllInside(new Vector3(11.2f, 0, 0)).Select(a => a.name));
			Assert.Equal("room", manager.GetFirstInside(new Vector3(9, 1, 1)).name);
			Assert.Null(manager.GetFirstInside(new Vector3(1, 0, 0)));

			var timer = new CubicAreaTimer(manager.areas[1], 5);
			int triggered = 0;
			timer.OnTimerTriggered += o => triggered++;
			timer.Start(new Vector3(0, 0, 0), 5);
			List<CubicArea> Inside(Vector3 p) => manager.GetAllInside(p).ToList();

			Assert.True(timer.ProcessEnterEvent(Inside(new Vector3(11, 0, 0))));
			PlayerLoop.RunFrames(3);
			Assert.False(timer.ProcessEnterEvent(Inside(new Vector3(9, 0, 0))));
			Assert.Equal(3f, timer.currentTimer);
			PlayerLoop.RunFrames(10);
			Assert.False(timer.UpdateTimer());

			timer.ProcessEnterEvent(Inside(new Vector3(11, 0, 0)));
			PlayerLoop.RunFrame();
			Assert.False(timer.UpdateTimer());
			PlayerLoop.RunFrame();
			Assert.True(timer.UpdateTimer());
			Assert.Equal(1, triggered);
			Assert.False(timer.UpdateTimer());
		}

		static AreaManager NewManager()
		{
			GameObject go = new GameObject("areas");
			go.transform.position = new Vector3(10, 0, 0);
			AreaManager manager = go.AddComponent<AreaManager>();
			manager.areas = new[] { new CubicArea { name = "room", size = new Vector3(4, 4, 4), isLocal = true, hash = 1 } };
			for (int i = 0; i < 10 && !manager.asyncInitDone; i++) PlayerLoop.RunFrame();
			return manager;
		}

		[Fact]
		public void AreaAddedAtRuntimeIsFoundByHashAndPosition()
		{
			AreaManager manager = NewManager();
			var desk = new CubicArea { name = "desk", center = new Vector3(1, 0, 0), size = new Vector3(1, 1, 1), isLocal = true, hash = 2 };
			manager.AddArea(desk);

			Assert.Same(desk, manager.GetArea(2));
			Assert.Equal(new[] { "room", "desk" }, manager.GetAllInside(new Vector3(11.2f, 0, 0)).Select(a => a.name));
			Assert.Equal(new[] { "room" }, manager.GetAllInside(new Vector3(9, 0, 0)).Select(a => a.name));
		}

		[Fact]
		public void LocalAreaTakesItsOwnRotationInsideTheManagersRotation()
		{
			GameObject go = new GameObject("areas");
			go.transform.position = new Vector3(10, 0, 0);
			go.transform.rotation = Quaternion.Euler(0, 90, 0);
			AreaManager manager = go.AddComponent<AreaManager>();
			manager.areas = new[] { new CubicArea { name = "beam", rotation = new Vector3(0, 0, 90), size = new Vector3(4, 1, 1), isLocal = true, hash = 1 } };
			for (int i = 0; i < 10 && !manager.asyncInitDone; i++) PlayerLoop.RunFrame();

			Assert.Equal("beam", manager.GetFirstInside(new Vector3(10, 1.5f, 0))?.name);
			Assert.Null(manager.GetFirstInside(new Vector3(10, 0, 1.5f)));
		}

		[Fact]
		public void FollowerTakesTheTargetsPoseFromItsFirstFrame()
		{
			GameObject target = new GameObject("target");
			target.transform.SetPositionAndRotation(new Vector3(1, 2, 3), Quaternion.Euler(0, 90, 0));
			TransformFollower follower = new GameObject("follower").AddComponent<TransformFollower>();
			typeof(TransformFollower).GetField("_target", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(follower, target.transform);
			for (int i = 0; i < 10 && !follower.asyncInitDone; i++) PlayerLoop.RunFrame();

			Assert.Equal(new Vector3(1, 2, 3), follower.transform.position);
			Assert.True(Quaternion.Euler(0, 90, 0) == follower.transform.rotation);
		}

		[Fact]
		public void TimerCheckedEveryFrameFiresOnceDuringAStay()
		{
			AreaManager manager = NewManager();
			var timer = new CubicAreaTimer(manager.areas[0], 3);
			int triggered = 0;
			timer.OnTimerTriggered += o => triggered++;
			timer.Start(new Vector3(0, 0, 0), 3);

			for (int i = 0; i < 6; i++)
			{
				timer.ProcessEnterEvent(manager.GetAllInside(new Vector3(10, 0, 0)).ToList());
				timer.UpdateTimer();
				PlayerLoop.RunFrame();
			}
			Assert.Equal(1, triggered);
		}
	}
}
