/*
 * Drives one settings window that switches between changing the active user, editing the active
 * user or classroom, creating a user or classroom, and a startup prompt, by toggling which widgets
 * are active. Data lives on disk as class folders holding classManifest.json, with user subfolders
 * holding userManifest.json, read through ClassManifest and UserManifest. Each public OnClick
 * entry point sets _dataType, then windowType (whose setter lays out the widgets), fills the
 * dropdowns and the save-location text, and shows the window. OnClickOK then dispatches to an
 * OK_Validate method for the mode; those methods move or create folders and repoint the active
 * user held by NotifyManager. A single static instance is set in Awake, and it stays subscribed to
 * NotifyManager reload and message events from Start until OnDestroy.
 */
using ZALRAZO.Unity.Events;
using ZALRAZO.Unity.Validator;
using ZALRAZO.Unity.XR.UI.FileBrowser;
using ZALRAZO.Unity.XR.UI.Tip;
using ZALRAZO.Utils.Log;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

#pragma warning disable IDE1006 // Don't reduce code clarity
namespace ZALRAZO.Unity.XR.UI
{
    /// <summary>Interface manager for the user settings UI.</summary>
    public class UIUser : MonoBehaviour, IGameObject
    {
        #region General fields

        /// <summary>
        /// Fields marked Required are dereferenced without null checks by AssignComponents and by
        /// the windowType setter, so an empty Inspector slot surfaces there as an exception.
        /// </summary>
        [Header("General fields")]

        /// <summary>Transform containing the text of the window title.</summary>
        [SerializeField]
        [Required]
        private Transform _windowsTitleTransform;

        /// <summary>Text of the window title.</summary>
        private ITextMeshProUGUI_Wrapper _windowTitle;

        /// <summary>Advanced userBrowser in charge of scanning the file system.</summary>
        [SerializeField]
        [Required]
        private UIAdvancedFileBrowser _userBrowser = null;

        /// <summary>List of buttons below the window.</summary>
        [SerializeField]
        [Required]
        private GameObject _bottomButtons;

        /// <summary>Invoked when the popup is validated by the user pressing "OK".</summary>
        public EmptyEvent OnValidatePopup = null;

        /// <summary>Invoked when the popup is cancelled by the user.</summary>
        public EmptyEvent OnCancelPopup = null;

        #endregion General fields
        #region Collaborative screen references

        [Header("Collaborative screen references")]

        /// <summary>Transform containing the text that present the user's name on the desktop interface when he is collaborating.</summary>
        [SerializeField]
        [Required]
        private Transform _collabUserNameTransform;
        /// <summary>
        /// Resolved from _collabUserNameTransform in AssignComponents and written by
        /// ClassManifest.UpdateUserLabel inside UpdateContextData.
        /// </summary>
        private ITextMeshProUGUI_Wrapper _collabUserName;

        /// <summary>Transform containing the text that present the user's classroom on the desktop interface when he is collaborating.</summary>
        [SerializeField]
        [Required]
        private Transform _collabUserClassroomTransform;
        /// <summary>
        /// Resolved from _collabUserClassroomTransform in AssignComponents and passed to
        /// ClassManifest.UpdateUserLabel alongside the user name label.
        /// </summary>
        private ITextMeshProUGUI_Wrapper _collabUserClassroom;

        /// <summary>Button for editing class.</summary>
        [SerializeField]
        [Required]
        private Button _collabClassEditButton;

        #endregion Collaborative screen references
        #region User info

        [Header("User info")]

        /// <summary>Transform containing the input field for the user's first name.</summary>
        [SerializeField]
        [Required]
        private Transform _userFirstNameInputTransform = null;

        /// <summary>Text field for the user's first name.</summary>
        private ITextMeshProInputField_Wrapper _userFirstName;

        /// <summary>Transform containing the input field for the user's last name.</summary>
        [SerializeField]
        [Required]
        private Transform _userLastNameInputTransform = null;

        /// <summary>Text field for the user's last name.</summary>
        private ITextMeshProInputField_Wrapper _userLastName;

        /// <summary>Transform containing the dropdown for the user selection.</summary>
        [SerializeField]
        [Required]
        private Transform _usersDropdownTransform;

        /// <summary>Dropdown for selecting the user for whom to change the active user on to.</summary>
        private ITextMeshProDropdown_Wrapper _usersDropdown;

        /// <summary>Transform containing the dropdown for the user's gender.</summary>
        [SerializeField]
        [Required]
        private Transform _userGenderDropdownTransform = null;

        /// <summary>Dropdown for selecting te user's gender.</summary>
        private ITextMeshProDropdown_Wrapper _userGenderDropdown;

        /// <summary>Button for choosing a custom user location.</summary>
        [SerializeField]
        [Required]
        private GameObject _customLocationButton;

        /// <summary>Button for deleting the user.</summary>
        [SerializeField]
        [Required]
        private GameObject _deleteButton;

        #endregion User info

        #region Classroom info

        [Header("Classroom info")]

        /// <summary>Transform containing the dropdown for the user's classroom.</summary>
        [SerializeField]
        [Required]
        private Transform _classDropdownTransform = null;

        /// <summary>Dropdown for selecting the class to which the user belongs.</summary>
        private ITextMeshProDropdown_Wrapper _classDropdown;

        /// <summary>Transform containing the "other" input for when the user does not select a classroom in the dropdown.</summary>
        [SerializeField]
        [Required]
        private Transform _classOtherInputTransform = null;

        /// <summary>Text field that allows the user to write a custom class when he does not select an existing one.</summary>
        private ITextMeshProInputField_Wrapper _classOther;

        /// <summary>Transform containing the label name for the user's class.</summary>
        [SerializeField]
        [Required]
        private Transform _classLabelInputTransform = null;

        /// <summary>Text field for class label.</summary>
        private ITextMeshProInputField_Wrapper _classLabel;

        #endregion Classroom info
        #region Root menu

        [Header("Root menu")]

        /// <summary>Transform containing the collab indication in the root menu.</summary>
        [SerializeField]
        [Required]
        private Transform _rootSelectionCollabIndication;

        /// <summary>GameObject containing the buttons "keep actual user" and "change user".</summary>
        [SerializeField]
        [Required]
        private GameObject _rootChoicesButtons;

        /// <summary>Transform containing the root menu user selection question.</summary>
        [SerializeField]
        [Required]
        private Transform _rootQuestionTransform = null;
        /// <summary>
        /// Resolved in AssignComponents; ShowRootSelectionMenu writes the current user's names into
        /// it, and only the rootSelection layout makes it visible.
        /// </summary>
        private ITextMeshProUGUI_Wrapper _rootQuestion;

        /// <summary>Toggle to skip the root user selection menu on software next startup.</summary>
        [SerializeField]
        [Required]
        private Toggle _doNotShowAgain = null;

        /// <summary>Transform containing the TMPro_UGUI for the save userBrowser path.</summary>
        [SerializeField]
        [Required]
        private Transform _saveLocationTransform = null;
        /// <summary>
        /// Its text is both display and state: it is the folder whose child classes the change,
        /// edit and new-user validations index with the class dropdown value, and the parent in
        /// which OK_ValidateNewClass creates a class folder. Any method that repopulates the class
        /// dropdown updates this text first or alongside, so the indices line up.
        /// </summary>
        private ITextMeshProUGUI_Wrapper _saveLocation;

        /// <summary>Transform containing the information about the current user in the root menu.</summary>
        [SerializeField]
        [Required]
        private Transform _rootActualUserTransform = null;
        /// <summary>
        /// Passed to ClassManifest.UpdateUserLabel with the collaborative labels, and hidden by the
        /// rootSelection layout.
        /// </summary>
        private ITextMeshProUGUI_Wrapper _rootActualUserText;

        #endregion Root menu

        /// <summary>Upper bound (exclusive) of the length of text inputs.</summary>
        private const int __MAX_INPUT_LENGTH = 25;

