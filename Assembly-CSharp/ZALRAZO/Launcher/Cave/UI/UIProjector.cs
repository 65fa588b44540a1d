/*
 * Drives one projector row. Init binds a Projector, wires the IP and power buttons and fills in
 * the name and IP fields. DoUpdate is meant to be called repeatedly, and mirrors that projector's
 * power state, busy state across both protocols and lamp hours. UpdateValues dereferences the
 * projector without a null check, so Init must come first. Applying an IP changes the live
 * Projector and saves the address in the launcher settings under the projector's id.
 */
using System.Diagnostics;
using ZALRAZO.PJLink.Commands;
using UnityEngine;
using UnityEngine.UI;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.Validator;
using ZALRAZO.Core.Utils;
using ZALRAZO.Unity;
using ZALRAZO.Unity.UI;
using ZALRAZO.Unity.XR.UI;
using Debug = UnityEngine.Debug;
using Time = UnityEngine.Time;

namespace ZALRAZO.Launcher.Cave.UI
{
    public class UIProjector : CoreMonoBehaviour
    {
        [SerializeField, Required, Interface(typeof(ITextMeshProUGUI_Wrapper))] private Object _name;
        [SerializeField, Required, Interface(typeof(ITextMeshProInputField_Wrapper))] private Object _ipInputField;

        [SerializeField, Required] private Button _validateIPButton;
        
        [SerializeField, Required, Interface(typeof(ITextMeshProUGUI_Wrapper))] private Object _busy;
        [SerializeField, Required, Interface(typeof(ITextMeshProUGUI_Wrapper))] private Object _hours;
        [SerializeField, Required] private GameObject _poweredOn;
        
        [SerializeField, Required] private Button _powerOffButton;
        [SerializeField, Required] private Button _powerOnButton;
        
        private float _busyTime = 0;

        public Projector projector { get; set; }

        internal void Init(Projector projector)
        {
            this.projector = projector;

            _validateIPButton.onClick.AddListener(OnClickApplyIP);

            // These listeners call the Projector passed to Init. Assigning the projector property
            // later does not rewire the buttons.
            _powerOnButton.onClick.AddListener(projector.PowerOn);
            _powerOffButton.onClick.AddListener(projector.PowerOff);
            
            UpdateValues();

            // Links the row's child ScrollPropagator to the nearest ManualScrollRect above it.
            // Init throws if no ScrollPropagator child exists.
            GetComponentInChildren<ScrollPropagator>().manualScrollRect = transform.GetComponentInParent<ManualScrollRect>();
        }

        /// <summary>
        /// Shows "id (productName)" once a product name is known, for example "P1 (X)", and
        /// otherwise just the id. Init is the only caller here, so a name that arrives later needs
        /// another call.
        /// </summary>
        internal void UpdateValues()
        {
            (_ipInputField as ITextMeshProInputField_Wrapper).text = projector.ip;
            if(!string.IsNullOrEmpty(projector.productName))
            {
                (_name as ITextMeshProUGUI_Wrapper).text = $"{projector.id} ({projector.productName})";
            }
            else
            {
                (_name as ITextMeshProUGUI_Wrapper).text = projector.id;
            }
        }
        
        internal void DoUpdate()
        {
            if (projector != null)
            {                // pjLink
                // Layout is rebuilt only when the power indicator actually changes.
                bool prevPoweredOnState = _poweredOn.activeInHierarchy;

                // Only the On status lights the indicator. Off, Error and every other status hide
                // it.
                _poweredOn.SetActive(projector.powerStatus == PowerCommand.PowerStatus.On);

                // Power off is offered only while on. Any transitional status disables both
                // buttons.
                _powerOffButton.interactable = projector.powerStatus == PowerCommand.PowerStatus.On;
                // Error also allows power on, so a projector that cannot be reached can still be
                // sent the command.
                _powerOnButton.interactable = projector.powerStatus == PowerCommand.PowerStatus.Off || projector.powerStatus == PowerCommand.PowerStatus.Error;

                if(prevPoweredOnState != _poweredOn.activeInHierarchy)
                {
                    UIStretchToParent.PropagateToChildren(transform);
                }


                // _busyTime stores when either protocol first became busy. The label shows only
                // after more than 2 seconds, so quick commands do not flash it.
                if (!projector.pjLink.ready || !projector.pjLegacy.ready)
                {
                    // Keeps the first busy timestamp until both protocols report ready again, so
                    // the 2-second delay counts from the start of the busy spell.
                    if (_busyTime == 0)
                    {
                        _busyTime = Time.timeSinceLevelLoad;
                    }
                }
                else
                {
                    _busyTime = 0;
                }

                (_busy as ITextMeshProUGUI_Wrapper).gameObject.SetActive(_busyTime > 0 && Time.timeSinceLevelLoad - _busyTime > 2);

                // Shows the highest hour count across all lamps. For example, lamps at 1200 and
                // 950 hours display 1200.
                int maxLampHours = 0;
                // Null until a lamp reply has been applied, and the label is blank then. An empty
                // list shows "0 heure(s)".
                if(projector.multiLampHours != null)
                {
                    foreach (var lampHour in projector.multiLampHours)
                    {
                        maxLampHours = Mathf.Max(maxLampHours, lampHour);
                    }
                    (_hours as ITextMeshProUGUI_Wrapper).text = $"{maxLampHours} heure(s)";
                }
                else
                {
                    (_hours as ITextMeshProUGUI_Wrapper).text = string.Empty;
                }
            }
        }

        public void PowerOn()
        {
            projector?.PowerOn();
        }

        public void PowerOff()
        {
            projector?.PowerOff();
        }
        public void OpenBrowser()
        {
            // Uses the text as typed, so the browser can open an address that was never validated
            // or applied.
            UnityEngine.Application.OpenURL($"http://{(_ipInputField as ITextMeshProInputField_Wrapper).text}/");
        }

        private void OnClickApplyIP()
        {
            string ip = (_ipInputField as ITextMeshProInputField_Wrapper).text;
            // Invalid input is only logged; the projector and saved settings stay as they were.
            if (RegexUtils.IsValidIPAddress(ip))
            {
                // A new PJLink connection is built from projector.ip on every status pass, so the
                // new address is used from the next pass.
                projector.ip = ip;
                LauncherOptionsSettings.projectorIPs[projector.id] = ip;
                // Saved straight away, so the address persists without any other save step.
                LauncherSettingsFile.Save();
            }
            else
            {
                Debug.LogErrorFormat("The ip address {0} is not a valid one", ip);
            }
        }
    }
}
