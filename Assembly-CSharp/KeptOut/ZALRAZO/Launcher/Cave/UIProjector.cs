/*
 * Shows one Projector in the cave UI and forwards power button clicks to it. Update runs every
 * frame, but only in a cave environment with a projector assigned. It fills the labels, enables
 * the power buttons from powerStatus, shows a busy marker after a delay, and displays the highest
 * lamp hour count.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using ZALRAZO.PJLink.Commands;
using ZALRAZO.Unity.Validator;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.UI;
using ZALRAZO.Unity.UI.WebBrowser;
using TMPro;

namespace ZALRAZO.Launcher.Cave
{
    public class UIProjector : MonoBehaviour
    {
        [SerializeField, Required]
        private TextMeshProUGUI _name;
        [SerializeField, Required]
        private TextMeshProUGUI _IPAddress;
        [SerializeField, Required]
        private TextMeshProUGUI _busy;
        [SerializeField, Required]
        private TextMeshProUGUI _hours;

        [SerializeField, Required]
        private GameObject _poweredOn;
        [SerializeField, Required]
        private Button _powerOffButton;
        [SerializeField, Required]
        private Button _powerOnButton;

        /// <summary>
        /// Zero means not busy. Any other value is the timeSinceLevelLoad at which busy began.
        /// </summary>
        float busyTime;

        public Projector projector { get; set; }

        void Update()
        {
            if (projector != null && XREnvironment.isCave)
            {
                _IPAddress.text = projector.ip;
                _name.text = String.Format("{0} ({1})", projector.name, projector.productName);
                // Keeps the previous active state, so children are re-stretched only on the frame
                // the powered-on indicator toggles.
                bool hadChanged = _poweredOn.activeInHierarchy;
                _poweredOn.SetActive(projector.powerStatus == PowerCommand.PowerStatus.On);
                _powerOffButton.interactable = projector.powerStatus == PowerCommand.PowerStatus.On;
                // An Unknown status still allows Power On, so a projector whose state has not been
                // read yet can be switched on.
                _powerOnButton.interactable = projector.powerStatus == PowerCommand.PowerStatus.Off || projector.powerStatus == PowerCommand.PowerStatus.Unknown;
                if (hadChanged != _poweredOn.activeInHierarchy)
                    UIStretchToParent.PropagateToChildren(transform);

                // Busy
                if (!projector.pjLink.ready || !projector.pjLegacy.ready)
                {
                    // The start time is recorded only once per busy period, so the delay is
                    // measured from when busy began.
                    if (busyTime == 0)
                        busyTime = Time.timeSinceLevelLoad;
                }
                else
                    busyTime = 0;

                // The marker appears only after two seconds of continuous busy. For example, busy
                // from 5.0 s shows the marker from just after 7.0 s.
                _busy.gameObject.SetActive(busyTime > 0 && Time.timeSinceLevelLoad - busyTime > 2f);

                // Timespan
                int hours = 0;
                if (projector.multiLampHours != null)
                {
                    // Shows the largest lamp count. Hours of [1200, 800] give "1200 heure(s)", and
                    // an empty list gives 0.
                    foreach (int hour in projector.multiLampHours)
                        hours = Mathf.Max(hours, hour);
                    _hours.text = String.Format("{0} heure(s)", hours);
                }
                else
                    _hours.text = string.Empty;
            }
        }

        public void PowerOn()
        {
            if (projector != null)
                projector.PowerOn();
        }
        public void PowerOff()
        {
            if (projector != null)
                projector.PowerOff();
        }
        public void OpenBrowser()
        {
            // Builds the URL from the IP label text, which Update fills from projector.ip.
            UIWebBrowserInstance.instance.Open("Gestion des projecteurs", String.Format("http://{0}/", _IPAddress.text), false);
        }
    }
}
