/*
 * Lists the save archives of the selected activity as a pool of reusable rows, and lets the user
 * select or delete a save. Show hides every row and finds each .dat file under the activity
 * folder. It then gives every file a pooled or new row, filled from the manifest.json inside the
 * zip archive. Finally it sorts the pool newest first and rebinds each row's buttons to its pool
 * index. Selecting a row highlights it alone and sends the item through OnSaveChanged. A confirmed
 * delete sends null, deletes the file and hides the row.
 */
using System;
using System.Collections.Generic;

using ZALRAZO.Core;
using ZALRAZO.Core.Unity.Serialization;
using ZALRAZO.Core.Unity.UI;
using ZALRAZO.Core.Unity.Validator;
using ZALRAZO.Unity.UI;
using ZALRAZO.Unity.XR.UI;
using System.IO;
using System.IO.Compression;

using UnityEngine;
using UnityEngine.UI;
namespace ZALRAZO.Unity.XR.SaveSystem
{
    public class SaveSystemSaveSelector : SaveSystemUIContentBase
    {
        /// <summary>
        /// Holds one save's data together with its UI row. gameObject must be assigned before
        /// selected or UpdateDetails are used.
        /// </summary>
        internal class SaveItem
        {
            public string path = null;
            public string title = null;
            public string user = null;
            public DateTime date;
            public Sprite saveImage = null;
            private Color _defaultColor;

            private GameObject _gameObject = null;
            /// <summary>
            /// The setter captures the row's normal color once, from its UISubAdvancedImageEntity,
            /// so the prefab must carry that component.
            /// </summary>
            public GameObject gameObject
            {
                get => _gameObject;
                set
                {
                    _gameObject = value;
                    _defaultColor = _gameObject.GetComponent<UISubAdvancedImageEntity>().colorBlock.normalColor;
                }
            }

            private bool _selected = false;
            /// <summary>
            /// Builds a color block whose normal color is either the captured default or a fixed
            /// selection color, copying the entity's other colors. It applies that block to the row
            /// image and entity, and resets child texts to their own normal colors.
            /// </summary>
            public bool selected
            {
                get => _selected;
                set
                {
                    _selected = value;

                    var uiem = gameObject.GetComponent<UISubAdvancedImageEntity>();

                    ColorBlock cb;

                    if (!value)
                    {
                        cb = new ColorBlock
                        {
                            normalColor = _defaultColor,
                            highlightedColor = uiem.colorBlock.highlightedColor,
                            pressedColor = uiem.colorBlock.pressedColor,
                            selectedColor = uiem.colorBlock.selectedColor
                        };
                    }
                    else
                    {
                        cb = new ColorBlock
                        {
                            normalColor = new Color(0.1f, 0.19f, 0.1f, 1),
                            highlightedColor = uiem.colorBlock.highlightedColor,
                            pressedColor = uiem.colorBlock.pressedColor,
                            selectedColor = uiem.colorBlock.selectedColor
                        };
                    }

                    gameObject.GetComponent<Image>().color = cb.normalColor;

                    UISubAdvancedTextEntity[] entities = gameObject.GetComponentsInChildren<UISubAdvancedTextEntity>();

                    for (int i = 0; i < entities.Length; i++)
                    {
                        if(entities[i].TryGetComponent(out ITextMeshProUGUI_Wrapper comp))
                            comp.color = entities[i].colorBlock.normalColor;
                    }

                    uiem.SetColorBlock(cb);
                }
            }

            public Button deleteButton { get; private set; } = null;

            /// <summary>
            /// Relies on the prefab's fixed child order. Child 0/0 is the image. Child 1 holds the
            /// details: 0/0 title, 0/1 delete button, 2 user, 3 date. It also caches deleteButton,
            /// which Show binds later, and clears the selection.
            /// </summary>
            public void UpdateDetails()
            {
                gameObject.transform.GetChild(0).GetChild(0).GetComponent<Image>().sprite = saveImage;

                Transform details = gameObject.transform.GetChild(1);
                details.GetChild(0).GetChild(0).GetComponent<ITextMeshProUGUI_Wrapper>().text = title;
                deleteButton = details.GetChild(0).GetChild(1).GetComponent<Button>();
                details.GetChild(2).GetComponent<ITextMeshProUGUI_Wrapper>().text = user;
                details.GetChild(3).GetComponent<ITextMeshProUGUI_Wrapper>().text = date.ToString("f", ZALRAZO.Culture.fr);
                selected = false;
            }
        }

        #region Inspector
        [SerializeField, Required] private GameObject _savePrefab = null;
        [SerializeField, Required] private Transform _content = null;
        #endregion


        #region Member
        /// <summary>
        /// Must be set before Show, which reads its path.
        /// </summary>
        internal SaveSystemActivitySelector.ActivityData selectedActivity;
        private readonly List<SaveItem> _pool = new List<SaveItem>();
        #endregion
        #region Events
        internal event ObjectEvent OnSaveChanged = null;
        #endregion


