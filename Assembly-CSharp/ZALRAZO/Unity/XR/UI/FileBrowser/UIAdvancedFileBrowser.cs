/*
 * A singleton file and folder browser panel built on UIBrowser. It lists the subfolders and files
 * of the current path as pooled button objects, with drive and shortcut buttons in two side lists.
 * AsyncInit sets the default folder, waits for the base initialization, builds the drive list and
 * a dimming backdrop, then starts a coroutine that loads saved shortcuts and adds built-in ones.
 * Clicking a drive, shortcut or folder assigns path and currentFilepath, and UpdateContent fills
 * the list from path. Show reopens the folder that a confirmed Hide stored in PlayerPrefs, and
 * save mode makes the OK button depend on the typed file name.
 */
using UnityEngine;
using System;
using System.Collections;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using ZALRAZO.Core;
using ZALRAZO.Core.Unity.Validator;
using ZALRAZO.Unity;
using ZALRAZO.Unity.XR;
using UnityEngine.UI;
using DG.Tweening;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.Extensions;
using ZALRAZO.Core.Unity.UI;
using ZALRAZO.Core.Unity.Utils;
using ZALRAZO.Core.Utils;
using ZALRAZO.Core.Utils.IO;

namespace ZALRAZO.Unity.XR.UI.FileBrowser
{
	public class UIAdvancedFileBrowser : UIBrowser
	{
			#region Members

		/// <summary>
		/// When true, Show opens the folder stored under __PREFS_PATH_KEY by the last Hide called
		/// with result true, instead of defaultDirectory.
		/// </summary>
		[SerializeField] 
		private bool _defaultPageIsLastClosedPage = true;
		private const string __PREFS_PATH_KEY = "lastBrowserPath";

		[Header("Prefabs")]
		[SerializeField] 
		[Required]
		private GameObject _folderPrefab;
		/// <summary>
		/// UpdateContent reuses an inactive pool entry before instantiating a new one, and
		/// ClearContent only deactivates entries. Each pool therefore grows to the largest listing
		/// shown so far.
		/// </summary>
		private readonly List<GameObject>			_foldersPool = new List<GameObject>();
		[SerializeField]
		[Required]
		private GameObject _filePrefab;
		[SerializeField]
		[Required]
		private GameObject _userFolderPrefab;
		private readonly List<GameObject>			_userFoldersPool = new List<GameObject>();
		[SerializeField]
		[Required]
		private GameObject _classFolderPrefab;
		private readonly List<GameObject>			_classFoldersPool = new List<GameObject>();
		private readonly List<GameObject> _filesPool = new List<GameObject>();
		[SerializeField]
		[Required]
		private GameObject _drivePrefab;

		[SerializeField]
		[Required]
		private GameObject _shortcutPrefab;
		/// <summary>
		/// These fields are serialized as UnityEngine.Object so the Interface attribute can
		/// restrict them to the wrapper interfaces. Every use casts them back with as.
		/// </summary>
		[Header("Controls and texts")] 
		[SerializeField]
		[Required][Interface(typeof(ZALRAZO.Unity.ITextMeshProUGUI_Wrapper))]
		private UnityEngine.Object _fileName;
		[SerializeField]
		[Required][Interface(typeof(ZALRAZO.Unity.ITextMeshProInputField_Wrapper))]
		private UnityEngine.Object _saveFileName;
		[SerializeField]
		[Required][Interface(typeof(ZALRAZO.Unity.ITextMeshProUGUI_Wrapper))]
		private UnityEngine.Object _customShortcutPopupTitle;
		[SerializeField]
		[Required][Interface(typeof(ZALRAZO.Unity.ITextMeshProInputField_Wrapper))]
		private UnityEngine.Object _customShortcutName;
		[SerializeField]
		[Required][Interface(typeof(ZALRAZO.Unity.ITextMeshProInputField_Wrapper))]
		private UnityEngine.Object _customShortcutAdditionalPath;
		[SerializeField]
		[Required][Interface(typeof(ZALRAZO.Unity.ITextMeshProUGUI_Wrapper))]
		private UnityEngine.Object _existingShortcutWarning;

		[SerializeField]
		[Required]
		private Button _okButton;

		[Header("Other references")] [SerializeField]
		[Required]
		private ManualScrollRect _scrollRect;

		[SerializeField] [Required]
		private Transform _drivesContent;
		
		[SerializeField] [Required]
		private Transform _shortcutsContent;

		[SerializeField] [Required] private Canvas _shortcutsUICanvas;

