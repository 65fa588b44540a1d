/*
 * Fills a list with the save files of the selected activity and lets the user pick one or delete
 * one. Show reuses pooled prefab instances, one per .dat file found anywhere under
 * selectedActivity.path. It reads each file as a zip in memory and extracts it to a fresh
 * temporary folder to get the title, user, date and image from its manifest.json. Items are then
 * sorted newest first, and their click handlers are rebound to their new positions. Picking raises
 * OnSaveChanged with the item, while a confirmed delete raises it with null, removes the file and
 * hides the item; selectedActivity must be set before Show.
 */
using System;
using System.Collections.Generic;
using System.IO;

using ZALRAZO.Unity.Serialization;
using ZALRAZO.Unity.UI;
using ZALRAZO.Unity.Validator;
using ZALRAZO.Unity.XR.UI;

using UnityEngine;
using UnityEngine.UI;

namespace ZALRAZO.Unity.XR.SaveSystem
{
    public class SaveSystemSaveSelector : SaveSystemUIContentBase
    {
        [SerializeField, Required] private GameObject _savePrefab = default;
        [SerializeField, Required] private Transform _content = default;

        /// <summary>
        /// Only ever grows; items beyond the current file count are kept hidden for reuse.
        /// </summary>
        private List<SaveItem> _pool = new List<SaveItem>();

        internal event ObjectEvent OnSaveChanged;
        internal SaveSystemActivitySelector.ActivityData selectedActivity;

        internal override void Show()
        {
            // Hides every pooled item first, so leftovers from a previous, longer list stay
            // hidden.
            for (int i = 0; i < _pool.Count; i++)
                _pool[i].gameObject.SetActive(false);

            // With no folder, the list stays empty but the panel itself still opens.
            if (Directory.Exists(selectedActivity.path))
            {
                string[] files = Directory.GetFiles(selectedActivity.path, "*.dat", SearchOption.AllDirectories);

                for (int i = 0; i < files.Length; i++)
                {
                    SaveItem save = null;

                    // Items are reused by position, so item i may hold data from a different file
                    // on the previous Show.
                    if (_pool.Count > i)
                    {
                        save = _pool[i];
                        save.gameObject.SetActive(true);
                    }
                    else
                    {
                        GameObject game = Instantiate(_savePrefab, _content);
                        save = new SaveItem { gameObject = game };
                        _pool.Add(save);
                    }

                    save.path = files[i];

                    try
                    {
                        byte[] encodedData = File.ReadAllBytes(files[i]);

                        if (encodedData != null && encodedData.Length > 0)
                        {
                            // A random folder name under the temp path keeps each file's
                            // extraction separate; the folder is deleted once the manifest has
                            // been read.
                            string directoryPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                            System.IO.Directory.CreateDirectory(directoryPath);
                            using (MemoryStream ms = new MemoryStream(encodedData))
                            using (var x = Ionic.Zip.ZipFile.Read(ms))
                            {
                                x.ExtractAll(directoryPath, Ionic.Zip.ExtractExistingFileAction.OverwriteSilently);

                                string path = Path.Combine(directoryPath, "manifest.json");
                                if (File.Exists(path))
                                {
                                    SaveSystemManifestFile manifest = BaseFile.DeserializeBase(path) as SaveSystemManifestFile;
                                    // The fields are only overwritten when a manifest is read, so
                                    // otherwise a reused item keeps its earlier values.
                                    if (manifest != null)
                                    {
                                        save.user = manifest.user;
                                        save.date = manifest.date;
                                        save.saveImage = manifest.imageSprite;
                                        save.title = manifest.title;
                                    }
                                }

                            }
                            System.IO.Directory.Delete(directoryPath, true);
                        }
                        else
                        {
                            Debug.LogError("Unable to extract default files");
                        }
                    }
                    catch (System.Exception e)
                    {
                        Debug.LogException(e);
                    }

                    // Runs even after an exception, so every item created here has its
                    // deleteButton set before handlers are bound.
                    save.UpdateDetails();
                }
            }

            // Sorts the whole pool, hidden items included, by date descending; for example, dates
            // Jan, Mar, Feb become Mar, Feb, Jan.
            _pool.Sort((x, y) => y.date.CompareTo(x.date));

            int upperPos = 0;
            for (int i = 0; i < _pool.Count; i++)
            {
                // Only visible items are moved, to sibling indices 0, 1, 2 and so on in sorted
                // order, so they appear at the top of the content.
                if (_pool[i].gameObject.activeInHierarchy)
                {
                    _pool[i].gameObject.transform.SetSiblingIndex(upperPos);
                    upperPos++;
                }

                // Handlers hold an index into the sorted pool, so they are rebound on every Show;
                // RemoveAllListeners keeps them from piling up.
                int currentIndex = i;
                Button button = _pool[i].gameObject.GetComponent<Button>();

                button.onClick.RemoveAllListeners();
                button.onClick.AddListener(() =>
                {
                    OnClickSaveItem(currentIndex);
                });

                _pool[i].deleteButton.onClick.RemoveAllListeners();
                int index = i;
                _pool[i].deleteButton.onClick.AddListener(() =>
                {
                    OnClickDeleteSaveItem(index);
                });
            }

            base.Show();
        }

