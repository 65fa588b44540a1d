using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using ZALRAZO.Core.Unity.AsyncInit;
using ZALRAZO.Unity;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.Dialog;
using ZALRAZO.Unity.XR.Dialog.UI;
using ZALRAZO.Unity.XR.Mountpoint;
using ZALRAZO.Unity.XR.Tutorial;
using ZALRAZO.Unity.XR.UI;

namespace ZALRAZO.Tests.OldXR
{
	[Collection("PlayerLoop")]
	public class OldXRTests : IDisposable
	{
		public OldXRTests() { PlayerLoop.Reset(); PlayerLoop.frameDelta = 0.05f; NotifyManager.GetOrCreateInstance(true); }
		public void Dispose() { PlayerLoop.frameDelta = 0f; PlayerLoop.Reset(); }

		// Serialized fields a scene would set.
		static void Set(object target, string field, object value)
		{
			for (Type t = target.GetType(); t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				if (f != null) { f.SetValue(target, value); return; }
			}
			throw new MissingFieldException(target.GetType().Name, field);
		}

		static void RunUntil(Func<bool> done, int frames = 200)
		{
			for (int i = 0; i < frames && !done(); i++) PlayerLoop.RunFrame();
		}

		[Fact]
		public void DialogConversationTakesItsTextFromTheJsonFileAndReportsTheFooterChoice()
		{
			Directory.CreateDirectory(DialogData.__JSON_FOLDER);
			string file = Path.Combine(DialogData.__JSON_FOLDER, "test_dialog.json");
			File.WriteAllText(file, "{\"conversations\":[{\"ID\":\"intro\",\"DialogText\":\"Bonjour\"}]}");
			try
			{
				var data = new GameObject("Dialog data").AddComponent<DialogData>();
				Set(data, "_dialogId", "test_dialog");
				var conversation = new Conversation { ID = "intro", dialogText = "placeholder" };
				conversation.footersButtons.Add(new FooterButtonContent { Type = FooterButton.Type.Validate });
				data.conversations = new[] { conversation };

				var controller = new GameObject("Dialog").AddComponent<DialogController>();
				controller.data = data;
				controller.userHeadAsTrackedTarget = false;
				controller.anchor = new GameObject("Anchor").transform;
				controller.iconImage = new GameObject("Icon").AddComponent<Image>();
				GameObject canvas = new GameObject("Canvas");
				canvas.AddComponent<BoxCollider>();
				controller.interactiveCanvas = canvas.AddComponent<InteractiveCanvas>();
				controller.dialogPanel = new GameObject("Panel").AddComponent<Panel>();
				controller.dialogPanel.text = new GameObject("Text").AddComponent<UIGhostedText>();
				var messages = new List<string>();
				NotifyManager.instance.OnMessage += (sender, message, parameters) => { if (sender == controller) messages.Add(message); };

				controller.ShowUIDialog();
				controller.UpdateConversationAndShowUIDialog("intro");
				RunUntil(() => controller.dialogPanel.text.text == "Bonjour");

				Assert.Equal("Bonjour", controller.activeConversation.dialogText);
				Assert.Equal("Bonjour", controller.dialogPanel.text.text);
				Assert.True(controller.isDisplayed);
				Assert.True(controller.interactiveCanvas.boxCollider.enabled);

				controller.OnFooterButtonClicked(FooterButton.Type.Validate, -1);
				Assert.Contains(messages, m => m.Contains("validate"));
			}
			finally { File.Delete(file); }
		}

		[Fact]
		public void KeyPlacedOnTheLockMountpointUnlocksTheDoorAndTheLatchFollows()
		{
			var door = new GameObject("Door").AddComponent<RotatingDoor>();
			door.Lock();
			var latch = new GameObject("Latch").AddComponent<Latch>();
			latch.target = door.gameObject;
			var keyhole = new GameObject("Keyhole").AddComponent<MountpointDefault>();
			var lck = new GameObject("Lock").AddComponent<Lock>();
			lck.keyMountpoint = keyhole;
			lck.lockableTarget = door.transform;
			lck.lockType = Lock.Type.PlaceSwitchRemove;
			lck.unlockedRotation = new Vector3(0, 0, 90);
			PlayerLoop.RunFrame();
			lck.state = Lock.State.Locked;
			PlayerLoop.RunFrames(20);
			Assert.Equal(90f, latch.transform.localEulerAngles.z, 1);

			keyhole.attachedTransform = new GameObject("Key").transform;
			Assert.False(keyhole.active);
			RunUntil(() => lck.state == Lock.State.Unlocked);
			PlayerLoop.RunFrames(20);

			Assert.Equal(Lock.State.Unlocked, lck.state);
			Assert.False(door.locked);
			Assert.Equal(90f, keyhole.transform.localEulerAngles.z, 1);
			Assert.Equal(0f, latch.transform.localEulerAngles.z, 1);
		}

