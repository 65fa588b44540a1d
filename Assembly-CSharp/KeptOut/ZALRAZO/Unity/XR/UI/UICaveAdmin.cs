/*
 * Admin panel for choosing and tuning the cave display layout, shown only when the active user is
 * a CaveUser. Start either initialises at once or waits for an "active_user_change" message from
 * NotifyManager; for any other user type the panel removes itself from instances and deactivates.
 * Init wires each layout button to save its MultiFacer type and then refresh the cap controls, and
 * makes releasing either cap slider save the layout. OnLoadSettings fills the sliders from the
 * live MultiFacer settings under the loading flag. The cap controls are visible only for the two
 * cap layouts, or for a custom layout with six displays.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using ZALRAZO.Unity.XR.Stereo;

namespace ZALRAZO.Unity.XR.UI
{
    public class UICaveAdmin : UISettings
    {
        [Header("Tracking")]
        public UnityEngine.UI.Slider capAngle;
        public UnityEngine.UI.Slider capHeight;


        public UnityEngine.UI.Button createBasic;
        public UnityEngine.UI.Button createCollaborative;
        public UnityEngine.UI.Button createCollaborativeType0;
        public UnityEngine.UI.Button createCapCollaborative;
        public UnityEngine.UI.Button createCapCollaborativeType0;
        public UnityEngine.UI.Button createCustom;

        [SerializeField, Validator.Required] private GameObject _capInclinaison;
        [SerializeField, Validator.Required] private GameObject _capLength;

        /// <summary>
        /// Guards Init so button listeners and event trigger entries are added only once, whichever
        /// of Start, OnMessage or OnLoadSettings reaches it first.
        /// </summary>
        private bool _initDone = false;
        void Init()
        {
            _initDone = true;

            UpdateCapSliderVisibility();

            // Each button saves its layout first and then refreshes the cap controls, so their
            // visibility follows the type just saved.
            createBasic.onClick.AddListener(delegate { CreateBasic(); UpdateCapSliderVisibility(); });
            createCollaborative.onClick.AddListener(delegate { CreateCollaborative(); UpdateCapSliderVisibility(); });
            createCollaborativeType0.onClick.AddListener(delegate { CreateCollaborativeType0(); UpdateCapSliderVisibility(); });
            createCapCollaborative.onClick.AddListener(delegate { CreateCapCollaborative(); UpdateCapSliderVisibility(); });
            createCapCollaborativeType0.onClick.AddListener(delegate { CreateCapCollaborativeType0(); UpdateCapSliderVisibility(); });
            createCustom.onClick.AddListener(delegate { CreateCustom(); UpdateCapSliderVisibility(); });

            // Saving runs on PointerUp rather than from the slider's onValueChanged, so dragging
            // does not rewrite the layout on every step; one save happens when the pointer is
            // released.
            EventTrigger.Entry eventTriggerEntry_CapAngle = new EventTrigger.Entry();
            eventTriggerEntry_CapAngle.eventID = EventTriggerType.PointerUp;
            eventTriggerEntry_CapAngle.callback.AddListener((eventData) => { SaveCapChanges(); });
            EventTrigger eventTrigger_CapAngle = capAngle.gameObject.GetComponentOrAdd<EventTrigger>();
            if (eventTrigger_CapAngle)
                eventTrigger_CapAngle.triggers.Add(eventTriggerEntry_CapAngle);

            // The capHeight slider gets the same entry, so releasing either slider saves both
            // slider values together.
            EventTrigger eventTrigger_CapHeight = capHeight.gameObject.GetComponentOrAdd<EventTrigger>();
            if (eventTrigger_CapHeight)
                eventTrigger_CapHeight.triggers.Add(eventTriggerEntry_CapAngle);

        }
        private void Start()
        {
            // With no NotifyManager instance nothing is wired here; Init can still run later
            // through OnLoadSettings.
            if (NotifyManager.isInstantiated)
            {
                // No user yet, so the decision waits for the manager's active_user_change message.
                if (!NotifyManager.isActiveUserAssigned)
                    NotifyManager.instance.OnMessage += OnMessage;
                else
                {
                    if (NotifyManager.instance.activeUser is CaveUser)
                    {
                        if (!_initDone)
                            Init();
                    }
                    else if (NotifyManager.isActiveUserAssigned)
                    {
                        // Any other user type takes this panel out of the inherited instances
                        // collection and hides it.
                        instances?.Remove(this);
                        gameObject.SetActive(false);
                    }
                }
            }
        }
        void OnMessage(UnityEngine.MonoBehaviour sender, string message, params object[] parameters)
        {
            if (message == "active_user_change")
            {
                // Only the manager's own announcement counts; the same message from any other
                // sender is ignored.
                if (sender is NotifyManager)
                {
                    if (NotifyManager.instance.activeUser is CaveUser)
                    {
                        if (!_initDone)
                            Init();
                    }
                    else
                    {
                        instances.Remove(this);
                        gameObject.SetActive(false);
                    }
                }
            }
        }

        /// <summary>
        /// Saving the slider values means rewriting the whole cap layout, with the variant picked
        /// by collaborativePosition: 0 selects CaveCapCollaborative, and any other value selects
        /// CaveCapCollaborativeType0. A custom layout keeps its type and saves its loaded settings
        /// with the slider values.
        /// </summary>
        void SaveCapChanges()
        {
            if (MultiFacer.instance != null)
            {
                if (MultiFacer.LoadType(out MultiFacer.Type caveType, out MultiFacer.CaveSettings caveSettings)
                    && caveType == MultiFacer.Type.CaveCustom && caveSettings != null)
                {
                    caveSettings.capAngle = capAngle.value;
                    caveSettings.capHeight = capHeight.value;
                    MultiFacer.SaveType(MultiFacer.Type.CaveCustom, caveSettings);
                }
                else if (MultiFacer.instance.activeSettings.collaborativePosition == 0)
                    CreateCapCollaborative();
                else CreateCapCollaborativeType0();
            }
        }

        /// <summary>
        /// The cap controls stay hidden when no type can be loaded. Example: a CaveCustom layout
        /// with displayCount 6 shows them, one with displayCount 4 hides them, and CaveBasic always
        /// hides them.
        /// </summary>
        void UpdateCapSliderVisibility()
        {
            bool capVisibility = false;

            if (MultiFacer.LoadType(out MultiFacer.Type caveType, out MultiFacer.CaveSettings caveSettings))
            {
                if (caveType == MultiFacer.Type.CaveCapCollaborative || caveType == MultiFacer.Type.CaveCapCollaborativeType0)
                    capVisibility = true;
                else if (caveType == MultiFacer.Type.CaveCustom)
                    capVisibility = caveSettings.displayCount == 6;
            }

            _capInclinaison.SetActive(capVisibility);
            _capLength.SetActive(capVisibility);
        }

        public override bool OnLoadSettings(object sender)
        {
            // Init runs even when the sender is not a CaveUser, so the listeners exist before any
            // later load.
            if (!_initDone)
                Init();

            bool handled = false;

            if (sender is CaveUser)
            {
                handled = true;

                // loading stays true while the sliders are filled, marking the values as coming
                // from the saved settings rather than from the user.
                loading = true;

                gameObject.SetActive(true);
                if (MultiFacer.instance != null)
                {
                    capAngle.SetValue(MultiFacer.instance.caveSettings.capAngle);
                    capHeight.SetValue(MultiFacer.instance.caveSettings.capHeight);
                }

                loading = false;
            }
            return handled;
        }
        public void CreateBasic()
        {
            MultiFacer.SaveType(MultiFacer.Type.CaveBasic);
        }
        public void CreateCollaborative()
        {
            MultiFacer.SaveType(MultiFacer.Type.CaveCollaborative);
        }
        public void CreateCollaborativeType0()
        {
            MultiFacer.SaveType(MultiFacer.Type.CaveCollaborativeType0);
        }
        /// <summary>
        /// Builds fresh settings carrying only the two slider values; this is also the save path
        /// SaveCapChanges takes for a non-custom layout when collaborativePosition is 0.
        /// </summary>
        public void CreateCapCollaborative()
        {
            MultiFacer.CaveSettings caveSettings = new MultiFacer.CaveSettings();
            caveSettings.capAngle = capAngle.value;
            caveSettings.capHeight = capHeight.value;
            MultiFacer.SaveType(MultiFacer.Type.CaveCapCollaborative, caveSettings);
        }
        public void CreateCapCollaborativeType0()
        {
            MultiFacer.CaveSettings caveSettings = new MultiFacer.CaveSettings();
            caveSettings.capAngle = capAngle.value;
            caveSettings.capHeight = capHeight.value;
            MultiFacer.SaveType(MultiFacer.Type.CaveCapCollaborativeType0, caveSettings);
        }
        /// <summary>
        /// Saves the custom type with a null settings object, so unlike the cap variants no slider
        /// value is passed along.
        /// </summary>
        public void CreateCustom()
        {
            MultiFacer.CaveSettings caveSettings = null;
            MultiFacer.SaveType(MultiFacer.Type.CaveCustom, caveSettings);
        }

        /// <summary>
        /// There is nothing to reset on this panel, so the override is empty.
        /// </summary>
        public override void OnClickReset()
        {
        }
    }
}
