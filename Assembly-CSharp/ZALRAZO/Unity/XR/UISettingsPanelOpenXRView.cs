/*
 * Shows the OpenXR tab for VR users. The headset dropdown is filled from the "Headsets"
 * addressable asset. Each entry in that asset pairs a ControllerType name (the key) with display
 * text (the value). Choosing an option maps its text back to the enum and saves it as the headset
 * type in the loaded settings. Refresh selects the option that matches the saved type and runs on
 * every global OpenXR settings change; the subscription is removed in OnDestroy.
 */
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.UI;
using ZALRAZO.Unity.UI;
using System;
using System.Collections.Generic;
using UnityEngine;
using IGameObjectHelper = ZALRAZO.Core.Unity.IGameObjectHelper;
using Validator = ZALRAZO.Core.Unity.Validator;

namespace ZALRAZO.Unity.XR
{
	[Serializable]
    public class UISettingsPanelOpenXRView : UISettingsPanelContentViewBase
    {
        public override string uiName => "OpenXR";

        [SerializeField]
        [Validator.Required]
        [Interface(typeof(ITextMeshProDropdown_Wrapper))]
        UnityEngine.Object _headsetTypes;

        [SerializeField]
        [Validator.Required]
        [Interface(typeof(ITextMeshProDropdown_Wrapper))]
        UnityEngine.Object _xrOriginMode;

        /// <summary>
        /// Stays null until LoadHeadsets completes, and Refresh skips selecting an option while it
        /// is null.
        /// </summary>
        GenericScriptableData _headsetsScriptableObject;

        public override void Init(UIWindow linkedWindow, UIAdvancedButton linkedButton)
        {
            // The event is static, so OnDestroy must remove this handler to keep a destroyed view
            // from being refreshed.
            GlobalOpenXRUserSettings.OnSettingsChanged += OnOpenXRSettingsChanged;

            (_headsetTypes as ITextMeshProDropdown_Wrapper).gameObject.SetActive(false);

            (_xrOriginMode as ITextMeshProDropdown_Wrapper).onValueChanged.AddListener(OnXROriginValueChanged);

            base.Init(linkedWindow, linkedButton);

            // The tab button is hidden for any user type other than VR.
            if (NotifyManager.instance.activeUser.userType != UserType.VR)
            {
                linkedButton.gameObject.SetActive(false);
            }

            if(NotifyManager.isActiveUserAssigned && NotifyManager.instance.activeUser.userType == UserType.VR)
            {
                LoadHeadsets();
            }
        }

        async void LoadHeadsets()
        {
            // Called without awaiting from Init; the options are built inside the callback once
            // the asset has loaded.
            await Core.Unity.Utils.AddressablesUtils.LoadAddressableAsync<GenericScriptableData>("Headsets", scriptableData =>
            {
                _headsetsScriptableObject = scriptableData;

                ITextMeshProDropdown_Wrapper dropdown = _headsetTypes as ITextMeshProDropdown_Wrapper;
                dropdown.gameObject.SetActive(true);
                dropdown.ClearOptions();
                List<string> options = new List<string>();

                // Only the left controller model is checked when deciding which entries are
                // supported.
                OpenXRInputs currentOpenXRInputs = NotifyManager.instance.activeUser.input as OpenXRInputs;
                // Keys that do not parse as a ControllerType (case-insensitive) are skipped
                // silently. Parsed types that the controller model lacks are logged and skipped.
                // So if data[1] is skipped, data[2]'s text becomes option 1.
                for(int i = 0; i < _headsetsScriptableObject.data.Length; ++i )
                {
                    if(Enum.TryParse(_headsetsScriptableObject.data[i].key, true, out UserBase.ControllerType ct))
                    {
                        if(currentOpenXRInputs.leftControllerModel.ContainsControllerType(ct))
                        {
						    options.Add(_headsetsScriptableObject.data[i].value);
                        }
						else
                        {
                            Debug.LogErrorFormat("The controller {0} does not exist !", ct);
						}
					}
				}
                dropdown.AddOptions(options);
                dropdown.onValueChanged.AddListener(OnHeadsetValueChanged);
                // Rebuilt because the dropdown has just become visible and gained options.
                _linkedWindow.RebuildLayout();
            });
        }

        void OnDestroy()
        {
            GlobalOpenXRUserSettings.OnSettingsChanged -= OnOpenXRSettingsChanged;
        }

        /// <summary>
        /// Any key or value change triggers a full Refresh.
        /// </summary>
        void OnOpenXRSettingsChanged(string key, object value)
        {
            Refresh();
        }

        public override void Refresh()
        {
            // The saved int is cast straight to the enum, so a value with no matching entry
            // selects nothing.
            UserBase.ControllerType headsetType = (UserBase.ControllerType)XREnvironment.loadedSettings.headsetType;
            if(_headsetsScriptableObject != null && NotifyManager.isActiveUserAssigned && NotifyManager.instance.activeUser.userType == UserType.VR)
            {
                for(int i = 0; i < _headsetsScriptableObject.data.Length; ++i)
                {
                    // The option is found by its display text, as in OnHeadsetValueChanged, since
                    // entries skipped while loading shift the option indexes.
                    if(Enum.TryParse(_headsetsScriptableObject.data[i].key, true, out UserBase.ControllerType ct) && headsetType == ct)
                    {
                        (_headsetTypes as ITextMeshProDropdown_Wrapper).SetValueWithoutNotify((_headsetTypes as ITextMeshProDropdown_Wrapper).options.FindIndex(o => o.text == _headsetsScriptableObject.data[i].value));
                        break;
                    }
                }
            }

            // The window may already be destroyed when a settings event arrives late.
            if(!IGameObjectHelper.IsDestroyed((Core.Unity.Interfaces.IGameObject)_linkedWindow))
            {
                _linkedWindow.RebuildLayout();
            }
        }

        /// <summary>
        /// Maps the option text back to its key. Every entry with that text is saved, so with
        /// duplicate texts the last matching entry wins.
        /// </summary>
        void OnHeadsetValueChanged(int index)
        {
            string selectedName = (_headsetTypes as ITextMeshProDropdown_Wrapper).options[index].text;
            for(int i = 0; i < _headsetsScriptableObject.data.Length; ++i)
            {
                if(selectedName == _headsetsScriptableObject.data[i].value && Enum.TryParse(_headsetsScriptableObject.data[i].key, true, out UserBase.ControllerType ct))
                {
                    XREnvironment.loadedSettings.headsetType = (int)ct;
                    XREnvironment.loadedSettings.Save();
                }
            }
        }

        void OnXROriginValueChanged(int index)
        {
        }
    }
}
