/*
 * Runs a file and folder browser panel that keeps only one live instance. AsyncInit resolves the
 * text and input wrappers, builds the drive list, subscribes to the window's show and hide events,
 * and starts a coroutine that loads the shortcut list from a JSON file. The click callbacks write
 * the inherited path and currentFilepath, and UpdateContent fills the content area from pooled
 * prefab instances that ClearContent deactivates. Closing with a positive result stores the last
 * folder in PlayerPrefs, and the next show reopens that folder. A shared popup adds user shortcuts
 * and remote drives; they are saved through CustomBrowserPathsFile and removed again by their
 * delete buttons.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using ZALRAZO.Unity.UI;
using ZALRAZO.Unity.Validator;
using ZALRAZO.Unity.XR.UI;
using ZALRAZO.Utils.IO;

namespace ZALRAZO.Unity.XR.UI.FileBrowser
{
	/// <summary>
	/// UI advanced file browser.
	/// Not to be confused with the version with no additional file requests of the same name
	/// </summary>
	public class UIAdvancedFileBrowser : UIBrowser
	{
		/// <summary>
		/// PlayerPrefs key for the folder reopened on show; OnHideUIWindow always stores a folder
		/// here, never a file path.
		/// </summary>
		private const string __PREFS_PATH_KEY = "lastBrowserPath";

		#region Fields
		/// <summary>
		/// When true, OnShowUIWindow opens the saved folder and OnHideUIWindow saves it; when
		/// false, defaultDirectory is opened and nothing is saved.
		/// </summary>
		[SerializeField]
		private bool _defaultPageIsLastClosedPage = true;

		/// <summary>
		/// The folder, user, class and file prefabs are pooled by UpdateContent. The drive and
		/// shortcut prefabs are expected to hold their icon Image on child 0 and a delete button on
		/// the last child, since CreateShortcut and UpdateDrives index those children directly.
		/// </summary>
		[Header("Prefabs")]
		[SerializeField, Required]
		private GameObject _folderPrefab = null;

		[SerializeField, Required]
		private GameObject _filePrefab = null;

		[SerializeField, Required]
		private GameObject _userFolderPrefab = null;

		[SerializeField, Required]
		private GameObject _classFolderPrefab = null;

		[SerializeField, Required]
		private GameObject _drivePrefab = null;

		[SerializeField, Required]
		private GameObject _shortcutPrefab = null;

		/// <summary>
		/// Each Transform below is turned into its wrapper field in AsyncInit; the wrapper fields
		/// stay null until then.
		/// </summary>
		[Header("Controls and texts")]
		[SerializeField, Required]
		private Transform _fileNameTransform = null;
		private ITextMeshProUGUI_Wrapper _fileName = null;

		[SerializeField, Required]
		private Transform _saveFileNameTransform = null;
		/// <summary>
		/// Resolved in AsyncInit before the isSave setter first runs, because the setter
		/// dereferences it.
		/// </summary>
		private ITextMeshProInputField_Wrapper _saveFileName = null;

		[SerializeField, Required]
		private Transform _customShortcutPopupTitleTransform = null;
		private ITextMeshProUGUI_Wrapper _customShortcutPopupTitle = null;

		[SerializeField, Required]
		private Transform _customShortcutNameTransform = null;
		private ITextMeshProInputField_Wrapper _customShortcutName = null;

		[SerializeField, Required]
		private Transform _customShortcutAdditionalPathTransform = null;
		private ITextMeshProInputField_Wrapper _customShortcutAdditionalPath = null;

		[SerializeField, Required]
		private Transform _existingShortcutWarningTransform = null;
		private ITextMeshProUGUI_Wrapper _existingShortcutWarning = null;

		/// <summary>
		/// Its interactable state is set by UpdateContent from the current folder's attributes and
		/// by OnEditSaveInputField from the save name.
		/// </summary>
		[SerializeField, Required]
		private Button _okButton = null;

		[Header("Other references")]
		[SerializeField, Required]
		private ManualScrollRect _scrollRect = null;

		/// <summary>
		/// Receives both local drives from UpdateDrives and remote drives from CreateShortcut.
		/// </summary>
		[SerializeField, Required]
		private Transform _drivesContent = null;

		[SerializeField, Required]
		private Transform _shortcutsContent = null;

		/// <summary>
		/// One popup serves both shortcut and remote drive creation; _currentFolderAddType tells
		/// OnValidateCustomShortcutName which one is being filled in.
		/// </summary>
		[SerializeField, Required]
		private Canvas _shortcutsUICanvas = null;

		/// <summary>
		/// Icons picked by DriveType in UpdateDrives; the network icon is also used for remote
		/// drives from CreateShortcut.
		/// </summary>
		[SerializeField, Required]
		private Sprite _hddSprite = null;

		[SerializeField, Required]
		private Sprite _networkDiskSprite = null;

		[SerializeField, Required]
		private Sprite _removableSprite = null;

		#region Private fields
		/// <summary>
		/// Pool entries are never destroyed. ClearContent deactivates them, and UpdateContent takes
		/// the first inactive one before instantiating a new one.
		/// </summary>
		private System.Collections.Generic.List<GameObject> _foldersPool = new System.Collections.Generic.List<GameObject>();
		private System.Collections.Generic.List<GameObject> _userFoldersPool = new System.Collections.Generic.List<GameObject>();
		private System.Collections.Generic.List<GameObject> _classFoldersPool = new System.Collections.Generic.List<GameObject>();
		private System.Collections.Generic.List<GameObject> _filesPool = new System.Collections.Generic.List<GameObject>();
		/// <summary>
		/// Null until the first UpdateDrives call. Holds only the local drive objects; remote
		/// drives live in the shortcuts file's uiElements.
		/// </summary>
		private System.Collections.Generic.List<GameObject> _drivesInstances = null;

        /// <summary>
        /// Indexed by the drive buttons' click closures, so it is replaced in the same call that
        /// rebuilds those buttons.
        /// </summary>
        private DriveInfo[] _drives;

		/// <summary>
		/// persistentShortcuts holds the non-deletable default shortcuts, elements the user-created
		/// ones that get saved, and uiElements the GameObjects of both. Name and path duplicate
		/// checks look at both lists.
		/// </summary>
		private CustomBrowserPathsFile _customBrowserPathsFile = null;
        /// <summary>
        /// Written by OnClickAddNewShortcut and OnClickAddNewDrive, read when the popup is
        /// validated.
        /// </summary>
        private CustomFolderAddType _currentFolderAddType = CustomFolderAddType.shortcut;
        #endregion
        #endregion

        /// <summary>
        /// Folder filter search pattern. </summary>
        public string folderMask = "*.*";

		/// <summary>
		/// File filter target extensions. Separate types by | </summary>
		public string fileMask = "*.*";

		/// <summary>
		/// Default Directory to take when no scene-wise directory value is initialized (initialized only once via PlayerPrefs save.)
		/// </summary>
		public string defaultDirectory = XREnvironment.userRootPath;

        /// <summary>
        /// When true, UpdateContent lists folders only and skips the file pass.
        /// </summary>
        public bool showOnlyFolders = false;

		/// <summary>
		/// Backing field; writes go through isSave so that the name field and OK button follow.
		/// </summary>
		private bool _isSave = false;
		/// <summary>
		/// Set by the first Awake; any later copy destroys its own GameObject.
		/// </summary>
		public static UIAdvancedFileBrowser instance { get; private set; }

		public Button validationButton
        {
			get
            {
				return _okButton;
            }
        }

		/// <summary>
		/// Throws until AsyncInit has resolved _saveFileName.
		/// </summary>
		public string saveFileNameText
        {
			get
            {
				return _saveFileName.text;
            }
        }

		#region Properties

		/// <summary>
		/// Determines whether this instance is a save window or not.
		/// </summary>
		/// <value><c>true</c> if save; otherwise, <c>false</c>.</value>
		public bool isSave
        {
            get
            {
				return _isSave;
            }
			// Re-runs OnEditSaveInputField with an empty value: in save mode this clears the name
			// and disables OK, in load mode it enables OK.
			set
            {
				_isSave = value;
				_saveFileName.gameObject.SetActive(value);
				OnEditSaveInputField(string.Empty);
            }
        }

        #endregion        

        #region Monobehaviour methods

        /// <summary>
        /// The base Awake runs first, so even a duplicate that is about to be destroyed has done
        /// the base setup.
        /// </summary>
        public override void Awake()
		{
			base.Awake();

			//singleton pattern
			if (instance == null)
				instance = this;
			else
			{
				Destroy(gameObject);
				return;
			}
		}

        public override System.Collections.IEnumerator AsyncInit()
		{
			// The base class init must finish before the wrappers are resolved and content is
			// built.
			yield return base.AsyncInit();

            _fileName = _fileNameTransform.GetComponent<ITextMeshProUGUI_Wrapper>();
			_existingShortcutWarning = _existingShortcutWarningTransform.GetComponent<ITextMeshProUGUI_Wrapper>();
			// Starts the warning text fully transparent so that FadeText can fade it in from
			// nothing.
			_existingShortcutWarning.color = _existingShortcutWarning.color.Alpha(0f);
			_customShortcutPopupTitle = _customShortcutPopupTitleTransform.GetComponent<ITextMeshProUGUI_Wrapper>();
			_customShortcutName = _customShortcutNameTransform.GetComponent<ITextMeshProInputField_Wrapper>();
			_customShortcutAdditionalPath = _customShortcutAdditionalPathTransform.GetComponent<ITextMeshProInputField_Wrapper>();

            _fileName.text = "";

            // Must be resolved before isSave is set to false below, because the setter uses it.
            _saveFileName = _saveFileNameTransform.GetComponent<ITextMeshProInputField_Wrapper>();
            UpdateDrives();

            // OnShowUIWindow picks the starting folder on every show; OnHideUIWindow saves it and
            // resets save mode.
            UIWindow window = GetComponent<UIWindow>();
            window.OnShow += OnShowUIWindow;
            window.OnHide += OnHideUIWindow;

            SetBlockingImage();

			//start in load state
			isSave = false;

            // Hands the serialized scroll rect to the inherited property.
            scrollRect = _scrollRect;

			_shortcutsUICanvas.gameObject.HideElement();

			// Shortcut loading goes on in its own coroutine, so asyncInitDone is set below before
			// the shortcut list has been built.
			StartCoroutine(InitializeShortcuts());

            asyncInitDone = true;
		}

		/// <summary>
		/// Waits for the JSON load to finish, then adds the default shortcuts as non-deletable
		/// entries, each skipped with a warning if its folder is missing. After one frame it adds
		/// every loaded element as a deletable entry. An element whose folder no longer exists gets
		/// no button, but it stays in elements.
		/// </summary>
		private System.Collections.IEnumerator InitializeShortcuts()
		{
			_customBrowserPathsFile = new CustomBrowserPathsFile();
			//Fetch preferences file with customShortcuts.
			yield return _customBrowserPathsFile.Load(Path.Combine(XREnvironment.systemPath, "pathBrowserShortcuts.json"));

			//create default shortcuts
			CreateShortcut(XREnvironment.userRootPath, "Utilisateurs", CustomFolderAddType.shortcut, false);
			// Default entries go through CreateShortcut as well, which records them in
			// persistentShortcuts.
			CreateShortcut(XREnvironment.appExePath, "Éxécutable", CustomFolderAddType.shortcut, false);
			CreateShortcut(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Documents", CustomFolderAddType.shortcut, false);
			CreateShortcut(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures), "Images", CustomFolderAddType.shortcut, false);

			// Waits one frame before the loaded entries are added.
			yield return null;

			//load other custom paths
			for (int i = 0; i < _customBrowserPathsFile.elements.Count; i++)
            {
				// Loaded entries keep their saved type, so a remote drive lands in the drives
				// list.
				CreateShortcut(_customBrowserPathsFile.elements[i].path, _customBrowserPathsFile.elements[i].name, _customBrowserPathsFile.elements[i].type, true);
			}
		}

		/// <summary>
		/// Creates a shortcut or a drive (see customMode parameter)
		/// </summary>
		/// <param name="pathToOpen"></param>
		/// <param name="name"></param>
		/// <param name="type">a shortcut or a network drives</param>
		/// <returns>True if the shortcut creation is successful</returns>
		private bool CreateShortcut(string pathToOpen, string name, CustomFolderAddType type, bool canDelete)
        {
			// Returns false without creating anything when the folder does not exist, or when a
			// remote drive path fails the pattern check. Otherwise it instantiates the prefab,
			// labels it, wires its click and delete buttons, records it in the shortcuts file
			// lists and returns true.
			var result = false;

			if (Directory.Exists(pathToOpen))
			{
				GameObject prefab = _shortcutPrefab;
				Transform transform = _shortcutsContent;

				// Remote drives go into the drives list with the drive prefab. The pattern
				// requires four dot-separated groups of one to three digits between word
				// boundaries; it checks digit counts only, not the value range of each group.
				if (type == CustomFolderAddType.remoteDrive)
                {
					prefab = _drivePrefab;
					transform = _drivesContent;

					//we need an IP address to create a drive
					if (!Regex.Match(pathToOpen, @"\b\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3}\b").Success)
						return false;
				}

				// Instantiated with worldPositionStays false, then the local transform is reset so
				// that layout places it.
				var go = Instantiate(prefab, transform, false);
					go.transform.localPosition = Vector3.zero;
					go.transform.localRotation = Quaternion.identity;
					go.transform.localScale = Vector3.one;
				go.name = name;
				// The label is the first text wrapper found in the prefab's children.
				go.GetComponentInChildren<ITextMeshProUGUI_Wrapper>().text = name;

				// Copied to a local so that the click closure below keeps this path.
				var pathBis = pathToOpen;

				// Fixed entries hide the delete button on the last child. Their name and path go
				// into persistentShortcuts, which the add flows check for duplicates.
				if (!canDelete)
				{
					//cannot delete at creation : "delete" button is disabled
					go.transform.GetChild(go.transform.childCount - 1).gameObject.SetActive(false);
					_customBrowserPathsFile.persistentShortcuts.Add(new CustomShortcutElement(name, pathToOpen, _currentFolderAddType));
					_customBrowserPathsFile.uiElements.Add(go);
				}
				else
                {
					//can delete
					var goBis = go;
					var nameBis = name;
					// The delete closure captures the object and its name; OnClickDeleteShortcut
					// uses the name to find the saved element.
					go.transform.GetChild(go.transform.childCount - 1).GetComponent<Button>().onClick.AddListener(() => OnClickDeleteShortcut(goBis, nameBis));
					_customBrowserPathsFile.uiElements.Add(go);
				}

				// Child 0 holds the icon Image.
				if (type == CustomFolderAddType.remoteDrive)
                {
					go.transform.GetChild(0).GetComponent<Image>().sprite = _networkDiskSprite;
				}

				// GetComponentInChildren returns the first Button in hierarchy order, so the
				// prefab's open button must come before the delete button.
				go.GetComponentInChildren<Button>().onClick.AddListener(() => OnShortcutClick(pathBis));
				result = true;
			}
			else
            {
				Debug.LogWarningFormat("Unable to load the shortcut named {0} at path {1}", name, pathToOpen);
			}

			return result;
        }

        /// <summary>
        /// Creates the image blocking the player from clicking buttons on existing UIs under the browser.
        /// </summary>
        private void SetBlockingImage()
        {
            // Created as sibling 0 under this transform, so it draws behind the browser's own
            // widgets. A UI Image receives raycasts by default, so clicks that fall outside the
            // browser widgets stop here instead of reaching UIs underneath.
            var go = new GameObject("BlockingImage", typeof(Image));
				go.transform.SetParentResetLocals(transform);
                go.transform.SetSiblingIndex(0);
            go.GetComponent<Image>().color = new Color32(66, 65, 67, 200);
            (go.transform as RectTransform).sizeDelta = new Vector2(1920, 1080);
        }

        /// <summary>
        /// Updates/refreshes drives values.
        /// </summary>
        public virtual void UpdateDrives()
        {
            // Rebuilds the drive list from scratch: it destroys the earlier drive objects, then
            // creates one button for each ready fixed, removable or network drive. Querying a
            // drive that throws skips that drive only. The layout rebuild is delayed one frame.
            _drives = DriveInfo.GetDrives();

            //clear from old values
            if (_drivesInstances == null)
            {
                _drivesInstances = new System.Collections.Generic.List<GameObject>();
            }
            else
            {
                for (var i = 0; i < _drivesInstances.Count; i++)
                {
                    // Destroy takes effect at the end of the frame, which is why
                    // DelayedDrivesRebuild waits a frame before recomputing layout.
                    Destroy(_drivesInstances[i]);
                }

                _drivesInstances.Clear();
            }

            int drivesCount = _drives.Length;

            for (int i = 0; i < drivesCount; i++)
            {
                try
                {
                    // Drives that are not ready, for example an empty removable slot, get no
                    // entry.
                    if (_drives[i].IsReady)
                    {
                        if (_drives[i].DriveType == DriveType.Fixed ||
                            _drives[i].DriveType == DriveType.Removable ||
                            _drives[i].DriveType == DriveType.Network)
                        {
                            var go = Instantiate(_drivePrefab, _drivesContent, false);
                                go.transform.localPosition = Vector3.zero;
                                go.transform.localRotation = Quaternion.identity;
                                go.transform.localScale = Vector3.one;
                            go.name = _drives[i].Name;
                            // Local drives cannot be removed, so the delete button on the last
                            // child is hidden.
                            go.transform.GetChild(go.transform.childCount - 1).gameObject.SetActive(false);
                            go.GetComponentInChildren<ITextMeshProUGUI_Wrapper>().text = _drives[i].Name;
                            // A per-iteration copy; capturing i itself would give every closure
                            // the loop's final value.
                            int j = i;
                            go.GetComponentInChildren<Button>().onClick.AddListener(() => OnDriveClick(j));
                            _drivesInstances.Add(go);

                            // The switch only assigns sprites for the three kept types; the other
                            // cases leave the prefab's default icon.
                            Image img = go.transform.GetChild(0).GetComponent<Image>();
                            //choose image
                            switch (_drives[i].DriveType)
                            {
                                case DriveType.Unknown:
                                case DriveType.NoRootDirectory:
                                case DriveType.Ram:
                                case DriveType.CDRom:
                                    break;
                                case DriveType.Fixed:
                                    img.sprite = _hddSprite;
                                    break;
                                case DriveType.Network:
                                    img.sprite = _networkDiskSprite;
                                    break;
                                case DriveType.Removable:
                                    img.sprite = _removableSprite;
                                    break;
                                default:
                                    break;
                            }
                        }
                    }

                }
                catch (System.Exception)
                {
                }
            }

            //Must wait the UI coroutines a bit before rebuilding UI.
            StartCoroutine(DelayedDrivesRebuild());
        }

        #endregion

        #region Utilities methods

        /// <summary>
        /// Override of UpdateContent. Used to populate the content.
        /// </summary>
        protected override void UpdateContent()
        {
            // Lists the current folder's subfolders, then its files unless showOnlyFolders is set,
            // reusing pooled objects. Each subfolder is classed as user (userManifest.json, or a
            // manifest file whose Load succeeds), as class (classManifest.json) or as a plain
            // folder, in that order.
            base.UpdateContent();

            //Create user folders, class folders and undetected user folders for display.
            var folders = Directory.GetDirectories(path, folderMask, SearchOption.TopDirectoryOnly);
            // Example: a folder holding both userManifest.json and classManifest.json is shown as
            // a user folder, because the class check only runs when proceed is still false.
            for (var i = 0; i < folders.Length; i++)
            {
                // This call sits outside the try, so an error reading a folder's attributes leaves
                // UpdateContent.
                if (IsAllowedDirectory(folders[i]))
                {
                    var dir = new DirectoryInfo(folders[i]);

                    try
                    {
                        //create/reencapsulate folder GameObject
                        var proceed = false;

                        // Probes read access: an unreadable folder throws here, before any pool
                        // object is touched, and the catch skips it.
                        dir.GetFiles();
                        var files = Directory.GetFiles(folders[i], "userManifest.json", SearchOption.TopDirectoryOnly);
                        GameObject folder = null;
                        if (files.Length != 0)
                        {
                            // Reuses the first inactive pooled object, or instantiates a new one
                            // under content and adds it to the pool.
                            folder = _userFoldersPool.FirstOrDefault(g => !g.activeInHierarchy);
                            if (folder == null)
                            {
                                folder = _userFolderPrefab.InstantiateTo(content, "userdir", true, true, true);

                                _userFoldersPool.Add(folder);
                            }
                            else
                            {
                                folder.SetActive(true);
                            }

                            proceed = true;
                        }
                        else
                        {
                            // Second user test: the manifest file named by XREnvironment counts
                            // only if UserManifest.Data.Load returns true.
                            files = Directory.GetFiles(folders[i], XREnvironment.GetManifestFileName(), SearchOption.TopDirectoryOnly);
                            var isUserFolder = false;
                            if (files.Length != 0)
                            {
                                var manifest = new UserManifest.Data();
                                isUserFolder = manifest.Load(files[0]);
                            }

                            if (isUserFolder)
                            {
                                proceed = true;
                                folder = _userFoldersPool.FirstOrDefault(g => !g.activeInHierarchy);
                                if (folder == null)
                                {
                                    folder = _userFolderPrefab.InstantiateTo(content, "userdir", true, true, true);

                                    _userFoldersPool.Add(folder);
                                }
                                else
                                {
                                    folder.SetActive(true);
                                }
                            }
                        }

                        // Only folders that did not qualify as user folders reach the class or
                        // plain checks.
                        if (!proceed)
                        {
                            files = Directory.GetFiles(folders[i], "classManifest.json", SearchOption.TopDirectoryOnly);
                            if (files.Length != 0)
                            {
                                folder = _classFoldersPool.FirstOrDefault(g => !g.activeInHierarchy);
                                if (folder == null)
                                {
                                    folder = _classFolderPrefab.InstantiateTo(content, "classdir", true, true, true);

                                    _classFoldersPool.Add(folder);
                                }
                                else
                                {
                                    folder.SetActive(true);
                                }
                            }
                            else
                            {
                                folder = _foldersPool.FirstOrDefault(g => !g.activeInHierarchy);
                                if (folder == null)
                                {
                                    folder = _folderPrefab.InstantiateTo(content, "dir", true, true, true);

                                    _foldersPool.Add(folder);
                                }
                                else
                                {
                                    folder.SetActive(true);
                                }
                            }
                        }

                        // Pooled objects keep their listeners from earlier listings, so they are
                        // cleared before the new click handler is added. The closure captures
                        // folder, which is declared inside the loop body, so each button gets its
                        // own object.
                        folder.GetComponent<RectTransform>().localScale = Vector3.one;
                        folder.GetComponent<Button>().onClick.RemoveAllListeners();
                        folder.GetComponent<Button>().onClick.AddListener(() => OnFolderClick(folder));
                        // The label is the bare folder name; OnFolderClick combines it with path
                        // to rebuild the full path.
                        folder.GetComponentInChildren<ITextMeshProUGUI_Wrapper>().text = Path.GetFileName(folders[i]);
                    }
                    catch (System.Exception)
                    {
                    }
                }
            }

            //Create files
            if (!showOnlyFolders)
            {
                // Uses the class's own GetFiles, so fileMask is matched as name endings, not
                // wildcards.
                var files = this.GetFiles(path, fileMask, SearchOption.TopDirectoryOnly);
                for (var i = 0; i < files.Count; i++)
                {
                    if (IsAllowedFile(files[i]))
                    {
                        var file = _filesPool.FirstOrDefault(g => !g.activeInHierarchy);
                        if (file == null)
                        {
                            file = _filePrefab.InstantiateTo(content, "file", true, true, true);

                            _filesPool.Add(file);
                        }
                        else
                        {
                            file.SetActive(true);
                        }

                        file.GetComponent<RectTransform>().localScale = Vector3.one;
                        // Same listener reset as for folders; the file closure captures this
                        // iteration's file object.
                        file.GetComponent<Button>().onClick.RemoveAllListeners();
                        file.GetComponent<Button>().onClick.AddListener(() => OnFileClick(file));
                        file.GetComponentInChildren<ITextMeshProUGUI_Wrapper>().text = Path.GetFileName(files[i]);
                    }
                }
            }

			// OK is enabled only when the current path passes IsAllowedDirectory; this runs on
			// every listing and replaces the state OnEditSaveInputField set.
			if (!IsAllowedDirectory(path))
            {
				_okButton.interactable = false;
            }
			else
            {
				_okButton.interactable = true;
            }

            //make all backgrounds sized up of the parent
            UIStretchToParent.PropagateToChildren(content);
        }

        /// <summary>
        /// True only for a directory that is neither hidden nor system. File.GetAttributes throws
        /// for a path that does not exist.
        /// </summary>
        private bool IsAllowedDirectory(string dir)
        {
            FileAttributes attr = File.GetAttributes(dir);

            return attr.HasFlag(FileAttributes.Directory)        //has directory flag
                && !attr.HasFlag(FileAttributes.Hidden)          //not hidden
                && !attr.HasFlag(FileAttributes.System)          //not a system item
                && !attr.HasFlag(FileAttributes.Hidden);         //not hidden
        }

        /// <summary>
        /// True for any entry that is neither hidden nor system; the directory flag is not checked.
        /// </summary>
        private bool IsAllowedFile(string file)
        {
            FileAttributes attr = File.GetAttributes(file);

            return !attr.HasFlag(FileAttributes.Hidden)          //not hidden
                && !attr.HasFlag(FileAttributes.System)          //not a system item
                && !attr.HasFlag(FileAttributes.Hidden);         //not hidden
        }

        private System.Collections.Generic.List<string> GetFiles(string path, string searchPattern, SearchOption searchOption)
        {
            // The mask is split on '|' and every entry is matched as a case-insensitive name
            // ending, not as a wildcard, except "*.*" which matches every file. A file matching
            // several entries is listed more than once.
            var splits = searchPattern.Split('|');
            // Example: with the mask "png|jpg", "photo.JPG" matches the second entry and "mypng"
            // matches the first, since no dot is required. The lambda uses the loop variable, but
            // ToList evaluates it before i moves on, so each pass filters with its own entry.
            var _files = new System.Collections.Generic.List<string>();

            for (var i = 0; i < splits.Length; i++)
                _files.AddRange(Directory.EnumerateFiles(path, "*.*", searchOption)
                    .Where(s => splits[i] == "*.*" || s.EndsWith(splits[i], StringComparison.OrdinalIgnoreCase))
                    .ToList());

            return _files;
        }

        #region Callbacks

        /// <summary>
        /// Occurs when the drive is clicked.
        /// </summary>
        /// <param name="index">Index.</param>
        private void OnDriveClick(int index)
        {
            // The index comes from the drive button's closure and points into the _drives array
            // built in the same UpdateDrives call.
            path = _drives[index].RootDirectory.FullName;
            currentFilepath = path;
        }

		/// <summary>
		/// Occurs when a shortcut is clicked.
		/// Warning: Shortcuts are not drives.
		/// </summary>
		/// <param name="shortcutPath"> Path targeted by the shortcut.</param>
		private void OnShortcutClick(string shortcutPath)
        {
			// Checked again at click time because the folder can disappear after the shortcut was
			// created; a missing folder is ignored without a message.
			if (Directory.Exists(shortcutPath))
            {
				path = shortcutPath;

				//considered as target path.
				currentFilepath = path;
			}
		}

        /// <summary>
        /// Called when a folder is clicked.
        /// </summary>
        private void OnFolderClick(GameObject folder)
        {
            // Rebuilds the full path from the button's label and the current path.
            var s = folder.GetComponentInChildren<ITextMeshProUGUI_Wrapper>().text;
            var dir = Path.Combine(path, s);

            var dirInfo = new DirectoryInfo(dir);
            try
            {
                // Enters the folder only if its files can be listed; otherwise it logs the
                // exception and stays where it is.
                dirInfo.GetFiles();
                path = dir;

                //considered as target path.
                currentFilepath = path;
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
                return;
            }
        }

        /// <summary>
        /// Called when a file is clicked.
        /// </summary>
        private void OnFileClick(GameObject file)
        {
            try
            {
                // Resolves the clicked name against the current folder, shows it as the chosen
                // file, copies it into the save name in save mode, then raises OnFileClickEvent
                // with the full path. Any exception is logged and the event is not raised.
                var s = file.GetComponentInChildren<ITextMeshProUGUI_Wrapper>().text;

                currentFilepath = Path.GetFullPath(Path.Combine(path, s));
                _fileName.text = Path.GetFileName(currentFilepath);

                if (isSave)
                {
                    _saveFileName.text = s;
                }

                OnFileClickEvent?.Invoke(currentFilepath);
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
                return;
            }
        }

        /// <summary>
        /// Override createNewFolder to clear the file name input field.
        /// </summary>
        /// <returns></returns>
        public override bool CreateNewFolder(string name)
        {
            // On success the shown file name is cleared so that no file stays selected after the
            // new folder is created.
            bool result = base.CreateNewFolder(name);

            if(result)
            {
                _fileName.text = string.Empty;
            }

            return result;
        }

        #endregion

        #region Other UI callbacks

        /// <summary>
        /// Override of ClearContent. Used to clear the content.
        /// </summary>
        protected override void ClearContent()
        {
            // Deactivates every pooled entry so that the next UpdateContent can reuse them.
            base.ClearContent();

            for (var i = 0; i < _foldersPool.Count; ++i)
                _foldersPool[i].SetActive(false);
            for (var i = 0; i < _classFoldersPool.Count; ++i)
                _classFoldersPool[i].SetActive(false);
            for (var i = 0; i < _userFoldersPool.Count; i++)
                _userFoldersPool[i].SetActive(false);

            for (var i = 0; i < _foldersPool.Count; ++i)
                _foldersPool[i].SetActive(false);
            for (var i = 0; i < _filesPool.Count; ++i)
                _filesPool[i].SetActive(false);
        }

        /// <summary>
        /// Overrides InternalPrevious
        /// </summary>
        /// <returns></returns>
        protected override bool InternalPrevious()
        {
            // Moves path to the parent folder. It returns false at a drive root, where GetParent
            // returns null, or when GetParent throws, for example on a null path; the catch turns
            // that into false.
            bool res = false;

            try
            {
                var tmp = Directory.GetParent(path);

                if (path != null && tmp != null && tmp.Exists)
                {
                    path = tmp.FullName;
                    res = true;
                }
            }
            catch (System.Exception)
            {
            }

            return res;
        }

        #region Other callbacks

        /// <summary>
        /// Occurs when show the UI window and start the different UI refresh.
        /// </summary>
        private void OnShowUIWindow(MonoBehaviour sender)
        {
            // Example: with the flag set and a saved "D:\Data" that still exists, root becomes
            // "D:\" and the browser opens there. If the saved folder is gone, both root and path
            // fall back to the user root path. Without the flag or the key, path is
            // defaultDirectory but root comes from the user root path.
            string origin = defaultDirectory;
            if (_defaultPageIsLastClosedPage && PlayerPrefs.HasKey(__PREFS_PATH_KEY))
            {
                origin = PlayerPrefs.GetString(__PREFS_PATH_KEY);
                if(Directory.Exists(origin))
                {
                    root = new DirectoryInfo(origin).Root.FullName;
                }
                else
                {
                    root = new DirectoryInfo(XREnvironment.userRootPath).Root.FullName;
                    origin = XREnvironment.userRootPath;
                }
            }
            else
            {
                root = new DirectoryInfo(XREnvironment.userRootPath).Root.FullName;
            }

            _fileName.text = "";

            // currentFilepath starts on the folder itself, so closing right away saves that
            // folder.
            path = origin;
            currentFilepath = path;

            // Moves this window last among its siblings so that it draws above them.
            transform.SetAsLastSibling();
        }

        /// <summary>
        /// Occurs when hide the UI window.
        /// </summary>
        private void OnHideUIWindow(MonoBehaviour sender, bool result)
        {
            // Saves only when the flag is set and the window closed with a positive result. A
            // folder is stored as it is and a file as its parent; for example "D:\Data\scene.json"
            // is stored as "D:\Data". PlayerPrefs.Save writes the change to disk at once.
            if(_defaultPageIsLastClosedPage & result)
            {
                bool isFolder = (File.GetAttributes(currentFilepath) & FileAttributes.Directory) == FileAttributes.Directory;
                if (isFolder)
                {
                    PlayerPrefs.SetString(__PREFS_PATH_KEY, currentFilepath);
                }
                else
                {
                    DirectoryInfo dirInfo = new DirectoryInfo(currentFilepath);
                    PlayerPrefs.SetString(__PREFS_PATH_KEY, dirInfo.Parent.FullName);
                }
                
                PlayerPrefs.Save();
            }

			// Every close returns to load mode, so a caller has to set isSave again before the
			// next show.
			isSave = false;
        }

		/// <summary>
		/// Occurs when the save name edit input field has been edited.
		/// Must be binded in the UI window.
		/// </summary>
		/// <param name="newValue">New value.</param>
		public void OnEditSaveInputField(string newValue)
        {
			// In save mode OK follows whether the raw value is empty, and the text is rewritten
			// with invalid filename characters removed from both ends only. For example ":name"
			// becomes "name" while "a:b" stays as it is. In load mode the text is ignored and OK
			// is enabled.
			if (isSave)
			{
				if(newValue == string.Empty)
				{
					//Can't have an empty name
					_okButton.interactable = false;
				}
                else
                {
					_okButton.interactable = true;
				}

                //block invalid filename char
				_saveFileName.text = newValue.Trim(Path.GetInvalidFileNameChars());
				return;
			}

			//in load mode: Do not take care of input field text
			_okButton.interactable = true;
		}

		/// <summary>
		/// Adds a new shortcut if it targets an existing folder and is not in the same directory.
		/// </summary>
		public void OnClickAddNewShortcut()
		{
			// Uses the current folder, or the folder above it when PathEx finds an extension,
			// normalized by PathEx.
			var p = path;

            if (!string.IsNullOrEmpty(PathEx.GetExtension(p)))
                p = PathEx.Normalize(Path.GetDirectoryName(p));
            else
                p = PathEx.Normalize(p);

            // Compares with plain string equality against both the default and the saved shortcut
            // paths; a match silently does nothing.
            bool ret = false;
			for (int i = 0; i < _customBrowserPathsFile.persistentShortcuts.Count; i++)
			{
				if (p == _customBrowserPathsFile.persistentShortcuts[i].path)
                {
					ret = true;
					break;
				}
			}

			if (!ret)
			{
				for (int i = 0; i < _customBrowserPathsFile.elements.Count; i++)
				{
					if (p == _customBrowserPathsFile.elements[i].path)
					{
						ret = true;
						break;
					}
				}
			}

			if (!ret)
			{
				// Opens the popup in shortcut mode, focuses the name field and pre-fills the path
				// field with the normalized folder.
				_currentFolderAddType = CustomFolderAddType.shortcut;
				_shortcutsUICanvas.gameObject.ShowElement();
				_customShortcutPopupTitle.text = "Quel nom voulez-vous donner à ce raccourci ?";
				_customShortcutName.Select();
				_customShortcutAdditionalPath.text = p;
			}
		}

		/// <summary>
		/// Opens a windows a allows to add a windows shared drive by its IP address. (as an alternative of SMB 2)
		/// </summary>
		public void OnClickAddNewDrive()
        {
			// Opens the same popup in remote drive mode with an empty path, which the user must
			// type; CreateShortcut later requires the dotted-digit pattern in it.
			_currentFolderAddType = CustomFolderAddType.remoteDrive;
			_shortcutsUICanvas.gameObject.ShowElement();
			_customShortcutPopupTitle.text = "Renseignez les informations du lecteur réseau";
			_customShortcutName.Select();
			_customShortcutAdditionalPath.text = string.Empty;
		}


		/// <summary>
		/// Called when selecting the "delete" button for a shortcut
		/// </summary>
		/// <param name="shortcutObject"> Shortcut reference</param>
		/// <param name="name"></param>
		private void OnClickDeleteShortcut(GameObject shortcutObject, string name)
        {
			//find the reference from its GameObject
			for (int i = 0; i < _customBrowserPathsFile.uiElements.Count; i++)
            {
				// Finds the entry by its GameObject, then removes the first saved element with the
				// same name; OnValidateCustomShortcutName keeps names unique across both lists.
				if (_customBrowserPathsFile.uiElements[i] == shortcutObject)
                {
					//now find reference from its name (in internal reference)
					for (int j = 0; j < _customBrowserPathsFile.elements.Count; j++)
                    {
						if (_customBrowserPathsFile.elements[j].name == name)
                        {
							_customBrowserPathsFile.elements.RemoveAt(j);
							break;
                        }
                    }

					// The UI entry is destroyed and removed even when no saved element matched the
					// name.
					Destroy(_customBrowserPathsFile.uiElements[i]);
					_customBrowserPathsFile.uiElements.RemoveAt(i);
					break; 
				}
            }

			//save
			_customBrowserPathsFile.Save();

			//delayed ui rebuild
			StartCoroutine(DelayedShortcutRebuild());
		}

		/// <summary>
		/// Must wait the UI coroutines a bit before rebuilding UI.
		/// </summary>
		/// <returns></returns>
		private System.Collections.IEnumerator DelayedShortcutRebuild()
		{
			// Destroy takes effect at the end of the frame, so the layout is recomputed one frame
			// later, when the entry is gone.
			yield return null;
			//order content size fitter to rebuild UI.
			UIStretchToParent.PropagateToChildren(_shortcutsContent);
		}

		/// <summary>
		/// Must wait the UI coroutines a bit before rebuilding UI.
		/// </summary>
		/// <returns></returns>
		private System.Collections.IEnumerator DelayedDrivesRebuild()
		{
			// Waits one frame so that drive objects destroyed in UpdateDrives are gone before the
			// layout is recomputed.
			yield return null;
			//order content size fitter to rebuild UI.
			UIStretchToParent.PropagateToChildren(_drivesContent);
		}

		/// <summary>
		/// Validates your custom shortcut name
		/// </summary>
		public void OnValidateCustomShortcutName()
        {
			// Checks run in order: non-empty raw name, name not already used, folder exists, then
			// creation. Each failure shows a fading message and keeps the popup open.
			if (string.IsNullOrEmpty(_customShortcutName.text))
			{
				FadeText("Veuillez renseigner un nom");
				return;
			}

			//block invalid filename char
			var n = _customShortcutName.text;
			// Only leading and trailing invalid characters are removed, and the duplicate check
			// below compares the trimmed name with case-sensitive equality, so "Docs" and "docs"
			// can both exist.
			n = n.Trim(System.IO.Path.GetInvalidFileNameChars());

			var fail = false;

			//prevent overwrite names
			for (int i = 0; i < _customBrowserPathsFile.persistentShortcuts.Count; i++)
            {
				if (n == _customBrowserPathsFile.persistentShortcuts[i].name)
                {
					fail = true;
					break;
                }
            }
			if(!fail)
            {
				for (int i = 0; i < _customBrowserPathsFile.elements.Count; i++)
				{
					if (n == _customBrowserPathsFile.elements[i].name)
					{
						fail = true;
						break;
					}
				}
			}


			if (fail)
			{
				FadeText("Un raccourci porte déjà ce nom !");
				return;
			}

			// A path with an extension is reduced to its folder and normalized. If it has no
			// folder part, for example a bare "file.txt", it stays as typed and fails the
			// existence check. A path without an extension is used as typed.
			var p = _customShortcutAdditionalPath.text;

			//works with files as well
            if(!string.IsNullOrEmpty(PathEx.GetExtension(p)))
            {
				var fileDir = System.IO.Path.GetDirectoryName(p);

				if (!string.IsNullOrEmpty(fileDir))
				{
					p = PathEx.Normalize(fileDir);
				}
			}

			if (!System.IO.Directory.Exists(p))
			{
				FadeText("Le dossier spécifié est introuvable !");
				return;
			}

			// CreateShortcut repeats the existence check and, for remote drives, the pattern
			// check. Only on success is the element saved, and both lists are re-laid out because
			// the type decides which one received the entry.
			if (CreateShortcut(p, n, _currentFolderAddType, true))
			{
				_customBrowserPathsFile.elements.Add(new CustomShortcutElement(n, p, _currentFolderAddType));
				_customBrowserPathsFile.Save();

				//order content size fitter to rebuild UI.
				UIStretchToParent.PropagateToChildren(_shortcutsContent);
				UIStretchToParent.PropagateToChildren(_drivesContent);

				//hide popup and clear fields
				_shortcutsUICanvas.gameObject.HideElement();
				_customShortcutName.text = string.Empty;
				_customShortcutAdditionalPath.text = string.Empty;
            }
            else
            {
				// Since the folder was checked just above, a remote drive failure normally means
				// the path did not match the dotted-digit pattern.
				switch (_currentFolderAddType)
                {
					case CustomFolderAddType.shortcut:
						FadeText("Impossible de créer le raccourci");
						break;
					default:
						FadeText("Impossible de créer le lecteur réseau");
						break;
                }
            }
        }

		/// <summary>
		/// Called when cancelling the creation of the shortcut.
		/// </summary>
		public void OnCancelCustomShortcutName()
        {
			// Only hides the popup; the name field keeps its text until a later successful
			// validation clears it.
			_shortcutsUICanvas.gameObject.HideElement();
		}

		/// <summary>
		/// Fades the error text in red.
		/// </summary>
		/// <param name="text"></param>
		private void FadeText(string text)
        {
			// Fades the warning in over one second and then out over two. Calls that overlap start
			// separate sequences on the same text, and the latest message text is the one shown.
			_existingShortcutWarning.text = text;
			Sequence sequence = DOTween.Sequence();
			sequence.Append(_existingShortcutWarning.DOFade(1, 1));
			sequence.Append(_existingShortcutWarning.DOFade(0, 2));
		}

		#endregion

		#endregion
		#endregion
	}
}
