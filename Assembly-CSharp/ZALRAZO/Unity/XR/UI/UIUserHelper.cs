/*
 * Drives a window that switches, edits, creates and deletes users and classes, which are stored as
 * folders holding manifest files. Show picks a mode and a data kind, each OnClick method fills the
 * controls from the active user held by NotifyManager, and the windowType setter shows or hides
 * the controls for that mode. OK dispatches to one OK_Validate method per mode and kind; each
 * checks the inputs, writes manifests, moves or creates folders, then repoints the active user
 * through ChangeUserManifestPath. The text of the save-location label doubles as the folder class
 * lists are read from, so the file-browser callbacks and the validators share it. Deleting a user
 * moves its folder into a bin folder, deleting a class removes its folder, and the window is
 * refreshed afterwards.
 */
using System.IO;

using UnityEngine;
using UnityEngine.UI;

using UIAdvancedFileBrowser = ZALRAZO.Unity.XR.UI.FileBrowser.UIAdvancedFileBrowser;

namespace ZALRAZO.Unity.XR.UI
{
    using ZALRAZO.Core.Unity;
    using ZALRAZO.Core.Unity.Interfaces;
    using ZALRAZO.Core.Unity.Validator;

    public partial class UIUser
    {
		#region UI body

        /// <summary>
        /// Mode chosen through Show. unknown is the default value of _windowType, and Show ignores
        /// it.
        /// </summary>
        public enum WindowType
        {
            unknown,

            change,
            edit,
            newUser
        }

        /// <summary>
        /// Show takes this as an int and casts it without checking, so 0 selects user and 1
        /// classroom.
        /// </summary>
        enum DataType
        {
            unknown = -1,

            user = 0,
            classroom = 1
        }

        /// <summary>
        /// Must be set before windowType, because the windowType setter reads it to choose which
        /// controls to show. OnClickChange, OnClickEdit and OnClickNew all keep that order.
        /// </summary>
        DataType _dataType = DataType.unknown;
        /// <summary>
        /// Setting the mode rebuilds control visibility before the value is stored. The class
        /// dropdown is always shown, and the users dropdown only in change mode. The edit case
        /// reads the active user's manifests from disk to decide whether the delete button appears.
        /// An unknown value applies only those two dropdown toggles.
        /// </summary>
        public WindowType windowType
        {
            get => _windowType;
            private set
            {
                ((IGameObject)_classDropdown).gameObject.SetActive(true);
                ((IGameObject)_usersDropdown).gameObject.SetActive(value == WindowType.change);

                switch (value)
                {
                    // Switching users needs only the class and user dropdowns plus the location
                    // controls, so every name, label and gender input is hidden.
                    case WindowType.change:
                        ((ITextMeshProUGUI_Wrapper)_windowTitle).text = "Changer d'utilisateur";

                        ((IGameObject)_classLabel).gameObject.SetActive(false);
                        ((IGameObject)_classOther).gameObject.SetActive(false);

                        ((IGameObject)_userFirstName).gameObject.SetActive(false);
                        ((IGameObject)_userLastName).gameObject.SetActive(false);
                        ((IGameObject)_userGenderDropdown).gameObject.SetActive(false);

                        _otherLocationButton.gameObject.SetActive(true);
                        ((IGameObject)_saveLocation).gameObject.SetActive(true);

                        _deleteButton.gameObject.SetActive(false);

                        break;
                    case WindowType.edit:
                        ((IGameObject)_saveLocation).gameObject.SetActive(true);

                        bool canDelete = false;

                        if (_dataType == DataType.classroom)
                        {
                            ((ITextMeshProUGUI_Wrapper)_windowTitle).text = "Éditer la classe actuelle";

                            ((IGameObject)_classLabel).gameObject.SetActive(true);
                            ((IGameObject)_classOther).gameObject.SetActive(false);

                            ((IGameObject)_userFirstName).gameObject.SetActive(false);
                            ((IGameObject)_userLastName).gameObject.SetActive(false);

                            // The other-location button is hidden for class edits, so
                            // OtherLocation_UserEdit is only reached while editing a user.
                            _otherLocationButton.gameObject.SetActive(false);
                            ((IGameObject)_userGenderDropdown).gameObject.SetActive(false);

                            var classData = new ClassManifest.Data();
                            classData.Load(NotifyManager.instance.activeUser.classManifestFile);

                            canDelete = !classData.manifestFile.Contains("Corbeille") && !classData.isDefault;
                            canDelete = false;
                        }
                        else
                        {
                            ((ITextMeshProUGUI_Wrapper)_windowTitle).text = "Éditer l'utilisateur actuel";

                            ((IGameObject)_classOther).gameObject.SetActive(false);
                            ((IGameObject)_classLabel).gameObject.SetActive(false);

                            ((IGameObject)_userFirstName).gameObject.SetActive(true);
                            ((IGameObject)_userLastName).gameObject.SetActive(true);

                            _otherLocationButton.gameObject.SetActive(true);
                            ((IGameObject)_userGenderDropdown).gameObject.SetActive(true);
            
                            // Read from the active user's manifest file on disk, so the delete
                            // decision reflects the saved isDefault flag and path.
                            var userData = new UserManifest.Data();
                            userData.Load(NotifyManager.instance.activeUser.manifestFile);

                            // This is an ordinal, case-sensitive substring test on the full path.
                            // A default user, or a user anywhere below a path containing
                            // "Corbeille" (the bin that DeleteUserManifest fills), can't be
                            // deleted.
                            canDelete = !userData.manifestFile.Contains("Corbeille") && !userData.isDefault;
                        }

                        // In the classroom branch canDelete ends false, so this setter keeps the
                        // delete button hidden for classes.
                        _deleteButton.gameObject.SetActive(canDelete);

                        break;
                    case WindowType.newUser:
                        // Creating a class shows the label field and the class dropdown, which
                        // OnClickNew fills with classroom-type labels. Creating a user shows the
                        // name fields and the gender dropdown instead.
                        if (_dataType == DataType.classroom)
                        {
                            ((ITextMeshProUGUI_Wrapper)_windowTitle).text = "Créer une nouvelle classe";

                            ((IGameObject)_classLabel).gameObject.SetActive(true);
                            ((IGameObject)_classOther).gameObject.SetActive(false);

                            ((IGameObject)_userFirstName).gameObject.SetActive(false);
                            ((IGameObject)_userLastName).gameObject.SetActive(false);
                            ((IGameObject)_userGenderDropdown).gameObject.SetActive(false);
                        }
                        else
                        {
                            ((ITextMeshProUGUI_Wrapper)_windowTitle).text = "Créer un nouvel utilisateur";

                            ((IGameObject)_classLabel).gameObject.SetActive(false);

                            ((IGameObject)_userFirstName).gameObject.SetActive(true);
                            ((IGameObject)_userLastName).gameObject.SetActive(true);
                            ((IGameObject)_userGenderDropdown).gameObject.SetActive(true);
                        }

                        ((IGameObject)_saveLocation).gameObject.SetActive(true);
                        // A record being created has nothing to delete. The other-location button
                        // stays available so the target folder can be changed.
                        _deleteButton.gameObject.SetActive(false);
                        _otherLocationButton.gameObject.SetActive(true);

                        break;
                    default:
                        break;
                }

                // Stored last, so anything run inside the switch still sees the previous mode
                // through _windowType.
                _windowType = value;
            }
        }

        /// <summary>
        /// The label's text is the only store of the selected save folder. Validators and dropdown
        /// handlers read it back through GetAllChildClasses, so writing it changes where classes
        /// are listed and created.
        /// </summary>
        string _saveLocationText
        {
            get => ((ITextMeshProUGUI_Wrapper)_saveLocation).text;
            set => ((ITextMeshProUGUI_Wrapper)_saveLocation).text = value;
        }

        /// <summary>
        /// Serialized as UnityEngine.Object and cast to the interface named in Interface at each
        /// use. An assigned object that lacks that interface makes the cast throw
        /// InvalidCastException.
        /// </summary>
        [Header("General fields")]
        [SerializeField, Required, Interface(typeof(ITextMeshProUGUI_Wrapper))]
        UnityEngine.Object _windowTitle;

        #region User info

