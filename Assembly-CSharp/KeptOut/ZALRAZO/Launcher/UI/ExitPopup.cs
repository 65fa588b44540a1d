/*
 * Asks the user to confirm exiting. The instance that last ran Awake is kept in a static field, so
 * the static Show, Hide and isVisible all act on it and need Awake to have run first. Show stores
 * the callback, puts the popup in front, shows the projector power-off button only in a cave
 * environment, then starts the base finalize coroutine. Yes runs the stored callback.
 */
using System.Collections;
using ZALRAZO.Launcher.Cave;
using ZALRAZO.Unity;
using ZALRAZO.Unity.Validator;
using ZALRAZO.Unity.XR;
using UnityEngine;
using UnityEngine.UI;

namespace ZALRAZO.Launcher.UI
{
    public class ExitPopup : PopupBase
    {
        private static ExitPopup instance;

        private EmptyEvent _onValidateEvent;

        [SerializeField] [Required] private Button _switchOffAllProjectors;

        [SerializeField]
        [Required]
        private PJLink _pjLink;

        public static bool isVisible => instance.visible;

        override public void Awake()
        {
            instance = this;
            base.Awake();
        }

        public override string asyncInitFamily => "501_LOADING_UI_APPS";

        protected override IEnumerator InternalInit()
        {
            yield return null;
        }

        public static void Show(EmptyEvent onValidateEvent)
        {
            instance._onValidateEvent = onValidateEvent;
            // Being the last sibling draws it above the other UI under the same parent.
            instance.transform.SetAsLastSibling();
            instance._switchOffAllProjectors.gameObject.SetActive(XREnvironment.isCave);
            instance.StartCoroutine(instance.FinalizeShowCoroutine());
        }

        public void OnClickSwitchAllProjectors()
        {
            _pjLink.PowerOffAll();
        }

        public static void Hide()
        {
            instance.Hide(true);
        }

        public void OnClickYes()
        {
            try
            {
                // With no callback stored, Yes does nothing, and a thrown exception is only
                // logged.
                _onValidateEvent?.Invoke();
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
