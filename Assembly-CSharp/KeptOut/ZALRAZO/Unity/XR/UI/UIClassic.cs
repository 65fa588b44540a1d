/*
 * Settings panel for a ClassicUser's navigation: an input mapping dropdown, translation or flying
 * toggles and two speed sliders. Init, run once from Start, OnMessage or OnLoadSettings, links the
 * lock callbacks and wires each control to write into the user's ClassicNavigation or input
 * mapping. Until OnLoadSettings stores a ClassicUser, every handler does nothing because user is
 * null. During a load the loading flag keeps values pushed into the controls from being written
 * back, and the OSC entry of the dropdown is honoured only while _passLockable.lockState is false.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using ZALRAZO.XR;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.Stereo;
using ZALRAZO.License;

namespace ZALRAZO.Unity.XR.UI
{
    public class UIClassic : UISettings
    {
        [Header("Navigation")]
        [Validator.Required] public Toggle translationNavigationToggle;
        [Validator.Required] public Toggle flyingNavigationToggle;
        [Validator.Required] public Slider translateSpeedSlider;
        [Validator.Required] public Slider rotateSpeedSlider;
        [SerializeField, Validator.Required] private Transform _navigationTypeTransform;

        private ITextMeshProDropdown_Wrapper _navigationType;
        private IPassLockable _passLockable;

        private ClassicUser user;

        private bool _initDone = false;

        /// <summary>
        /// Null unless the stored user's active navigation is a ClassicNavigation, so every handler
        /// below is inert for other navigation types.
        /// </summary>
        private ClassicNavigation navigation
        {
            get
            {
                if (user != null && user.activeNavigation != null && user.activeNavigation is ClassicNavigation)
                    return user.activeNavigation as ClassicNavigation;
                return null;
            }
        }

        void Init()
        {
            _initDone = true;

            _passLockable = GetComponent<IPassLockable>();
            // The lock callbacks are linked only when the component is not reported destroyed.
            if (!((IGameObject)_passLockable).IsDestroyed())
            {
                _passLockable.Link(OnLockLicense, OnUnlockLicense);
            }

            _navigationType = _navigationTypeTransform.GetComponent<ITextMeshProDropdown_Wrapper>();

            _navigationType.onValueChanged.AddListener(delegate (int value)
            {
                if (!loading && user != null && navigation != null)
                {
                    // Dropdown indices map 0 to OculusTouch, 1 to Vive, 2 to KeyboardMouse and 3
                    // to Osc; any other index leaves the mapping as it was.
                    switch (value)
                    {
                        case 0:
                            user.input.mapping = Mapping.OculusTouch; break;
                        case 1:
                            user.input.mapping = Mapping.Vive; break;
                        case 2:
                            user.input.mapping = Mapping.KeyboardMouse; break;
                        case 3:
                            {
                                // While locked, picking OSC falls back to OculusTouch and moves
                                // the dropdown back to 0 without notifying, so this listener is
                                // not re-entered.
                                if (_passLockable.lockState)
                                {
                                    user.input.mapping = Mapping.OculusTouch;
                                    _navigationType.SetValueWithoutNotify(0);
                                }
                                else
                                {
                                    user.input.mapping = Mapping.Osc;
                                }
                                break;
                            }
                    }
                    // OSC mode hides the whole row holding the rotate speed slider; the parent is
                    // then re-stretched so the layout follows the changed row.
                    rotateSpeedSlider.transform.parent.gameObject.SetActive(user.input.mapping != Mapping.Osc);
                    UIStretchToParent.PropagateToChildren(transform.parent);
                }
            });

            translationNavigationToggle.onValueChanged.AddListener(delegate (bool value)
            {
                // Only the toggle being switched on writes a navigation type; switching one off
                // changes nothing by itself.
                if (!loading && user != null && navigation != null && value)
                {
                    navigation.navigationType = Navigation.Type.TranslationNavigation;
                }
            });
            flyingNavigationToggle.onValueChanged.AddListener(delegate (bool value)
            {
                if (!loading && user != null && navigation != null && value)
                {
                    navigation.navigationType = Navigation.Type.FlyingNavigation;
                }
            });


            // Slider values are written straight into the navigation's speed fields, with no
            // clamping here.
            translateSpeedSlider.onValueChanged.AddListener(delegate (float value)
            {
                if (!loading && user != null && navigation != null)
                {
                    navigation._translateSpeed = value;
                }
            });
            rotateSpeedSlider.onValueChanged.AddListener(delegate (float value)
            {
                if (!loading && user != null && navigation != null)
                {
                    navigation._rotateSpeed = value;
                }
            });

        }
        private void Start()
        {

            // Without an assigned user, the panel waits for the manager's active_user_change
            // message; with one, it initialises only for a ClassicUser.
            if (!NotifyManager.isActiveUserAssigned)
            {
                NotifyManager.instance.OnMessage += OnMessage;
            }
            else
            {
                if (NotifyManager.instance.activeUser is ClassicUser && !_initDone)
                    Init();
            }
        }

        void OnMessage(UnityEngine.MonoBehaviour sender, string message, params object[] parameters)
        {
            if (message == "active_user_change")
            {
                // Only the manager's announcement counts. A non-classic user, once assigned, takes
                // this panel out of instances and hides it.
                if (sender is NotifyManager)
                {
                    if (NotifyManager.instance.activeUser is ClassicUser)
                    {
                        if (!_initDone)
                            Init();
                    }
                    else if (NotifyManager.isActiveUserAssigned)
                    {
                        instances?.Remove(this);
                        gameObject.SetActive(false);
                    }
                }
            }
        }

        /// <summary>
        /// Empty hook passed to the lock component's Link in Init; a subclass can override it.
        /// </summary>
        protected virtual void OnUnlockLicense()
        {

        }

        protected virtual void OnLockLicense()
        {

        }

        public override bool OnLoadSettings(object sender)
        {
            if (!_initDone)
                Init();
            
            bool handled = false;
            if (sender is ClassicUser)
            {
                handled = true;

                loading = true;
                // Storing the user here is what enables the control handlers wired in Init.
                user = sender as ClassicUser;

                gameObject.SetActive(true);
                if (navigation)
                {
                    translateSpeedSlider.SetValue(navigation._translateSpeed);
                    rotateSpeedSlider.SetValue(navigation._rotateSpeed);

                    // Any navigation type other than these two leaves both toggles as they were.
                    switch (navigation.navigationType)
                    {
                        case Navigation.Type.TranslationNavigation:
                            translationNavigationToggle.isOn = true;
                            flyingNavigationToggle.isOn = false;
                            break;
                        case Navigation.Type.FlyingNavigation:
                            flyingNavigationToggle.isOn = true;
                            translationNavigationToggle.isOn = false;
                            break;
                    }

                    // The dropdown is set without notifying, so the mapping is shown but not
                    // rewritten. Example: an Osc mapping while locked shows index 0, yet
                    // user.input.mapping stays Osc.
                    switch (user.input.mapping)
                    {
                        case Mapping.OculusTouch :
                            _navigationType.SetValueWithoutNotify(0); break;
                        case Mapping.Vive:
                            _navigationType.SetValueWithoutNotify(1); break;
                        case Mapping.KeyboardMouse:
                            _navigationType.SetValueWithoutNotify(2); break;
                        case Mapping.Osc:
                            {
                                if (_passLockable.lockState)
                                {
                                    _navigationType.SetValueWithoutNotify(0);
                                    
                                }
                                else
                                {
                                    _navigationType.SetValueWithoutNotify(3);
                                }
                                break;
                            }
                    }
                }

               loading = false;
            }
            return handled;
        }

        public override void OnClickReset()
        {
            if (user == null || navigation == null)
                return;

            // Reset restores OculusTouch, rotate speed 30, translate speed 2 and FPS navigation.
            // With the mapping just set to OculusTouch, the row check below shows the rotate speed
            // slider.
            _navigationType.value = 0;
            user.input.mapping = Mapping.OculusTouch;

            rotateSpeedSlider.SetValue(30);
            translateSpeedSlider.SetValue(2f);
            navigation.navigationType = Navigation.Type.FPSNavigation;

            rotateSpeedSlider.transform.parent.gameObject.SetActive(user.input.mapping != Mapping.Osc);
            UIStretchToParent.PropagateToChildren(transform.parent);
        }
    }
}