        /// <summary>
        /// Taken from this GameObject in AssignComponents; OnChangeClassroomDropdown calls Rebuild
        /// after showing or hiding the "other" classroom input so the window re-lays out.
        /// </summary>
        private IUIManualLayout _layout;

        /// <summary>Do not show the root user selection menu on next startup</summary>
        public static bool doNotShowAgain { get; set; } = false;

        /// <summary>Indicates is the window is being used as standalone (without NotifyManager).</summary>
        public bool standaloneUsage { get; set; }

        /// <summary>Indicates if the current window is the result of user cancellation from the root selection window).</summary>
        private bool _isFromRootSelection;

        /// <summary>UIWindow of the current UIUser instance.</summary>
        public ZALRAZO.Unity.UI.UIWindow uiWindow { get; private set; }

        /// <summary>Current window type.</summary>
        private WindowType _windowType;

        /// <summary>
        /// The setter lays out the window for a mode, then stores it. The edit and newUser branches
        /// read _dataType to pick user or classroom widgets, so callers assign _dataType before
        /// this property, as OnClickEdit and OnClickNew do. The edit branch also reads the active
        /// user's manifest, so it needs NotifyManager to hold a UserBase user. The unknown value
        /// hits the default branch, which changes no widget but is still stored.
        /// </summary>
        public WindowType windowType
        {
            get
            {
                return _windowType;
            }
            private set
            {
                switch (value)
                {
                    // Change mode: the class dropdown and the users dropdown pick an existing
                    // user, and every name, label and gender input is hidden.
                    case WindowType.change:
                        // Each mode except rootSelection writes its own title here;
                        // ShowRootSelectionMenu writes that one itself before assigning the mode.
                        _windowTitle.text = "Changer d'utilisateur";

                        _classDropdown.gameObject.SetActive(true);
                        _classLabel.gameObject.SetActive(false);
                        _classOther.gameObject.SetActive(false);
                        _usersDropdown.gameObject.SetActive(true);

                        _userFirstName.gameObject.SetActive(false);
                        _userLastName.gameObject.SetActive(false);
                        _userGenderDropdown.gameObject.SetActive(false);

                        _customLocationButton.SetActive(true);
                        _doNotShowAgain.gameObject.SetActive(false);
                        _rootChoicesButtons.SetActive(false);
                        _rootSelectionCollabIndication.gameObject.SetActive(false);
                        _rootQuestion.gameObject.SetActive(false);
                        _saveLocationTransform.gameObject.SetActive(true);
                        _deleteButton.gameObject.SetActive(false);
                        _bottomButtons.SetActive(true);
                        break;
                    case WindowType.edit:
                        _saveLocationTransform.gameObject.SetActive(true);
                        // Reads the cached manifest of the active user, not a fresh copy from
                        // disk.
                        UserManifest.Data userData = (NotifyManager.instance.activeUser as UserBase).manifestData;
                        // The delete button is hidden when the manifest path contains "Corbeille",
                        // the folder DeleteUserManifest moves users into, so a user already moved
                        // there cannot be deleted again.
                        _deleteButton.gameObject.SetActive(!userData.manifestFile.Contains("Corbeille"));

                        // Editing a classroom shows the class label input and hides the name,
                        // gender and custom location controls; editing a user shows them and hides
                        // the class label.
                        if (_dataType == DataType.classroom)
                        {
                            _windowTitle.text = "Éditer la classe actuelle";

                            _classLabel.gameObject.SetActive(true);
                            _classOther.gameObject.SetActive(false);

                            _userFirstName.gameObject.SetActive(false);
                            _userLastName.gameObject.SetActive(false);

                            _customLocationButton.SetActive(false);
                            _userGenderDropdown.gameObject.SetActive(false);
                        }
                        else
                        {
                            _windowTitle.text = "Éditer l'utilisateur actuel";

                            _classOther.gameObject.SetActive(false);
                            _classLabel.gameObject.SetActive(false);

                            _userFirstName.gameObject.SetActive(true);
                            _userLastName.gameObject.SetActive(true);

                            _customLocationButton.SetActive(true);
                            _userGenderDropdown.gameObject.SetActive(true);
                        }

                        _usersDropdown.gameObject.SetActive(false);
                        _classDropdown.gameObject.SetActive(true);
                        _bottomButtons.SetActive(true);
                        _doNotShowAgain.gameObject.SetActive(false);
                        _rootChoicesButtons.SetActive(false);
                        _rootSelectionCollabIndication.gameObject.SetActive(false);
                        _rootQuestion.gameObject.SetActive(false);
                        break;
                    case WindowType.newUser:
                        // New-user and new-classroom layouts differ in the same way as edit: the
                        // label input for a class, the name and gender inputs for a user.
                        if (_dataType == DataType.classroom)
                        {
                            _windowTitle.text = "Créer une nouvelle classe";

                            _classLabel.gameObject.SetActive(true);
                            _classOther.gameObject.SetActive(false);

                            _userFirstName.gameObject.SetActive(false);
                            _userLastName.gameObject.SetActive(false);
                            _userGenderDropdown.gameObject.SetActive(false);
                        }
                        else
                        {
                            _windowTitle.text = "Créer un nouvel utilisateur";

                            _classLabel.gameObject.SetActive(false);

                            _userFirstName.gameObject.SetActive(true);
                            _userLastName.gameObject.SetActive(true);
                            _userGenderDropdown.gameObject.SetActive(true);
                        }

                        _saveLocationTransform.gameObject.SetActive(true);
                        _deleteButton.gameObject.SetActive(false);
                        _customLocationButton.SetActive(true);
                        _bottomButtons.SetActive(true);
                        _usersDropdown.gameObject.SetActive(false);
                        _classDropdown.gameObject.SetActive(true);
                        _doNotShowAgain.gameObject.SetActive(false);
                        _rootChoicesButtons.SetActive(false);
                        _rootSelectionCollabIndication.gameObject.SetActive(false);
                        _rootQuestion.gameObject.SetActive(false);
                        break;
                    // The startup prompt hides every editing widget and the bottom OK/cancel row,
                    // leaving the keep/change buttons, the question and the do-not-show-again
                    // toggle.
                    case WindowType.rootSelection:
                        _classDropdown.gameObject.SetActive(false);
                        _classLabel.gameObject.SetActive(false);
                        _classOther.gameObject.SetActive(false);
                        _usersDropdown.gameObject.SetActive(false);
                        _userFirstName.gameObject.SetActive(false);
                        _userLastName.gameObject.SetActive(false);
                        _customLocationButton.SetActive(false);
                        _deleteButton.gameObject.SetActive(false);
                        _userGenderDropdown.gameObject.SetActive(false);
                        _doNotShowAgain.gameObject.SetActive(true);
                        _rootChoicesButtons.SetActive(true);
                        // The collaboration hint starts out visible for users that isVRUser does
                        // not recognise; ShowRootSelectionMenu overwrites this right after
                        // assigning the mode.
                        _rootSelectionCollabIndication.gameObject.SetActive(!isVRUser());
                        _rootQuestion.gameObject.SetActive(true);
                        _rootActualUserText.gameObject.SetActive(false);
                        _saveLocationTransform.gameObject.SetActive(false);
                        _bottomButtons.SetActive(false);
                        break;
                    default:
                        break;
                }

                // Stored only after the widgets are updated, so during the switch _windowType
                // still holds the previous mode.
                _windowType = value;
            }
        }

        /// <summary>
        /// unknown is the first member and so the default of _windowType until a mode is assigned.
        /// </summary>
        public enum WindowType
        {
            unknown,
            change,
            edit,
            newUser,
            rootSelection,
        }

        /// <summary>
        /// A concrete, serializable UnityEvent subclass so the OnLoadSettings callback can be wired
        /// in the Inspector.
        /// </summary>
        [Serializable]
        public class OnLoadSettingsType : UnityEvent { }

