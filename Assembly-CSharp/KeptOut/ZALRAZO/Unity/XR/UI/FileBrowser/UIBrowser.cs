/*
 * Base class for the in-scene file browsers. It holds the current folder path and a root, shows
 * the path relative to that root in a text label, and leaves row listing to subclasses through
 * ClearContent and UpdateContent. Setting path refreshes the label and the content and then raises
 * OnFolderClickEvent; Previous walks up to the parent but never above the root. The browser
 * registers with the async initializer in Awake, and AsyncInit must run before path is first set,
 * because the content refresh uses the scroll rect found there.
 */
using ZALRAZO.Unity.Interfaces.Strict;
using ZALRAZO.Utils.IO;
using System;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using ZALRAZO.Unity.Validator;
using ZALRAZO.Unity;

namespace ZALRAZO.Unity.XR.UI.FileBrowser
{
    public abstract class UIBrowser : MonoBehaviour, IAsyncInitable
    {

        public StringEvent OnFolderClickEvent = null;
        public StringEvent OnFileClickEvent = null;

        /// <summary>
        /// Found in AsyncInit among the children, inactive ones included.
        /// </summary>
        protected ManualScrollRect scrollRect = null;
        public RectTransform content = null;

        private string _path = string.Empty;
        private string _root = string.Empty;

        public string currentFilepath { get; set; } = string.Empty;

        [SerializeField, Required]
        private Transform _displayPathTransform;
        private ITextMeshProUGUI_Wrapper _displayPath;

        public string path
        {
            get
            {
                return _path;
            }
            set
            {
                // Order matters: the label and the listing are refreshed before listeners hear of
                // the new path, and a listener that throws is logged without undoing the change.
                _path = PathEx.Normalize(value);
                // The label is looked up here when the path is set before AsyncInit has found it.
                if(_displayPath == null)
                {
                    _displayPath = _displayPathTransform.GetComponent<ITextMeshProUGUI_Wrapper>();
                }
                _displayPath.text = FormatPathWithRoot(_path);
                UpdateContent();
                try
                {
                    OnFolderClickEvent?.Invoke(_path);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        public string root
        {
            get
            {
                return _root;
            }
            set
            {
                _root = PathEx.Normalize(value);
            }
        }

        public string asyncInitFamily => "003_XR_UI";
        public bool asyncInitDone { get; protected set; } = false;

        public virtual void Awake()
        {
            AsyncInitializerManager.Register(this);
        }

        public virtual void OnDestroy()
        {
            AsyncInitializerManager.Unregister(this);
        }

        public virtual IEnumerator AsyncInit()
        {
            yield return null;
            if(_displayPath == null)
            {
                _displayPath = _displayPathTransform.GetComponentInChildren<ITextMeshProUGUI_Wrapper>(true);
            }
            scrollRect = this.GetComponentInChildren<ManualScrollRect>(true);
        }

        protected virtual void ClearContent()
        {
            scrollRect.verticalNormalizedPosition = 1;
        }

        protected virtual void UpdateContent()
        {
            ClearContent();
            if (!Directory.Exists(_path))
            {
                // Navigating to a folder that does not exist creates it instead of failing.
                _ = Directory.CreateDirectory(_path);
            }
        }

        protected bool SamePath(string path1, string path2)
        {
            path1 = Path.GetFullPath(path1);
            path2 = Path.GetFullPath(path2);
            // Both paths are made absolute and compared ignoring case, so relative and differently
            // cased forms of the same folder match.
            return string.Equals(path1, path2, StringComparison.OrdinalIgnoreCase);
        }

        protected string FormatPathWithRoot(string text)
        {
            text = PathEx.Normalize(text);
            // Example on a system that uses / as separator: with root /saves and text
            // /saves/class/user, the part after the root is /class/user, which is shown as class
            // >  user.
            int indexOfRoot = text.IndexOf(this.root);
            if (indexOfRoot != -1)
            {
                text = text.Substring(indexOfRoot + this.root.Length);
            }
            string[] pathElements = text.Split(new char[] { Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);
            text = string.Empty;
            for (int i = 0; i < pathElements.Length; i++)
            {
                if (i > 0)
                {
                    text += "  >  ";
                }
                text += pathElements[i];
            }
            return text;
        }

        public void Previous()
        {
            _ = this.InternalPrevious();
        }

        protected virtual bool InternalPrevious()
        {
            bool res = false;
            // Moves up only when the parent exists and the current path is not the root; returns
            // true only when path changed, which also refreshes the listing.
            if (path != null && Directory.GetParent(path).Exists)
            {
                if (!SamePath(root, path))
                {
                    path = Directory.GetParent(path).FullName;
                    res = true;
                }
            }
            return res;
        }

        public virtual bool CreateNewFolder(string name)
        {
            bool res = false;
            if (path != null)
            {
                if (Directory.Exists(path))
                {
                    // New folders can be created only directly in the root; anywhere else nothing
                    // happens and false is returned.
                    if (SamePath(root, path))
                    {
                        _ = Directory.CreateDirectory(Path.Combine(path, name));
                        UpdateContent();
                        res = true;
                    }
                }
            }
            return res;
        }
    }
}
