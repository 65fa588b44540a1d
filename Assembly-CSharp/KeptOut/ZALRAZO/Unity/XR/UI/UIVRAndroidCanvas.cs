/*
 * Replayable VR canvas component that creates a controller ring menu from a prefab during its
 * asynchronous initialisation and initialises it before running the base initialisation. After
 * that, each replay update toggles the menu between hidden and shown whenever the active user's
 * left input lists ButtonID.N among its pressed-down buttons.
 */
using System.Collections;

using ZALRAZO.Unity.Validator;

using UnityEngine;

using ReplayManager = ZALRAZO.Unity.XR.ReplayManager;

namespace ZALRAZO.Unity.XR.UI
{
    public class UIVRAndroidCanvas : ReplayableBase
    {
        [SerializeField, Required] private GameObject _controllerRingMenuPrefab;
        private ControllerRingMenu _controllerRingMenu;
        /*  geometries are required to be instantiated during "Ordered" phase    */
        public override ReplayManager.OrderingLevel orderingLevel => ReplayManager.OrderingLevel.Ordered;
        public override string asyncInitFamily => "003_XR_UI";
        public override IEnumerator AsyncInit()
        {
            yield return null;
            _controllerRingMenu = Instantiate(_controllerRingMenuPrefab).GetComponentInChildren<ControllerRingMenu>();
            _controllerRingMenu.Init();
            yield return base.AsyncInit();
        }
        public override void GenerateReplayId()
        {
            ApplyNewReplayId("_01_user-vr-canvas");
        }
        public override void ReplayUpdate()
        {
            // The ring menu is assigned only inside AsyncInit, so this check keeps the update from
            // using it before then.
            if (asyncInitDone)
            {
                if (NotifyManager.instance.activeUser.input.left.buttonDown.Contains(ButtonID.N))
                {
                    _controllerRingMenu.SwitchHideShow();
                }
            }
        }
    }
}
