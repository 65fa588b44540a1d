using System.Collections;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.UI;
using ZALRAZO.Core.Unity.Validator;
using ZALRAZO.Unity.UI;
using ZALRAZO.Unity.XR.UI;
using ZALRAZO.Unity.XR.Tutorial;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// Main menu window. It shows the clock, the date and the active user's name and class, and
    /// wires every menu button.
    /// </summary>
    public class UIClassicMainMenu : UIWindow
    {
        [SerializeField]
        [Required]
        [Interface(typeof(ITextMeshProUGUI_Wrapper))]
        private Object _hour;

        [SerializeField]
        [Required]
        [Interface(typeof(ITextMeshProUGUI_Wrapper))]
        private Object _day;

        [SerializeField]
        [Required]
        [Interface(typeof(ITextMeshProUGUI_Wrapper))]
        private Object _userName;

        [SerializeField]
        [Required]
        [Interface(typeof(ITextMeshProUGUI_Wrapper))]
        private Object _userClass;

        [SerializeField]
        [Required]
        private UIAdvancedButton _users;

        [SerializeField]
        [Required]
        private UIAdvancedButton _resume;

        [SerializeField]
        [Required]
        private UIAdvancedButton _settings;

        [SerializeField]
        [Required]
        private UIAdvancedButton _reboot;

        [SerializeField]
        [Required]
        private UIAdvancedButton _quit;

        [SerializeField]
        [Required]
        private UIAdvancedButton _saveScene;

        [SerializeField]
        [Required]
        private UIAdvancedButton _loadScene;

        [SerializeField]
        [Required]
        private UIAdvancedButton _activities;

        [SerializeField]
        [Required]
        private UIAdvancedButton _endActivity;

        [SerializeField]
        [Required]
        private UISettingsPanel _uiSettings;

        [SerializeField]
        [Required]
        private UIUsersPanel _uiUsers;

        public UIAdvancedButton users
        {
            get { return _users; }
        }
        public UIAdvancedButton endActivity
        {
            get { return _endActivity; }
        }

        public UIUsersPanel uiUsers
        {
            get { return _uiUsers; }
        }
        public UIWindow uiSettings
        {
            get { return _uiSettings; }
        }

        public UIWindow uiActivities { get; set; }

        /// <summary>
        /// The user labels are filled once here and again whenever UIUser reports a manifest
        /// change. Save and load scene get handlers but are left non-interactable.
        /// </summary>
        public override IEnumerator AsyncInit()
        {
            UpdateUserData();
            UIUser.instance.OnUserManifestChanged += UpdateUserData;
            _users.OnClick += OnClickUsers;
            _resume.OnClick += OnClickResume;
            _settings.OnClick += OnClickSettings;
            _reboot.OnClick += OnClickReboot;
            _quit.OnClick += OnClickQuit;
            _saveScene.OnClick += OnClickSaveScene;
            _loadScene.OnClick += OnClickLoadScene;

            _activities.OnClick += OnClickActivities;
            _endActivity.OnClick += OnClickEndActivity;

            _loadScene.interactable = false;
            _saveScene.interactable = false;

            yield return base.AsyncInit();
        }

        /// <summary>
        /// The clock and date refresh on every update, but only while the menu is visible.
        /// </summary>
        public override void DoUpdate()
        {
            base.DoUpdate();

            if (visible)
            {
                UpdateDateTimeData();
            }
        }

        /// <summary>
        /// Hides every sibling UIWindow under the same parent except this menu, so opening or
        /// closing the menu closes the other windows. The match is on exact type, so subclasses of
        /// MessageBox or UIWelcome are still hidden.
        /// </summary>
        private void HideOtherWindows()
        {
            System.Type GetWelcomeTutorial = typeof(UIWelcome);
            System.Type GetMessageBox = typeof(MessageBox);

            for (int i = 0; i < transform.parent.childCount; i++)
            {
                if (transform.parent.GetChild(i).TryGetComponent(out UIWindow window) && window != this)
                {
                    System.Type type = window.GetType();
                    if (type != null && type != GetMessageBox && type != GetWelcomeTutorial)
                    {
                        window.Hide(false);
                    }
                }
            }
        }
        public override void Show(bool rebuildLayout = true)
        {
            base.Show(rebuildLayout);
            // uiActivities is assigned from outside. When it reports destroyed, both the
            // activities and end activity buttons are disabled, and end activity is not re-enabled
            // in the other branch.
            if (!uiActivities.IsDestroyed())
            {
                _activities.interactable = true;
            }
            else
            {
                _activities.interactable = false;
                endActivity.interactable = false;
            }
            HideOtherWindows();
        }
        public override void Hide(bool result = false)
        {
            base.Hide(result);
            // Siblings are hidden only after AsyncInit has completed. A Hide during setup leaves
            // them alone.
            if (asyncInitDone)
            {
                HideOtherWindows();
            }
        }

        private void UpdateUserData()
        {
            // The first name and last name go on two lines of the same label.
            UserManifest.Data userManifestData = NotifyManager.instance.activeUser.manifestData;
            (_userName as ITextMeshProUGUI_Wrapper).text =
                $"{userManifestData.firstname}\n{userManifestData.lastname}";
           
            
            ClassManifest.Data userClassManifestData = NotifyManager.instance.activeUser.classManifestData;
            (_userClass as ITextMeshProUGUI_Wrapper).text = userClassManifestData.formattedClass;
        }

        private void UpdateDateTimeData()
        {
            // French culture with a 24-hour clock, for example "14:05". The day label uses an
            // abbreviated day name, a two-digit day and an abbreviated month.
            System.DateTime time = System.DateTime.Now;
            (_hour as ITextMeshProUGUI_Wrapper).text = time.ToString("HH:mm", Culture.fr);
            (_day as ITextMeshProUGUI_Wrapper).text = time.ToString("ddd dd MMM", Culture.fr);
        }

        private void OnClickUsers(Object sender, PointerEventData pointerEventData)
        {
            uiUsers.Show();
        }

        /// <summary>
        /// With an active user, resume only clears its mainMenuView flag. Without one, the whole
        /// classic view is hidden directly.
        /// </summary>
        private void OnClickResume(Object sender, PointerEventData pointerEventData)
        {
            if (NotifyManager.isActiveUserAssigned)
            {
                NotifyManager.instance.activeUser.mainMenuView = false;                
            }
            else
            {
                UIClassicView.instance.Hide();
            }
        }

        private void OnClickSettings(Object sender, PointerEventData pointerEventData)
        {
            uiSettings.Show();
        }

        private void OnClickReboot(Object sender, PointerEventData pointerEventData)
        {
            ZALRAZO.Unity.UI.ExitPopup.instance.Show(ExitPopup.PopupType.Restart);
        }

        private void OnClickQuit(Object sender, PointerEventData pointerEventData)
        {            
            ZALRAZO.Unity.UI.ExitPopup.instance.Show(ExitPopup.PopupType.Exit);
        }

        private void OnClickSaveScene(Object sender, PointerEventData pointerEventData)
        {
        }

        private void OnClickLoadScene(Object sender, PointerEventData pointerEventData)
        {
        }

        /// <summary>
        /// Does nothing when the activities window reports destroyed.
        /// </summary>
        private void OnClickActivities(Object sender, PointerEventData pointerEventData)
        {
            if (!uiActivities.IsDestroyed())
            {
                uiActivities.Show();      
            }
        }

        /// <summary>
        /// End activity runs exactly the same path as resume.
        /// </summary>
        private void OnClickEndActivity(Object sender, PointerEventData pointerEventData)
        {
            OnClickResume(sender, pointerEventData);
        }
    }
}
