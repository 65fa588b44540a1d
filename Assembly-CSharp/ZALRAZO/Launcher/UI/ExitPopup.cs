/*
 * A single-instance confirmation popup that other code drives through static methods. StaticShow
 * stores the caller's callback, moves the popup to the front, shows the projector power-off button
 * only in a cave environment, and displays the popup. OnClickYes runs the stored callback. Awake
 * keeps the first live instance and destroys any later copy, and OnDestroy clears the static
 * reference so a new instance can register.
 */
using ZALRAZO.Core;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.Extensions;
using ZALRAZO.Core.Unity.Validator;
using ZALRAZO.Core.Utils.Network;
using ZALRAZO.Launcher.Cave;
using ZALRAZO.Launcher.Cave.UI;
using ZALRAZO.Odoo;
using ZALRAZO.Unity.XR;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace ZALRAZO.Launcher.UI
{
    public class ExitPopup : PopupBase
    {
        public static ExitPopup instance { get; private set; }

        /// <summary>
        /// Each StaticShow call assigns this with "=", so only the most recent caller's callback
        /// runs when Yes is clicked.
        /// </summary>
        public event EmptyEvent OnValidateEvent;

        [SerializeField]
        [Required]
        private Button _switchOffAllProjectors = default;

        [SerializeField]
        [Required]
        private Cave.PJLink _pjLink = default;

        public static bool isVisible => instance.visible;

        public override void Awake()
        {
            // A duplicate destroys its own GameObject, so base.Awake runs only for the registered
            // instance.
            if (instance.IsDestroyed())
            {
                instance = this;
                base.Awake();
            }
            else
            {
                Destroy(gameObject);
            }
        }

        protected override IEnumerator InternalInit()
        {
            yield return null;
        }

        public override void OnDestroy()
        {
            // Only the registered instance clears the reference, so destroying a duplicate leaves
            // it in place.
            if (instance == this)
            {
                instance = null;
            }

            base.OnDestroy();
        }

        public static void StaticShow(EmptyEvent onValidateEvent)
        {
            instance.OnValidateEvent = onValidateEvent;
            instance.transform.SetAsLastSibling();
            instance._switchOffAllProjectors.gameObject.SetActive(XREnvironment.isCave);
            instance.Show();
        }

        public void OnClickSwitchAllProjectors()
        {
            var projectorsPopup = LauncherRoot.GetPopupFromType<ProjectorsPopup>();
            // If no projectors popup exists, the click does nothing.
            if (!projectorsPopup.IsDestroyed())
            {
                projectorsPopup.projectors.PowerOffAll();
            }
        }

        public static void StaticHide()
        {
            instance.Hide(false);
        }

        public void OnClickYes()
        {
            try
            {
                // Exceptions from the callback are logged here, so they do not escape the button
                // handler.
                OnValidateEvent?.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
