/*
 * Runs a settings page with two battery elements, one per controller, that show charge and
 * connection state and let the user assign each controller to the left hand, the right hand or
 * neither. Update finds the elements lazily and copies state from the active user's input every
 * frame. In PSMOVE mapping it also reads both pad details, swaps pads that are assigned crosswise
 * and polls for the identify press. The hand toggles write addresses into the wand navigation, but
 * only while the loading flag is down. OnShowBatteryMenu and OnLoadSettings raise that flag while
 * they set the page up.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using ZALRAZO.Unity;
using ZALRAZO.Unity.XR;
using PsAPI = ZALRAZO.Unity.PSMove;
using DG.Tweening;

namespace ZALRAZO.Unity.XR.UI
{
	/// <summary>
	/// Controller specific UI pages
	/// </summary>
	public class UIController : UISettings
	{
		/// <summary>
		/// Names of child transforms looked up by FindBattery. The first element is paired with pad
		/// 1 and the left joystick, the second with pad 2 and the right joystick.
		/// </summary>
		[SerializeField] string battery1Name = "Bat1";
		[SerializeField] string battery2Name = "Bat2";

		UIBattery battery1;
		UIBattery battery2;

		[SerializeField] Button swapControllers;

		/// <summary>
		/// True between a Poll Start and a Poll Stop call, so each of them is sent only once per
		/// POINT press.
		/// </summary>
		bool polling;

		/// <summary>
		/// Set only by OnLoadSettings; until then navigation returns null and the hand toggles
		/// change nothing.
		/// </summary>
		CaveUser user;

		/// <summary>
		/// Returns the user's active navigation only when it is a WandNavigation, otherwise null,
		/// so every caller checks for null before touching controller addresses.
		/// </summary>
		WandNavigation navigation
		{
			get
			{
				if(user != null &&
					user.activeNavigation != null &&
					user.activeNavigation is WandNavigation)
				{
					return user.activeNavigation as WandNavigation;
				}
				return null;
			}
		}

		InteractiveCanvas _interactiveCanvas;
		/// <summary>
		/// The swap button and the automatic swap in Update both go through SwapControllers. The
		/// parent canvas is cached for the layout refresh in the None toggle handler.
		/// </summary>
		void Start()
		{
			swapControllers.onClick.AddListener(delegate
			{
				SwapControllers();
			});
			_interactiveCanvas = GetComponentInParent<InteractiveCanvas>();
		}

		/// <summary>
		/// Helper to find a battery UI element by name
		/// </summary>
		/// <returns>The scripts handling the battery UI elements</returns>
		UIBattery FindBattery(string name)
		{
			UIBattery bat = null;
			// Transform.Find with a plain name searches direct children only; null is returned
			// when there is no such child or it lacks a UIBattery.
			Transform traBat1 = transform.Find(name);
			if(traBat1)
			{
				bat = traBat1.GetComponent<UIBattery>();
			}
			return bat;
		}

		/// <summary>
		/// Called once per battery element, right after it is found, and then shows the element.
		/// </summary>
		void AssignBatteryCallbacks(UIBattery uiBattery)
		{
			uiBattery.assignNone.onValueChanged.AddListener(delegate (bool value) 
			{
				if(value && !loading && 
					navigation != null && 
					uiBattery.controllerAddress != null)
				{
					// Both hands are checked, so if one address were on both hands, both would be
					// reset to the fixed address string.
					if(navigation.controllerRightAddress == uiBattery.controllerAddress.text)
					{
						navigation.controllerRightAddress = "00:00:00:00:00:00";
					}
					if(navigation.controllerLeftAddress == uiBattery.controllerAddress.text)
					{
						navigation.controllerLeftAddress = "00:00:00:00:00:00";
					}
				}
				// Runs on every change, on or off, even while loading.
				UIStretchToParent.PropagateToChildren(_interactiveCanvas.transform);
			});
			uiBattery.assignLeft.onValueChanged.AddListener(delegate (bool value) 
			{
				if(value && !loading && navigation != null)
				{
					// Example: controller A is right and B is left; picking Left for A moves B's
					// address to the right hand, then puts A on the left, so no address holds both
					// hands.
					if(navigation.controllerRightAddress == uiBattery.controllerAddress.text)
					{
						navigation.controllerRightAddress = navigation.controllerLeftAddress;
					}
					navigation.controllerLeftAddress = uiBattery.controllerAddress.text;
				}
			});
			uiBattery.assignRight.onValueChanged.AddListener(delegate (bool value) 
			{
				if(value && !loading && navigation != null)
				{
					if(navigation.controllerLeftAddress == uiBattery.controllerAddress.text)
					{
						navigation.controllerLeftAddress = navigation.controllerRightAddress;
					}
					navigation.controllerRightAddress = uiBattery.controllerAddress.text;
				}
			});
			// Any connection change rebuilds the element's menu, whatever the flag value.
			uiBattery.OnConnected += delegate(bool connected)
			{
				OnShowBatteryMenu(uiBattery);
			};
			uiBattery.gameObject.SetActive(true);
		}

		/// <summary>
		/// Update each invoke to get battery level
		/// </summary>
		void Update()
		{
			// The battery elements are looked up lazily and their callbacks are added only once,
			// when the field is still null. FindBattery returns null when no child has that name,
			// and the lookup is then tried again next frame.
			if(battery1 == null)
			{
				battery1 = FindBattery(battery1Name);
				if(battery1)
					AssignBatteryCallbacks(battery1);
			}
			if(battery2 == null)
			{
				battery2 = FindBattery(battery2Name);
				if(battery2)
					AssignBatteryCallbacks(battery2);
			}

			// Nothing below runs until both elements exist and the active user is a CaveUser.
			if(NotifyManager.isActiveUserAssigned &&
				battery1 &&
				battery2 &&
				NotifyManager.instance.activeUser is CaveUser
			) {
				CaveUser activeUser = NotifyManager.instance.activeUser as CaveUser;
				battery1.isSwitch = activeUser.input.mapping == Mapping.PSMOVE_KBM;
				battery2.isSwitch = activeUser.input.mapping == Mapping.PSMOVE_KBM;
				// Joystick ids follow the same pairing: left for the first element, right for the
				// second.
				battery1.joystickID = activeUser.input.left.joystickID;
				battery2.joystickID = activeUser.input.right.joystickID;

				if(activeUser.input.psmove_Wrapper != null && activeUser.input.mapping == Mapping.PSMOVE)
				{
					// update wand battery
					PsAPI.DsDetail pad1 = activeUser.input.psmove_Wrapper.GetDetail(PsAPI.DsPadId.DS_PAD_01);
					UpdateBatteryState(pad1, battery1);
					PsAPI.DsDetail pad2 = activeUser.input.psmove_Wrapper.GetDetail(PsAPI.DsPadId.DS_PAD_02);
					UpdateBatteryState(pad2, battery2);

					// swap if the controllers are assigned the wrong way round
					if(pad1 != null &&
						pad2 != null &&
						navigation != null &&
						pad1.local == navigation.controllerRightAddress &&
						pad2.local == navigation.controllerLeftAddress
					) {
						if(pad1.state == PsAPI.DsState.DS_CONNECTED ||
							pad2.state == PsAPI.DsState.DS_CONNECTED
						) {
							if(Time.unscaledTime - lastSwapTime > 2f)
							{
								SwapControllers();
							}
						}
					}

					// update identify
					if(activeUser.input.right.buttonPressed.Contains(ButtonID.POINT) ||
						activeUser.input.left.buttonPressed.Contains(ButtonID.POINT))
					{
						if(polling == false)
						{
							activeUser.input.psmove_Wrapper.Poll(PsAPI.PollState.Start);
							polling = true;
						}
						PsAPI.DsPacket packet = activeUser.input.psmove_Wrapper.Poll(PsAPI.PollState.Poll);
						if(packet != null && packet.Button(PsAPI.Ds3Button.PS))
						{
							battery1.identify = packet.Detail.pad == PsAPI.DsPadId.DS_PAD_01;
							battery2.identify = packet.Detail.pad == PsAPI.DsPadId.DS_PAD_02;
						}
					}
					else if(polling == true)
					{
						activeUser.input.psmove_Wrapper.Poll(PsAPI.PollState.Stop);
						battery1.identify = false;
						battery2.identify = false;
						polling = false;
					}
				}
			}
		}

		/// <summary>
		/// A null detail leaves the element as it was. DS_CHARGE_FULL only sets charging and keeps
		/// the previous display state; dying is set only at the 0P2 level and is not reset in this
		/// method.
		/// </summary>
		void UpdateBatteryState(PsAPI.DsDetail pad, UIBattery battery)
		{
			if(pad != null)
			{
				battery.connected = pad.state == PsAPI.DsState.DS_CONNECTED;
				switch(pad.charge)
				{
					case PsAPI.DsBattery.DS_CHARGE_ZERO:
						battery.charging = false;
						battery.state = UIBattery.State.NoBattery;
						break;
					case PsAPI.DsBattery.DS_CHARGE_0P2:
						battery.charging = false;
						battery.state = UIBattery.State.EmptyBattery;
						battery.dying = true;
						break;
					case PsAPI.DsBattery.DS_CHARGE_0P4:
						battery.charging = false;
						battery.state = UIBattery.State.LowBattery;
						break;
					case PsAPI.DsBattery.DS_CHARGE_0P6:
						battery.charging = false;
						battery.state = UIBattery.State.HalfBattery;
						break;
					case PsAPI.DsBattery.DS_CHARGE_0P8:
						battery.charging = false;
						battery.state = UIBattery.State.ChargedBattery;
						break;
					case PsAPI.DsBattery.DS_CHARGE_1P0:
					case PsAPI.DsBattery.DS_CHARGE_MAX:
						battery.charging = false;
						battery.state = UIBattery.State.FullBattery;
						break;
					case PsAPI.DsBattery.DS_CHARGE_FULL:
						battery.charging = true;
						break;
				}
			}
		}

		/// <summary>
		/// Unscaled time of the last PSMOVE swap, read by the automatic swap in Update.
		/// </summary>
		float lastSwapTime;
		/// <summary>
		/// Under PSMOVE, pad 2 is promoted through the wrapper and the button image spins; under
		/// PSMOVE_KBM, the left and right joystick ids are exchanged. Other mappings do nothing.
		/// </summary>
		public void SwapControllers()
		{
			if(NotifyManager.instance.activeUser is CaveUser)
			{
				CaveUser user = NotifyManager.instance.activeUser as CaveUser;
				if(user.input.mapping == Mapping.PSMOVE)
				{
				    if(user.input.psmove_Wrapper != null)
				    {
				        battery1.isSwitch = false;
				        battery2.isSwitch = false;

				        user.input.psmove_Wrapper.Promote(PsAPI.DsPadId.DS_PAD_02);
						// Half turn over one second; on completion the angles are set back to
						// zero.
						swapControllers.targetGraphic.rectTransform.DOLocalRotate(new Vector3(0,0,-180f), 1f, RotateMode.FastBeyond360)
						.OnComplete(delegate
						{
							// need to correct image spinning 360 and causing layout issues
							swapControllers.targetGraphic.rectTransform.localEulerAngles = Vector3.zero;
						});
						lastSwapTime = Time.unscaledTime;
				    }
				}
                else if(user.input.mapping == Mapping.PSMOVE_KBM)
				{
				    battery1.isSwitch = true;
				    battery2.isSwitch = true;
				    // swap joysticks
				    int id = user.input.left.joystickID;
                    user.input.left.joystickID = user.input.right.joystickID;
                    user.input.right.joystickID = id;
				}

			}
		}

		/// <summary>
		/// Shows the address and hand assignment of the controller belonging to a battery element
		/// </summary>
		public void OnShowBatteryMenu(UIBattery uiBattery)
		{
			Debug.LogFormat("OnShowBatteryMenu {0}", uiBattery);
			// 255 is used only as a marker for a uiBattery that is neither element.
			PsAPI.DsPadId id = (PsAPI.DsPadId)255;
			if(uiBattery == battery1)
			{
				id = PsAPI.DsPadId.DS_PAD_01;
			}
			else if(uiBattery == battery2)
			{
				id = PsAPI.DsPadId.DS_PAD_02;
			}
			if(id != (PsAPI.DsPadId)255)
			{
				var dsDetail = (NotifyManager.instance.activeUser as CaveUser).input.psmove_Wrapper.GetDetail(id);
				if(dsDetail != null && uiBattery.controllerAddress)
				{
					// The flag is raised so the toggle changes below only show the current
					// assignment and do not rewrite navigation addresses.
					loading = true;

		            // SetAllTogglesOff(true) sends change notifications; the hand handlers skip
		            // them because of the flag, but the None handler still refreshes the layout.
		            uiBattery.assignGroup.SetAllTogglesOff(true);
					uiBattery.controllerAddress.text = dsDetail.local;

					// A disconnected controller still shows its address, but no assignment can be
					// picked.
					bool canConnect = dsDetail.state == PsAPI.DsState.DS_CONNECTED;
					uiBattery.assignNone.interactable = canConnect;
					uiBattery.assignLeft.interactable = canConnect;
					uiBattery.assignRight.interactable = canConnect;

					// Example: the address equals the right-hand address, so Right turns on; if it
					// equals the left, Left; otherwise None. Right wins if both hands hold it.
					if(canConnect && user && navigation != null)
					{
						if (dsDetail.local == navigation.controllerRightAddress) 
						{
							uiBattery.assignRight.isOn = true;
						} 
						else if (dsDetail.local == navigation.controllerLeftAddress) 
						{
							uiBattery.assignLeft.isOn = true;
						} 
						else 
						{
							uiBattery.assignNone.isOn = true;
						}

					}

					 loading = false;
				}
			}
		}

		/// <summary>
		/// Loads the settings for this UI page controller
		/// </summary>
		public override bool OnLoadSettings(object sender)
		{
			// Only a CaveUser sender is accepted; any other sender returns false and leaves the
			// page unchanged.
			bool loaded = false;
			if(sender is CaveUser)
			{
				loaded = true;
				loading = true;
				user = sender as CaveUser;
				gameObject.SetActive(true);
				loading = false;
	        }
	        return loaded;
	    }

		/// <summary>
		/// resets settings configure for this UI page
		/// </summary>
		public override void OnClickReset()
		{
		}
	}
}
