/*
 * Browses user folders and lets a new user folder be added. A subfolder is shown with the user
 * prefab when it holds a userManifest.json, or a manifest named by
 * XREnvironment.GetManifestFileName that Data.Load accepts; otherwise it gets the plain folder
 * prefab. The add and ok buttons follow where the browser is: insideUserDir stays set once a
 * manifest folder has been entered, until Reset or Previous clears it. Add opens a dialog for a
 * first and last name, creates the folder with its userManifest.json, and then navigates into it.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using ZALRAZO.Unity;
using ZALRAZO.Unity.XR.UserManifest;
using ZALRAZO.Unity.UI;

namespace ZALRAZO.Unity.XR.UI.FileBrowser
{
    public class UIUserBrowser : UIBrowser
    {

        public string folderMask = "*.*";

        public GameObject folderPrefab;
        public GameObject userFolderPrefab;
        public GameObject classFolderPrefab;
        public Button buttonAdd;
        public Button buttonOk;
        public Button buttonCancel;

        /// <summary>
        /// Set when the listed folder holds a manifest, kept while descending into its subfolders,
        /// and cleared only by Reset or InternalPrevious.
        /// </summary>
        private bool insideUserDir = false;

        public void Reset()
        {
            this.insideUserDir = false;
        }

        protected override void ClearContent()
        {
            base.ClearContent();
            foreach (Transform row in this.content)
                Destroy(row.gameObject);
        }

        protected override void UpdateContent()
        {
            base.UpdateContent();
            try
            {
                string[] dir = Directory.GetDirectories(this.path, this.folderMask, SearchOption.TopDirectoryOnly);
                for (int i = 0; i < dir.Length; i++)
                {
                    string directory = dir[i];
                    GameObject folder;
                    string[] files1 = Directory.GetFiles(directory, "userManifest.json", SearchOption.TopDirectoryOnly);
                    if (files1.Length != 0)
                    {
                        folder = GameObjectExtensions.InstantiateTo(this.userFolderPrefab, this.content, "userdir", true, true, true);
                    }
                    else
                    {
                        string[] files2 = Directory.GetFiles(directory, XREnvironment.GetManifestFileName(), SearchOption.TopDirectoryOnly);
                        bool ok = false;
                        if (files2.Length != 0)
                        {
                            Data classData = new Data();
                            // A manifest file that fails to load gets the plain folder prefab.
                            ok = classData.Load(files2[0]);
                        }
                        if (ok == false)
                        {
                            folder = GameObjectExtensions.InstantiateTo(this.folderPrefab, this.content, "dir", true, true, true);
                        }
                        else
                        {
                            folder = GameObjectExtensions.InstantiateTo(this.userFolderPrefab, this.content, "userdir", true, true, true);
                        }
                    }
                    folder.GetComponent<RectTransform>().localScale = Vector3.one;
                    folder.GetComponent<Button>().onClick.AddListener(() =>
                    {
                        this.OnFolderClick(folder);
                    });
                    folder.GetComponentInChildren<ITextMeshProUGUI_Wrapper>().text = Path.GetFileName(directory);
                }
                string[] userManifest = Directory.GetFiles(this.path, "userManifest.json", SearchOption.TopDirectoryOnly);
                // Example: entering a user folder sets the flag, disables add and enables ok;
                // entering a subfolder of it keeps add disabled, and ok turns off if that
                // subfolder has no userManifest.json.
                if (userManifest.Length != 0 || insideUserDir == true)
                {
                    insideUserDir = true;
                    buttonAdd.interactable = false;
                    buttonOk.interactable = userManifest.Length != 0;
                }
                else
                {
                    string[] classManifest = Directory.GetFiles(this.path, XREnvironment.GetManifestFileName(), SearchOption.TopDirectoryOnly);
                    if (classManifest.Length != 0)
                    {
                        insideUserDir = true;
                        buttonAdd.interactable = false;
                        buttonOk.interactable = classManifest.Length != 0;
                    }
                    else
                    {
                        // A new user can be added only outside any user or manifest folder, and ok
                        // stays off there.
                        buttonAdd.interactable = true;
                        buttonOk.interactable = false;
                    }
                }
            }
            catch (Exception e)
            {
                // An IO error while listing is logged, and the rows and buttons are left as far as
                // they got.
                Debug.LogException(e);
            }
       }

        protected override bool InternalPrevious()
        {
            // The flag is cleared before the parent is listed, so the parent's own manifest
            // decides the buttons again.
            this.insideUserDir = false;
            return base.InternalPrevious();
        }

        ///<summary>
        /// Called when a folder item have been clicked.
        ///</summary>
        private void OnFolderClick(GameObject folder)
        {
            string folderPath = folder.GetComponentInChildren<ITextMeshProUGUI_Wrapper>().text;
            this.path = Path.Combine(this.path, folderPath);
            this.currentFilepath = this.path;
        }

        ///<summary>
        /// Create new user and its folder.
        ///</summary>
        public void Add()
        {
            Data data = new Data();
            UIMessage.Show("Ajouter un utilisateur", "", true, false);
            _ = UIMessage.AddInput("Prénom", null, (sender, value) =>
            {
                data.firstname = value;
            }, data.firstname);
            _ = UIMessage.AddInput("Nom", null, (sender, value) =>
            {
                data.lastname = value;
            }, data.lastname);

            UIMessage.OnOk = () =>
            {
                // A first name alone gives just that name, because Trim drops the trailing space;
                // invalid file name characters are trimmed only at the ends, not inside the name.
                string firstLast = string.Format("{0} {1}", data.firstname, data.lastname).Trim();
                firstLast = firstLast.Trim(Path.GetInvalidFileNameChars());
                if (firstLast.Length > 0)
                {
                    string folderName = Path.Combine(this.path, firstLast);
                    // If that folder already exists, nothing is written and the dialog stays open
                    // with no message.
                    if (!Directory.Exists(folderName))
                    {
                        _ = Directory.CreateDirectory(folderName);
                        string path = Path.Combine(folderName, "userManifest.json");
                        _ = data.Save(path);
                        /// Reset and refresh
                        this.path = folderName;
                        UIMessage.Hide();
                    }
                }
                else
                {
                    UIMessage.Error("{0} n'est pas un nom d'utilisateur correct", firstLast);
                }
            };

            UIMessage.OnCancel = () =>
            {
                UIMessage.Hide();
            };
        }
    }
}