        /// <summary>Singleton of the object.</summary>
        public static UIUser instance { get; private set; }

        /// <summary>Initial field type that the window initialize on.</summary>
        private DataType _dataType = DataType.unknown;

        /// <summary>Information about the _userPath from the User class (used to invoke the OnUserPathChanged event on the selected user, not the logged in user).</summary>
        private System.Reflection.FieldInfo _userPathFieldInfo = null;

        /// <summary>Values for the _dataType variable.</summary>
        private enum DataType
        {
            /// <summary>No window type has been set yet.</summary>
            unknown = -1,

            /// <summary>Window works on user data.</summary>
            user = 0,

            /// <summary>Window works on classroom data.</summary>
            classroom = 1,
        }

        /// <summary>Callback on settings reload.</summary>
        public OnLoadSettingsType OnLoadSettings;

        #region MonoBehaviour Methods

        /// <summary>
        /// Only the first instance becomes the singleton and resolves its components; a later
        /// instance keeps null wrappers and a null _userPathFieldInfo.
        /// </summary>
        private void Awake()
        {
            if (instance == null)
            {
                instance = this;
                // Reflection on a static non-public field; if UserBase has no such field, GetField
                // returns null and each later SetValue call throws. Every path change in this
                // class nulls this field before assigning userPath.
                _userPathFieldInfo = typeof(UserBase).GetField("_userPath", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);

                AssignComponents();
            }
        }

        /// <summary>
        /// Subscriptions happen only if NotifyManager exists when Start runs; otherwise this window
        /// never reacts to reload or load messages.
        /// </summary>
        private void Start()
        {
            if (NotifyManager.instance)
            {
                NotifyManager.instance.OnReloadSettings += ReloadSettings;

                // React to messages sent by other objects
                NotifyManager.instance.OnMessage += OnMessage;
            }
        }

        /// <summary>
        /// Releases the singleton slot only if this object holds it, then detaches the same two
        /// handlers Start attached.
        /// </summary>
        private void OnDestroy()
        {
            if (instance == this)
            {
                instance = null;
            }

            if (NotifyManager.instance)
            {
                NotifyManager.instance.OnReloadSettings -= ReloadSettings;
                NotifyManager.instance.OnMessage -= OnMessage;
            }
        }

        /// <summary>Receiving message from other objects.</summary>
        /// <param name="sender">Object that sent the message</param>
        /// <param name="message">Message that is being sent</param>
        /// <param name="parameters">Extra data about the message, varies in type and length</param>
        private void OnMessage(MonoBehaviour sender, string message, params object[] parameters)
        {
            // Only a "load" message sent by a NotifyManager is handled. parameters[0] must be an
            // IUser: an empty array throws IndexOutOfRangeException and another type throws
            // InvalidCastException.
            if (message == "load" && sender is NotifyManager)
            {
                IUser user = (IUser)parameters[0];
                ReloadSettings(user);
            }
        }

        #endregion MonoBehaviour Methods
        #region Component assignment

        /// <summary>Assign specific components to this class' fields.</summary>
        private void AssignComponents()
        {
            // Each wrapper is looked up only while still null, so the repeated calls from Awake
            // and every ReloadSettings resolve components once and never add a second dropdown
            // listener.
            if (_windowTitle == null)
            {
                // GetComponent with an interface type returns the first component implementing it,
                // or null if none does.
                _windowTitle = _windowsTitleTransform.GetComponent<ITextMeshProUGUI_Wrapper>();
            }

            if (_layout == null)
            {
                _layout = GetComponent<IUIManualLayout>();
            }

            if (uiWindow == null)
            {
                uiWindow = GetComponent<ZALRAZO.Unity.UI.UIWindow>();
            }

            // Collaborative references.
            if (_collabUserName == null)
            {
                _collabUserName = _collabUserNameTransform.GetComponent<ITextMeshProUGUI_Wrapper>();
            }

            if (_collabUserClassroom == null)
            {
                _collabUserClassroom = _collabUserClassroomTransform.GetComponent<ITextMeshProUGUI_Wrapper>();
            }

            if (_saveLocation == null)
            {
                _saveLocation = _saveLocationTransform.GetComponent<ITextMeshProUGUI_Wrapper>();
            }

            if (_userFirstName == null)
            {
                _userFirstName = _userFirstNameInputTransform.GetComponent<ITextMeshProInputField_Wrapper>();
            }

            if (_userLastName == null)
            {
                _userLastName = _userLastNameInputTransform.GetComponent<ITextMeshProInputField_Wrapper>();
            }

            if (_classDropdown == null)
            {
                _classDropdown = _classDropdownTransform.GetComponent<ITextMeshProDropdown_Wrapper>();
                // This is the only place the listener is attached on first resolution; methods
                // that refill the class dropdown later remove all listeners and re-add this one
                // around their programmatic value change.
                _classDropdown.onValueChanged.AddListener(OnChangeClassroomDropdown);
            }

            if (_classOther == null)
            {
                _classOther = _classOtherInputTransform.GetComponent<ITextMeshProInputField_Wrapper>();
            }

            if (_classLabel == null)
            {
                _classLabel = _classLabelInputTransform.GetComponent<ITextMeshProInputField_Wrapper>();
            }

            if (_usersDropdown == null)
            {
                _usersDropdown = _usersDropdownTransform.GetComponent<ITextMeshProDropdown_Wrapper>();
            }

            if (_userGenderDropdown == null)
            {
                _userGenderDropdown = _userGenderDropdownTransform.GetComponent<ITextMeshProDropdown_Wrapper>();
            }

            if (_rootActualUserText == null)
            {
                _rootActualUserText = _rootActualUserTransform.GetComponent<ITextMeshProUGUI_Wrapper>();
            }

            if (_rootQuestion == null)
            {
                _rootQuestion = _rootQuestionTransform.GetComponent<ITextMeshProUGUI_Wrapper>();
            }
        }

        #endregion Component assignment
        #region Menu management

        /// <summary>
        /// Sets _isFromRootSelection so that cancelling any window opened from here (change, edit,
        /// new) comes back to this prompt instead of closing.
        /// </summary>
        public void ShowRootSelectionMenu()
        {
            // Written before the mode is assigned because the rootSelection branch of the
            // windowType setter leaves the title alone.
            _windowTitle.text = "Changer d'utilisateur ?";
            windowType = WindowType.rootSelection;
            _isFromRootSelection = true;

            // Assumes the active user derives from UserBase; the question text is only refreshed
            // when its manifest data is present, otherwise the previous text stays.
            UserManifest.Data actualUserData = (NotifyManager.instance.activeUser as UserBase).manifestData;
            if (actualUserData != null)
            {
                _rootQuestion.text = $"L'utilisateur actuel est : {actualUserData.firstname} {actualUserData.lastname}\r\nVoulez-vous changer d'utilisateur ?";
            }

            // Overrides the setter's VR-based visibility: the collaboration hint shows only when
            // the active user is a ClassicUser.
            _rootSelectionCollabIndication.gameObject.SetActive(NotifyManager.instance.activeUser is ClassicUser);
            uiWindow.Show(true);
        }

