/*
 * Drives in-scene folder browsers that list a directory as clickable rows inside a scroll view.
 * Setting path is the single entry point: it normalizes the value, updates the breadcrumb label,
 * rebuilds the rows through the virtual UpdateContent and raises OnFolderClickEvent. UIBrowser
 * bounds navigation by root, since moving up stops at root and new folders may only be made there.
 * UIFileBrowser lists folders and files and records the chosen file. UIUserBrowser marks folders
 * that hold a user manifest, drives its Add and OK buttons from them, and creates new user folders
 * through a dialog. The label and scroll rect that row rebuilding uses are found in AsyncInit.
 */
using System;
using System.IO;
using UnityEngine;
using Validator = ZALRAZO.Core.Unity.Validator;
using UnityEngine.UI;
using ZALRAZO.Core;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.Extensions;
using ZALRAZO.Core.Utils.IO;
using ZALRAZO.Unity;
using ZALRAZO.Unity.UI;
using ZALRAZO.Unity.XR;

namespace ZALRAZO.Unity.XR.UI.FileBrowser
{
    public abstract class UIBrowser : UIWindow
    {
        protected ManualScrollRect scrollRect = null;

        public RectTransform content;

        public string path
        {
            get => _path;
            // The label and rows reflect the new path before listeners run, and a listener that
            // throws is logged without undoing the navigation.
            set
            {
                _path = PathEx.Normalize(value);

                // This lookup searches only the transform itself, while AsyncInit also searches
                // its children.
                if (_displayPath.IsDestroyed())
                    _displayPath = _displayPathTransform.GetComponent<ITextMeshProUGUI_Wrapper>();
                _displayPath.text = FormatPathWithRoot(_path);
                UpdateContent();

                try
                {
                    OnFolderClickEvent?.Invoke(_path);
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                }
            }
        }
        private string _path = string.Empty;

        /// <summary>
        /// Navigation bound: InternalPrevious never moves above it, and CreateNewFolder works only
        /// while path equals it.
        /// </summary>
        public string root
        {
            get => _root;
            set => _root = PathEx.Normalize(value);
        }

        private string _root = string.Empty;

        /// <summary>
        /// Last folder or file the user picked; the derived browsers set it on click.
        /// </summary>
        public string currentFilepath { get; set; } = string.Empty;


        [SerializeField, ZALRAZO.Core.Unity.Validator.Required]
        private Transform _displayPathTransform;

        private ITextMeshProUGUI_Wrapper _displayPath;

        public override string asyncInitFamily => ZALRAZOAssetsAsyncInitFamiliesData.UI_SCREENS;

        public event StringEvent OnFolderClickEvent;

        public override System.Collections.IEnumerator AsyncInit()
        {
            yield return null;

            // Only filled here if setting path has not already done so.
            if (_displayPath is null)
                _displayPath = _displayPathTransform.GetComponentInChildren<ITextMeshProUGUI_Wrapper>(true);

            // Inactive children are included, so a scroll view that is hidden at init is still
            // found.
            scrollRect = GetComponentInChildren<ManualScrollRect>(true);

            yield return base.AsyncInit();
        }

        /// <summary>
        /// Only scrolls back to the top; derived classes clear their own rows here and add them
        /// after calling this.
        /// </summary>
        protected virtual void ClearContent()
        {
            scrollRect.verticalNormalizedPosition = 1;
        }

        protected virtual void UpdateContent()
        {
            ClearContent();

            // Missing folders are created so derived listings can enumerate path without checking;
            // browsing to a path that does not exist creates it on disk.
            if (!Directory.Exists(_path))
                Directory.CreateDirectory(_path);
        }

        /// <summary>
        /// Both paths are made absolute before an ordinal, case-insensitive compare, so a relative
        /// path and its absolute form, or two paths differing only in letter case, count as the
        /// same.
        /// </summary>
        protected bool SamePath(string path1, string path2)
        {
            path1 = Path.GetFullPath(path1);
            path2 = Path.GetFullPath(path2);

            return string.Equals(path1, path2, StringComparison.OrdinalIgnoreCase);
        }

        protected string FormatPathWithRoot(string text)
        {
            text = PathEx.Normalize(text);

            // Empty parts are dropped, so leading or doubled separators add nothing; a path with
            // parts Users, Saves and Run1 shows as "Users  >  Saves  >  Run1".
            var parts = text.Split(new char[] { Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);

            text = string.Empty;

            for (int i = 0; i < parts.Length; i++)
            {
                if (i > 0)
                    text += "  >  ";

                text += parts[i];
            }

            return text;
        }

        public void Previous()
        {
            InternalPrevious();
        }
        protected virtual bool InternalPrevious()
        {
            var ret = false;

            // Moves up one level only when the parent exists and the current path is not root;
            // assigning path reloads the rows. Returns whether it moved.
            if (path is not null
                && Directory.GetParent(path).Exists
                && !SamePath(root, path))
            {
                path = Directory.GetParent(path).FullName;
                ret = true;
            }

            return ret;
        }

        public virtual bool CreateNewFolder(string name)
        {
            var ret = false;

            // Folders can only be added while path is root itself, not in any subfolder.
            if (path is not null
                && Directory.Exists(path)
                && SamePath(root, path))
            {
                Directory.CreateDirectory(Path.Combine(path, name));
                UpdateContent();
                ret = true;
            }

            return ret;
        }
    }