		[Fact]
		public void ScrewPlacedOnAMountpointOccupiesItUntilRemoved()
		{
			var mountpoint = new GameObject("Mountpoint").AddComponent<MountpointDefault>();
			var screw = new GameObject("Screw").AddComponent<Screw>();
			var messages = new List<string>();
			NotifyManager.instance.OnMessage += (sender, message, parameters) => { if (sender == mountpoint) messages.Add(message); };

			mountpoint.attachedTransform = screw.transform;
			Assert.False(mountpoint.active);
			Assert.Same(screw.transform, mountpoint.attachedTransform);

			mountpoint.attachedTransform = null;
			Assert.True(mountpoint.active);
			Assert.Equal(new[] { "placed_on_mountpoint", "removed_from_mountpoint" }, messages);
		}

		[Fact]
		public void DoorMoversReachTheirOpenedAndClosedEndStates()
		{
			var door = new GameObject("Door").AddComponent<RotatingDoor>();
			door.openedRotation = new Vector3(0, 90, 0);
			door.state = MoverBase.State.Closed;
			var states = new List<MoverBase.State>();
			door.OnEvent = new MoverBase.StateEvent();
			door.OnEvent.AddListener(states.Add);

			door.Open(MoverBase.Spring.None);
			RunUntil(() => door.state == MoverBase.State.Opened);
			Assert.Equal(90f, door.transform.localEulerAngles.y, 1);
			Assert.Equal(new[] { MoverBase.State.Opening, MoverBase.State.Opened }, states);

			var slider = new GameObject("Sliding door").AddComponent<SlidingDoor>();
			slider.openedPosition = new Vector3(1, 0, 0);
			slider.state = MoverBase.State.Opened;
			slider.transform.localPosition = slider.openedPosition;
			slider.Close(MoverBase.Spring.None);
			RunUntil(() => slider.state == MoverBase.State.Closed);
			Assert.Equal(Vector3.zero, slider.transform.localPosition);
		}

		[Fact]
		public void TutorialSequenceStepsForwardAndBackThroughItsJsonSteps()
		{
			string folder = TutorialStep.GetSaveFolder();
			string file = Path.Combine(folder, "test_tutorial.json");
			File.WriteAllText(file, "{\"steps\":[{\"text\":\"Grab\",\"arguments\":[]},{\"text\":\"Teleport\",\"arguments\":[{\"type\":\"buttonID\",\"value\":\"Teleport\"}]},{\"text\":\"Done\",\"arguments\":[]}]}");
			try
			{
				// The steps blink the active user's controllers, so a user is brought up as XRPlayer does.
				ClassicUser user = PlayerLoop.CreateSceneObject(typeof(ClassicUser), typeof(ClassicInputs), typeof(ClassicNavigation)).GetComponent<ClassicUser>();
				user.AwakeInit();
				user.StartCoroutine(user.StartInit());
				RunUntil(() => user.initDone);
				NotifyManager.SendMessage(user, "user_change", true);
				AsyncInitializerManager manager = PlayerLoop.CreateSceneObject(typeof(AsyncInitializerManager)).GetComponent<AsyncInitializerManager>();
				manager.locked = false;
				var tutorial = new GameObject("Tutorial").AddComponent<TutorialCaveInputs>();
				Set(tutorial, "_jsonFile", "test_tutorial.json");
				RunUntil(() => tutorial.asyncInitDone);
				Assert.True(tutorial.asyncInitDone);
				// What the tutorial's own ShowTutorial does once init is over.
				typeof(TutorialSequenceBase).GetProperty("steps").SetValue(tutorial, TutorialStep.ReadJSONFile(tutorial.jsonFile, true));

				Assert.Equal("Grab", tutorial.StartStep(0).uiText);
				Assert.True(tutorial.active);
				TutorialStep second = tutorial.NextStep();
				Assert.Equal("Teleport", second.uiText);
				Assert.Equal(ArgumentType.buttonID, second.arguments[0].type);
				Assert.Equal("Done", tutorial.NextStep().uiText);
				Assert.Equal("Teleport", tutorial.PreviousStep().uiText);
				Assert.Equal(1, tutorial.currentStepID);
				tutorial.CloseTutorial();
				Assert.False(tutorial.active);
			}
			finally { File.Delete(file); }
		}
	}
}