        /// <summary>Shows the menu for changing user.</summary>
        public void OnClickChange()
        {
            // Switching users always works on user data, which OnChangeClassroomDropdown relies on
            // to refresh the users list.
            _dataType = DataType.user;
            windowType = WindowType.change;

            // The class dropdown lists the classes returned by GetParentClasses for the active
            // class manifest, and the users dropdown below is built from the same list so both use
            // the same indices.
            _classDropdown.ClearOptions();
            string activeClassFile = (NotifyManager.instance.activeUser as UserBase).classManifestFile;
            List<ClassManifest.Data> availableClasses = ClassManifest.GetParentClasses(activeClassFile);
            _classDropdown.AddOptions(ClassManifest.GetClassesForDropdown(availableClasses));

            // Listeners are removed while the value is set in code so OnChangeClassroomDropdown
            // does not run, then the handler is re-attached for user changes.
            _classDropdown.onValueChanged.RemoveAllListeners();
            int classValue = ClassManifest.GetClassIndex(availableClasses, (NotifyManager.instance.activeUser as UserBase).classManifestData);
            _classDropdown.value = classValue;
            _classDropdown.onValueChanged.AddListener(OnChangeClassroomDropdown);

            UpdateUsersDropdownFromClass(classValue, availableClasses);

            // The save location is the grandparent of the class manifest: for
            // Root/ClassA/classManifest.json the parent is ClassA and its parent is Root, the
            // folder that holds the class folders.
            _saveLocation.text = Directory.GetParent(activeClassFile).Parent.FullName;
            uiWindow.Show(true);
        }

        /// <summary>
        /// dataType comes from the UI as an int cast to DataType: 0 for user, 1 for classroom.
        /// </summary>
        public void OnClickEdit(int dataType)
        {
            _dataType = (DataType)dataType;
            windowType = WindowType.edit;

            string classManifestFile = (NotifyManager.instance.activeUser as UserBase).classManifestFile;
            _saveLocation.text = Directory.GetParent(classManifestFile).Parent.FullName;

            _classDropdown.ClearOptions();
            // User edits load fresh copies of both manifests from disk. If either load fails, the
            // error is logged, the inputs keep whatever text they had, the class dropdown stays
            // empty and the window still opens.
            if (_dataType == DataType.user)
            {
                ClassManifest.Data classData = new ClassManifest.Data();
                UserManifest.Data userData = new UserManifest.Data();

                if (classData.Load((NotifyManager.instance.activeUser as UserBase).classManifestFile) && userData.Load((NotifyManager.instance.activeUser as UserBase).manifestFile))
                {
                    List<ClassManifest.Data> availableClasses = ClassManifest.GetParentClasses((NotifyManager.instance.activeUser as UserBase).classManifestFile);
                    _classDropdown.AddOptions(ClassManifest.GetClassesForDropdown(availableClasses));
                    _classDropdown.value = ClassManifest.GetClassIndex(availableClasses, classData);

                    _userFirstName.text = userData.firstname;
                    _userLastName.text = userData.lastname;
                    // The gender dropdown index equals the Gender enum value; OK_ValidateEditUser
                    // casts it back the same way.
                    _userGenderDropdown.value = (int)userData.gender;
                }
                else
                {
                    Debug.LogError("Unable to load the class manifest or user manifest");
                }
            }
            else
            {
                // Classroom edits list the normalized classroom labels, so the dropdown index is
                // the NormalizedClassroom value. A failed load leaves the dropdown empty and logs
                // nothing.
                ClassManifest.Data classData = new ClassManifest.Data();
                if (classData.Load((NotifyManager.instance.activeUser as UserBase).classManifestFile))
                {
                    _classOther.text = classData.additionalClassroom;
                    _classLabel.text = classData.classLabel;
                    _classDropdown.AddOptions(ClassManifest.Data.normalizedClassroomLabels);
                    _classDropdown.value = (int)classData.normalizedClassroom;

                    // The free-text classroom input is shown only when the loaded class uses
                    // NormalizedClassroom.Other.
                    _classOther.gameObject.SetActive(classData.normalizedClassroom == ClassManifest.Data.NormalizedClassroom.Other);
                }
            }

            uiWindow.Show(true);
        }

        public void OnClickNew(int dataType)
        {
            _dataType = (DataType)dataType;
            // _dataType is assigned first because the newUser branch of the setter chooses between
            // user and classroom widgets from it.
            windowType = WindowType.newUser;

            _classDropdown.ClearOptions();
            if (_dataType == DataType.user)
            {
                _userFirstName.text = string.Empty;
                _userLastName.text = string.Empty;

                // New users can be placed in any class found under XREnvironment.userRootPath,
                // which also becomes the save location below.
                List<ClassManifest.Data> availableClasses = ClassManifest.GetAllChildClasses(XREnvironment.userRootPath);
                _classDropdown.AddOptions(ClassManifest.GetClassesForDropdown(availableClasses));
            }
            else
            {
                _classOther.text = string.Empty;
                _classLabel.text = string.Empty;

                // New classrooms pick from the normalized classroom labels; the class is created
                // later under the save location.
                _classDropdown.AddOptions(ClassManifest.Data.normalizedClassroomLabels);
            }
            // Both lists start on index 1; for classrooms this is a non-zero entry, so the "other"
            // input stays hidden.
            _classDropdown.value = 1;

            _saveLocation.text = XREnvironment.userRootPath;

            uiWindow.Show(true);
        }

        /// <summary>
        /// In classroom mode, index 0 shows the free-text classroom input and rebuilds the layout.
        /// In user mode, only change mode reacts, by refilling the users list; edit and new-user
        /// modes ignore the change here.
        /// </summary>
        private void OnChangeClassroomDropdown(int newValue)
        {
            if (_dataType == DataType.classroom)
            {
                _classOther.gameObject.SetActive(newValue == 0);
                _layout.Rebuild();
            }
            else
            {
                if (_windowType == WindowType.change)
                {
                    // update users dropdown with user of the selected class
                    List<ClassManifest.Data> classes = ClassManifest.GetAllChildClasses(_saveLocation.text);
                    // newValue indexes the classes found under the current save location, which
                    // the refill methods use to build the dropdown.
                    UpdateUsersDropdownFromClass(newValue, classes);
                }
            }
        }

        /// <summary>
        /// Modes without a validator (rootSelection, unknown) keep valid true, so OK just closes
        /// the window.
        /// </summary>
        public void OnClickOK()
        {
            bool valid = true;

            switch (windowType)
            {
                case WindowType.change:
                    {
                        valid = OK_ValidateChangeUser();
                    }
                    break;

                case WindowType.edit:
                    {
                        if (_dataType == DataType.user)
                        {
                            valid = OK_ValidateEditUser();
                        }
                        else
                        {
                            valid = OK_ValidateEditClass();
                        }
                    }
                    break;

                case WindowType.newUser:
                    {
                        if (_dataType == DataType.user)
                        {
                            valid = OK_ValidateNewUser();
                        }
                        else
                        {
                            valid = OK_ValidateNewClass();
                        }
                    }
                    break;
            }

            // On failure the window stays open with its inputs intact. On success the toggle is
            // copied to the static doNotShowAgain, the window hides with a true result, and both
            // standalone and root-selection flags reset.
            if (valid)
            {
                doNotShowAgain = _doNotShowAgain.isOn;
                uiWindow.Hide(true);
                standaloneUsage = false;
                _isFromRootSelection = false;
            }
        }

        #endregion Menu management
        #region UIUser specific methods

        /// <summary>Validation transcript for the two buttons "_rootSelectionOKButton" and "_changeUserButtonOK" under "_changeUserWindow".</summary>
        /// <returns>True in case of valid input.</returns>
        private bool OK_ValidateChangeUser()
        {
            // The class dropdown value indexes the child classes of the save location, and the
            // users dropdown value indexes that class's users.
            List<ClassManifest.Data> availableClasses = ClassManifest.GetAllChildClasses(_saveLocation.text);

            List<UserManifest.Data> availableUsers = ClassManifest.GetAllUsersFromClass(availableClasses[_classDropdown.value]);
            // A class with no users fails validation and the window stays open.
            if (availableUsers.Count > 0)
            {
                // The outgoing user is saved before the switch so its pending changes reach disk.
                NotifyManager.instance.activeUser.Save();
                _userPathFieldInfo.SetValue(null, null);

                // Relies on the users dropdown order matching GetAllUsersFromClass;
                // UpdateUsersDropdownFromClass builds it from Directory.GetDirectories, skipping
                // folders without a loadable manifest.
                NotifyManager.instance.activeUser.userPath = Path.GetDirectoryName(availableUsers[_usersDropdown.value].manifestFile);

                UpdateContextData();

                NotificationsManager.ShowNotification(NotificationsManager.NotificationType.information, "Changement d'utilisateur", "L'utilisateur actuel a été changé.");
                return true;
            }

            return false;
        }

