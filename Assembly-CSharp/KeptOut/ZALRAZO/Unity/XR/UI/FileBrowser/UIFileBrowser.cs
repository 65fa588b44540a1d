/*
 * Lists the current folder as clickable rows, folders first and then files, each filtered by its
 * own mask and sized to the viewport width. Clicking a folder row descends into it through the
 * path setter. Clicking a file row records its full path in currentFilepath and copies its name
 * into the optional input field, which is enabled only while the browser is at its root.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using ZALRAZO.Unity;

namespace ZALRAZO.Unity.XR.UI.FileBrowser
{
    public class UIFileBrowser : UIBrowser
    {

        protected const float __FIXED_HEIGHT = 34f;

        public GameObject folderPrefab;
        public GameObject filePrefab;

        public string folderMask = "*.*";
        public string fileMask = "*.*";
        public InputField inputField = null;

        protected override void ClearContent()
        {
            // Unity defers Destroy, so the old rows remain children of content until the end of
            // the frame.
            base.ClearContent();
            foreach (Transform row in this.content)
                Destroy(row.gameObject);
        }

        protected override void UpdateContent()
        {
            base.UpdateContent();
            // The row width is read once from the viewport's sizeDelta and applied to every row.
            float viewportW = this.scrollRect.viewport.sizeDelta.x;
            Debug.LogFormat("Listing {0}", this.path);
            string[] dir = Directory.GetDirectories(this.path, this.folderMask, SearchOption.TopDirectoryOnly);
            for (int i = 0; i < dir.Length; i++)
            {
                string directory = dir[i];
                GameObject folder = GameObjectExtensions.InstantiateTo(this.folderPrefab, this.content, "dir", true, true, true);
                RectTransform rt = folder.transform as RectTransform;
                rt.localScale = Vector3.one;
                rt.sizeDelta = new Vector2(viewportW, __FIXED_HEIGHT);
                folder.GetComponent<RectTransform>().localScale = Vector3.one;
                // The listener captures the row object, and its label text is read back on click
                // as the folder name, so the label must hold exactly that name.
                folder.GetComponent<Button>().onClick.AddListener(() =>
                {
                    OnFolderClick(folder);
                });
                folder.GetComponentInChildren<ITextMeshProUGUI_Wrapper>().text = Path.GetFileName(directory);
            }
            string[] files = Directory.GetFiles(this.path, this.fileMask, SearchOption.TopDirectoryOnly);
            for (int i = 0; i < files.Length; i++)
            {
                string currentFile = files[i];
                GameObject file = GameObjectExtensions.InstantiateTo(this.filePrefab, this.content, "file", true, true, true);
                RectTransform rt = file.transform as RectTransform;
                rt.localScale = Vector3.one;
                rt.sizeDelta = new Vector2(viewportW, __FIXED_HEIGHT);
                file.GetComponent<Button>().onClick.AddListener(() =>
                {
                    OnFileClick(file);
                });
                file.GetComponentInChildren<ITextMeshProUGUI_Wrapper>().text = Path.GetFileName(currentFile);
            }
            if (inputField)
            {
                inputField.enabled = SamePath(root, path);
            }
        }

        /// <summary>
        /// Called when a folder item have been click
        /// </summary>
        private void OnFolderClick(GameObject folder)
        {
            string folderPath = folder.GetComponentInChildren<ITextMeshProUGUI_Wrapper>().text;
            // Setting path relists the new folder and raises OnFolderClickEvent before
            // currentFilepath is updated.
            this.path = Path.Combine(this.path, folderPath);
            this.currentFilepath = this.path;
        }

        /// <summary>
        /// Called when a file item have been clicked
        /// </summary>
        private void OnFileClick(GameObject file)
        {
            string filename = file.GetComponentInChildren<ITextMeshProUGUI_Wrapper>().text;
            // Made absolute so that currentFilepath holds a full path even when path is relative.
            this.currentFilepath = Path.GetFullPath(Path.Combine(this.path, filename));
            if (inputField)
            {
                inputField.text = Path.GetFileName(this.currentFilepath);
            }
        }

        public override bool CreateNewFolder(string name)
        {
            bool res = base.CreateNewFolder(name);
            if (res)
            {
                if (inputField)
                {
                    // After a successful new folder, the file name typed in the input field is
                    // cleared.
                    inputField.text = string.Empty;
                }
            }
            return res;
        }
    }
}