    public class UIFileBrowser : UIBrowser
    {
        public GameObject folderPrefab;
        public GameObject filePrefab;

        public string folderMask = "*.*";
        public string fileMask = "*.*";
        /// <summary>
        /// Height of every row; its width is taken from the viewport at listing time.
        /// </summary>
        protected const float __FIXED_HEIGHT = 34f;

        public InputField inputField;

        protected override void ClearContent()
        {
            base.ClearContent();

            // The rows of the folder shown before are hidden at once and destroyed at the end of
            // the frame.
            foreach (Transform row in content)
            {
                row.gameObject.SetActive(false);
                Destroy(row.gameObject);
            }
        }

        protected override void UpdateContent()
        {
            base.UpdateContent();

            // Width is read once, so every row in this listing fills the visible width of the
            // viewport.
            var sizeX = scrollRect.viewport.sizeDelta.x;

            Debug.LogFormat("Listing {0}", path);

            // Affichage les répertoires
            foreach (var item in Directory.GetDirectories(path, folderMask, SearchOption.TopDirectoryOnly))
            {
                var folder = folderPrefab.InstantiateTo(content, "dir", andSetActive: true);
                var rect = folder.transform as RectTransform;

                rect.localScale = Vector3.one;
                rect.sizeDelta = new Vector2(sizeX, __FIXED_HEIGHT);
                folder.GetComponent<RectTransform>().localScale = Vector3.one;

                // The listener captures the row object; the folder name is read back from its
                // label at click time.
                folder.GetComponent<Button>().onClick.AddListener(() => OnFolderClick(folder));

                folder.GetComponentInChildren<ITextMeshProUGUI_Wrapper>().text = Path.GetFileName(item);
            }

            // Affichage les fichiers
            foreach (var item in Directory.GetFiles(path, fileMask, SearchOption.TopDirectoryOnly))
            {

                var file = filePrefab.InstantiateTo(content, "file", andSetActive: true);
                var rect = file.transform as RectTransform;

                rect.localScale = Vector3.one;
                rect.sizeDelta = new Vector2(sizeX, __FIXED_HEIGHT);

                file.GetComponent<Button>().onClick.AddListener(() => OnFileClick(file));

                file.GetComponentInChildren<ITextMeshProUGUI_Wrapper>().text = Path.GetFileName(item);
            }

            if (inputField)
            {
                // The file name field is editable only at root.
                inputField.enabled = SamePath(root, path);
            }
        }

        void OnFolderClick(GameObject folder)
        {
            var name = folder.GetComponentInChildren<ITextMeshProUGUI_Wrapper>().text;
            // Assigning path reloads the listing, so the clicked row itself is destroyed during
            // this call.
            path = Path.Combine(path, name);

            currentFilepath = path;
        }

        void OnFileClick(GameObject file)
        {
            var name = file.GetComponentInChildren<ITextMeshProUGUI_Wrapper>().text;

            // Records the absolute path, while the input field shows just the file name.
            currentFilepath = Path.GetFullPath(Path.Combine(path, name));
            if (inputField)
                inputField.text = Path.GetFileName(currentFilepath);
        }

        public override bool CreateNewFolder(string name)
        {
            if (base.CreateNewFolder(name))
            {
                // The name field is cleared only after a folder was made; at any path other than
                // root nothing changes and false is returned.
                if (inputField)
                    inputField.text = string.Empty;

                return true;
            }

            return false;
        }
    }

    public class UIUserBrowser : UIBrowser
    {
        public GameObject folderPrefab;
        public GameObject userFolderPrefab;
        public GameObject classFolderPrefab;
        public Button buttonAdd;
        public Button buttonOk;
        public Button buttonCancel;
        public string folderMask = "*.*";

        /// <summary>
        /// Once set it stays true while browsing deeper, until Reset or InternalPrevious clears it,
        /// so Add stays disabled in every folder below a user folder.
        /// </summary>
        private bool insideUserDir = false;

        public void Reset()
        {
            insideUserDir = false;
        }

        protected override void ClearContent()
        {
            base.ClearContent();

            // Unlike UIFileBrowser, rows are not hidden first, so they stay visible until Destroy
            // takes effect at the end of the frame.
            foreach (Transform row in content)
                Destroy(row.gameObject);
        }

