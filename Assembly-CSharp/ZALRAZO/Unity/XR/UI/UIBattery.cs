using UnityEngine;
using UnityEngine.UI;
using ZALRAZO.Core;

namespace ZALRAZO.Unity.XR.UI
{
    /// <summary>
    /// One pad's battery widget: its level, charge flags, address and hand assignment toggles.
    /// </summary>
    public class UIBattery : MonoBehaviour
    {
        public enum State
        {
            NoBattery,
            EmptyBattery,
            LowBattery,
            HalfBattery,
            ChargedBattery,
            FullBattery
        }

        public Toggle assignNone;
        public Toggle assignLeft;
        public Toggle assignRight;
        public ToggleGroup assignGroup;
        public Text controllerAddress;

        public event BoolEvent OnConnected;

        public State state { get; set; }
        public bool charging { get; set; }
        public bool dying { get; set; }

        private bool _connected;
        /// <summary>
        /// OnConnected fires only when the value changes.
        /// </summary>
        public bool connected
        {
            get => _connected;
            set
            {
                if (_connected == value)
                    return;
                _connected = value;
                OnConnected?.Invoke(value);
            }
        }
    }
}