        #region Method
        public override void Show(bool rebuildLayout)
        {
            // Disable all GameObject
            for (int i = 0; i < _pool.Count; i++)
                _pool[i].gameObject.SetActive(false);

            // List the saves only if the folder exists
            if (Directory.Exists(selectedActivity.path))
            {
                // Searches subfolders as well.
                string[] saves = Directory.GetFiles(selectedActivity.path, "*.dat", SearchOption.AllDirectories);

                for (int i = 0; i < saves.Length; i++)
                {
                    SaveItem saveItem;

                    // Create a new item only if the pool is to small
                    if (_pool.Count > i)
                    {
                        saveItem = _pool[i];
                        saveItem.gameObject.SetActive(true);
                    }
                    else
                    {
                        GameObject go = Instantiate(_savePrefab, _content);
                        saveItem = new SaveItem() { gameObject = go };
                        _pool.Add(saveItem);
                    }

                    // Fields that the manifest does not overwrite keep the values from the row's
                    // previous use, because pooled items are reused.
                    saveItem.path = saves[i];

                    try
                    {
                        if (File.Exists(saves[i]))
                        {
                            // Each archive is fully extracted into its own randomly named temp
                            // folder, just to read manifest.json, and the folder is deleted
                            // afterwards.
                            string tempPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                            Directory.CreateDirectory(tempPath);
                            using (ZipArchive archive = ZipFile.OpenRead(saves[i]))
                            {
                                archive.ExtractToDirectory(tempPath, true);

                                string filePath = Path.Combine(tempPath, "manifest.json");

                                if (File.Exists(filePath))
                                {
                                    // The cast yields null for any other file type, and the row
                                    // then keeps its earlier fields.
                                    SaveSystemManifestFile manifestFile = BaseFile.DeserializeBase(filePath) as SaveSystemManifestFile;
                                    if(manifestFile != null)
                                    {
                                        saveItem.user = manifestFile.user;
                                        saveItem.date = manifestFile.date;
                                        saveItem.saveImage = manifestFile.imageSprite;
                                        saveItem.title = manifestFile.title;
                                    }
                                }
                            }
                            Directory.Delete(tempPath, true);
                        }
                        else
                        {
                            Debug.LogError("Unable to extract default files");
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }

                    saveItem.UpdateDetails();
                }
            }

            // Sorts the whole pool, hidden rows included, by date in descending order. Pool
            // indices therefore change on every Show, which is why the button bindings are rebuilt
            // below.
            _pool.Sort((SaveItem x, SaveItem y) =>
            {
                return y.date.CompareTo(x.date); // For inverted order
            });

            // Active rows get sibling indices 0, 1, 2 and so on in sorted order, so the layout
            // shows the newest save first.
            int count = 0;
            for (int i = 0; i < _pool.Count; i++)
            {
                if (_pool[i].gameObject.activeInHierarchy)
                {
                    _pool[i].gameObject.transform.SetSiblingIndex(count);
                    count++;
                }

                // The for-loop variable is shared across iterations, so each lambda captures a
                // per-iteration copy. Removing the old listeners first keeps repeated Show calls
                // from stacking handlers.
                int cachei = i;
                Button tmpButton = _pool[i].gameObject.GetComponent<Button>();
                tmpButton.onClick.RemoveAllListeners();
                tmpButton.onClick.AddListener(() => OnClickSaveItem(cachei));

                _pool[i].deleteButton.onClick.RemoveAllListeners();
                int tci = i;
                _pool[i].deleteButton.onClick.AddListener(() => OnClickDeleteSaveItem(tci));
            }

            base.Show(rebuildLayout);
        }


        /// <summary>
        /// index is a pool position after the latest sort. Every other row is deselected.
        /// </summary>
        private void OnClickSaveItem(int index)
        {
            for (int i = 0; i < _pool.Count; i++)
            {
                _pool[i].selected = i == index;
            }

            try
            {
                OnSaveChanged?.Invoke(_pool[index]);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// The confirmation callback carries the index, and the deletion happens only when the
        /// dialog result is yes.
        /// </summary>
        private void OnClickDeleteSaveItem(int index)
        {
            MessageBox.instance.ShowMessageBox("Voulez-vous supprimer cette sauvegarde ?",
                "Supprimer une sauvegarde", null, MessageBoxButtons.yesNo, (DialogResult r) => { DeleteSaveItem(r, index); });
        }

        /// <summary>
        /// Listeners are told of the deselection before the file is deleted. If a listener throws,
        /// the delete is skipped and the exception is logged. The row is hidden and the layout
        /// rebuilt in both cases.
        /// </summary>
        private void DeleteSaveItem(DialogResult result, int index)
        {
            if (result == DialogResult.yes)
            {
                _pool[index].selected = false;
                try
                {
                    OnSaveChanged?.Invoke(null);
                    File.Delete(_pool[index].path);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
                _pool[index].gameObject.SetActive(false);

                GetComponent<IUIManualLayout>().Rebuild();
            }
        }
        #endregion
    }
}