        /// <summary>Validation transcript for the button "_editUserButtonOK" located under "_editProfilWindow".</summary>
        /// <returns>True in case of valid input.</returns>
        private bool OK_ValidateEditUser()
        {
            // Names must be 1 to 24 characters: for example "Jean" (4) passes, while an empty
            // string or a 25-character name fails.
            bool hasFirstName = !string.IsNullOrEmpty(_userFirstName.text) && _userFirstName.text.Length < __MAX_INPUT_LENGTH;
            bool hasLastName = !string.IsNullOrEmpty(_userLastName.text) && _userLastName.text.Length < __MAX_INPUT_LENGTH;
            bool hasClassroomName = true;
            if (_dataType == DataType.classroom && _classDropdown.value == 0)
            {
                hasClassroomName = !string.IsNullOrEmpty(_classOther.text) && _classOther.text.Length < __MAX_INPUT_LENGTH;
            }
            bool valid = hasFirstName && hasLastName && hasClassroomName;

            if (valid)
            {
                UserManifest.Data manifestData = (NotifyManager.instance.activeUser as UserBase).manifestData;
                ClassManifest.Data classManifest = (NotifyManager.instance.activeUser as UserBase).classManifestData;

                // The manifest is reloaded from disk, edited and saved; the gender cast reverses
                // the index set in OnClickEdit.
                UserManifest.Data showManifest = new UserManifest.Data();
                if (showManifest.Load(manifestData.manifestFile))
                {
                    showManifest.firstname = _userFirstName.text;
                    showManifest.lastname = _userLastName.text;
                    showManifest.gender = (Gender)_userGenderDropdown.value;
                    showManifest.Save();

                    // The chosen class comes from the dropdown index into the child classes of the
                    // save location.
                    ClassManifest.Data selectedClass = ClassManifest.GetAllChildClasses(_saveLocation.text)[_classDropdown.value];

                    string newUserPath;
                    // Manifest file paths are compared to detect a class change; only then is the
                    // user folder moved.
                    if (selectedClass.manifestFile != classManifest.manifestFile)
                    {
                        // change user from class
                        string oldPath = Path.GetDirectoryName(manifestData.manifestFile);
                        // The user folder keeps its name: Root/ClassA/Jean Dupont moves to
                        // Root/ClassB/Jean Dupont.
                        string userFolder = Path.GetFileName(oldPath);
                        string newPath = Path.Combine(Path.GetDirectoryName(selectedClass.manifestFile), userFolder);
                        try
                        {
                            // If the move throws (for example when the destination already
                            // exists), the exception is logged and the user keeps the old path,
                            // while the name and gender edits already saved stay on disk.
                            Directory.Move(oldPath, newPath);
                            newUserPath = newPath;
                        }
                        catch (Exception ex)
                        {
                            Debug.LogException(ex);
                            newUserPath = Path.GetDirectoryName(manifestData.manifestFile);
                        }
                    }
                    else
                    {
                        newUserPath = Path.GetDirectoryName(manifestData.manifestFile);
                    }

                    // Repoints the active user at the resulting folder and swaps in the edited
                    // manifest data.
                    ChangeUserManifestPath(newUserPath, showManifest);
                }
                else
                {
                    Debug.LogErrorFormat("Unable to load the user manifest file {0}", manifestData.manifestFile);
                }
            }

            return valid;
        }

        /// <summary>
        /// Shared by user edits and DeleteUserManifest. It nulls the static path field through
        /// reflection, assigns the new userPath, replaces the cached manifest data, refreshes
        /// labels, shows a notification, then broadcasts "user_gender_changed" on every call,
        /// including deletions.
        /// </summary>
        public void ChangeUserManifestPath(string newUserPath, UserManifest.Data userData, string popupTitle="Édition de l'utilisateur" , string popupMessage="L'utilisateur actuel a été édité.")
        {
            _userPathFieldInfo.SetValue(null, null);
            NotifyManager.instance.activeUser.userPath = newUserPath;
            (NotifyManager.instance.activeUser as UserBase).manifestData = userData;

            UpdateContextData();

            NotificationsManager.ShowNotification(NotificationsManager.NotificationType.information, popupTitle, popupMessage);

            NotifyManager.SendMessage(this, "user_gender_changed");
        }

        /// <summary>Validation transcript for the button "_editClassButtonOK" located under "_editProfilWindow".</summary>
        /// <returns>True in case of valid input.</returns>
        private bool OK_ValidateEditClass()
        {
            // The class label must be 1 to 24 characters; the free-text classroom is checked the
            // same way only when dropdown index 0 is selected.
            bool hasClassLabel = !string.IsNullOrEmpty(_classLabel.text) && _classLabel.text.Length < __MAX_INPUT_LENGTH;
            bool hasClassroomName = true;

            if (_classDropdown.value == 0)
            {
                hasClassroomName = !string.IsNullOrEmpty(_classOther.text) && _classOther.text.Length < __MAX_INPUT_LENGTH;
            }

            bool valid = hasClassLabel && hasClassroomName;

            if (valid)
            {
                ClassManifest.Data classManifest = (NotifyManager.instance.activeUser as UserBase).classManifestData;
                UserManifest.Data userManifest = (NotifyManager.instance.activeUser as UserBase).manifestData;

                ClassManifest.Data classData = new ClassManifest.Data();
                // The class manifest is reloaded from disk, and the edited fields are applied to
                // that copy.
                if (classData.Load(classManifest.manifestFile))
                {
                    classData.isDefault = false;
                    classData.classLabel = _classLabel.text;
                    classData.normalizedClassroom = (ClassManifest.Data.NormalizedClassroom)_classDropdown.value;
                    classData.additionalClassroom = _classOther.text;

                    // classFolder is derived from the edited fields. Only when it is non-empty and
                    // differs from the current folder name is the folder renamed, the manifest
                    // saved and the active user repointed.
                    string newClassFolder = classData.classFolder;
                    if (newClassFolder.Length > 0 && newClassFolder != classManifest.classFolder)
                    {
                        // Change classFolder
                        string oldClassFolder = Path.GetDirectoryName(classManifest.manifestFile);
                        // The renamed folder stays beside the old one: Root/OldName becomes
                        // Root/NewName, and the active user becomes Root/NewName/<user folder>.
                        string newClassFolder2 = Path.Combine(Path.GetDirectoryName(oldClassFolder), newClassFolder);
                        string usersFolder = Path.GetFileName(Path.GetDirectoryName(userManifest.manifestFile));
                        try
                        {
                            Directory.Move(oldClassFolder, newClassFolder2);
                            _userPathFieldInfo.SetValue(null, null);
                            NotifyManager.instance.activeUser.userPath = Path.Combine(newClassFolder2, usersFolder);
                            // The manifest path is moved to the renamed folder before saving, and
                            // the class data replaces the cached copy on the active user.
                            classData.manifestFile = Path.Combine(newClassFolder2, "classManifest.json");
                            classData.Save(null);
                            (NotifyManager.instance.activeUser as UserBase).classManifestData = classData;
                            UpdateContextData();

                            NotificationsManager.ShowNotification(NotificationsManager.NotificationType.information, "Édition de la classe", "La classe actuelle a été éditée.");
                        }
                        catch (Exception ex)
                        {
                            // A failed rename is logged, and the active user and cached class data
                            // keep their previous values.
                            Debug.LogException(ex);
                        }
                    }
                }
            }

            return valid;
        }