        [Header("User info")]
        [SerializeField, Required, Interface(typeof(ITextMeshProInputField_Wrapper))]
        UnityEngine.Object _userFirstName;
        [SerializeField, Required, Interface(typeof(ITextMeshProInputField_Wrapper))]
        UnityEngine.Object _userLastName;

        /// <summary>
        /// Lists the users of the class chosen in _classDropdown and is filled only in change mode.
        /// Its index is used directly on the list from GetAllUsersFromClass in
        /// OK_ValidateChangeUser.
        /// </summary>
        [SerializeField, Required, Interface(typeof(ITextMeshProDropdown_Wrapper))]
        UnityEngine.Object _usersDropdown;
        [SerializeField, Required, Interface(typeof(ITextMeshProDropdown_Wrapper))]
        UnityEngine.Object _userGenderDropdown;

        #endregion

        #region Class info

        /// <summary>
        /// Holds one of two option sets. In user modes it holds class folders; when editing or
        /// creating a class it holds ClassManifest.Data.normalizedClassroomLabels, and the index is
        /// cast to NormalizedClassroom.
        /// </summary>
        [Header("Classroom info")]
        [SerializeField, Required, Interface(typeof(ITextMeshProDropdown_Wrapper))]
        UnityEngine.Object _classDropdown;
        /// <summary>
        /// Free-text class indicator. It is shown in classroom mode only while the class dropdown
        /// is at index 0, and the class validators require it in that case.
        /// </summary>
        [SerializeField, Required, Interface(typeof(ITextMeshProInputField_Wrapper))]
        UnityEngine.Object _classOther;
        /// <summary>
        /// Class name. OK_ValidateEditClass and OK_ValidateNewClass require 1 to 24 characters.
        /// </summary>
        [SerializeField, Required, Interface(typeof(ITextMeshProInputField_Wrapper))]
        UnityEngine.Object _classLabel;

        #endregion

        [SerializeField, Required, Interface(typeof(ITextMeshProUGUI_Wrapper))]
        UnityEngine.Object _saveLocation;
        /// <summary>
        /// Carries both error and information messages. DisplayMessage shows it, and DoUpdate hides
        /// it once the timer runs out.
        /// </summary>
        [SerializeField, Required, Interface(typeof(ITextMeshProUGUI_Wrapper))]
        UnityEngine.Object _errorMessage;

        [SerializeField, Required]
        Button _applyButton;

        [SerializeField, Required]
        Button _otherLocationButton;
            
        /// <summary>
        /// The windowType setter shows this only in edit mode, for a user that passes the bin and
        /// default checks.
        /// </summary>
        [SerializeField, Required]
        Button _deleteButton;
		
		#endregion

        #region Public Calls

        /// <summary>
        /// Backing field for windowType. It stays unknown until Show picks a mode through the
        /// setter.
        /// </summary>
        WindowType _windowType;
        /// <summary>
        /// Set once in AsyncInit to the window's parent at that moment.
        /// </summary>
        public UnityEngine.Transform originalParent { get; set; }
        /// <summary>
        /// Static handle that the static DeleteUserManifest uses to call ChangeUserManifestPath and
        /// DisplayMessage.
        /// </summary>
        public static UIUser instance { get; private set; }

        /// <summary>
        /// Raised after every new-user or new-class validation, whether the input passed or not.
        /// </summary>
        public event ZALRAZO.Core.EmptyEvent OnValidatePopup;
        /// <summary>
        /// Raised at the end of ChangeUserManifestPath, after the active user's path and manifest
        /// data have been replaced.
        /// </summary>
        public event ZALRAZO.Core.EmptyEvent OnUserManifestChanged;
        /// <summary>
        /// Raised by ReloadSettings during AsyncInit and whenever NotifyManager sends Message.LOAD.
        /// </summary>
        public event ZALRAZO.Core.EmptyEvent OnLoadSettings;

        /// <summary>
        /// The first window becomes instance and caches the reflection handle on UserBase's private
        /// static _userPath. GetField returns null if no such field exists, and the later SetValue
        /// calls in ChangeUserManifestPath and OK_ValidateEditClass would then throw. A window that
        /// finds a live instance destroys its own GameObject and skips base.Awake.
        /// </summary>
        public override void Awake()
        {
            if (instance.IsDestroyed())
            {
                instance = this;

                // Get the field info of the userPath
                _userPathFieldInfo = typeof(UserBase).GetField("_userPath", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);

                base.Awake();
            }
            else
            {
                Destroy(gameObject);
            }
        }

        /// <summary>
        /// Wires the class dropdown and the three buttons, hides the message label until
        /// DisplayMessage is called, and subscribes to NotifyManager, which OnDestroy undoes. It
        /// raises OnLoadSettings once before the base coroutine runs.
        /// </summary>
        public override System.Collections.IEnumerator AsyncInit()
        {
            // Add a delegate on the dropdown
            ((ITextMeshProDropdown_Wrapper)_classDropdown).onValueChanged.AddListener(OnChangeClassroomDropdown);
            
            ((IGameObject)_errorMessage).gameObject.SetActive(false);
            _applyButton.onClick.AddListener(OnClickOK);

            _otherLocationButton.onClick.AddListener(OnClickOtherLocation);

            _deleteButton.onClick.AddListener(OnClickDelete);

            // Get our parent so we can set it as our parent when we open / close this window.
            originalParent = transform.parent;

            NotifyManager.instance.OnMessage += OnMessage;

            ReloadSettings();

            yield return base.AsyncInit();
        }

        public override void DoUpdate()
        {
            base.DoUpdate();

            // _hideErrorMessageEvent stays -1 until the first DisplayMessage. Using unscaled time
            // keeps the timer running while Time.timeScale is 0. Example: a message shown at 10.0
            // s is hidden on the first visible frame after 13.0 s.
            if ((visible) &&
                (_hideErrorMessageEvent > -1))
                if (Time.unscaledTime > _hideErrorMessageEvent)
                {
                    ((IGameObject)_errorMessage).gameObject.SetActive(false);

                    RebuildLayoutAsync();
                }
        }

        /// <summary>
        /// Only the current singleton clears instance, so a duplicate destroyed in Awake leaves the
        /// live one in place. The handler is removed only while a NotifyManager instance is still
        /// present.
        /// </summary>
        public override void OnDestroy()
        {
            if (instance == this)
            {
                instance = null;
            }

            if (NotifyManager.instance != null)
                NotifyManager.instance.OnMessage -= OnMessage;

            base.OnDestroy();
        }

        /// <summary>
        /// Only Message.LOAD sent by NotifyManager itself re-raises OnLoadSettings; any other
        /// message or sender is ignored.
        /// </summary>
        void OnMessage(MonoBehaviour sender, string message, params object[] parameters)
        {
            if (message == Message.LOAD)
                if (sender is NotifyManager)
                {
                    ReloadSettings();
                }
        }

        #endregion

		#region Callbacks