		[SerializeField]
		[Required]
		private Sprite	_hddSprite;
		[SerializeField]
		[Required]
		private Sprite	_networkDiskSprite;
		[SerializeField]
		[Required]
		private Sprite	_removableSprite;

		/// <summary>
		/// _drives holds the DriveInfo array read by UpdateDrives. Each drive button's click
		/// handler captures an index into this array.
		/// </summary>
		private List<GameObject>	_drivesInstances;
		private DriveInfo[]			_drives;

		/// <summary>
		/// Besides the saved elements, this also keeps persistentShortcuts (built-in, not
		/// deletable) and uiElements (every shortcut button created). Both are used for duplicate
		/// checks and deletion.
		/// </summary>
		private CustomBrowserPathsFile	_customBrowserPathsFile;
		/// <summary>
		/// Set when the popup opens, and read by OnValidateCustomShortcutName to decide whether to
		/// create a shortcut or a network drive.
		/// </summary>
		private CustomFolderAddType		_currentFolderAddType;

		public static UIAdvancedFileBrowser instance { get; private set; }
		/// <summary>
		/// Raised by OnFileClick with the full path of the clicked file.
		/// </summary>
		public event StringEvent OnFileClickEvent;

		//Filters
		public string		folderMask = "*.*";
		public string		fileMask = "*.*";
		/// <summary>
		/// Overwritten with XREnvironment.userRootPath in AsyncInit.
		/// </summary>
		public string		defaultDirectory = string.Empty;
		public bool			showOnlyFolders = false;

		//Save mode
		private bool		_isSave = false;

		#endregion
		
		#region Properties

		public Button		validationButton			{ get { return _okButton; } }
		public string		saveFileNameText { get { return (_saveFileName as ITextMeshProInputField_Wrapper).text; } }
		/// <summary>
		/// The setter shows or hides the save-name input and reruns OnEditSaveInputField with an
		/// empty string. Entering save mode therefore disables OK until a name is typed, and
		/// leaving it re-enables OK.
		/// </summary>
		public bool			isSave
		{ 
			get => _isSave; 
			set
			{
				_isSave									= value;
				(_saveFileName as ITextMeshProInputField_Wrapper).gameObject.SetActive(value);
				OnEditSaveInputField(string.Empty);
			}
		}

		#endregion

		#region Initialization

		/// <summary>
		/// Keeps a single browser. If IsDestroyed reports the current instance as destroyed, this
		/// object takes its place and runs the base Awake; otherwise this whole GameObject is
		/// destroyed.
		/// </summary>
		public override void Awake()
		{
			if(instance.IsDestroyed())
			{
				instance								= this;
				base.Awake();
			}
			else
				Destroy(this.gameObject);
		}

		public override void OnDestroy()
		{
			// Cleared only when it points at this object, so destroying a duplicate leaves the
			// live instance in place.
			if(instance == this) instance				= null;
			base.OnDestroy();
		}

		public override IEnumerator AsyncInit()
		{
			this.defaultDirectory						= XREnvironment.userRootPath;

			(_fileName as ITextMeshProUGUI_Wrapper).text		= string.Empty;
			(_existingShortcutWarning as ITextMeshProUGUI_Wrapper).color	= (_existingShortcutWarning as ITextMeshProUGUI_Wrapper).color.Alpha(0);

			yield return base.AsyncInit();

			// Drives are built only after base.AsyncInit has finished.
			UpdateDrives();

			SetBlockingImage();

			// Assigning through the setter hides the save field and enables OK.
			this.isSave									= false;

			scrollRect		= _scrollRect;
			
			UIUtils.HideElement(_shortcutsUICanvas.gameObject);

			// Shortcuts load in their own coroutine, so asyncInitDone becomes true before they
			// have finished loading.
			StartCoroutine(InitializeShortcuts());
			asyncInitDone								= true;
		}

		/// <summary>
		/// On Android and WebGL only an empty shortcut file object is created. Elsewhere it loads
		/// the JSON from the settings folder, adds four non-deletable built-in shortcuts, then one
		/// per saved element. It yields a frame after each button actually created, spreading the
		/// instantiation over frames.
		/// </summary>
		private IEnumerator InitializeShortcuts()
		{
			_customBrowserPathsFile			= new CustomBrowserPathsFile();
			if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.WebGLPlayer)
			{
				yield return null;
			}
			else
			{
				yield return	_customBrowserPathsFile.Load(Path.Combine(XREnvironment.settingsPath, "pathBrowserShortcuts.json"));

				if (this.CreateShortcut(XREnvironment.userRootPath, "Utilisateurs", CustomFolderAddType.shortcut, false)) yield return null;
				if (this.CreateShortcut(XREnvironment.appExePath, "Exécutables", CustomFolderAddType.shortcut, false)) yield return null;

				if (this.CreateShortcut(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "Documents", CustomFolderAddType.shortcut, false)) yield return null;
				if (this.CreateShortcut(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyPictures), "Images", CustomFolderAddType.shortcut, false)) yield return null;
                