        protected override void UpdateContent()
        {
            base.UpdateContent();

            try
            {
                // Affichage les répertoires non class, non user
                foreach (var item in Directory.GetDirectories(path, folderMask, SearchOption.TopDirectoryOnly))
                {
                    GameObject folder;
                    // A subfolder shows as a user folder when it holds the user manifest file, or
                    // when it holds the environment manifest and that file loads as user data;
                    // otherwise it shows as a plain folder.
                    var files = Directory.GetFiles(item, XREnvironment.USER_MANIFEST_FILENAME, SearchOption.TopDirectoryOnly);

                    // dir contenant un profile user
                    if (files.Length > 0)
                    {
                        folder = userFolderPrefab.InstantiateTo(content, "userdir", andSetActive: true);
                    }
                    else
                    {
                        files = Directory.GetFiles(item, XREnvironment.GetManifestFileName(), SearchOption.TopDirectoryOnly);

                        var found = false;
                        if (files.Length > 0)
                        {
                            var data = new UserManifest.Data();

                            found = data.Load(files[0]);
                        }

                        if (!found)
                        {
                            folder = folderPrefab.InstantiateTo(content, "dir", andSetActive: true);
                        }
                        else
                        {
                            folder = userFolderPrefab.InstantiateTo(content, "userdir", andSetActive: true);
                        }
                    }

                    folder.GetComponent<RectTransform>().localScale = Vector3.one;

                    folder.GetComponent<Button>().onClick.AddListener(() => OnFolderClick(folder));

                    folder.GetComponentInChildren<ITextMeshProUGUI_Wrapper>().text = Path.GetFileName(item);
                }

                var users = Directory.GetFiles(path, XREnvironment.USER_MANIFEST_FILENAME, SearchOption.TopDirectoryOnly);

                // Inside a user folder, or any folder below one, Add is disabled and OK is enabled
                // only where the current folder itself holds the user manifest; elsewhere Add is
                // enabled and OK disabled.
                if (users.Length > 0 || insideUserDir)
                {
                    insideUserDir = true;
                    buttonAdd.interactable = false;
                    buttonOk.interactable = users.Length > 0;
                }
                else
                {
                    // Only checked when not already inside a user folder; finding the environment
                    // manifest here sets the flag and enables OK without loading the file.
                    var usersEx = Directory.GetFiles(path, XREnvironment.GetManifestFileName(), SearchOption.TopDirectoryOnly);

                    if (usersEx.Length > 0)
                    {
                        insideUserDir = true;
                        buttonAdd.interactable = false;
                        buttonOk.interactable = usersEx.Length > 0;
                    }
                    else
                    {
                        buttonAdd.interactable = true;
                        buttonOk.interactable = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // An IO error is logged and leaves whatever rows were built before it.
                Debug.LogException(ex);
            }
        }

        protected override bool InternalPrevious()
        {
            // Cleared before moving up, even when the move is then refused at root.
            insideUserDir = false;

            return base.InternalPrevious();
        }

        void OnFolderClick(GameObject folder)
        {
            var name = folder.GetComponentInChildren<ITextMeshProUGUI_Wrapper>().text;
            path = Path.Combine(path, name);

            currentFilepath = path;
        }

        public void Add()
        {
            var userData = new UserManifest.Data();

            UIMessage.Show("Ajouter un utilisateur", "", true, false);
            UIMessage.AddInput("Prénom", null, (StringObjectEvent)((object sender, string value) => { userData.firstname = value; }), userData.firstname);
            UIMessage.AddInput("Nom", null, (StringObjectEvent)((object sender, string value) => { userData.lastname = value; }), userData.lastname);
            UIMessage.AddButton("OK",
                (ObjectEvent)((obj) =>
                {
                    var name = $"{userData.firstname} {userData.lastname}".Trim();
                    // Whitespace is trimmed first, then invalid file name characters only at both
                    // ends; any inside the name stay.
                    name = name.Trim(Path.GetInvalidFileNameChars());

                    if (name.Length > 0)
                    {
                        var pathUser = Path.Combine(this.path, name);

                        // If a folder with that name already exists, nothing happens and the
                        // dialog stays open.
                        if (!Directory.Exists(pathUser))
                        {
                            Directory.CreateDirectory(pathUser);

                            var filenameUser = Path.Combine(pathUser, XREnvironment.USER_MANIFEST_FILENAME);
                            userData.Save(filenameUser);

                            // Navigating into the new folder reloads the rows; its manifest then
                            // marks it as a user folder, which disables Add and enables OK.
                            this.path = pathUser;

                            UIMessage.HideUIMessage();
                        }
                    }
                    else
                    {
                        // The dialog stays open after an empty name so it can be corrected.
                        UIMessage.Error("{0} n'est pas un nom d'utilisateur correct", name);
                    }
                }), UIMessage.validateColor);
            UIMessage.AddButton("Annuler",
                (ObjectEvent)((o) =>
                {
                    UIMessage.HideUIMessage();
                }), UIMessage.cancelColor);
        }
    }
}
