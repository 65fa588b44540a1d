using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using ZALRAZO.Core;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.AsyncInit;
using ZALRAZO.Core.Unity.Audio;
using Xunit;

namespace ZALRAZO.Tests.CoreUnity
{
	/// <summary>
	/// Exposes one parameterless event and one bool event for the relay tests.
	/// </summary>
	public class Door : CoreMonoBehaviour
	{
		public event EmptyEvent Opened;
		public event BoolEvent Locked;
		public void Open() => Opened?.Invoke();
		public void Lock(bool state) => Locked?.Invoke(state);
	}

	/// <summary>
	/// Uses the PlayerLoop collection because the manager and frames are shared static state. The
	/// loop is reset before and after each test.
	/// </summary>
	[Collection("PlayerLoop")]
	public class AsyncInitTests : IDisposable
	{
		public AsyncInitTests() { PlayerLoop.Reset(); }
		public void Dispose() { PlayerLoop.Reset(); }

		/// <summary>
		/// The manager is unlocked so that registered items start on the next frames.
		/// </summary>
		internal static AsyncInitializerManager CreateManager()
		{
			AsyncInitializerManager manager = PlayerLoop.CreateSceneObject(typeof(AsyncInitializerManager)).GetComponent<AsyncInitializerManager>();
			manager.locked = false;
			return manager;
		}

		/// <summary>
		/// Counts frames, not seconds. It returns quietly when the budget runs out.
		/// </summary>
		internal static void RunUntil(Func<bool> done, int frames = 50)
		{
			for (int i = 0; i < frames && !done(); i++) PlayerLoop.RunFrame();
		}

		[Fact]
		public void FamiliesRunInTheOrderOfTheirIds()
		{
			AsyncInitializerManager manager = CreateManager();
			var order = new List<string>();
			// Registered last family first; the manager still runs them by family id.
			var items = new[]
			{
				new StandaloneAsyncInitable(CoreAsyncInitFamiliesData.FINISH_FIRST_PASS),
				new StandaloneAsyncInitable(AudioAsyncInitFamiliesData.AUDIO_DATA),
				new StandaloneAsyncInitable(CoreAsyncInitFamiliesData.EVENT_LINK),
			};
			// Records each family in the order its init finishes.
			foreach (var item in items) item.OnAsyncInitDone += i => order.Add(i.asyncInitFamily);
			// The items are pending as soon as they exist, before any frame has run.
			Assert.True(manager.needInit);

			RunUntil(() => !manager.needInit);

			Assert.False(manager.needInit);
			Assert.Equal(new[] { CoreAsyncInitFamiliesData.EVENT_LINK, AudioAsyncInitFamiliesData.AUDIO_DATA, CoreAsyncInitFamiliesData.FINISH_FIRST_PASS }, order);
			// Keeps the items reachable until the asserts are done, so none is collected mid-run.
			GC.KeepAlive(items);
		}

		/// <summary>
		/// Throws from a nested routine after two yields. It never reports done, and its event
		/// accessors drop every handler.
		/// </summary>
		class FailingInit : IAsyncInitable
		{
			public event AsyncInitDoneEvent OnAsyncInitDone { add { } remove { } }
			public string asyncInitFamily => CoreAsyncInitFamiliesData.FINISH_FIRST_PASS;
			public bool asyncInitDone => false;
			public IEnumerator AsyncInit() { yield return null; yield return Step(); }
			static IEnumerator Step() { yield return null; throw new InvalidOperationException("init failed"); }
			/// <summary>
			/// Not a MonoBehaviour, so the test calls Awake itself to register it.
			/// </summary>
			public void Awake() => AsyncInitializerManager.Register(this);
			public void OnDestroy() { }
		}

		[Fact]
		public void AFailingInitDoesNotStallTheNextOnes()
		{
			CreateManager();
			new FailingInit().Awake();
			var item = new StandaloneAsyncInitable();
			RunUntil(() => item.asyncInitDone);
			Assert.True(item.asyncInitDone);
		}

		[Fact]
		public void NothingStartsWhileLocked()
		{
			AsyncInitializerManager manager = CreateManager();
			manager.locked = true;
			var item = new StandaloneAsyncInitable();
			// Five frames pass while the manager is locked, and the item must still be pending.
			PlayerLoop.RunFrames(5);
			Assert.False(item.asyncInitDone);
			manager.locked = false;
			RunUntil(() => item.asyncInitDone);
			Assert.True(item.asyncInitDone);
		}

		/// <summary>
		/// EventData is a private nested type, so it is built by reflection. The behaviour is named
		/// by its full type name.
		/// </summary>
		static object EventData(Type behaviour, string eventName, UnityEvent unityEvent)
		{
			Type type = typeof(UnityCSharpEventsToUnity).GetNestedType("EventData", BindingFlags.NonPublic);
			object data = Activator.CreateInstance(type);
			type.GetField("behaviourFullNameType").SetValue(data, behaviour.FullName);
			type.GetField("eventName").SetValue(data, eventName);
			type.GetField("unityEvent").SetValue(data, unityEvent);
			return data;
		}

		static void SetEvents(UnityCSharpEventsToUnity linker, params object[] eventData)
		{
			// The list type is made by reflection because its element type is not public.
			Type listType = typeof(List<>).MakeGenericType(typeof(UnityCSharpEventsToUnity).GetNestedType("EventData", BindingFlags.NonPublic));
			var events = (System.Collections.IList)Activator.CreateInstance(listType);
			foreach (object data in eventData)
				events.Add(data);
			typeof(UnityCSharpEventsToUnity).GetField("_events", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(linker, events);
		}

		[Fact]
		public void CSharpEventsAreRelayedToTheirUnityEvents()
		{
			CreateManager();
			var go = new GameObject("Door");
			// The GameObject stays inactive until the events are set, so the linker's Awake sees
			// them.
			go.SetActive(false);
			Door door = go.AddComponent<Door>();
			var linker = go.AddComponent<UnityCSharpEventsToUnity>();
			int opened = 0, locked = 0;
			var onOpened = new UnityEvent();
			onOpened.AddListener(() => opened++);
			var onLocked = new UnityEvent();
			onLocked.AddListener(() => locked++);
			SetEvents(linker, EventData(typeof(Door), "Opened", onOpened), EventData(typeof(Door), "Locked", onLocked));
			go.SetActive(true);

			Assert.True(UnityCSharpEventsToUnity.ContainsValidEvent(typeof(Door)));
			RunUntil(() => linker.asyncInitDone);
			Assert.True(linker.asyncInitDone);

			door.Open();
			door.Lock(true);
			door.Lock(false);
			Assert.Equal(1, opened);
			// Locked fired twice, once with true and once with false. Both calls reach the
			// parameterless UnityEvent.
			Assert.Equal(2, locked);
		}

		/// <summary>
		/// Both Doors are of the same type, yet opening the first one must count exactly once.
		/// </summary>
		[Fact]
		public void TwoSiblingsOfOneTypeStillLinkTheFirst()
		{
			CreateManager();
			var go = new GameObject("Doors");
			go.SetActive(false);
			Door first = go.AddComponent<Door>();
			go.AddComponent<Door>();
			var linker = go.AddComponent<UnityCSharpEventsToUnity>();
			int opened = 0;
			var onOpened = new UnityEvent();
			onOpened.AddListener(() => opened++);
			SetEvents(linker, EventData(typeof(Door), "Opened", onOpened));
			go.SetActive(true);

			RunUntil(() => linker.asyncInitDone);
			Assert.True(linker.asyncInitDone);
			first.Open();
			Assert.Equal(1, opened);
		}
	}
}