				for (int i = 0; i < _customBrowserPathsFile.elements.Count; i++)
				{
					if (this.CreateShortcut(_customBrowserPathsFile.elements[i].path, _customBrowserPathsFile.elements[i].name, _customBrowserPathsFile.elements[i].type)) yield return null;
				}
			}
		}

        /// <summary>
        /// Returns false and logs a warning when pathToOpen is not an existing folder. remoteDrive
        /// entries use the drive prefab in the drives list and must also pass IsValidIPAddress;
        /// other types go to the shortcuts list. The prefab's last child is the delete button: with
        /// canDelete false it is hidden and the entry is recorded in persistentShortcuts, otherwise
        /// it is wired to OnClickDeleteShortcut. Callers add saved elements themselves.
        /// </summary>
        private bool CreateShortcut(string pathToOpen, string name, CustomFolderAddType type, bool canDelete = true)
        {
	        bool			result						= false;
            if (Directory.Exists(pathToOpen))
            {
                GameObject	sc						    = _shortcutPrefab;
                Transform	parent						= _shortcutsContent;

                if (type == CustomFolderAddType.remoteDrive)
                {
	                sc									= _drivePrefab;
	                parent								= _drivesContent;
	                if (!RegexUtils.IsValidIPAddress(pathToOpen)) 
						return false;
                }

                GameObject	drive						= Instantiate(sc, parent, false);
                drive.transform.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);
                drive.transform.localScale				= Vector3.one;
                drive.name								= name;
                drive.GetComponentInChildren<ITextMeshProUGUI_Wrapper>().text = name;

                // Local copy captured by the open lambda below.
                string path								= pathToOpen;

                if (!canDelete)
                {
	                drive.transform.GetChild(drive.transform.childCount - 1).gameObject.SetActive(false);
	                _customBrowserPathsFile.persistentShortcuts.Add(new CustomShortcutElement(name, pathToOpen, _currentFolderAddType));
	                _customBrowserPathsFile.uiElements.Add(drive);
                }
                else
                {
	                // Local copies captured by the delete lambda, so each button deletes its own
	                // entry.
	                GameObject shortcutObj			= drive;
	                string shortcutName				= name;
	                drive.transform.GetChild(drive.transform.childCount - 1).GetComponent<Button>().onClick.AddListener(() => OnClickDeleteShortcut(shortcutObj, shortcutName));
	                _customBrowserPathsFile.uiElements.Add(drive);
                }

                if (type == CustomFolderAddType.remoteDrive)
                {
					drive.transform.GetChild(0).GetComponent<Image>().sprite = _networkDiskSprite;
                }

                // The first Button found under the instance opens the path. OnShortcutClick checks
                // again at click time that the folder still exists.
                drive.GetComponentInChildren<Button>().onClick.AddListener(() => OnShortcutClick(path));

                result									= true;
            }
            else
            {
                Debug.LogWarningFormat("Unable to load the shortcut named {0} at path {1}", name, pathToOpen);
            }

            return result;
        }

        /// <summary>
        /// Creates a tinted Image as child 0 of the panel. Being first in sibling order, it renders
        /// behind all of the panel's other widgets.
        /// </summary>
        private void SetBlockingImage()
        {
	        var      go          = new GameObject("BlockingImage", typeof(Image));
	        go.transform.SetParentResetLocals(this.transform);
	        go.transform.SetSiblingIndex(0);
	        go.GetComponent<Image>().color				= new Color32(66, 65, 67, 200);
	        (go.transform as RectTransform).sizeDelta	= new Vector2(1920, 1080); // Oui je sait c'est super moche mais je n'ai pas trouvé de solution pour être systématiquement full size...
        }

		/// <summary>
		/// Destroys the previous drive buttons and re-reads the drives. Only ready Fixed, Removable
		/// and Network drives get a button, and a drive whose properties throw is skipped. On WebGL
		/// no drive button is made. Remote-drive shortcuts share _drivesContent but are not in
		/// _drivesInstances, so they survive this rebuild.
		/// </summary>
		public virtual void UpdateDrives()
		{
			_drives											= DriveInfo.GetDrives();

			if(_drivesInstances != null)
			{
				for(int i = 0; i < _drivesInstances.Count; ++i)
					Destroy(_drivesInstances[i]);
				
				_drivesInstances.Clear();
			}
			else
				_drivesInstances							= new List<GameObject>();

			if (Application.platform != RuntimePlatform.WebGLPlayer)
			{
				for (int i = 0; i < _drives.Length; i++)
				{
					try
					{
						DriveInfo di = _drives[i];
						if (di.IsReady && (di.DriveType == DriveType.Fixed || di.DriveType == DriveType.Removable || di.DriveType == DriveType.Network))
						{
							var go						= Instantiate(_drivePrefab, _drivesContent, false);
							go.transform.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);
							go.transform.localScale		= Vector3.one;
							go.name						= di.Name;
							// Hides the delete button, since system drives cannot be removed.
							go.transform.GetChild(go.transform.childCount - 1).gameObject.SetActive(false);
							go.GetComponentInChildren<ITextMeshProUGUI_Wrapper>().text = di.Name;
							// Loop index copied so each lambda captures its own value instead of
							// the shared loop variable.
							int index					= i;
							go.GetComponentInChildren<Button>().onClick.AddListener(() => OnDriveClick(index));
							_drivesInstances.Add(go);

							Image img					= go.transform.GetChild(0).GetComponent<Image>();
							switch (di.DriveType)
							{
								case DriveType.Unknown:
								break;
								case DriveType.NoRootDirectory:
								break;
								case DriveType.Ram:
								break;
								case DriveType.CDRom:
								break;
								case DriveType.Fixed:
									img.sprite			= _hddSprite;
									break;
								case DriveType.Network:
									img.sprite			= _networkDiskSprite;
									break;
								case DriveType.Removable:
									img.sprite			= _removableSprite;
									break;
							}
						}
					}
					catch (Exception) 
					{ 
						//Forget Drive
					}
				}
			}

			// The layout stretch runs one frame later, after destroyed buttons are gone and new
			// ones are in place.
			this.StartCoroutine(DelayedDrivesRebuild());
		}

		#endregion

		#region Overrides
		
		/// <summary>
		/// For each visible subfolder it takes a pooled button picked by manifest: a user manifest
		/// file, or an app manifest that loads, gives a user folder; otherwise a class manifest
		/// gives a class folder; otherwise a plain folder. Files follow unless showOnlyFolders is
		/// set. OK is enabled only when path itself is an allowed folder.
		/// </summary>
		protected override void UpdateContent()
		{
			base.UpdateContent();

			foreach(string directory in Directory.GetDirectories(path, folderMask, SearchOption.TopDirectoryOnly))
			{
				if(IsAllowedDirectory(directory))
				{
					var di		= new DirectoryInfo(directory);
					try
					{
						bool	isUserOrClass		= false;
						// GetFiles throws for unreadable folders, which sends them to the catch so
						// they are not listed.
						var		allfiles			= di.GetFiles();

						var userManifest			= Directory.GetFiles(directory, XREnvironment.USER_MANIFEST_FILENAME, SearchOption.TopDirectoryOnly);
						
						GameObject folder			= null;
						if(userManifest.Length > 0)
						{
							folder					= _userFoldersPool.FirstOrDefault(g => g.activeInHierarchy == false);
							if(folder == null)
							{
								folder				= _userFolderPrefab.InstantiateTo(content, "userdir");
								_userFoldersPool.Add(folder);
							}
							else
								folder.SetActive(true);

							isUserOrClass			= true;
						}
						else
						{
							userManifest			= Directory.GetFiles(directory, XREnvironment.GetManifestFileName(), SearchOption.TopDirectoryOnly);
							if(userManifest.Length > 0)
							{
								// A manifest that fails to load falls through to the class and
								// plain folder checks below.
								var    mf = new UserManifest.Data();
	                            var    success = mf.Load(userManifest[0]);
	                            if (success)
	                            {
		                            isUserOrClass	= true;
									folder			= _userFoldersPool.FirstOrDefault(g => g.activeInHierarchy == false);
		                            if(folder == null)
		                            {
			                            folder		= _userFolderPrefab.InstantiateTo(content, "userdir");
			                            _userFoldersPool.Add(folder);
		                            }
		                            else
			                            folder.SetActive(true);
	                            }
							}
						}

						if(!isUserOrClass)
						{
							userManifest			= Directory.GetFiles(directory, XREnvironment.CLASS_MANIFEST_FILENAME, SearchOption.TopDirectoryOnly);
							if(userManifest.Length > 0)
							{
								folder				= _classFoldersPool.FirstOrDefault(g => g.activeInHierarchy == false);
								if(folder == null)
								{
									folder			= _classFolderPrefab.InstantiateTo(content, "classdir");
									_classFoldersPool.Add(folder);
								}
								else
									folder.SetActive(true);
							}
							else
							{
								folder				= _foldersPool.FirstOrDefault(g => g.activeInHierarchy == false);
								if(folder == null)
								{
									folder			= _folderPrefab.InstantiateTo(content, "dir");
									_foldersPool.Add(folder);
								}
								else
									folder.SetActive(true);
							}
						}

						folder.GetComponent<RectTransform>().localScale	= Vector3.one;
						// Pooled buttons still hold listeners from earlier listings, so these are
						// removed before the new one is added.
						folder.GetComponent<Button>().onClick.RemoveAllListeners();
						folder.GetComponent<Button>().onClick.AddListener(() => OnFolderClick(folder));
						// OnFolderClick rebuilds the path from this label, so it must stay the
						// bare folder name.
						folder.GetComponentInChildren<ITextMeshProUGUI_Wrapper>().text = new DirectoryInfo(directory).Name;
					}
					catch(System.Exception)
					{
						//Can't read the directory. We skip it.
					}
				}
			}

			// Files use the same pool pattern. OnFileClick also reads the label to rebuild the
			// path.
			if(!this.showOnlyFolders)
			{
				foreach(string file in this.GetFiles(path, fileMask, SearchOption.TopDirectoryOnly))
				{
					if(IsAllowedFile(file))
					{
						var			folder				= _filesPool.FirstOrDefault(g => g.activeInHierarchy == false);
						if(folder == null)
						{
							folder						= _filePrefab.InstantiateTo(content, "file");
							_filesPool.Add(folder);
						}
						else
							folder.SetActive(true);

						folder.GetComponent<RectTransform>().localScale		= Vector3.one;
						folder.GetComponent<Button>().onClick.RemoveAllListeners();
						folder.GetComponent<Button>().onClick.AddListener(() => OnFileClick(folder));
						folder.GetComponentInChildren<ITextMeshProUGUI_Wrapper>().text = new FileInfo(file).Name;
					}
				}
			}

			(_okButton as Button).interactable			= IsAllowedDirectory(path);

			UIStretchToParent.PropagateToChildren(content);
		}

		/// <summary>
		/// Example: a folder with the attributes Directory and Hidden returns false, and so does a
		/// plain file, which lacks the Directory bit.
		/// </summary>
		private bool IsAllowedDirectory(string dir)
		{
			FileAttributes	attributes					= File.GetAttributes(dir);
			return ((attributes & FileAttributes.Directory) == FileAttributes.Directory &&
					(attributes & FileAttributes.Hidden) != FileAttributes.Hidden &&
					(attributes & FileAttributes.System) != FileAttributes.System); //Ignore System and Hidden files
		}

		private bool IsAllowedFile(string file)
		{
			FileAttributes	attributes					= File.GetAttributes(file);
			return ((attributes & FileAttributes.Hidden) != FileAttributes.Hidden &&
					(attributes & FileAttributes.System) != FileAttributes.System); //Ignore System and Hidden files
		}

		/// <summary>
		/// Each '|' separated part of the pattern is matched as a case-insensitive suffix, not as a
		/// wildcard, except "*.*" which matches every file. For example, ".json|.xml" lists files ending in either. The folder is
		/// enumerated once per part.
		/// </summary>
		private List<string> GetFiles(string path, string searchPattern, SearchOption searchOption)
		{
			string[]			splits					= searchPattern.Split('|');
			var					result					= new List<string>();
			for(int i = 0; i < splits.Length; ++i)
			{
				result.AddRange(Directory.EnumerateFiles(path, "*.*", searchOption).Where(s => splits[i] == "*.*" || s.EndsWith(splits[i], StringComparison.OrdinalIgnoreCase)));
			}

			return result;
		}

		private void OnDriveClick(int index)
		{
			// Uses the index captured at build time, so _drives must not be reassigned without
			// rebuilding the buttons.
			path									= _drives[index].RootDirectory.FullName;
			currentFilepath							= path;
		}
		
		private void OnShortcutClick(string shortcutPath)
		{
			if (Directory.Exists(shortcutPath))
			{
				path								= shortcutPath;
				currentFilepath						= path;
			}
		}

		/// <summary>
		/// dir.GetFiles serves as a readability probe. If it throws, for example on access denied,
		/// the exception is logged and path stays unchanged.
		/// </summary>
		private void OnFolderClick(GameObject folder)
		{
			string			dirName					= folder.GetComponentInChildren<ITextMeshProUGUI_Wrapper>().text;
			string			pathTest				= Path.Combine(path, dirName);
			var				dir						= new DirectoryInfo(pathTest);
			try
			{
				var			files					= dir.GetFiles();
				path								= pathTest;
				currentFilepath						= path;
			}
			catch(Exception e)
			{
				Debug.LogException(e);
			}
		}

		/// <summary>
		/// Builds the full path from the current folder and the clicked label. In save mode the
		/// clicked name is also copied into the save field. Any exception is logged, not thrown.
		/// </summary>
		private void OnFileClick(GameObject file)
		{
			try
			{
				string         fileName = file.GetComponentInChildren<ITextMeshProUGUI_Wrapper>().text;
				currentFilepath = Path.GetFullPath(Path.Combine(path, fileName));
                (_fileName as ITextMeshProUGUI_Wrapper).text = Path.GetFileName(currentFilepath);
                if (isSave)
                {
                    (_saveFileName as ITextMeshProInputField_Wrapper).text = fileName;
                }

                OnFileClickEvent?.Invoke(currentFilepath);
			}
			catch(Exception e)
			{
				Debug.LogException(e);
			}
		}

		/// <summary>
		/// After a folder is created successfully, the selected-file label is cleared.
		/// </summary>
		public override bool CreateNewFolder(string name)
		{
			bool	result								= base.CreateNewFolder(name);
			if(result)
			{
				(_fileName as ITextMeshProUGUI_Wrapper).text = string.Empty;
			}

			return result;
		}

		/// <summary>
		/// Deactivates every pooled entry so the next UpdateContent can reuse them.
		/// </summary>
		protected override void ClearContent()
		{
			base.ClearContent();

			for(int i = 0; i < _foldersPool.Count; ++i)
				_foldersPool[i].SetActive(false);
			for(int i = 0; i < _classFoldersPool.Count; ++i)
				_classFoldersPool[i].SetActive(false);
			for(int i = 0; i < _userFoldersPool.Count; ++i)
				_userFoldersPool[i].SetActive(false);

			for(int i = 0; i < _foldersPool.Count; ++i)
				_foldersPool[i].SetActive(false);

			for(int i = 0; i < _filesPool.Count; ++i)
				_filesPool[i].SetActive(false);
		}

		/// <summary>
		/// Moves path to its parent folder. Returns false at a drive root, where GetParent gives
		/// null, and when the parent does not exist. Any exception, such as one from an invalid
		/// path, also gives false.
		/// </summary>
		protected override bool InternalPrevious()
		{
			bool	result								= false;
			try
			{
				var testParent							= Directory.GetParent(this.path);
				if(this.path != null && testParent != null && testParent.Exists)
				{
					this.path						= testParent.FullName;
					result							= true;
                }
			}
			catch (System.Exception)
			{

			}
			
			return result;
		}

		/// <summary>
		/// Opens the given folder without checking that it exists. root is set to that folder's
		/// drive root, and the panel is brought to the front.
		/// </summary>
		public void ShowAtPath(string directoryToShow, bool rebuildLayout = true)
		{
			root									= new DirectoryInfo(directoryToShow).Root.FullName;
			(_fileName as ITextMeshProUGUI_Wrapper).text = string.Empty;
			this.path								= directoryToShow;
            this.currentFilepath					= this.path;
            this.transform.SetAsLastSibling();
            base.Show(rebuildLayout);
		}

		/// <summary>
		/// Example: if the stored path was deleted, the panel opens XREnvironment.userRootPath with
		/// root set to its drive. Without a stored key, or with the option off, it opens
		/// defaultDirectory, but root still comes from userRootPath.
		/// </summary>
		public override void Show(bool rebuildLayout = true)
		{
			string		pathToOpen					= defaultDirectory;
			if(_defaultPageIsLastClosedPage && PlayerPrefs.HasKey(__PREFS_PATH_KEY))
			{
				pathToOpen							= PlayerPrefs.GetString(__PREFS_PATH_KEY);
				if (Directory.Exists(pathToOpen))
				{
                    root = new DirectoryInfo(pathToOpen).Root.FullName;
				}
				else
				{
                    root = new DirectoryInfo(XREnvironment.userRootPath).Root.FullName;
					pathToOpen							= XREnvironment.userRootPath;
                }
			}
			else
			{
                root = new DirectoryInfo(XREnvironment.userRootPath).Root.FullName;
            }

			(_fileName as ITextMeshProUGUI_Wrapper).text = string.Empty;
            this.path								= pathToOpen;
            this.currentFilepath					= this.path;
            this.transform.SetAsLastSibling();
            base.Show(rebuildLayout);
		}

		/// <summary>
		/// Only a confirmed close with the option on stores a folder. A folder path is stored as
		/// is; a file path stores its parent, so "C:\Data\scene.json" stores "C:\Data". An empty
		/// currentFilepath is stored empty, which makes Show fall back to userRootPath. Save mode
		/// is always left.
		/// </summary>
		public override void Hide(bool result = false)
		{
			if(_defaultPageIsLastClosedPage && result)
			{
				if(!string.IsNullOrEmpty(currentFilepath))
				{
					FileAttributes fa					= File.GetAttributes(currentFilepath);
					if((fa & FileAttributes.Directory) == FileAttributes.Directory)
						PlayerPrefs.SetString(__PREFS_PATH_KEY, currentFilepath);
					else
					{
						var di							= new DirectoryInfo(currentFilepath);
						PlayerPrefs.SetString(__PREFS_PATH_KEY, di.Parent.FullName);
					}
				}
				else
					PlayerPrefs.SetString(__PREFS_PATH_KEY, currentFilepath);
				
				PlayerPrefs.Save();
				
			}
			this.isSave									= false;
			base.Hide(result);
		}

        /// <summary>
        /// In save mode OK depends on the raw value being non-empty, then the field is rewritten
        /// with invalid file-name characters trimmed from both ends only. On Windows, "report?"
        /// becomes "report". Outside save mode OK is always enabled.
        /// </summary>
        public void OnEditSaveInputField(string newValue)
        {
            if (isSave)
            {
                (_okButton as Button).interactable = newValue != string.Empty;
                (_saveFileName as ITextMeshProInputField_Wrapper).text = newValue.Trim(Path.GetInvalidFileNameChars());
            }
            else
            {
                (_okButton as Button).interactable = true;
            }
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// Takes the current path, uses its parent folder when it has an extension, and normalizes
        /// it. The popup opens only if no built-in or saved shortcut has exactly this path string;
        /// otherwise nothing happens. The path field is prefilled.
        /// </summary>
        public void OnClickAddNewShortcut()
        {
	        string path								= this.path;
	        path				= !string.IsNullOrEmpty(PathEx.GetExtension(path)) ? PathEx.Normalize(Path.GetDirectoryName(path)) : PathEx.Normalize(path);
	        bool			found					= false;
	        for (int i = 0; i < _customBrowserPathsFile.persistentShortcuts.Count; i++)
	        {
		        if (path == _customBrowserPathsFile.persistentShortcuts[i].path)
		        {
			        found							= true;
			        break;
		        }
	        }

	        if (!found)
	        {
		        for (int i = 0; i < _customBrowserPathsFile.elements.Count; i++)
		        {
			        if (path == _customBrowserPathsFile.elements[i].path)
			        {
				        found						= true;
				        break;
			        }
		        }
	        }

	        if (!found)
	        {
		        _currentFolderAddType							= CustomFolderAddType.shortcut;
		        UIUtils.ShowElement(_shortcutsUICanvas.gameObject);
		        (_customShortcutPopupTitle as ITextMeshProUGUI_Wrapper).text = "Quel nom voulez-vous donner à ce raccourci ?";
		        (_customShortcutName as ITextMeshProInputField_Wrapper).Select();
		        (_customShortcutAdditionalPath as ITextMeshProInputField_Wrapper).text = path;
	        }
        }

        /// <summary>
        /// Opens the same popup in network-drive mode with an empty path field.
        /// </summary>
        public void OnClickAddNewDrive()
        {
	        _currentFolderAddType							= CustomFolderAddType.remoteDrive;
	        UIUtils.ShowElement(_shortcutsUICanvas.gameObject);
	        (_customShortcutPopupTitle as ITextMeshProUGUI_Wrapper).text = "Renseignez les informations du lecteur réseau";
	        (_customShortcutName as ITextMeshProInputField_Wrapper).Select();
	        (_customShortcutAdditionalPath as ITextMeshProInputField_Wrapper).text = string.Empty;
		}

		/// <summary>
		/// Finds the clicked button, removes the first saved element with the same name, and
		/// destroys the button. Names are unique because OnValidateCustomShortcutName rejects
		/// duplicates. The file is saved even when no button matched.
		/// </summary>
		private void OnClickDeleteShortcut(GameObject shortcutObject, string name)
		{
			for (int i = 0; i < _customBrowserPathsFile.uiElements.Count; i++)
			{
				if (_customBrowserPathsFile.uiElements[i] == shortcutObject)
				{
					for (int j = 0; j < _customBrowserPathsFile.elements.Count; j++)
					{
						if (_customBrowserPathsFile.elements[j].name == name)
						{
							_customBrowserPathsFile.elements.RemoveAt(j);
							break;
						}
					}

					Destroy(_customBrowserPathsFile.uiElements[i]);
					_customBrowserPathsFile.uiElements.RemoveAt(i);
					break;
				}
			}

			_customBrowserPathsFile.Save();
			StartCoroutine(DelayedShortcutRebuild());
		}

		/// <summary>
		/// Destroy only takes effect at the end of the frame, so the relayout waits one frame until
		/// the button is really gone.
		/// </summary>
		private IEnumerator DelayedShortcutRebuild()
		{
			yield return null;
			UIStretchToParent.PropagateToChildren(_shortcutsContent);
		}

		private IEnumerator DelayedDrivesRebuild()
		{
			yield return null;
			UIStretchToParent.PropagateToChildren(_drivesContent);
		}

		/// <summary>
		/// Checks run in order: empty name, trimmed name already used by a built-in or saved
		/// shortcut, extension stripped from the path, folder existence, then CreateShortcut. A
		/// network drive must also pass the IP check there. On success the element is saved, both
		/// lists are re-laid out, the popup closes and its fields are cleared.
		/// </summary>
		public void OnValidateCustomShortcutName()
		{
			if (string.IsNullOrEmpty((_customShortcutName as ITextMeshProInputField_Wrapper).text))
			{
				this.FadeText("Veuillez renseigner un nom");
				return;
			}

			string name								= (_customShortcutName as ITextMeshProInputField_Wrapper).text;
			name									= name.Trim(Path.GetInvalidFileNameChars());
			
			bool found								= false;
			for (int i = 0; i < _customBrowserPathsFile.persistentShortcuts.Count; i++)
			{
				if (name == _customBrowserPathsFile.persistentShortcuts[i].name)
				{
					found							= true;
					break;
				}
			}

			if (!found)
			{
				for (int i = 0; i < _customBrowserPathsFile.elements.Count; i++)
				{
					if (name == _customBrowserPathsFile.elements[i].name)
					{
						found						= true;
						break;
					}
				}
			}

			if (found)
			{
				this.FadeText("Un raccourci porte déjà ce nom !");
				return;
			}

			// When the path has an extension and a non-empty parent, the parent folder is used, so
			// a file path points to the folder holding it.
			string path								= (_customShortcutAdditionalPath as ITextMeshProInputField_Wrapper).text;
			if (!string.IsNullOrEmpty(PathEx.GetExtension(path)))
			{
				string temp							= Path.GetDirectoryName(path);
				if (!string.IsNullOrEmpty(temp))
				{
					path							= PathEx.Normalize(temp);
				}
			}
			if (!Directory.Exists(path))
			{
				this.FadeText("Le dossier spécifié est introuvable !");
				return;
			}

			if (CreateShortcut(path, name, _currentFolderAddType))
			{

				_customBrowserPathsFile.elements.Add(new CustomShortcutElement(name, path, _currentFolderAddType));

				_customBrowserPathsFile.Save();
				UIStretchToParent.PropagateToChildren(_shortcutsContent);
				UIStretchToParent.PropagateToChildren(_drivesContent);
				UIUtils.HideElement(_shortcutsUICanvas.gameObject);

				(_customShortcutName as ITextMeshProInputField_Wrapper).text = string.Empty;
				(_customShortcutAdditionalPath as ITextMeshProInputField_Wrapper).text = string.Empty;
			}
			else
			{
				if (_currentFolderAddType == CustomFolderAddType.shortcut)
				{
					this.FadeText("Impossible de créer le raccourci");
				}
				else
				{
					this.FadeText("Impossible de créer le lecteur réseau");
				}
			}
		}

		public void OnCancelCustomShortcutName()
		{
			UIUtils.HideElement(_shortcutsUICanvas.gameObject);
		}

        /// <summary>
        /// Shows the message by fading the warning's alpha to 1 over one second and back to 0 over
        /// two seconds, in a sequence from DOTweenUIUtils.CreateUnscaledSequence.
        /// </summary>
        private void FadeText(string text)
        {
            (_existingShortcutWarning as ITextMeshProUGUI_Wrapper).text = text;
            Sequence seq = DOTweenUIUtils.CreateUnscaledSequence();
            seq.Append((_existingShortcutWarning as ITextMeshProUGUI_Wrapper).DOFade(1f, 1f));
            seq.Append((_existingShortcutWarning as ITextMeshProUGUI_Wrapper).DOFade(0f, 2f));
        }
        #endregion
    }
}
