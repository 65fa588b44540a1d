/*
 * An admin panel that is hidden after async init. Show only works while the admin key is held.
 * After each visibility change, the enclosing context menu's layout is rebuilt, one frame later
 * when showing. The panel also offers maintenance actions: clearing the shader cache, opening a
 * website in the in-app browser or the system browser, copying the player log into the session
 * folder, and pruning empty directories under the user root.
 */
using UnityEngine;
using ZALRAZO.Unity.UI.WebBrowser;
using ZALRAZO.Core.Utils.IO;
using ZALRAZO.Core.Unity.AsyncInit;
using ZALRAZO.Unity.Utils;

namespace ZALRAZO.Unity.XR.UI
{
    using IEnumerator = System.Collections.IEnumerator;

    public class UIAdmin : MonoBehaviour, IAsyncInitable
    {
        const string url = "https://www.company.example";

        /// <summary>
        /// Show does nothing unless this key is held at the moment it is called.
        /// </summary>
        public KeyCode adminKey = KeyCode.LeftControl;

        private UIContextMenu _parentContextMenu = null;

        #region Implement IAsyncInitable
        public string asyncInitFamily => "003_XR_UI";

        public bool asyncInitDone { get; private set; }
        public event AsyncInitDoneEvent OnAsyncInitDone;

        public void Awake()
        {
            AsyncInitializerManager.Register(this, 1);
        }

        public void OnDestroy()
        {
            AsyncInitializerManager.Unregister(this);
        }

        public IEnumerator AsyncInit()
        {
            yield return null;
            Hide();
            asyncInitDone = true;
        }
        #endregion

        public void Show()
        {
            if (Input.GetKey(adminKey))
            {
                gameObject.SetActive(true);
                // The object is activated before the coroutine starts, because Unity cannot start
                // coroutines on an inactive object; the layout rebuild then waits one frame.
                StartCoroutine(DelayedShow());
            }
        }

        IEnumerator DelayedShow()
        {
            yield return null;
            AssignReferences();
            if (_parentContextMenu != null)
            {
                _parentContextMenu.RebuildLayout();
            }
        }

        /// <summary>
        /// The context menu reference is resolved before deactivating, and the menu's layout is
        /// rebuilt immediately around the hidden panel.
        /// </summary>
        public void Hide()
        {
            AssignReferences();
            gameObject.SetActive(false);
            if (_parentContextMenu != null)
            {
                _parentContextMenu.RebuildLayout();
            }
        }

        /// <summary>
        /// Keeps the first menu found and retries the lookup on each call while none is cached.
        /// </summary>
        private void AssignReferences()
        {
            if (_parentContextMenu == null)
            {
                _parentContextMenu = GetComponentInParent<UIContextMenu>();
            }
        }

        public void ClearShaderCache()
        {
            Misc.ClearUnityShaderCache();
        }

        public void OpenWebsite(bool useExternal = false)
        {
            if (useExternal)
            {
                UnityEngine.Application.OpenURL(url);
            }
            else
            {
                UIWebBrowserInstance.instance.Open("Site internet ZALRAZO", url, false);
            }
        }

        /// <summary>
        /// Builds the LocalLow folder as the sibling of the local application data folder, then
        /// looks for Player.log under the company and product folder. When found, the log is copied
        /// into the session folder as output_log.txt.
        /// </summary>
        public void ExportOutputLog()
        {
            string folder = string.Format("{0}\\LocalLow", System.IO.Directory.GetParent(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData)).FullName);
            string file = string.Format("{0}\\{1}\\{2}\\Player.log", folder, Application.companyName, XREnvironment.productName);
            if (System.IO.File.Exists(file))
            {
                string target = string.Format("{0}\\output_log.txt", NotifyManager.sessionPath);
                LongPathEx.CopyFile(file, target, true);
            }
            else
            {
                // Try fallback path
                file = string.Format("{0}\\{1}\\{2}\\Player.log", folder, Application.companyName, XREnvironment.productName.Replace('.', '_'));
                if (System.IO.File.Exists(file))
                {
                    string target = string.Format("{0}\\output_log.txt", NotifyManager.sessionPath);
                    LongPathEx.CopyFile(file, target, true);
                }
            }
        }

        /// <summary>
        /// Only directories two levels below the user root are passed to pruning, so the root and
        /// its first-level folders are never deleted here.
        /// </summary>
        public void CleanUserFolder()
        {
            var paths = System.IO.Directory.EnumerateDirectories(XREnvironment.userRootPath);

            foreach (var path in paths)
            {
                var subPaths = System.IO.Directory.EnumerateDirectories(path);

                foreach (var subPath in subPaths)
                {
                    TryToFindAFile(subPath);
                }
            }
        }

        /// <summary>
        /// Returns true when the directory directly contains files. Otherwise it recurses into each
        /// subdirectory and deletes empty folders. For example, with A containing only an empty B,
        /// B is deleted and returns false. A then has no subdirectories left and is deleted
        /// recursively.
        /// </summary>
        private bool TryToFindAFile(string directory)
        {
            bool found = false;
            if (System.IO.Directory.GetFiles(directory).Length > 0)
            {
                found = true;
            }
            else
            {
                int subDirectoriesCount = 0;
                foreach (var subDirectory in System.IO.Directory.EnumerateDirectories(directory))
                {
                    found = TryToFindAFile(subDirectory);
                    subDirectoriesCount++;
                }

                if (subDirectoriesCount == 0)
                {
                    // No files and no subdirectories means the directory is empty, so the
                    // non-recursive delete applies.
                    System.IO.Directory.Delete(directory);
                }
                else if (!found && System.IO.Directory.GetDirectories(directory).Length == 0)
                {
                    System.IO.Directory.Delete(directory, true);
                }
            }

            return found;
        }
    }
}