        /// <summary>
        /// Marks only the clicked item as selected; an exception from a listener is logged.
        /// </summary>
        private void OnClickSaveItem(int index)
        {
            for (int i = 0; i < _pool.Count; i++)
                _pool[i].selected = i == index;

            try
            {
                OnSaveChanged?.Invoke(_pool[index]);
            }
            catch(Exception e)
            {
                Debug.LogException(e);
            }
        }

        private void OnClickDeleteSaveItem(int index)
        {
            // The answer reaches DeleteSaveItem through the message box callback.
            MessageBox.instance.ShowMessageBox("Voulez-vous supprimer cette sauvegarde ?",
                "Supprimer une sauvegarde", null, MessageBoxButtons.YesNo,
                (r) =>
                {
                    DeleteSaveItem(r, index);
                });
        }

        /// <summary>
        /// Acts only on Yes. Listeners are told the selection is cleared before the file is
        /// removed, and a failure in either step is logged. The item is still hidden, and the
        /// layout on this object is then rebuilt.
        /// </summary>
        private void DeleteSaveItem(DialogResult result, int index)
        {
            if (result == DialogResult.Yes)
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

        /// <summary>
        /// View model for one row. gameObject must be assigned before selected is used, because its
        /// setter captures the default colour.
        /// </summary>
        internal class SaveItem
        {
            public string path;
            public string title;
            public string user;
            public DateTime date;
            public Sprite saveImage;
            private Color _defaultColor;

            public GameObject gameObject
            {
                get { return _gameObject; }
                set
                {
                    _gameObject = value;
                    _defaultColor = value.GetComponent<UISubAdvancedImageEntity>().colorBlock.normalColor;
                }
            }
            public GameObject _gameObject;

            /// <summary>
            /// Selecting swaps the normal colour for a fixed one, and deselecting restores the
            /// captured default; the other three colours are copied from the current block. Fields
            /// not listed, such as colorMultiplier and fadeDuration, are zero in the new block.
            /// Child texts are reset to their own normal colour.
            /// </summary>
            public bool selected
            {
                get { return _selected; }
                set
                {
                    _selected = value;

                    var advancedImage = gameObject.GetComponent<UISubAdvancedImageEntity>();
                    ColorBlock colorBlock = value ? new ColorBlock()
                    {
                        normalColor = new Color(0.1f, 0.19f, 0.1f, 1.0f),
                        highlightedColor = advancedImage.colorBlock.highlightedColor,
                        pressedColor =  advancedImage.colorBlock.pressedColor,
                        selectedColor = advancedImage.colorBlock.selectedColor,
                    } : new ColorBlock()
                    {
                        normalColor = _defaultColor,
                        highlightedColor = advancedImage.colorBlock.highlightedColor,
                        pressedColor =  advancedImage.colorBlock.pressedColor,
                        selectedColor = advancedImage.colorBlock.selectedColor,
                    };

                    gameObject.GetComponent<Image>().color = colorBlock.normalColor;
                    var texts = gameObject.GetComponentsInChildren<UISubAdvancedTextMeshProEntity>();

                    for(int i = 0; i < texts.Length; i++)
                    {
                        var tmp = texts[i].GetComponent<ITextMeshProUGUI_Wrapper>();
                        tmp.color = texts[i].colorBlock.normalColor;
                    }

                    advancedImage.SetColorBlock(colorBlock);
                        
                }
            }
            private bool _selected;

            public Button deleteButton { get; private set; }

            /// <summary>
            /// Depends on the prefab layout. Child 0/0 holds the thumbnail Image and child 1 holds
            /// the details: its child 0 has the title and then the delete Button, child 2 the user
            /// and child 3 the date. Ends with the item unselected.
            /// </summary>
            public void UpdateDetails()
            {
                gameObject.transform.GetChild(0).GetChild(0).GetComponent<Image>().sprite = saveImage;
                var details = gameObject.transform.GetChild(1);

                var titleText = details.GetChild(0).GetChild(0).GetComponent<ITextMeshProUGUI_Wrapper>();
                titleText.text = title;
                deleteButton = details.GetChild(0).GetChild(1).GetComponent<Button>();

                var userText = details.GetChild(2).GetComponent<ITextMeshProUGUI_Wrapper>();
                userText.text = user;

                var dateText = details.GetChild(3).GetComponent<ITextMeshProUGUI_Wrapper>();
                // Format "f" gives the full date with a short time, in Culture.fr.
                dateText.text = date.ToString("f", Culture.fr);


                selected = false;
            }
        }
    }
}