        /// <summary>Validation transcript for the button "_createUserButtonOK" located under "_createUserWindow".</summary>
        /// <returns>True in case of valid input.</returns>
        /// <remarks>This method creates a new user manifest file and creates directory of the user name.
        /// The user name directory then becomes the location where it wishes to load the user's files.</remarks>
        private bool OK_ValidateNewUser()
        {
            // The same 1 to 24 character rule as editing applies to both names.
            bool hasFirstName = !string.IsNullOrEmpty(_userFirstName.text) && _userFirstName.text.Length < __MAX_INPUT_LENGTH;
            bool hasLastName = !string.IsNullOrEmpty(_userLastName.text) && _userLastName.text.Length < __MAX_INPUT_LENGTH;
            bool valid = hasFirstName && hasLastName;

            if (valid)
            {
                // Create user manifest

                UserManifest.Data manifestData = new UserManifest.Data
                {
                    firstname = _userFirstName.text,
                    lastname = _userLastName.text,
                    gender = (Gender)_userGenderDropdown.value
                };

                // The class manifest is picked by dropdown index from the classes under the save
                // location.
                string classPath = ClassManifest.GetAllChildClasses(_saveLocation.text)[_classDropdown.value].manifestFile;

                ClassManifest.Data classManifestData = new ClassManifest.Data();
                if (classManifestData.Load(classPath))
                {
                    // The folder name is "First Last", trimmed of spaces.
                    string userFolder = string.Format("{0} {1}", manifestData.firstname, manifestData.lastname).Trim();
                    // Trim only strips invalid file-name characters at either end: "Jean Dupont?"
                    // becomes "Jean Dupont", but characters in the middle stay.
                    userFolder = userFolder.Trim(Path.GetInvalidFileNameChars());

                    // A name that trims to nothing creates no folder and does not change the
                    // active user.
                    if (userFolder.Length > 0)
                    {
                        string manifestFile1 = Path.Combine(Path.GetDirectoryName(classPath), userFolder);

                        // An existing folder of that name is left untouched: no manifest is
                        // written, no notification is shown and the active user stays as it was,
                        // yet the inputs count as valid.
                        if (!Directory.Exists(manifestFile1))
                        {
                            Directory.CreateDirectory(manifestFile1);
                            string manifestFile2 = Path.Combine(manifestFile1, "userManifest.json");

                            manifestData.Save(manifestFile2);

                            // The new user becomes the active user, with its path set to the
                            // folder just created.
                            _userPathFieldInfo.SetValue(null, null);
                            NotifyManager.instance.activeUser.userPath = manifestFile1;

                            UpdateContextData();

                            NotificationsManager.ShowNotification(NotificationsManager.NotificationType.information, "Création d'un utilisateur", "Un nouvel utilisateur a été crée.");

                        }
                    }
                }
            }

            // The popup callback fires only when the window is standalone and validation
            // succeeded.
            if (standaloneUsage && valid)
            {
                OnValidatePopup?.Invoke();
            }

            return valid;
        }

        /// <summary>Validation transcript for the button "_createClassButtonOK" located under "_createClassWindow".</summary>
        /// <returns>True in case of valid input.</returns>
        private bool OK_ValidateNewClass()
        {
            bool hasClassLabel = !string.IsNullOrEmpty(_classLabel.text) && _classLabel.text.Length < __MAX_INPUT_LENGTH;
            bool hasClassroomName = true;

            if (_classDropdown.value == 0)
            {
                hasClassroomName = !string.IsNullOrEmpty(_classOther.text) && _classOther.text.Length < __MAX_INPUT_LENGTH;
            }

            bool valid = hasClassLabel && hasClassroomName;

            if (valid)
            {
                // Create class manifest
                ClassManifest.Data classData = new ClassManifest.Data
                {
                    isDefault = false,
                    classLabel = _classLabel.text,
                    normalizedClassroom = (ClassManifest.Data.NormalizedClassroom)_classDropdown.value,
                    additionalClassroom = _classOther.text
                };

                // The folder name comes from the new class data; an empty name creates nothing.
                string classFolder = classData.classFolder;
                if (classFolder.Length > 0)
                {
                    // The class is created directly under the save location, and an existing
                    // folder of that name is left untouched. Unlike new users, the active user
                    // does not change.
                    string manifestFile1 = Path.Combine(_saveLocation.text, classFolder);

                    if (!Directory.Exists(manifestFile1))
                    {
                        Directory.CreateDirectory(manifestFile1);
                        string manifestFile2 = Path.Combine(manifestFile1, "classManifest.json");

                        classData.Save(manifestFile2);

                        NotificationsManager.ShowNotification(NotificationsManager.NotificationType.information, "Création d'une classe", "Une nouvelle classe a été crée.");
                    }
                }
            }

            if (standaloneUsage && valid)
            {
                OnValidatePopup?.Invoke();
            }

            return valid;
        }

        /// <summary>
        /// Coming from the startup prompt, cancel re-shows that prompt instead of closing.
        /// Otherwise the window hides with a false result.
        /// </summary>
        public void OnClickCancel()
        {
            if (_isFromRootSelection)
            {
                ShowRootSelectionMenu();
                return;
            }

            uiWindow.Hide(false);

            // Standalone callers are notified through OnValidatePopup before both flags reset.
            if (standaloneUsage)
            {
                OnValidatePopup?.Invoke();
            }

            standaloneUsage = false;
            _isFromRootSelection = false;
        }

        /// <summary>
        /// Leaves the active user unchanged but still records the do-not-show-again toggle before
        /// hiding.
        /// </summary>
        public void OnClickKeepActualUser()
        {
            doNotShowAgain = _doNotShowAgain.isOn;

            uiWindow.Hide(false);
            _isFromRootSelection = false;
        }        

        /// <summary>
        /// Prepares the shared folder browser: folder clicks go to OnFolderClickEventOtherLocation,
        /// only classManifest.json files are shown, and validation stays disabled until a clicked
        /// folder qualifies.
        /// </summary>
        public void OnClickOtherLocation()
        {
            _userBrowser.OnFolderClickEvent = OnFolderClickEventOtherLocation;
            _userBrowser.fileMask = "classManifest.json";
            _userBrowser.validationButton.interactable = false;

            ZALRAZO.Unity.UI.UIWindow userBrowserUIWindow = _userBrowser.GetComponent<ZALRAZO.Unity.UI.UIWindow>();
            // The handler detaches the folder callback on every hide, but it only acts when the
            // browser closes with a true result.
            userBrowserUIWindow.OnHide += delegate (MonoBehaviour sender, bool result)
            {
                _userBrowser.OnFolderClickEvent = null;
                if (result)
                {
                    // The chosen path is routed by the mode active when the browser closes, so
                    // each mode refreshes its own dropdowns.
                    if (windowType == WindowType.change)
                    {
                        OtherLocation_UserChange(_userBrowser.path);
                    }
                    else if (windowType == WindowType.edit)
                    {
                        OtherLocation_UserEdit(_userBrowser.path);
                    }

                    if (windowType == WindowType.newUser)
                    {
                        OtherLocation_UserNew(_userBrowser.path);
                    }
                }
            };

            userBrowserUIWindow.Show(true);
        }

        /// <summary>
        /// Deletion is only offered when the active user's manifest loads from disk and is not
        /// already under "Corbeille"; otherwise the click does nothing.
        /// </summary>
        public void OnClickDelete()
        {
            UserManifest.Data activeUserData = new UserManifest.Data();
            
            if (activeUserData.Load((NotifyManager.instance.activeUser as UserBase).manifestFile) && !activeUserData.manifestFile.Contains("Corbeille"))
            {
                ZALRAZO.Unity.UI.UIMessage.Show("Supprimer un utilisateur", $"Voulez-vous supprimer l'utilisateur {activeUserData.firstname} {activeUserData.lastname} ?", true, false);
                // "Oui" runs the deletion; "Non" only closes the message box.
                ZALRAZO.Unity.UI.UIMessage.AddButton("Oui", delegate (object o) { RequestUserDeletion(); }, Color.green);
                ZALRAZO.Unity.UI.UIMessage.AddButton("Non", delegate (object o) { ZALRAZO.Unity.UI.UIMessage.Hide(); }, Color.red);
                // Started after both buttons are added so the message box lays out with them.
                ZALRAZO.Unity.UI.UIMessage.StartRebuildCoroutine();
            }


        }

