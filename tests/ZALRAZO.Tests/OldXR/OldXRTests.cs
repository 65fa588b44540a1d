using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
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

using ZALRAZO.Tests.CoreUnity;
using ZALRAZO.Tests.XR;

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
		public void DialogConversationTakesItsTextFromTheJsonFileAndAClickedChoiceMovesItOn()
		{
			Directory.CreateDirectory(DialogData.__JSON_FOLDER);
			string file = Path.Combine(DialogData.__JSON_FOLDER, "test_dialog.json");
			File.WriteAllText(file, "{\"conversations\":[{\"ID\":\"intro\",\"DialogText\":\"Bonjour\"},{\"ID\":\"egypt\",\"DialogText\":\"A l'étage\"}]}");
			try
			{
				var data = new GameObject("Dialog data").AddComponent<DialogData>();
				Set(data, "_dialogId", "test_dialog");
				var conversation = new Conversation { ID = "intro", dialogText = "placeholder" };
				conversation.gridButtons.Add(new GridButtonContent { ID = "egypt", groupID = "room", buttonText = "Egypte" });
				conversation.gridButtons.Add(new GridButtonContent { ID = "rome", groupID = "room", buttonText = "Rome" });
				conversation.footersButtons.Add(new FooterButtonContent { Type = FooterButton.Type.Validate, OnClick = new UnityEvent() });
				data.conversations = new[] { conversation, new Conversation { ID = "egypt", dialogText = "placeholder" } };

				// The dialog prefab: the panel with its grid and footer under the controller's anchor.
				var controller = new GameObject("Dialog").AddComponent<DialogController>();
				controller.data = data;
				controller.userHeadAsTrackedTarget = false;
				controller.anchor = new GameObject("Anchor").transform;
				controller.anchor.SetParent(controller.transform);
				controller.iconImage = new GameObject("Icon").AddComponent<Image>();
				GameObject canvas = new GameObject("Canvas");
				canvas.AddComponent<BoxCollider>();
				controller.interactiveCanvas = canvas.AddComponent<InteractiveCanvas>();
				controller.dialogPanel = new GameObject("Panel").AddComponent<Panel>();
				controller.dialogPanel.transform.SetParent(controller.anchor);
				controller.dialogPanel.text = new GameObject("Text").AddComponent<UIGhostedText>();
				controller.dialogPanel.grid = new GameObject("Grid").AddComponent<ButtonGrid>();
				controller.dialogPanel.grid.transform.SetParent(controller.dialogPanel.transform);
				controller.dialogPanel.validateButton = new GameObject("Validate").AddComponent<FooterButton>();
				controller.dialogPanel.validateButton.transform.SetParent(controller.dialogPanel.transform);
				conversation.footersButtons[0].OnClick.AddListener(() => controller.DisplayConversation("egypt"));
				var messages = new List<string>();
				GridButtonContent[] chosen = null;
				NotifyManager.instance.OnMessage += (sender, message, parameters) => { if (sender == controller) { messages.Add(message); if (message == "validate") chosen = (GridButtonContent[])parameters[1]; } };

				controller.ShowUIDialog();
				controller.UpdateConversationAndShowUIDialog("intro");
				RunUntil(() => controller.dialogPanel.text.text == "Bonjour");
				Assert.True(controller.isDisplayed);
				GridButton[] choices = controller.dialogPanel.grid.GetComponentsInChildren<GridButton>();
				Assert.Equal(new[] { "Egypte", "Rome" }, choices.Select(b => b.buttonText));

				// The user clicks Rome, changes to Egypt (same group), then validates.
				var click = new PointerEventData(null) { pointerId = 3 };
				ExecuteEvents.Execute(choices[1].gameObject, click, ExecuteEvents.pointerClickHandler);
				ExecuteEvents.Execute(choices[0].gameObject, click, ExecuteEvents.pointerClickHandler);
				Assert.Equal(new[] { choices[0] }, controller.dialogPanel.grid.GetSelectedButtons());
				ExecuteEvents.Execute(controller.dialogPanel.validateButton.gameObject, click, ExecuteEvents.pointerClickHandler);
				RunUntil(() => controller.dialogPanel.text.text == "A l'étage");

				Assert.Equal(new[] { "clicked.rome", "clicked.egypt", "validate" }, messages);
				Assert.Equal("egypt", Assert.Single(chosen).ID);
				Assert.Equal("A l'étage", controller.dialogPanel.text.text);
			}
			finally { File.Delete(file); }
		}

		[Fact]
		public void DialogGoesBackToItsPlaceAfterACustomPositionAndShowsAnUnknownConversationEmpty()
		{
			var data = new GameObject("Dialog data").AddComponent<DialogData>();
			data.conversations = new[]
			{
				new Conversation { ID = "far", dialogText = "Ici", useCustomPosition = true, customWorldPosition = new Vector3(5f, 0f, 5f) },
				new Conversation { ID = "home", dialogText = "Accueil" }
			};
			var controller = new GameObject("Dialog").AddComponent<DialogController>();
			controller.transform.position = new Vector3(1f, 2f, 3f);
			controller.data = data;
			controller.userHeadAsTrackedTarget = false;
			controller.anchor = new GameObject("Anchor").transform;
			controller.iconImage = new GameObject("Icon").AddComponent<Image>();
			GameObject canvas = new GameObject("Canvas");
			canvas.AddComponent<BoxCollider>();
			controller.interactiveCanvas = canvas.AddComponent<InteractiveCanvas>();
			controller.dialogPanel = new GameObject("Panel").AddComponent<Panel>();
			controller.dialogPanel.text = new GameObject("Text").AddComponent<UIGhostedText>();
			controller.ShowUIDialog();

			controller.UpdateConversationAndShowUIDialog("far");
			Assert.Equal(new Vector3(5f, 0f, 5f), controller.transform.position);
			controller.UpdateConversationAndShowUIDialog("home");
			Assert.Equal(new Vector3(1f, 2f, 3f), controller.transform.position);

			controller.UpdateConversationAndShowUIDialog("missing");
			PlayerLoop.RunFrames(40);
			Assert.Null(controller.activeConversation);
			Assert.True(controller.isDisplayed);
			Assert.Equal(string.Empty, controller.dialogPanel.text.text);
		}

		[Fact]
		public void ContactFormMailsItsFieldsOnceTheyAreValid()
		{
			// A one-mail SMTP catcher on a loopback address of its own (UIContact's port 587 is fixed).
			var listener = new TcpListener(IPAddress.Parse("127.58.7.42"), 587);
			listener.Start();
			// The catcher greets only once the click has returned, as a slow server would.
			var clickReturned = new System.Threading.ManualResetEventSlim();
			bool greetedAfterClick = false;
			Task<string> mail = Task.Run(() =>
			{
				using TcpClient client = listener.AcceptTcpClient();
				var reader = new StreamReader(client.GetStream());
				var writer = new StreamWriter(client.GetStream()) { NewLine = "\r\n", AutoFlush = true };
				greetedAfterClick = clickReturned.Wait(3000);
				writer.WriteLine("220 catcher");
				for (string line; !(line = reader.ReadLine()).StartsWith("DATA");) writer.WriteLine("250 OK");
				writer.WriteLine("354 go");
				// The body follows the headers, in the base64 that SmtpClient gives a UTF-8 text.
				while (reader.ReadLine().Length > 0) { }
				var body = new StringBuilder();
				for (string line; (line = reader.ReadLine()) != ".";) body.Append(line);
				writer.WriteLine("250 OK");
				return Encoding.UTF8.GetString(Convert.FromBase64String(body.ToString()));
			});
			System.Environment.SetEnvironmentVariable("ZALRAZO_SMTP_HOST", "127.58.7.42");
			try
			{
				GameObject form = new GameObject("UIContact", typeof(RectTransform), typeof(CanvasGroup), typeof(ZALRAZO.Unity.UI.UIWindow));
				form.SetActive(false);
				var contact = form.AddComponent<UIContact>();
				ITextMeshProInputField_Wrapper Field(string name)
				{
					var field = new GameObject(name, typeof(RectTransform), typeof(TMP_InputField), typeof(TextMeshProInputField_Wrapper));
					field.GetComponent<TMP_InputField>().textViewport = new GameObject("viewport", typeof(RectTransform), typeof(Image)).GetComponent<RectTransform>();
					Set(contact, name + "Transform", field.transform);
					return field.GetComponent<ITextMeshProInputField_Wrapper>();
				}
				var demand = new GameObject("demand", typeof(RectTransform), typeof(TMP_Dropdown), typeof(TextMeshProDropdown_Wrapper));
				demand.GetComponent<ITextMeshProDropdown_Wrapper>().AddOptions(new List<string> { "Devis", "Démonstration" });
				demand.GetComponent<ITextMeshProDropdown_Wrapper>().value = 1;
				Set(contact, "_demandTypeTransform", demand.transform);
				var info = new GameObject("info", typeof(RectTransform), typeof(TextMeshProUGUI_Wrapper));
				Set(contact, "_wrongInfoTextTransform", info.transform);
				var fields = new[] { "_lastName", "_firstName", "_company", "_mail", "_phone", "_message" }.ToDictionary(f => f, Field);
				form.SetActive(true);
				contact.Show();
				fields["_lastName"].text = " Martin "; fields["_firstName"].text = "Anne"; fields["_company"].text = "Lycée Test";
				fields["_mail"].text = "anne@example"; fields["_phone"].text = "06 12 34 56 78"; fields["_message"].text = "Rappelez-moi pour la démo.";

				contact.OnClickOK();
				Assert.Equal("l'adresse mail n'est pas valide", info.GetComponent<ITextMeshProUGUI_Wrapper>().text);
				Assert.False(mail.IsCompleted);
				fields["_mail"].text = "anne@example.org";
				contact.OnClickOK();
				clickReturned.Set();

				Assert.True(mail.Wait(5000));
				Assert.True(greetedAfterClick);
				Assert.Equal("Type de demande : Démonstration\nNom : Martin\nPrénom : Anne\nEntreprise/établissement : Lycée Test\nMail : anne@example.org\nTéléphone : 06 12 34 56 78\n\nRappelez-moi pour la démo.", mail.Result);
			}
			finally { listener.Stop(); System.Environment.SetEnvironmentVariable("ZALRAZO_SMTP_HOST", null); }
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

		class CountingLockable : MonoBehaviour, ZALRAZO.Core.Unity.Interfaces.ILockable
		{
			public int locks, unlocks;
			public bool locked { get; private set; }
			public void Lock() { locked = true; locks++; }
			public void Unlock() { locked = false; unlocks++; }
		}

		[Fact]
		public void LockTurnsCallTheLockableOnceEach()
		{
			var lockable = new GameObject("Chest").AddComponent<CountingLockable>();
			var lck = new GameObject("Lock").AddComponent<Lock>();
			lck.keyMountpoint = new GameObject("Keyhole").AddComponent<MountpointDefault>();
			lck.lockableTarget = lockable.transform;

			lck.ManualLock();
			RunUntil(() => lck.state == Lock.State.Locked);
			lck.UnlockSequence();
			RunUntil(() => lck.state == Lock.State.Unlocked);
			Assert.Equal(1, lockable.locks);
			Assert.Equal(1, lockable.unlocks);
		}

		[Fact]
		public void LatchKilledMidTurnStillFollowsTheNextLockChange()
		{
			var door = new GameObject("Door").AddComponent<RotatingDoor>();
			var latch = new GameObject("Latch").AddComponent<Latch>();
			latch.target = door.gameObject;
			PlayerLoop.RunFrame();
			door.Lock();
			PlayerLoop.RunFrames(2);
			latch.Kill();

			door.Unlock();
			PlayerLoop.RunFrames(20);
			Assert.Equal(0f, latch.transform.localEulerAngles.z, 1);
		}

		[Fact]
		public void ToolboxWithAutoFindCenterKeepsItsAnchorAtTheRenderersCentre()
		{
			AsyncInitTests.CreateManager();
			var toolbox = new GameObject("Toolbox").AddComponent<Toolbox>();
			toolbox.autoFindCenter = true;
			GameObject box = GameObject.CreatePrimitive(PrimitiveType.Cube);
			box.transform.SetParent(toolbox.transform);
			box.transform.localPosition = new Vector3(0, 0.5f, 0);
			RunUntil(() => toolbox.asyncInitDone);
			PlayerLoop.RunFrames(2);

			Assert.Equal(new Vector3(0, 0.5f, 0), toolbox.transform.Find("MainAnchor").localPosition);
		}

		[Fact]
		public void SafetyBoxItemTakesTheScaleOfItsSlot()
		{
			AsyncInitTests.CreateManager();
			var safetyBox = new GameObject("Safety box").AddComponent<SafetyBox>();
			var slot = new GameObject("Slot").AddComponent<SafetyBoxSlot>();
			slot.transform.SetParent(safetyBox.transform);
			slot.transform.localScale = new Vector3(2, 2, 2);
			var mask = new GameObject("Mask").AddComponent<Tool>();
			slot.reference = mask.gameObject;
			RunUntil(() => safetyBox.asyncInitDone && mask.asyncInitDone);

			Assert.True(safetyBox.Add(mask));
			PlayerLoop.RunFrames(100);
			Assert.Equal(slot.transform.lossyScale, mask.transform.lossyScale);
		}

		[Fact]
		public void EquippedToolIsMarkedEquippedAndNotEquippedTwice()
		{
			ClassicUser user = UserRigTests.CreateClassicUser();
			NotifyManager.highlight.StartCoroutine(NotifyManager.highlight.Init());
			RunUntil(() => NotifyManager.highlight.outlineData != null);
			var tool = new GameObject("Mask").AddComponent<Tool>();
			tool.type = Tool.Type.Equipement;
			tool.state = Tool.State.Stored;
			tool.OnEquipped = new Tool.OnEquippedEvent();
			var data = new ZALRAZO.Unity.XR.UserInventory.InventoryItemData();
			Set(data, "_isEquipment", true);
			Set(tool, "_inventoryData", data);

			Assert.True(tool.Equip(Side.Right, user));
			Assert.False(tool.Equip(Side.Right, user));
			Assert.Equal(Tool.State.Equipped, tool.state);
		}

		[Fact]
		public void ReplaceAnimationOfAnObjectWithoutMeshStillSwapsInTheReplacer()
		{
			ClassicUser user = UserRigTests.CreateClassicUser();
			var animation = new GameObject("Suit").AddComponent<ReplaceAnimation>();
			animation.replacer = new GameObject("Worn suit");
			PlayerLoop.RunFrame();

			animation.Play(Side.Left, user);
			PlayerLoop.RunFrames(2);
			Assert.True(animation.replacer.activeSelf);
			Assert.False(animation.gameObject.activeSelf);
			animation.Revert(Side.Left, user);
			Assert.True(animation.gameObject.activeSelf);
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
				ClassicUser user = UserRigTests.CreateClassicUser();
				NotifyManager.SendMessage(user, "user_change", true);
				AsyncInitializerManager manager = AsyncInitTests.CreateManager();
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

		[Fact]
		public void UIArrowPointsUpWhenTheMarkIsAheadOfTheHeadWhereverTheHeadTurnsOrStands()
		{
			var rig = new GameObject("Rig").transform;
			var head = new GameObject("Head").transform;
			head.SetParent(rig);
			var markObject = new GameObject("Mark");
			markObject.SetActive(false);
			var mark = markObject.AddComponent<NavigationMark>();
			var arrow = new GameObject("Arrow").AddComponent<NavigationMarkUIArrow>();
			var image = new GameObject("Image").AddComponent<Image>();
			var sprites = Enum.GetNames(typeof(NavigationMarkUIArrow.Direction)).Select(n => { var s = new Sprite(); s.name = n; return s; }).ToArray();
			Set(arrow, "_directionsZALRAZOStyle", sprites);
			Set(arrow, "_arrowImage", image);
			arrow.Init(head, mark);

			// Turned to the right, then standing away from the rig origin: the mark is straight ahead.
			foreach (var (position, yaw) in new[] { (new Vector3(0, 1.7f, 0), 90f), (new Vector3(5, 1.7f, 0), 0f) })
			{
				head.SetPositionAndRotation(position, Quaternion.Euler(0, yaw, 0));
				mark.transform.position = position + head.forward * 3f;
				arrow.transform.position = position + head.forward * 1.5f;
				arrow.Process();
				Assert.Equal("up", image.sprite.name);
			}
		}
	}
}
