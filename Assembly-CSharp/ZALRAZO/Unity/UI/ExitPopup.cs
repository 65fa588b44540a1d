using System;
using System.Collections;
using ZALRAZO.Unity;
using ZALRAZO.Unity.EventSystems;
using ZALRAZO.Core.Unity.Validator;
using ZALRAZO.Unity.XR;
using UnityEngine;
using UnityEngine.SceneManagement;
using ZALRAZO.Core.Unity.AsyncInit;
using ZALRAZO.Core;

//========================================================
namespace ZALRAZO.Unity.UI
//==================
{
    /////////////////////////////////////////////////////////////////////////
    /// <summary>Exit Popup</summary>
    public class ExitPopup: UIBase, IAsyncInitable
    ////////////////////////////
    {
        #region Enums

        /// <summary> Popup Type </summary>
        public enum PopupType
        {
            /// <summary> Exit </summary>
            Exit,
            /// <summary> Restart </summary>
            Restart
        }
        #endregion

        #region Fields
        /// <summary> OnRequestFinishActivityEvent event </summary>
        public EmptyEvent OnRequestFinishActivityEvent;

        /// <summary> label transform </summary>
        [SerializeField]
        [Required]
        private Transform _labelTransform;

        /// <summary> label ITextMeshProUGUI_Wrapper wrapper </summary>
        private ITextMeshProUGUI_Wrapper _label;

        /// <summary> UIWindow component </summary>
        private UIWindow _uiWindow;

        /// <summary> is an activiy ending pending </summary>
        private bool _activityEndPending;

        /// <summary> decides if the Popup is triggered from User view (used on both XR & Classic User view modes) </summary>
        private bool _showFromClassicUserView;
        
        /// <summary> last frame count </summary>
        private int _lastShowFrame;
        #endregion Fields

        #region Properties
        /// <summary> ExitPopup instance </summary>
        public static ExitPopup instance { get; private set; }

        /// <summary> Popup type </summary>
        public PopupType popupType { get; set; }
        #endregion Properties

        #region IAsyncInitable
        /// <summary> Family of AsyncInit </summary>
        public string asyncInitFamily
        {
            // Shares the "003_XR_UI" init family with the other UI pieces, so they initialize in
            // the same group.
            get { return "003_XR_UI"; }
        }

        /// <summary> "true" if the AsyncInit is done otherwise "false" </summary>
        public bool asyncInitDone { get; private set; }
        #endregion IAsyncInitable

        #region Unity Methods
        /// <summary> Initialize singleton </summary>
        public void Awake()
        {
            instance = this;
            // The popup registers with priority 1. Its references stay null until AsyncInit has
            // run, so Show or a click before then throws.
            AsyncInitializerManager.Register(this, 1);
        }

        /// <summary> AsyncInit - IAsyncInitable implementation </summary>
        /// <returns></returns>
        public IEnumerator AsyncInit()
        {
            // Waits one frame so that NotifyManager and the UIWindow are ready before the popup
            // subscribes and reads its components.
            yield return null;
            // Event subscribing
            NotifyManager.instance.OnMessage += OnMessage;

            _label = _labelTransform.GetComponent<ITextMeshProUGUI_Wrapper>();
            _uiWindow = GetComponent<UIWindow>();
            asyncInitDone = true;
            yield return null;
        }

        /// <summary> OnMessage event handler </summary>
        /// <param name="sender"></param>
        /// <param name="message"></param>
        /// <param name="parameters"></param>
        private void OnMessage(MonoBehaviour sender, string message, params object[] parameters)
        {
            // Quits or restarts only once the external finish handler has been run by a Yes click.
            if (message == "activity_finished" && _activityEndPending)
            {
                // If the clicked user has chosen exit
                if (popupType == PopupType.Exit)
                {
                    NotifyManager.instance.Quit();
                }
                else
                {
                    NotifyManager.instance.Restart();
                }
            }
        }

        /// <summary> De-initialize singleton </summary>
        public void OnDestroy()
        {
            // Avoids creating NotifyManager while the scene is being torn down just to
            // unsubscribe.
            if (NotifyManager.isInstantiated)
            {
                NotifyManager.instance.OnMessage -= OnMessage;
            }
            instance = null;
            AsyncInitializerManager.Unregister(this);
        }
        #endregion Unity Methods

        #region Click Events
        /// <summary> Triggered when the user clicks on 'Yes' button </summary>
        public void OnClickYes()
        {
            // Hides the window first so it is already closed when quit, restart or the external
            // handler runs.
            _uiWindow.Hide(true);

            // Firstly, try to trigger event in order to execute custom action(s) before finishing activity
            if (!_activityEndPending && OnRequestFinishActivityEvent != null)
            {
                // Event catching
                try
                {
                    // Custom method that end the activity externally (not within Core)
                    OnRequestFinishActivityEvent();

                    // Notify awating activity termination
                    _activityEndPending = true;
                }
                catch (Exception exc)
                {
                    // If the external handler throws, the activity never reports
                    // "activity_finished", so the chosen action runs here instead.
                    Debug.LogException(exc);

                    // If the event catching fails, directly quits the app (considering the lack of finish activity method call)
                    if (popupType == PopupType.Exit)
                    {
                        NotifyManager.instance.Quit();
                    }
                    else
                    {
                        NotifyManager.instance.Restart();
                    }
                }
            }
            else
            {
                // Immediately quits the app
                if (popupType == PopupType.Exit)
                {
                    NotifyManager.instance.Quit();
                }
                else
                {
                    NotifyManager.instance.Restart();
                }
            }
        }

        /// <summary> Triggered when the user clicks on 'No' button </summary>
        public void OnClickNo()
        {
            // If the Popup is activated through a user-view toggle while in collaborative view, user-view must be restore in its previous state
            if(_showFromClassicUserView)
            {
                // Reverses the collaborative view that Show turned on, so a Classic user returns
                // to the view it had before.
                _showFromClassicUserView = false;

                var user = NotifyManager.instance.collaborativeUser as CollaborativeUser;
                if (user != null && user.active == true)
                {
                    // NotifyManager.instance.activeUser.collaborativeView = false; the current IUser has no collaborativeView (README)
                    user.active = false;
                }
            }

            // Hides the window
            _uiWindow.Hide(true);
        }
        #endregion Click Events

        #region View
        /// <summary> Activate the Popup window </summary>
        /// <param name="popupType"></param>
        public void Show(PopupType popupType = PopupType.Exit)
        {
            this.popupType = popupType;

            // Update label
            if(_lastShowFrame != Time.frameCount)
            {
                switch (popupType)
                {
                    default:
                    case PopupType.Exit:
                        _label.text = "Voulez-vous quitter l'application ?";
                        break;
                    case PopupType.Restart:
                        _label.text = "Voulez-vous redémarrer l'application ?";
                        break;
                }
                _lastShowFrame = Time.frameCount;

                // Fire the window
                if (!_uiWindow.visible)
                {
                    // Allow collaboration (only for classic user-view)
                    if(NotifyManager.instance.activeUser is ClassicUser)
                    {
                        var user = NotifyManager.instance.collaborativeUser as CollaborativeUser;
                        if (user != null && user.active == false)
                        {
                            // NotifyManager.instance.activeUser.collaborativeView = true; the current IUser has no collaborativeView (README)
                            user.active = true;

                            _showFromClassicUserView = true;
                        }
                    }
                    _uiWindow.Show(true);
                }
                else
                {
                    // Closing action
                    OnClickNo();
                }
            }
        }
        #endregion View
    }
}
