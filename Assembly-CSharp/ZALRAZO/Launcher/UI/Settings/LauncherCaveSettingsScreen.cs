/*
 * Settings popup for the cave display layout. Each layout button saves a MultiFacer type, then
 * shows or hides the cap controls to match what was saved. Clicking either the cap angle or the
 * cap height slider saves a capped layout with both current slider values. The capped variant is
 * chosen from the running MultiFacer's collaborative position.
 */
using ZALRAZO.Core.Unity.Extensions;
using ZALRAZO.Core.Unity.Interfaces;
using ZALRAZO.Core.Utils.Log;
using ZALRAZO.Unity.XR.Cave;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


namespace ZALRAZO.Launcher.UI.Settings
{
    public class LauncherCaveSettingsScreen : PopupBase
    {
        [Header("Tracking")]
        public Slider capAngle;
        public Slider capHeight;

        [SerializeField, Core.Unity.Validator.Required]
        private Button _createBasic;
        [SerializeField, Core.Unity.Validator.Required]
        private Button _createCollaborative;
        [SerializeField, Core.Unity.Validator.Required]
        private Button _createCollaborativeType0;
        [SerializeField, Core.Unity.Validator.Required]
        private Button _createCapCollaborative;
        [SerializeField, Core.Unity.Validator.Required]
        private Button _createCapCollaborativeType0;

        [SerializeField, Core.Unity.Validator.Required]
        private GameObject _capInclinaison;
        [SerializeField, Core.Unity.Validator.Required]
        private GameObject _capLength;

        [SerializeField, Core.Unity.Validator.Required]
        private Button _settingsButton;

        internal override bool isCave
        {
            get { return true; }
        }
        public Button settingsButton { get { return _settingsButton; } }

        override public string asyncInitFamily { get { return "510_LOADING_UI_SETTINGS"; } }

        /// <summary>
        /// Waits one frame before wiring the handlers. One PointerClick entry is shared by both
        /// sliders' EventTriggers, so a click on either slider saves both values through
        /// SaveCapChanges.
        /// </summary>
        protected override IEnumerator InternalInit()
        {
            yield return null;

            _createBasic.onClick.AddListener(() => { CreateBasic(); UpdateCapSliderVisibility(); });
            _createCollaborative.onClick.AddListener(() => { CreateCollaborative(); UpdateCapSliderVisibility(); });
            _createCollaborativeType0.onClick.AddListener(() => { CreateCollaborativeType0(); UpdateCapSliderVisibility(); });
            _createCapCollaborative.onClick.AddListener(() => { CreateCapCollaborative(); UpdateCapSliderVisibility(); });
            _createCapCollaborativeType0.onClick.AddListener(() => { CreateCapCollaborativeType0(); UpdateCapSliderVisibility(); });

            EventTrigger.Entry endDrag = new EventTrigger.Entry()
            {
                eventID = EventTriggerType.PointerClick
            };

            endDrag.callback.AddListener((eventData) => { SaveCapChanges(); });

            EventTrigger et = capAngle.gameObject.GetComponentOrAdd<EventTrigger>();
            if (et)
            {
                et.triggers.Add(endDrag);
            }

            et = capHeight.gameObject.GetComponentOrAdd<EventTrigger>();
            if (et)
            {
                et.triggers.Add(endDrag);
            }
        }

        /// <summary>
        /// Does nothing when no MultiFacer instance exists. A collaborative position of 0 saves
        /// CappedCollaborative, and any other value saves CappedCollaborativeType0, each with the
        /// sliders' current angle and height.
        /// </summary>
        void SaveCapChanges()
        {
            if (MultiFacer.instance != null)
            {
                if (MultiFacer.instance.activeSettings.collaborativePosition == 0)
                {
                    CreateCapCollaborative();
                }
                else
                {
                    CreateCapCollaborativeType0();
                }
            }
        }

        /// <summary>
        /// The cap controls show only when the saved type is one of the two capped layouts, or a
        /// Multiple layout with exactly six displays. If LoadType fails they are hidden. For
        /// example, Multiple with displayCount 4 hides them.
        /// </summary>
        void UpdateCapSliderVisibility()
        {
            bool active = false;

            if (MultiFacer.LoadType(out MultiFacerType type, out MultiFacer.CaveSettings args))
            {
                if (type == MultiFacerType.CappedCollaborative || type == MultiFacerType.CappedCollaborativeType0)
                {
                    active = true;
                }
                else if (type == MultiFacerType.Multiple)
                {
                    active = args.displayCount == 6;
                }
            }

            _capInclinaison.SetActive(active);
            _capLength.SetActive(active);
        }

        /// <summary>
        /// The three uncapped layouts save only their type, with no CaveSettings argument.
        /// </summary>
        void CreateBasic()
        {
            MultiFacer.SaveType(MultiFacerType.Basic);
        }

        void CreateCollaborative()
        {
            MultiFacer.SaveType(MultiFacerType.Collaborative);
        }

        void CreateCollaborativeType0()
        {
            MultiFacer.SaveType(MultiFacerType.CollaborativeType0);
        }

        /// <summary>
        /// Only capAngle and capHeight are set; every other field is saved as the new CaveSettings
        /// holds it.
        /// </summary>
        void CreateCapCollaborative()
        {
            MultiFacer.CaveSettings settings = new MultiFacer.CaveSettings()
            {
                capAngle = capAngle.value,
                capHeight = capHeight.value,
            };
            MultiFacer.SaveType(MultiFacerType.CappedCollaborative, settings);
        }

        void CreateCapCollaborativeType0()
        {
            MultiFacer.CaveSettings settings = new MultiFacer.CaveSettings()
            {
                capAngle = capAngle.value,
                capHeight = capHeight.value,
            };
            MultiFacer.SaveType(MultiFacerType.CappedCollaborativeType0, settings);
        }
    }
}