        /// <summary>
        /// The manifest is reloaded at confirmation time. If that load fails, nothing is deleted
        /// and the message box stays open.
        /// </summary>
        private void RequestUserDeletion()
        {
            UserManifest.Data activeUserData = new UserManifest.Data();

            if (activeUserData.Load((NotifyManager.instance.activeUser as UserBase).manifestFile))
            {
                DeleteUserManifest(activeUserData);
                ZALRAZO.Unity.UI.UIMessage.Hide();
            }
        }

        /// <summary>
        /// Static, but it uses the singleton instance when the deleted user is the active one, so a
        /// live UIUser must exist for that case.
        /// </summary>
        public static void DeleteUserManifest(UserManifest.Data manifestData)
        {
            // Trash layout: userRootPath/Corbeille/Users/<class folder>/<user folder>_<timestamp>,
            // with each level created if missing.
            string deletionFolder = Path.Combine(XREnvironment.userRootPath, "Corbeille");
            if (!Directory.Exists(deletionFolder))
            {
                Directory.CreateDirectory(deletionFolder);
            }

            deletionFolder = Path.Combine(deletionFolder, "Users");
            if (!Directory.Exists(deletionFolder))
            {
                Directory.CreateDirectory(deletionFolder);
            }

            try
            {
                // The user folder is the directory that contains the manifest file.
                string oldUserPath = new DirectoryInfo(manifestData.manifestFile).Parent.FullName;
                string activeUserFile = (NotifyManager.instance.activeUser as UserBase).manifestFile;

                // The class folder name comes from the active user's manifest: the parent of the
                // folder holding it.
                string className = Path.GetFileName(new DirectoryInfo(Path.GetDirectoryName(activeUserFile)).Parent.FullName);
                string deleteFolder = Path.Combine(deletionFolder, className);
                if (!Directory.Exists(deleteFolder))
                {
                    Directory.CreateDirectory(deleteFolder);
                }

                deleteFolder = Path.Combine(deleteFolder, Path.GetFileName(oldUserPath));

                // The timestamp uses local time in dd-MM-yyyy HH-mm form, so it has one-minute
                // resolution. A second deletion of the same user folder within the same minute
                // targets an existing folder; Move then throws and the exception is logged.
                deleteFolder = $"{deleteFolder}_{DateTime.Now.ToString("dd-MM-yyyy HH-mm")}";

                Directory.Move(oldUserPath, deleteFolder);
                // After a successful Move the old path normally no longer exists; this recursive
                // delete only runs if it still does.
                if (Directory.Exists(oldUserPath))
                {
                    Directory.Delete(oldUserPath, true);
                }

                // Deleting the active user repoints it at its folder inside the trash; deleting
                // any other user only shows a notification.
                if (manifestData.manifestFile == activeUserFile)
                {
                    instance.ChangeUserManifestPath(deleteFolder, (NotifyManager.instance.activeUser as UserBase).manifestData, "Suppression d'un utilisateur", "L'utilisateur sélectionné a été supprimé.");
                }
                else
                {
                    NotificationsManager.ShowNotification(NotificationsManager.NotificationType.information, "Suppression d'un utilisateur", "L'utilisateur sélectionné a été supprimé.");
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Paths of 120 characters or more are ignored and nothing changes.
        /// </summary>
        private void OtherLocation_UserChange(string browserPath)
        {
            if (browserPath.Length < 120)
            {
                // A null result makes File.Exists return false, so a folder without a class
                // manifest takes the else branch.
                string manifestFile = ClassManifest.GetClassManifestFromFolder(browserPath);

                if (File.Exists(manifestFile))
                {
                    ClassManifest.Data activeClassData = new ClassManifest.Data();
                    if (activeClassData.Load(manifestFile))
                    {
                        // A class folder was picked: the save location becomes its parent, the
                        // dropdown lists its sibling classes, and it is selected. For example,
                        // picking Root/ClassA lists Root's classes with ClassA selected.
                        _saveLocation.text = Directory.GetParent(browserPath).FullName;
                        _classDropdown.ClearOptions();

                        List<ClassManifest.Data> classes = ClassManifest.GetAllChildClasses(_saveLocation.text);

                        _classDropdown.AddOptions(ClassManifest.GetClassesForDropdown(classes));

                        // Listeners are removed so the programmatic selection does not trigger
                        // OnChangeClassroomDropdown; the users list is refilled explicitly just
                        // below.
                        _classDropdown.onValueChanged.RemoveAllListeners();
                        int classValue = ClassManifest.GetClassIndex(classes, activeClassData);
                        _classDropdown.value = classValue;
                        _classDropdown.onValueChanged.AddListener(OnChangeClassroomDropdown);

                        UpdateUsersDropdownFromClass(classValue, classes);
                    }
                }
                else
                {
                    // Any other folder is treated as a container of classes: it becomes the save
                    // location and its first class is selected.
                    _saveLocation.text = browserPath;
                    _classDropdown.ClearOptions();

                    List<ClassManifest.Data> classes = ClassManifest.GetAllChildClasses(browserPath);

                    _classDropdown.AddOptions(ClassManifest.GetClassesForDropdown(classes));

                    _classDropdown.onValueChanged.RemoveAllListeners();
                    int classValue = 0;
                    _classDropdown.value = classValue;
                    _classDropdown.onValueChanged.AddListener(OnChangeClassroomDropdown);

                    UpdateUsersDropdownFromClass(classValue, classes);
                }
            }
        }

        /// <summary>
        /// Same folder handling as for a user change, with no length limit and no users list to
        /// refill.
        /// </summary>
        private void OtherLocation_UserEdit(string browserPath)
        {
            string manifestFile = ClassManifest.GetClassManifestFromFolder(browserPath);

            if (File.Exists(manifestFile))
            {
                ClassManifest.Data activeClassData = new ClassManifest.Data();
                if (activeClassData.Load(manifestFile))
                {
                    _saveLocation.text = Directory.GetParent(browserPath).FullName;
                    _classDropdown.ClearOptions();

                    List<ClassManifest.Data> classes = ClassManifest.GetAllChildClasses(_saveLocation.text);

                    _classDropdown.AddOptions(ClassManifest.GetClassesForDropdown(classes));

                    _classDropdown.onValueChanged.RemoveAllListeners();
                    int classValue = ClassManifest.GetClassIndex(classes, activeClassData);
                    _classDropdown.value = classValue;
                    _classDropdown.onValueChanged.AddListener(OnChangeClassroomDropdown);
                }
            }
            else
            {
                _saveLocation.text = browserPath;
                _classDropdown.ClearOptions();

                List<ClassManifest.Data> classes = ClassManifest.GetAllChildClasses(browserPath);

                _classDropdown.AddOptions(ClassManifest.GetClassesForDropdown(classes));

                _classDropdown.onValueChanged.RemoveAllListeners();
                _classDropdown.value = 0;
                _classDropdown.onValueChanged.AddListener(OnChangeClassroomDropdown);
            }
        }

        /// <summary>
        /// Same class-folder handling as edit.
        /// </summary>
        private void OtherLocation_UserNew(string browserPath)
        {
            string manifestFile = ClassManifest.GetClassManifestFromFolder(browserPath);

            if (File.Exists(manifestFile))
            {
                ClassManifest.Data activeClassData = new ClassManifest.Data();
                if (activeClassData.Load(manifestFile))
                {
                    _saveLocation.text = Directory.GetParent(browserPath).FullName;
                    List<ClassManifest.Data> classes = ClassManifest.GetAllChildClasses(_saveLocation.text);
                    _classDropdown.ClearOptions();
                    _classDropdown.AddOptions(ClassManifest.GetClassesForDropdown(classes));

                    _classDropdown.onValueChanged.RemoveAllListeners();
                    int classValue = ClassManifest.GetClassIndex(classes, activeClassData);
                    _classDropdown.value = classValue;
                    _classDropdown.onValueChanged.AddListener(OnChangeClassroomDropdown);
                }
            }
            else
            {
                _saveLocation.text = browserPath;
                // For a new classroom only the save location changes, because the class dropdown
                // holds normalized classroom labels rather than classes.
                if (_dataType == DataType.classroom)
                {
                    return;
                }
                _classDropdown.ClearOptions();

                List<ClassManifest.Data> classes = ClassManifest.GetAllChildClasses(_saveLocation.text);

                _classDropdown.AddOptions(ClassManifest.GetClassesForDropdown(classes));

                _classDropdown.onValueChanged.RemoveAllListeners();
                _classDropdown.value = 0;
                _classDropdown.onValueChanged.AddListener(OnChangeClassroomDropdown);
            }
        }

        /// <summary>Callback for the "_otherLocationFileBrowser".</summary>
        /// <param name="folder">Event data.</param>
        private void OnFolderClickEventOtherLocation(string folder)
        {
            // Called for each folder clicked in the browser; the result only enables or disables
            // its validation button.
            if (_dataType == DataType.user)
            {
                if (_windowType == WindowType.change || _windowType == WindowType.edit || _windowType == WindowType.newUser)
                {
                    // In change, edit or new-user mode, validation is allowed on a folder that is a
                    // class or that holds at least one class.
                    _userBrowser.validationButton.interactable = ClassManifest.GetClassManifestFromFolder(folder) != null;
                    if (!_userBrowser.validationButton.interactable)
                    {
                        _userBrowser.validationButton.interactable = ClassManifest.GetAllChildClasses(folder).Count > 0;
                    }
                }
            }
            else
            {
                // Both lookups always run. A new classroom needs a container folder, so any folder
                // that is itself a user or a class disables validation.
                bool userFound = UserManifest.GetUserManifestFromFolder(folder) != null;
                bool classFound = ClassManifest.GetClassManifestFromFolder(folder) != null;

                _userBrowser.validationButton.interactable = !(userFound | classFound);
            }
        }

        #endregion UIUser specific methods

        /// <summary>
        /// Parameterless form for NotifyManager.OnReloadSettings, applied to the current active
        /// user.
        /// </summary>
        private void ReloadSettings()
        {
            ReloadSettings(NotifyManager.instance.activeUser);
        }

        /// <summary>Reloads the settings of all UI settings for the given user and refreshes the displayed user data.</summary>
        /// <param name="user">User whose settings are loaded.</param>
        private void ReloadSettings(IUser user)
        {
            // Order matters: every UISettings loads first, then the OnLoadSettings event (whose
            // exceptions are logged so the rest still runs), then components are resolved in case
            // Awake skipped them, and finally labels are refreshed.
            foreach (UISettings uiSettings in UISettings.instances)
            {
                uiSettings.OnLoadSettings(user);
            }

            try
            {
                OnLoadSettings?.Invoke();
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }

            AssignComponents();

            UpdateContextData();
        }

        /// <summary>
        /// Refreshes the collaborative and root-menu labels from the active user's cached manifest
        /// data.
        /// </summary>
        public void UpdateContextData()
        {
            UserManifest.Data userData = (NotifyManager.instance.activeUser as UserBase).manifestData;
            ClassManifest.Data classData = (NotifyManager.instance.activeUser as UserBase).classManifestData;

            // Class editing is enabled only for a loaded class that is not the default one; with
            // no class data the button is disabled.
            if (classData != null)
            {
                _collabClassEditButton.interactable = !classData.isDefault;
            }
            else
            {
                _collabClassEditButton.interactable = false;
            }
            ClassManifest.UpdateUserLabel(_rootActualUserText, classData, userData, _collabUserName, _collabUserClassroom);
        }

        /// <summary>
        /// Without a list, it defaults to the classes returned by GetParentClasses for the active
        /// class manifest. An index past the end of the list leaves the users dropdown empty.
        /// </summary>
        private void UpdateUsersDropdownFromClass(int newClassValue, List<ClassManifest.Data> classes = null)
        {
            string activeClassFile = (NotifyManager.instance.activeUser as UserBase).classManifestFile;
            if (classes == null)
            {
                classes = ClassManifest.GetParentClasses(activeClassFile);
            }

            _usersDropdown.ClearOptions();
            if (newClassValue < classes.Count)
            {
                string classFolder = Path.GetDirectoryName(classes[newClassValue].manifestFile);
                List<string> availableUsers = new List<string>(10);
                // Each direct subfolder of the class folder counts as a user if it holds a
                // userManifest.json that loads; entries read "First Last".
                foreach (string folder in Directory.GetDirectories(classFolder))
                {
                    // Only the top level of each subfolder is searched, and the first match is
                    // used.
                    string[] userManifestFiles = Directory.GetFiles(folder, "userManifest.json", SearchOption.TopDirectoryOnly);
                    if (userManifestFiles.Length > 0)
                    {
                        UserManifest.Data newUserManifest = new UserManifest.Data();
                        if (newUserManifest.Load(userManifestFiles[0]))
                        {
                            availableUsers.Add($"{newUserManifest.firstname} {newUserManifest.lastname}");
                        }
                    }
                }
                _usersDropdown.AddOptions(availableUsers);
            }
        }

        /// <summary>
        /// Lists the VR user types; any other IUser, including ClassicUser, counts as not VR.
        /// </summary>
        private bool isVRUser()
        {
            IUser user = NotifyManager.instance.activeUser;
            return user is CaveUser || user is RiftUser || user is ViveUser;
        }

        #region Logging

        /// <summary>
        /// Created lazily on first access of the logger property.
        /// </summary>
        private static ZALRAZO.Utils.Log.ILogger _logger;

        /// <summary>
        /// The logger.
        /// </summary>
        public static ZALRAZO.Utils.Log.ILogger logger
        {
            get
            {
                if (_logger == null)
                {
                    // With no ILogging implementation registered, _logger stays null, the lookup
                    // repeats on the next access, and the Log methods below do nothing because of
                    // their null-conditional calls.
                    ILogging _loggingImplementator = ZALRAZO.Utils.Implementator.Get<ILogging>();
                    if(_loggingImplementator != null)
                        _logger = _loggingImplementator.Get("UnityLogger", "UI");
                }
                return _logger;
            }
        }

        /// <summary>
        /// Logs debug messages using the UI logger.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG_UI")]
        public static void Log(string format, params object[] paramList)
        {
            // Conditional("DEBUG_UI") means calls to these three methods are omitted unless the
            // DEBUG_UI symbol is defined where they are called.
            logger?.Info(format, paramList);
        }

        /// <summary>
        /// Logs warning messages using the UI logger.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG_UI")]
        public static void LogWarning(string format, params object[] paramList)
        {
            logger?.Warn(format, paramList);
        }

        /// <summary>
        /// Logs error messages using the UI logger.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG_UI")]
        public static void LogError(string format, params object[] paramList)
        {
            logger?.Error(format, paramList);
        }

        #endregion Logging

        /// <summary>
        /// Explicit IGameObject members forward to the MonoBehaviour's own transform, gameObject
        /// and enabled.
        /// </summary>
        Transform IGameObject.transform => transform;
        GameObject IGameObject.gameObject => gameObject;
        bool IGameObject.enabled { get => enabled; set => enabled = value; }
    }
}