        /// <summary>
        /// Entry point for callers. dataType is cast to DataType, so 0 means user and 1 classroom.
        /// Change mode ignores dataType and always works on users, and unknown does nothing.
        /// DeleteCurrentClassManifest calls this again with the current mode to refresh the
        /// controls.
        /// </summary>
        public void Show(WindowType windowType, int dataType = 0)
        {
            switch (windowType)
            {
                case WindowType.change:
                    OnClickChange();
                    break;
                case WindowType.edit:
                    OnClickEdit(dataType);
                    break;
                case WindowType.newUser:
                    OnClickNew(dataType);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Prepares the switch-user view. The class list comes from the parents of the active
        /// user's class manifest, or of the default class manifest when the active user's path
        /// contains "Corbeille". The users dropdown is then filled for the selected class.
        /// OK_ValidateChangeUser and OnChangeClassroomDropdown later index
        /// GetAllChildClasses(_saveLocationText) with the same dropdown index, so both lists must
        /// order classes the same way.
        /// </summary>
        void OnClickChange()
        {
            _dataType = DataType.user;
            windowType = WindowType.change;

            // Load the active user manifest
            var newSourceClassroom = new UserManifest.Data();
            newSourceClassroom.Load(NotifyManager.instance.activeUser.manifestFile);

            string path;
            ClassManifest.Data activeClassroom = NotifyManager.instance.activeUser.classManifestData;

            // If it's the bin, move to the default class
            if (newSourceClassroom.manifestFile.Contains("Corbeille"))
            {
                path = Path.Combine(XREnvironment.userRootPath, XREnvironment.DEFAULT_CLASS);
                path = Path.Combine(path, XREnvironment.CLASS_MANIFEST_FILENAME);

                // The default class manifest is loaded only when it exists. path is used for the
                // class list and the save location either way.
                if (File.Exists(path))
                {
                    activeClassroom.Load(path);
                }
            }
            else
            {
                path = NotifyManager.instance.activeUser.classManifestFile;
            }

            var wrapper = ((ITextMeshProDropdown_Wrapper)_classDropdown);

            // Clear current options.
            wrapper.ClearOptions();
            
            var classes = ClassManifest.GetParentClasses(path);
            var options = ClassManifest.GetClassesForDropdown(classes);

            wrapper.AddOptions(options);

            #region Find the current active class

            // Detaching the runtime listeners around the assignment keeps
            // OnChangeClassroomDropdown from running for this programmatic selection. Any other
            // runtime listener on this event is dropped too, and only OnChangeClassroomDropdown is
            // added back.
            wrapper.onValueChanged.RemoveAllListeners();
            
            var value = ClassManifest.GetClassIndex(classes, activeClassroom);
            wrapper.value = value;
                
            wrapper.onValueChanged.AddListener(OnChangeClassroomDropdown);
            
            #endregion

            #region Get all users from our cuurent selected class

            // Passes the same list that built the options, so the users shown belong to the class
            // at the selected index.
            UpdateUsersDropdownFromClass(value, classes);
            #endregion

            // We set our save location to the folder holding the class folder.
            _saveLocationText = Directory.GetParent(path).Parent.FullName;

            // Shows the window through the base UIWindow. The save location has by now become the
            // folder two levels above the class manifest: for root/ClassA/<manifest> it is root.
            Show(true);
        }

        /// <summary>
        /// Fills the edit view for the active user or the active class, both read again from disk.
        /// In user mode a failed load logs an error. In either mode the window still opens, with an
        /// empty class dropdown, when loading fails.
        /// </summary>
        void OnClickEdit(int dataType)
        {            
            // Update to show accordingly for user/class
            _dataType = (DataType)dataType;

            windowType = WindowType.edit;

            // Set dropdown to highlight the current class
            string sourceClassPath = NotifyManager.instance.activeUser.classManifestFile;

            // Uses the same two-level parent as OnClickChange: the folder that holds the active
            // class folder.
            _saveLocationText = Directory.GetParent(sourceClassPath).Parent.FullName;

            var classDropdownWrapper = ((ITextMeshProDropdown_Wrapper)_classDropdown);

            classDropdownWrapper.ClearOptions();

            if (_dataType == DataType.user)
            {
                #region Fill up all accessible classes
                ClassManifest.Data data = new();
                UserManifest.Data user = new();

                if ((data.Load(NotifyManager.instance.activeUser.classManifestFile)) &&
                    (user.Load(NotifyManager.instance.activeUser.manifestFile)))
                {
                    // The options come from GetParentClasses, while OK_ValidateEditUser indexes
                    // GetAllChildClasses(_saveLocationText), so the shared index assumes both
                    // lists agree in order. The listeners stay attached for the value assignment,
                    // and in edit-user mode OnChangeClassroomDropdown does nothing.
                    var classes = ClassManifest.GetParentClasses(NotifyManager.instance.activeUser.classManifestFile);
                                            
                    classDropdownWrapper.AddOptions(ClassManifest.GetClassesForDropdown(classes));
                    // Set the value accordingly.
                    classDropdownWrapper.value = ClassManifest.GetClassIndex(classes, data);
                    
                    ((ITextMeshProInputField_Wrapper)_userFirstName).text = user.firstname;
                    ((ITextMeshProInputField_Wrapper)_userLastName).text = user.lastname;

                    ((ITextMeshProDropdown_Wrapper)_userGenderDropdown).value = (int)user.gender;
                }
                else
                {
                    Debug.LogError("Unable to load the class manifest or user manifest");
                }
                #endregion
            }
            else
            {
                #region Fill up existing tags.
                ClassManifest.Data data = new();

                if (data.Load(NotifyManager.instance.activeUser.classManifestFile))
                {
                    // Fill in the user info
                    ((ITextMeshProInputField_Wrapper)_classOther).text = data.additionalClassroom;
                    ((ITextMeshProInputField_Wrapper)_classLabel).text = data.classLabel;

                    // Update the dropdown.
                    classDropdownWrapper.AddOptions(ClassManifest.Data.normalizedClassroomLabels);
                    // The dropdown index equals the NormalizedClassroom value, the same cast that
                    // OK_ValidateEditClass applies in reverse. This assignment can run
                    // OnChangeClassroomDropdown, which toggles _classOther for index 0; the next
                    // line then sets _classOther from the loaded normalizedClassroom.
                    classDropdownWrapper.value = (int)data.normalizedClassroom;
                    ((IGameObject)_classOther).gameObject.SetActive(data.normalizedClassroom == ClassManifest.Data.NormalizedClassroom.Other);
                }
                #endregion
            }

            Show(true);
        }

        /// <summary>
        /// Clears the inputs and fills the class dropdown. A new user gets every child class under
        /// XREnvironment.userRootPath; a new class gets the classroom-type labels. The save
        /// location resets to userRootPath, which OK_ValidateNewUser and OK_ValidateNewClass read
        /// back.
        /// </summary>
        void OnClickNew(int dataType)
        {
            _dataType = (DataType)dataType;
            windowType = WindowType.newUser;

            var classDropdownWrapper = ((ITextMeshProDropdown_Wrapper)_classDropdown);

            classDropdownWrapper.ClearOptions();      
            
            if (_dataType == DataType.user)
            {
                ((ITextMeshProInputField_Wrapper)_userFirstName).text = string.Empty;
                ((ITextMeshProInputField_Wrapper)_userLastName).text = string.Empty;

                // Listed with GetAllChildClasses, the same call that OK_ValidateNewUser indexes
                // with this dropdown's value.
                var parentsClasses = ClassManifest.GetAllChildClasses(XREnvironment.userRootPath);
                classDropdownWrapper.AddOptions(ClassManifest.GetClassesForDropdown(parentsClasses));
            }
            else
            {
                ((ITextMeshProInputField_Wrapper)_classOther).text = string.Empty;
                ((ITextMeshProInputField_Wrapper)_classLabel).text = string.Empty;

                classDropdownWrapper.AddOptions(ClassManifest.Data.normalizedClassroomLabels);
            }

            // Update the dropdown display
            classDropdownWrapper.value = 1;

            // Update our location display
            _saveLocationText = XREnvironment.userRootPath;            

            // Index 1 has been preselected in both modes. In classroom mode index 0 is the one
            // that reveals _classOther, so the free-text field starts hidden.
            Show(true);
        }

        /// <summary>
        /// In classroom modes, index 0 reveals the free-text indicator and the manual layout is
        /// rebuilt to fit it. In change mode, the users dropdown is refilled for the chosen class
        /// from GetAllChildClasses(_saveLocationText). Edit-user and new-user modes ignore the
        /// change until OK reads the value.
        /// </summary>
        void OnChangeClassroomDropdown(int newValue)
        {
            if (_dataType == DataType.classroom)
            {
                ((IGameObject)_classOther).gameObject.SetActive(newValue == 0);

                _manualLayout.Rebuild();
            }
            else if (_windowType == WindowType.change)
            {
                var subClassList = ClassManifest.GetAllChildClasses(_saveLocationText);

                UpdateUsersDropdownFromClass(newValue, subClassList);
            }
        }

        /// <summary>
        /// Dispatches on mode and data kind. Each validator reports through DisplayMessage, and its
        /// bool result is discarded here.
        /// </summary>
        void OnClickOK()
        {
            switch (windowType)
            {
                case WindowType.change:
                    OK_ValidateChangeUser();                    
                    break;
                case WindowType.edit:
                    if (_dataType == DataType.user)
                        OK_ValidateEditUser();
                    else
                        OK_ValidateEditClass();
                    break;
                case WindowType.newUser:
                    if (_dataType == DataType.user)
                        OK_ValidateNewUser();
                    else
                        OK_ValidateNewClass();
                    break;
                default:
                    break;
            }
        }

        #region Validate Delegates

        /// <summary>
        /// Resolves the selected class by its dropdown index in
        /// GetAllChildClasses(_saveLocationText), then the selected user by the users-dropdown
        /// index in GetAllUsersFromClass. An index past the end of the class list makes the indexer
        /// throw ArgumentOutOfRangeException. When the class has no users, an error is shown and
        /// the active user is left unchanged.
        /// </summary>
        bool OK_ValidateChangeUser()
        {
            // Request all source classroom
            var sourceClassroom = ClassManifest.GetAllChildClasses(_saveLocationText);
            var currentSourceValue = ((ITextMeshProDropdown_Wrapper)_classDropdown).value;

            // Request all users from our newly selected source class
            var users = ClassManifest.GetAllUsersFromClass(sourceClassroom[currentSourceValue]);

            // Check if we have more than 0 results
            var result = users.Count > 0;

            if (result)
            {
                // Save our current user so we don't lose changes before switching.
                NotifyManager.instance.activeUser.Save();

                // The active user has just been saved. ChangeUserManifestPath expects the selected
                // user's folder, not its manifest file.
                var selectedUserPath = Path.GetDirectoryName(users[((ITextMeshProDropdown_Wrapper)_usersDropdown).value].manifestFile);

                // No userData is passed, so ChangeUserManifestPath takes activeUser.manifestData
                // as it reads after the path change.
                ChangeUserManifestPath(selectedUserPath, null, "Changement d'utilisateur", "L'utilisateur actuel a été changé.");
            }
            else
            {
                DisplayMessage("Impossible de trouver des utilisateurs", MessageType.error);
            }

            return result;
        }

        /// <summary>
        /// Validates the names, then edits a freshly loaded copy of the active user's manifest and
        /// saves it before any folder move, so the edits are written even if the move fails. When
        /// the class picked in the dropdown has a different manifest file, the whole user folder
        /// moves into that class folder. Either way, the active user is repointed at the resulting
        /// folder with the edited data.
        /// </summary>
        bool OK_ValidateEditUser()
        {
            bool resultFirstName = CheckUserNameInputs();
            bool resultClassName = true;

            // Check our class name validity
            if ((_dataType == DataType.classroom) && (((ITextMeshProDropdown_Wrapper)_classDropdown).value == 0))
            {
                var classOther = (ITextMeshProInputField_Wrapper)_classOther;
                resultClassName = !string.IsNullOrEmpty(classOther.text) && (classOther.text.Length < __MAX_INPUT_LENGTH);
            }

            var result = resultFirstName && resultClassName;

            if (result)
            {
                var userManifestData = NotifyManager.instance.activeUser.manifestData;
                var classManifestData = NotifyManager.instance.activeUser.classManifestData;

                var newManifestData = new UserManifest.Data();

                if (newManifestData.Load(userManifestData.manifestFile))
                {
                    newManifestData.firstname = ((ITextMeshProInputField_Wrapper)_userFirstName).text;
                    newManifestData.lastname = ((ITextMeshProInputField_Wrapper)_userLastName).text;
                    // The gender dropdown index is cast straight to Gender, so the option order
                    // must match the enum.
                    newManifestData.gender = (Gender)((ITextMeshProDropdown_Wrapper)_userGenderDropdown).value;
                    
                    // Save the new user data.
                    newManifestData.Save();

                    var dropdownValue = ((ITextMeshProDropdown_Wrapper)_classDropdown).value;

                    // Indexing GetAllChildClasses(_saveLocationText) with the class dropdown value
                    // assumes that OnClickEdit or OtherLocation_UserEdit filled the options in the
                    // same order.
                    var sourceClassroom = ClassManifest.GetAllChildClasses(_saveLocationText)[dropdownValue];

                    string newUserPath;

                    // Manifest paths are compared as ordinal, case-sensitive strings.
                    if (sourceClassroom.manifestFile != classManifestData.manifestFile)
                    {
                        // Only move the user is the source classroom are different
                        var sourceUserDirectory = Path.GetDirectoryName(userManifestData.manifestFile);
                        var sourceUserFolder = Path.GetFileName(sourceUserDirectory);

                        // Example: user folder root/ClassA/U1 and target manifest
                        // root/ClassB/<manifest> give root/ClassB/U1.
                        var newUserDirectory = Path.Combine(Path.GetDirectoryName(sourceClassroom.manifestFile), sourceUserFolder);

                        try
                        {
                            // Directory.Move throws when the destination already exists, and also
                            // on any other failure to move. Every such exception lands in the
                            // catch below.
                            Directory.Move(sourceUserDirectory, newUserDirectory);

                            newUserPath = newUserDirectory;
                        }
                        catch (System.Exception exception)
                        {
                            // On failure the user keeps its old folder, and the edited manifest
                            // already saved there is still applied through ChangeUserManifestPath.
                            Debug.LogException(exception);

                            // Change our path to the original, the user hasn't moved.
                            newUserPath = Path.GetDirectoryName(userManifestData.manifestFile);
                            DisplayMessage("Le dossier de destination existe déjà", MessageType.error);
                        }
                    }
                    else
                    {
                        newUserPath = Path.GetDirectoryName(userManifestData.manifestFile);
                    }

                    ChangeUserManifestPath(newUserPath, newManifestData, "Édition de l'utilisateur", "L'utilisateur actuel a été édité.");
                }
                else
                {
                    Debug.LogErrorFormat("Unable to load the user manifest file {0}", userManifestData.manifestFile);
                }
            }
            else
            {
                string message = string.Empty;

                if (!resultFirstName)
                {
                    message = "Nom ou prénom de l'utilisateur incorrect";
                }

                // Both failures are joined with a newline. DisplayMessage sizes the box from the
                // line count, so two lines give (2 + 1) × 30 = 90 units of height.
                if (!resultClassName)
                {
                    message = !string.IsNullOrEmpty(message)
                            ? string.Format("{0}\nClasse de l'utilisateur incorrecte", message)
                            : "Classe de l'utilisateur incorrecte";
                }

                DisplayMessage(message, MessageType.error);
            }

            return result;
        }

        /// <summary>
        /// Repoints the active user at a folder. The private static _userPath on UserBase is
        /// cleared through reflection before userPath is assigned. manifestData is then replaced
        /// with userData, or, when userData is null, with what activeUser.manifestData returns
        /// after the path change. The method then raises a notification, shows the same text in the
        /// window and raises OnUserManifestChanged. Callers pass a directory, not a manifest file.
        /// </summary>
        void ChangeUserManifestPath(string newUserPath, UserManifest.Data userData = null, string popupTitle = "Édition de l'utilisateur", string popupMessage = "L'utilisateur actuel a été édité.")
        {
            _userPathFieldInfo.SetValue(null, null);

            // Switch to our selected user.            
            NotifyManager.instance.activeUser.userPath = newUserPath;
            
            if (userData == null)
                userData = NotifyManager.instance.activeUser.manifestData;
            
            NotifyManager.instance.activeUser.manifestData = userData;

            // Display our notification.
            ZALRAZO.Unity.XR.NotificationsManager.ShowNotification(ZALRAZO.Unity.XR.NotificationsManager.NotificationType.information, popupTitle, popupMessage);

            // Display a message in the popup when done.
            DisplayMessage(popupMessage, MessageType.information);

            OnUserManifestChanged?.Invoke();
        }

        /// <summary>
        /// Requires a 1 to 24 character label, plus a 1 to 24 character indicator when the dropdown
        /// is at index 0. It edits a fresh copy of the active class manifest. When the resulting
        /// classFolder is non-empty and differs from the current one, it renames the class folder,
        /// repoints the active user inside it, saves the manifest at its new place and replaces
        /// activeUser.classManifestData. Saving and both messages happen only on that rename path.
        /// </summary>
        bool OK_ValidateEditClass()
        {
            ITextMeshProInputField_Wrapper classLabel = (ITextMeshProInputField_Wrapper)_classLabel;
            ITextMeshProInputField_Wrapper classOther = (ITextMeshProInputField_Wrapper)_classOther;

            var resultLabel = !string.IsNullOrEmpty(classLabel.text) && (classLabel.text.Length < __MAX_INPUT_LENGTH);

            var resultOther = true;

            if (((ITextMeshProDropdown_Wrapper)_classDropdown).value == 0)
            {                
                resultOther = !string.IsNullOrEmpty(classOther.text) && (classOther.text.Length < __MAX_INPUT_LENGTH);
            }
            
            var result = resultLabel && resultOther;

            if (result)
            {
                // We need to modify the current class we are currently working with.
                var sourceClassroomData = NotifyManager.instance.activeUser.classManifestData;
                var userManifestData = NotifyManager.instance.activeUser.manifestData;

                var classDataToModify = new ClassManifest.Data();
                if (classDataToModify.Load(sourceClassroomData.manifestFile))
                {
                    // Editing always clears isDefault on the copy, so a saved default class
                    // becomes an ordinary one.
                    classDataToModify.isDefault = false;
                    classDataToModify.classLabel = classLabel.text;
                    classDataToModify.normalizedClassroom = (ClassManifest.Data.NormalizedClassroom)((ITextMeshProDropdown_Wrapper)_classDropdown).value;
                    classDataToModify.additionalClassroom = classOther.text;

                    // classFolder is read after the new label, type and indicator have been
                    // assigned.
                    var newClassFolder = classDataToModify.classFolder;

                    if ((newClassFolder.Length > 0) && (newClassFolder != sourceClassroomData.classFolder))
                    {
                        var oldClassFolder = Path.GetDirectoryName(sourceClassroomData.manifestFile);
                        // Example: old manifest root/ClassA/<manifest> gives oldClassFolder
                        // root/ClassA, and a classFolder of ClassB gives newClassFolderPath
                        // root/ClassB.
                        var newClassFolderPath = Path.Combine(Path.GetDirectoryName(oldClassFolder), newClassFolder);

                        // This is the active user's own folder name, for example U1 for
                        // root/ClassA/U1/<user manifest>. It is reattached under the renamed
                        // class, which assumes the active user lives directly in this class.
                        var editUserFolderName = Path.GetFileName(Path.GetDirectoryName(userManifestData.manifestFile));

                        // Move our userRoot to the new path
                        try
                        {
                            Directory.Move(oldClassFolder, newClassFolderPath);

                            // Cleared as in ChangeUserManifestPath, before userPath is assigned.
                            _userPathFieldInfo.SetValue(null, null);
                            
                            NotifyManager.instance.activeUser.userPath = Path.Combine(newClassFolderPath, editUserFolderName);

                            // Updated before Save() so that the manifest's recorded path matches
                            // the moved folder.
                            classDataToModify.manifestFile = Path.Combine(newClassFolderPath, XREnvironment.CLASS_MANIFEST_FILENAME);

                            classDataToModify.Save();

                            // Change our source.
                            NotifyManager.instance.activeUser.classManifestData = classDataToModify;

                            ZALRAZO.Unity.XR.NotificationsManager.ShowNotification(ZALRAZO.Unity.XR.NotificationsManager.NotificationType.information, "Édition de la classe", "La classe actuelle a été éditée.");

                            // Display a message in the popup when done.
                            DisplayMessage("La classe actuelle a été éditée", MessageType.information);
                        }
                        catch (System.Exception exception)
                        {
                            // A failed move or save is only logged. No message appears in the
                            // window, and any step that finished before the exception stays done.
                            Debug.LogException(exception);
                        }
                    }
                }
            }
            else
            {
                string message = string.Empty;

                if (!resultLabel)
                {
                    message = "Nom de la classe incorrect";
                }

                if (!resultOther)
                {
                    message = !string.IsNullOrEmpty(message)
                            ? string.Format("{0}\nIndicateur de classe incorrect", message)
                            : "Indicateur de classe incorrect";
                }

                // Display an error message in the popup when done.
                DisplayMessage(message, MessageType.error);
            }

            return result;
        }

        /// <summary>
        /// Creates a user folder, named from the first and last names, inside the class chosen in
        /// the dropdown, saves a manifest there and makes it the active user. Nothing is created
        /// when the class manifest fails to load, when the cleaned folder name is empty, or when a
        /// folder with that name already exists, and none of these cases shows a message.
        /// OnValidatePopup is raised afterwards whatever the outcome.
        /// </summary>
        bool OK_ValidateNewUser()
        {
            bool result = CheckUserNameInputs();

            // Save
            if (result)
            {
                var manifestData = new UserManifest.Data
                {
                    firstname = ((ITextMeshProInputField_Wrapper)_userFirstName).text,
                    lastname = ((ITextMeshProInputField_Wrapper)_userLastName).text,
                    gender = (Gender)((ITextMeshProDropdown_Wrapper)_userGenderDropdown).value
                };

                var sourceClassData = new ClassManifest.Data();
                // Indexes GetAllChildClasses(_saveLocationText), the list that OnClickNew or
                // OtherLocation_UserNew put into the dropdown.
                var sourceClassPath = ClassManifest.GetAllChildClasses(_saveLocationText)[((ITextMeshProDropdown_Wrapper)_classDropdown).value].manifestFile;

                if (sourceClassData.Load(sourceClassPath))
                {
                    // Create folder
                    string userFolderName = string.Format("{0} {1}", manifestData.firstname, manifestData.lastname).Trim();
                    // Trim removes invalid file-name characters only at the two ends; characters
                    // inside the name stay. Example: first name "A" and last name "B" give the
                    // folder "A B".
                    userFolderName = userFolderName.Trim(Path.GetInvalidFileNameChars());

                    if (userFolderName.Length > 0)
                    {
                        string folderPath = Path.Combine(Path.GetDirectoryName(sourceClassPath), userFolderName);

                        if (!Directory.Exists(folderPath))
                        {
                            Directory.CreateDirectory(folderPath);

                            var filePath = Path.Combine(folderPath, XREnvironment.USER_MANIFEST_FILENAME);
                            // Written to folderPath/USER_MANIFEST_FILENAME, the file name that
                            // UpdateUsersDropdownFromClass and OnClickDelete search for.
                            manifestData.Save(filePath);

                            ChangeUserManifestPath(folderPath, manifestData, "Création d'un utilisateur", "Un nouvel utilisateur a été crée.");
                        }
                    }
                }
            }
            else
            {
                string message = "Nom ou prénom de l'utilisateur incorrect";

                // Display an error message in the popup when done.
                DisplayMessage(message, MessageType.error);
            }

            // Trigger our popup callback
            try
            {
                // A handler exception is logged so the result is still returned. Handlers after
                // the throwing one don't run.
                OnValidatePopup?.Invoke();
            }
            catch (System.Exception exception)
            {
                Debug.LogException(exception);
            }

            return result;
        }

        /// <summary>
        /// Applies the same input checks as OK_ValidateEditClass, then creates a folder named by
        /// classFolder under the save location and writes a non-default class manifest into it. The
        /// active user and class stay unchanged. An empty folder name or an existing folder leaves
        /// the disk untouched and shows no message.
        /// </summary>
        bool OK_ValidateNewClass()
        {
            ITextMeshProInputField_Wrapper classLabel = (ITextMeshProInputField_Wrapper)_classLabel;
            ITextMeshProInputField_Wrapper classOther = (ITextMeshProInputField_Wrapper)_classOther;

            var resultLabel = !string.IsNullOrEmpty(classLabel.text) && (classLabel.text.Length < __MAX_INPUT_LENGTH);
            
            var resultOther = true;

            if (((ITextMeshProDropdown_Wrapper)_classDropdown).value == 0)
            {                
                resultOther = !string.IsNullOrEmpty(classOther.text) && (classOther.text.Length < __MAX_INPUT_LENGTH);
            }

            var result = resultLabel && resultOther;

            if (result)
            {
                var classManifestData = new ClassManifest.Data
                {
                    isDefault = false,
                    classLabel = classLabel.text,
                    normalizedClassroom = (ClassManifest.Data.NormalizedClassroom)((ITextMeshProDropdown_Wrapper)_classDropdown).value,
                    additionalClassroom = classOther.text
                };

                string classFolderName = classManifestData.classFolder;

                if (classFolderName.Length > 0)
                {
                    // _saveLocationText is userRootPath unless OtherLocation_UserNew has replaced
                    // it with a browsed folder.
                    string folderPath = Path.Combine(_saveLocationText, classFolderName);

                    if (!Directory.Exists(folderPath))
                    {
                        Directory.CreateDirectory(folderPath);

                        string filepath = Path.Combine(folderPath, XREnvironment.CLASS_MANIFEST_FILENAME);                        
                        classManifestData.Save(filepath);

                        ZALRAZO.Unity.XR.NotificationsManager.ShowNotification(ZALRAZO.Unity.XR.NotificationsManager.NotificationType.information, "Création d'une classe", "Une nouvelle classe a été crée.");

                        // Display a message in the popup when done.
                        DisplayMessage("Une nouvelle classe a été crée", MessageType.information);
                    }
                }
            }
            else
            {
                string message = string.Empty;

                if (!resultLabel)
                {
                    message = "Nom de la classe incorrect";
                }

                if (!resultOther)
                {
                    message = !string.IsNullOrEmpty(message) 
                            ? string.Format("{0}\nIndicateur de classe incorrect", message)
                            : "Indicateur de classe incorrect";
                }

                // Display an error message in the popup when done.
                DisplayMessage(message, MessageType.error);
            }

            // Trigger our popup callback
            try
            {
                // Raised for both valid and invalid input, and any handler exception is only
                // logged.
                OnValidatePopup?.Invoke();
            }
            catch (System.Exception exception)
            {
                Debug.LogException(exception);
            }

            return result;
        }

        // Other locations buttons
        void OnClickOtherLocation()
        {
            // Uses the shared file browser. Folder clicks run OnFolderClickEventOtherLocation,
            // which enables OK only for acceptable folders, and the browser shows only files
            // matching the class manifest name. When the browser hides with a true result, the
            // chosen path goes to the handler for the current mode. The folder-click handler is
            // removed either way.
            UIAdvancedFileBrowser userBrowser = UIAdvancedFileBrowser.instance;

            userBrowser.OnFolderClickEvent += OnFolderClickEventOtherLocation;
            userBrowser.fileMask = XREnvironment.CLASS_MANIFEST_FILENAME;
            userBrowser.validationButton.interactable = false;

            // windowType is read when the browser hides, not when it opens.
            userBrowser.OnHide += (sender, result) => 
            {
            	userBrowser.OnFolderClickEvent -= OnFolderClickEventOtherLocation;

                if (result == true)
                {
                    if (windowType == WindowType.change)
                    {
                        OtherLocation_UserChange(userBrowser.path);
                    }
                    else if (windowType == WindowType.edit)
                    {
                        OtherLocation_UserEdit(userBrowser.path);
                    }

                    if (windowType == WindowType.newUser)
                    {
                        OtherLocation_UserNew(userBrowser.path);
                    }
                }
            };

            userBrowser.Show(true);
        }

        /// <summary>
        /// Asks for confirmation before deleting. A user or class whose manifest fails to load, or
        /// whose path contains "Corbeille", gets no dialog. For a class holding user manifests at
        /// any depth, the dialog offers to delete everything or to move the users to the default
        /// class first.
        /// </summary>
        void OnClickDelete()
        {
            if (_dataType == DataType.user)
            {
                UserManifest.Data userData = new();
                if (userData.Load(NotifyManager.instance.activeUser.manifestFile) &&
                   (!userData.manifestFile.Contains("Corbeille")))
                {
                    ZALRAZO.Unity.UI.UIMessage.Show("Supprimer un utilisateur", string.Format("Voulez-vous supprimer l'utilisateur {0} {1} ?", userData.firstname, userData.lastname));
                    ZALRAZO.Unity.UI.UIMessage.AddButton("Oui", RequestUserDeletion, new Color(0.34f, 0.56f, 0.43f, 1));
                    ZALRAZO.Unity.UI.UIMessage.AddButton("Non", (o) => { ZALRAZO.Unity.UI.UIMessage.HideUIMessage(); }, new Color(0.84f, 0.34f, 0.34f, 1));
                    ZALRAZO.Unity.UI.UIMessage.StartRebuildCoroutine();
                }
            }
            else
            {
                ClassManifest.Data classData = new();
                if (classData.Load(NotifyManager.instance.activeUser.classManifestFile) &&
                   (!classData.manifestFile.Contains("Corbeille")))
                {                    
                    // Counts user manifest files at any depth below the class folder; this count
                    // is the number shown in the dialog.
                    var files = Directory.GetFiles(Path.GetDirectoryName(classData.manifestFile), XREnvironment.USER_MANIFEST_FILENAME, SearchOption.AllDirectories);

                    if ((files != null) && (files.Length > 0))
                    {
                        ZALRAZO.Unity.UI.UIMessage.Show("Supprimer une classe ", string.Format("La classe {0} contient {1} utilisateurs, voulez-vous supprimer ces derniers ?\nSinon, ils seront déplacés dans la classe par défaut.", classData.formattedClass, files.Length));
                        ZALRAZO.Unity.UI.UIMessage.AddButton("Oui, tout supprimer", DeleteCurrentClassManifest, new Color(0.34f, 0.56f, 0.43f, 1));
                        ZALRAZO.Unity.UI.UIMessage.AddButton("Oui, déplacer les utilisateurs", MoveCurrentClassManifest, new Color(0.84f, 0.34f, 0.34f, 1));
                        ZALRAZO.Unity.UI.UIMessage.AddButton("Non", (o) => { ZALRAZO.Unity.UI.UIMessage.HideUIMessage(); }, new Color(0.84f, 0.34f, 0.34f, 1));
                        ZALRAZO.Unity.UI.UIMessage.StartRebuildCoroutine();
                    }
                    else
                    {
                        ZALRAZO.Unity.UI.UIMessage.Show("Supprimer une classe ", string.Format("Voulez-vous supprimer la classe {0} ? ", classData.formattedClass));
                        ZALRAZO.Unity.UI.UIMessage.AddButton("Oui", DeleteCurrentClassManifest, new Color(0.34f, 0.56f, 0.43f, 1));
                        ZALRAZO.Unity.UI.UIMessage.AddButton("Non", (o) => { ZALRAZO.Unity.UI.UIMessage.HideUIMessage(); }, new Color(0.84f, 0.34f, 0.34f, 1));
                        ZALRAZO.Unity.UI.UIMessage.StartRebuildCoroutine();
                    }
                }
            }
        }

        /// <summary>
        /// Handler for the yes button. It reloads the active user's manifest and passes it to
        /// DeleteUserManifest. If loading fails, the dialog stays open and nothing is deleted.
        /// </summary>
        void RequestUserDeletion(object obj)
        {
            UserManifest.Data userData = new();
            if (userData.Load(NotifyManager.instance.activeUser.manifestFile))
            {
                DeleteUserManifest(userData);

                ZALRAZO.Unity.UI.UIMessage.HideUIMessage();
            }
        }

        /// <summary>
        /// Moves a user folder into the bin rather than deleting it:
        /// userRootPath/Corbeille/Users/&lt;class folder&gt;/&lt;user folder&gt;_&lt;day-month-year
        /// hour-minute&gt;. The class folder name is taken from the active user's manifest, even
        /// when manifestData belongs to another user. instance must be set, because
        /// ChangeUserManifestPath and DisplayMessage are called on it. Any exception raised after
        /// the bin folders exist is only logged.
        /// </summary>
        public static void DeleteUserManifest(UserManifest.Data manifestData)
        {
            string binLocation = Path.Combine(XREnvironment.userRootPath, "Corbeille");
            // Check if our bin exist, create if not.
            if (!Directory.Exists(binLocation))
            {
                Directory.CreateDirectory(binLocation);
            }

            binLocation = Path.Combine(binLocation, "Users");
            // Check if our bin exist, create if not.
            if (!Directory.Exists(binLocation))
            {
                Directory.CreateDirectory(binLocation);
            }

            try
            {
                // The DirectoryInfo is built on the manifest file path, so its Parent is the user
                // folder that gets moved.
                string sourcePath = new DirectoryInfo(manifestData.manifestFile).Parent.FullName;

                var currentManifestPath = NotifyManager.instance.activeUser.manifestFile;
                // Example: active manifest root/ClassA/U1/<manifest> gives root/ClassA, so folder
                // becomes ClassA.
                var activeClassroom = new DirectoryInfo(Path.GetDirectoryName(currentManifestPath)).Parent.FullName;

                // Get the folder
                var folder = Path.GetFileName(activeClassroom);

                // Check our directory
                string destinationDirectory = Path.Combine(binLocation, folder);

                // Check our directory
                if (!Directory.Exists(destinationDirectory))
                {
                    Directory.CreateDirectory(destinationDirectory);
                }

                // Get our folder part
                var tempFolder = Path.GetFileName(sourcePath);

                destinationDirectory = Path.Combine(destinationDirectory, tempFolder);
                // The timestamp has minute resolution. A second deletion of the same folder name
                // within one minute targets an existing path, so Directory.Move throws and the
                // catch logs it.
                destinationDirectory = string.Format("{0}_{1}", destinationDirectory, System.DateTime.Now.ToString("dd-MM-yyyy HH-mm"));

                Directory.Move(sourcePath, destinationDirectory);
                
                // If there's still elements in this folder, delete.
                if (Directory.Exists(sourcePath))
                {
                    // Removes anything still left at the source path, together with its contents.
                    Directory.Delete(sourcePath, true);
                }

                // Change our userpath to the next available user
                if (manifestData.manifestFile == currentManifestPath)
                {
                    // When the deleted user is the active one, the active user is repointed at its
                    // folder inside the bin and keeps its current manifest data. The match is an
                    // exact string comparison of the manifest paths.
                    instance.ChangeUserManifestPath(destinationDirectory, NotifyManager.instance.activeUser.manifestData, "Suppression d'un utilisateur", "L'utilisateur sélectionné a été supprimé.");
                }
                else
                {
                    ZALRAZO.Unity.XR.NotificationsManager.ShowNotification(ZALRAZO.Unity.XR.NotificationsManager.NotificationType.information, "Suppression d'un utilisateur", "L'utilisateur sélectionné a été supprimé.");
                }

                instance.DisplayMessage("L'utilisateur sélectionné a été supprimé", MessageType.information);
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Moves every folder that holds a user manifest, at any depth in the class, directly into
        /// the default class folder under the same folder name, then deletes the class. If a name
        /// is already taken in the default class, Directory.Move throws: the loop stops, earlier
        /// moves stay done, the class isn't deleted and the dialog stays open.
        /// </summary>
        void MoveCurrentClassManifest(object obj)
        {
            // Move all our children to the default class instead

            try
            {
                ClassManifest.Data classData = new();
                classData.Load(NotifyManager.instance.activeUser.classManifestFile);

                var files = Directory.GetFiles(Path.GetDirectoryName(classData.manifestFile), XREnvironment.USER_MANIFEST_FILENAME, SearchOption.AllDirectories);
                if (files != null)
                {
                    // Move all our files
                    var moveTo = Path.GetDirectoryName(XREnvironment.defaultClassManifest);
                    for (int i = 0; i < files.Length; i++)
                    {
                        var sourcePath = Path.GetDirectoryName(files[i]);
                        var folderName = Path.GetFileName(sourcePath);
                        // Example: root/ClassA/G/U1/<manifest> moves to <default class folder>/U1,
                        // which flattens any nesting.
                        var destinationPath = Path.Combine(moveTo, folderName);

                        Directory.Move(sourcePath, destinationPath);

                    }
                }

                DeleteCurrentClassManifest(obj);
            }
            catch (System.Exception exception)
            {
                Debug.LogException(exception);
            }
        }

        /// <summary>
        /// Recursively deletes the active class folder along with every user still in it, then
        /// repoints the active user at the default user's folder. The dialog is hidden and the
        /// window is shown again in its current mode even when the deletion failed and was only
        /// logged.
        /// </summary>
        void DeleteCurrentClassManifest(object obj)
        {
            try
            {
                ClassManifest.Data classData = new();
                classData.Load(NotifyManager.instance.activeUser.classManifestFile);

                // Finally, delete the whole folder;
                Directory.Delete(Path.GetDirectoryName(classData.manifestFile), true);
                
                // The folder of the default user manifest is passed as userPath here, like other
                // callers pass a directory.
                ChangeUserManifestPath(Path.GetDirectoryName(XREnvironment.defaultUserManifest), NotifyManager.instance.activeUser.manifestData, "Suppression d'une classe", "La classe sélectionnée a été supprimée");
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }

            ZALRAZO.Unity.UI.UIMessage.HideUIMessage();


            // Reload the box
            Show(_windowType, (int)_dataType);
        }

        /// <summary>
        /// Applies a folder picked in change mode, ignoring paths of 120 characters or more. A
        /// folder with a loadable class manifest is treated as a class: the save location becomes
        /// its parent and that class is selected. A null result from GetClassManifestFromFolder
        /// fails File.Exists, so that folder is treated as a container of classes and its first
        /// class is selected. A class manifest that exists but fails to load changes nothing.
        /// </summary>
        void OtherLocation_UserChange(string browserPath)
        {
            if (browserPath.Length < 120)
            {
                var newManifestPath = ClassManifest.GetClassManifestFromFolder(browserPath);
                var dropdown = (ITextMeshProDropdown_Wrapper)_classDropdown;

                if (File.Exists(newManifestPath))
                {
                    ClassManifest.Data manifestData = new();
                    if (manifestData.Load(newManifestPath))
                    {
                        _saveLocationText = Directory.GetParent(browserPath).FullName;

                        dropdown.ClearOptions();

                        // Request new class list
                        var newClassList = ClassManifest.GetAllChildClasses(_saveLocationText);

                        // Update the dropdown
                        dropdown.AddOptions(ClassManifest.GetClassesForDropdown(newClassList));

                        // Listeners are detached around the assignment as in OnClickChange, and
                        // the users list is refilled explicitly afterwards.
                        dropdown.onValueChanged.RemoveAllListeners();

                        var value = ClassManifest.GetClassIndex(newClassList, manifestData);
                        dropdown.value = value;

                        dropdown.onValueChanged.AddListener(OnChangeClassroomDropdown);
                        
                        // Update users dropdown
                        UpdateUsersDropdownFromClass(value, newClassList);
                    }
                }
                else
                {
                    // Display the default manifest for this folder, and add a special class folder name if the user edit/add a class.
                    _saveLocationText = browserPath;

                    dropdown.ClearOptions();

                    // Request new class list
                    var newClassList = ClassManifest.GetAllChildClasses(browserPath);

                    // Update the dropdown
                    dropdown.AddOptions(ClassManifest.GetClassesForDropdown(newClassList));

                    dropdown.onValueChanged.RemoveAllListeners();

                    dropdown.value = 0;

                    dropdown.onValueChanged.AddListener(OnChangeClassroomDropdown);

                    // Update users dropdown from class
                    UpdateUsersDropdownFromClass(0, newClassList);
                }
            }
        }

        /// <summary>
        /// Uses the same folder handling as OtherLocation_UserChange, without the length limit or
        /// the users dropdown. A class manifest that exists but fails to load leaves everything
        /// unchanged.
        /// </summary>
        void OtherLocation_UserEdit(string browserPath)
        {
            var newManifestPath = ClassManifest.GetClassManifestFromFolder(browserPath);
            var dropdown = (ITextMeshProDropdown_Wrapper)_classDropdown;

            if (File.Exists(newManifestPath))
            {
                ClassManifest.Data manifestData = new();
                if (manifestData.Load(newManifestPath))
                {
                    _saveLocationText = Directory.GetParent(browserPath).FullName;

                    dropdown.ClearOptions();

                    // Request new class list
                    var newClassList = ClassManifest.GetAllChildClasses(_saveLocationText);

                    // Update the dropdown
                    dropdown.AddOptions(ClassManifest.GetClassesForDropdown(newClassList));

                    dropdown.onValueChanged.RemoveAllListeners();

                    var value = ClassManifest.GetClassIndex(newClassList, manifestData);
                    dropdown.value = value;

                    dropdown.onValueChanged.AddListener(OnChangeClassroomDropdown);
                }
            }
            else
            {
                // Display the default manifest for this folder, and add a special class folder name if the user edit/add a class.
                _saveLocationText = browserPath;

                dropdown.ClearOptions();

                // Request new class list
                var newClassList = ClassManifest.GetAllChildClasses(browserPath);

                // Update the dropdown
                dropdown.AddOptions(ClassManifest.GetClassesForDropdown(newClassList));

                dropdown.onValueChanged.RemoveAllListeners();

                dropdown.value = 0;

                dropdown.onValueChanged.AddListener(OnChangeClassroomDropdown);
            }
        }

        /// <summary>
        /// Uses the same handling for the new-record mode. For a folder that isn't a class,
        /// classroom mode only updates the save location and keeps the classroom-type labels, and
        /// OK_ValidateNewClass then creates the class directly under that folder.
        /// </summary>
        void OtherLocation_UserNew(string browserPath)
        {
            var newManifestPath = ClassManifest.GetClassManifestFromFolder(browserPath);
            var dropdown = (ITextMeshProDropdown_Wrapper)_classDropdown;

            if (File.Exists(newManifestPath))
            {
                ClassManifest.Data manifestData = new();
                if (manifestData.Load(newManifestPath))
                {
                    _saveLocationText = Directory.GetParent(browserPath).FullName;

                    // Request new class list
                    var newClassList = ClassManifest.GetAllChildClasses(_saveLocationText);
                 
                    dropdown.ClearOptions();

                    // Update the dropdown
                    dropdown.AddOptions(ClassManifest.GetClassesForDropdown(newClassList));

                    dropdown.onValueChanged.RemoveAllListeners();

                    var value = ClassManifest.GetClassIndex(newClassList, manifestData);
                    dropdown.value = value;

                    dropdown.onValueChanged.AddListener(OnChangeClassroomDropdown);
                }
            }
            else
            {
                // Display the default manifest for this folder, and add a special class folder name if the user edit/add a class.
                _saveLocationText = browserPath;

                // A new class keeps its classroom-type labels.
                if (_dataType == DataType.classroom)
                    return;

                // Request new class list
                var newClassList = ClassManifest.GetAllChildClasses(_saveLocationText);
  
                dropdown.ClearOptions();

                // Update the dropdown
                dropdown.AddOptions(ClassManifest.GetClassesForDropdown(newClassList));

                dropdown.onValueChanged.RemoveAllListeners();

                dropdown.value = 0;

                dropdown.onValueChanged.AddListener(OnChangeClassroomDropdown);
            }
        }

        #endregion

        /// <summary>
        /// Enables the browser's OK button for each clicked folder. In user modes, a class folder
        /// or a folder with at least one child class is accepted, and unknown mode leaves the
        /// button as it was. In classroom mode, only a folder that is neither a user folder nor a
        /// class folder is accepted, as a place to create a class.
        /// </summary>
        void OnFolderClickEventOtherLocation(string folder)
        {
            UIAdvancedFileBrowser userBrowser = UIAdvancedFileBrowser.instance;

            if (_dataType == DataType.user)
            {
                // In change, edit or new-user mode, OK is allowed on a class folder or on a folder
                // that contains classes.
                if ((windowType == WindowType.change) || (windowType == WindowType.edit) || (windowType == WindowType.newUser))
                {
                    // We cannot edit a user folder here.
                    userBrowser.validationButton.interactable = ClassManifest.GetClassManifestFromFolder(folder) != null;

                    if (!userBrowser.validationButton.interactable)
                    {
                        userBrowser.validationButton.interactable = ClassManifest.GetAllChildClasses(folder).Count > 0;
                    }
                }
            }
            else
            {
                bool isUserFolder = UserManifest.GetUserManifestFromFolder(folder) != null;
                bool isClassFolder = ClassManifest.GetClassManifestFromFolder(folder) != null;

                userBrowser.validationButton.interactable = (isUserFolder == false) && (isClassFolder == false);
            }
        }

        /// <summary>
        /// Both names must be 1 to 24 characters long; an empty or 25-character name fails.
        /// </summary>
        bool CheckUserNameInputs()
        {
            ITextMeshProInputField_Wrapper userFirstName = (ITextMeshProInputField_Wrapper)_userFirstName;
            ITextMeshProInputField_Wrapper userLastName = (ITextMeshProInputField_Wrapper)_userLastName;

            // Checks our user name
            bool resultFirstName = !string.IsNullOrEmpty(userFirstName.text) && (userFirstName.text.Length < __MAX_INPUT_LENGTH);
            bool resultLastName = !string.IsNullOrEmpty(userLastName.text) && (userLastName.text.Length < __MAX_INPUT_LENGTH);

            return (resultFirstName && resultLastName);
        }

        /// <summary>
        /// Shows one message at a time, replacing any previous text and restarting the hide timer.
        /// The height is (lines + 1) × 30, so one line gives 60 and two lines give 90. Information
        /// messages use the shared interaction color, and errors use a fixed color.
        /// </summary>
        void DisplayMessage(string message, MessageType messageType)
        {
            ITextMeshProUGUI_Wrapper errorMessage = ((ITextMeshProUGUI_Wrapper)_errorMessage);

            // Set our error message to active
            ((IGameObject)errorMessage).gameObject.SetActive(true);
            ((IGameObject)errorMessage).gameObject.GetComponent<IUIManualLayoutElement>().fixedSize = new Vector2(0, (message.Split('\n').Length + 1) * 30);
           
            errorMessage.text = message;
            errorMessage.color = (messageType == MessageType.information)
                               ? XR.ZALRAZOColors.interactBlue
                               : new Color(0.8773585f, 0.7871746f, 0.1034621f, 1);

            _hideErrorMessageEvent = Time.unscaledTime + __ERROR_MESSAGE_DISPLAY_TIME;

            RebuildLayoutAsync();
        }

        /// <summary>
        /// -1 means no message has been scheduled. Otherwise it holds the unscaled time after which
        /// DoUpdate hides the label.
        /// </summary>
        float _hideErrorMessageEvent = -1;
        const float __ERROR_MESSAGE_DISPLAY_TIME = 3;

        /// <summary>
        /// Raises OnLoadSettings and logs any handler exception instead of letting it escape into
        /// AsyncInit or OnMessage.
        /// </summary>
        void ReloadSettings()
        {
            try
            {
                OnLoadSettings?.Invoke();
            }
            catch (System.Exception exception)
            {
                Debug.LogException(exception);
            }
        }

        /// <summary>
        /// Rebuilds the users dropdown from the immediate subfolders of the chosen class folder. A
        /// subfolder counts when it directly holds a user manifest that loads, and it is listed as
        /// "first last". classes defaults to the parents of the active user's class manifest. An
        /// index at or beyond the end of the list leaves the dropdown empty.
        /// </summary>
        void UpdateUsersDropdownFromClass(int newClassValue, System.Collections.Generic.List<ClassManifest.Data> classes = null)
        {
            var activeUserClassroomPath = NotifyManager.instance.activeUser.classManifestFile;

            if (classes == null)
                classes = ClassManifest.GetParentClasses(activeUserClassroomPath);

            // Request the new list for our users
            var wrapper = (ITextMeshProDropdown_Wrapper)_usersDropdown;

            wrapper.ClearOptions();

            if (newClassValue < classes.Count)
            {
                int foundUserValue = 0;

                var activeUserPath = NotifyManager.instance.activeUser.manifestFile;

                var folder = Path.GetDirectoryName(classes[newClassValue].manifestFile);
                var optionsList = new System.Collections.Generic.List<string>(10);

                foreach (var f in Directory.GetDirectories(folder))
                {
                    var files = Directory.GetFiles(f, XREnvironment.USER_MANIFEST_FILENAME, SearchOption.TopDirectoryOnly);
                    if (files.Length > 0)
                    {
                        UserManifest.Data data = new();
                        if (data.Load(files[0]))
                        {
                            // The path is compared with activeUser.manifestFile ignoring case.
                            // foundUserValue is the option's position, for example 2 when two
                            // users were listed before it, and it stays 0 when there is no match.
                            if (files[0].Equals(activeUserPath, System.StringComparison.OrdinalIgnoreCase))
                            {
                                foundUserValue = optionsList.Count;
                            }

                            optionsList.Add(string.Format("{0} {1}", data.firstname, data.lastname));
                        }
                    }
                }

                wrapper.AddOptions(optionsList);
                // Selects the option without raising the dropdown's change event.
                wrapper.SetValueWithoutNotify(foundUserValue);
            }
        }
		#endregion
    }
}
