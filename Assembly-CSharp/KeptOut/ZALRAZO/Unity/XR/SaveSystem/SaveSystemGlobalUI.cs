/*
 * Drives the save and load window of the XR save system. It reacts to string messages from
 * NotifyManager to open either the load flow (activity selector, then save selector, then Load) or
 * the save screen, and to track the current activity and save folder. Saving asks other components
 * for their files through a save_system_save message, writes them as JSON plus a manifest into a
 * temporary folder and zips that folder into a .dat file. Loading unzips such a file, passes the
 * folder to the loaders returned by save_system_load and runs them in ID order. Every handler is
 * wired in AsyncInit, so nothing here reacts before it has run.
 */
using System.IO;
using System.Linq;
using ZALRAZO.License;
using ZALRAZO.Unity;
using ZALRAZO.Unity.Serialization;
using ZALRAZO.Unity.UI;
using ZALRAZO.Unity.Validator;
using ZALRAZO.Unity.XR.UI;
using Ionic.Zip;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace ZALRAZO.Unity.XR.SaveSystem
{
    /// <summary>
    /// _saveManifest is shared by both paths: opening the save screen fills its metadata, and
    /// loading replaces it with the deserialized manifest.
    /// </summary>
    public class SaveSystemGlobalUI : SaveSystemUIContentBase, IAsyncInitable
    {
        #region Inspector
        [SerializeField] [Required] private Button _backButton = null;
        [SerializeField] [Required] private Button _closeButton = null;
        [SerializeField] [Required] private Button _loadButton = null;
        [SerializeField] [Required] private Image _loadDisabledImage = null;
        [SerializeField] [Required] private GameObject _passLockabeScreen = null;
        [SerializeField] [Required] private Transform _titleTransform = null;
        /// <summary>
        /// This wrapper and the other wrapper fields are looked up from their Transforms in
        /// AsyncInit, so they stay null until it has run.
        /// </summary>
        private ITextMeshProUGUI_Wrapper _title;

        [SerializeField] [Required] private GameObject _loadingObject = null;
        // Take screen shot
        [SerializeField, Required] Camera _screenshotCamera;


        [SerializeField] [Required] private Transform _loadingLoaderNameTransform = null;
        private ITextMeshProUGUI_Wrapper _loadingLoaderName;
        [SerializeField] [Required] private Transform _loadingStepTransform = null;
        private ITextMeshProUGUI_Wrapper _loadingStep;
        #endregion

        #region public
        public string asyncInitFamily => "003_XR_UI";
        public bool asyncInitDone { get; private set; }
        #endregion

        #region Private
        private SaveSystemActivitySelector _saveSystemActivitySelector;
        private SaveSystemSaveSelector _saveSystemSaveSelector;
        private SaveSystemSaveScreen _saveSystemSaveScreen;
        private IUIStretch _uiStretch;

        /// <summary>
        /// Set by ActivitySelected or by the activity_started message, and read when the save
        /// screen builds its activity and last-save labels.
        /// </summary>
        private SaveSystemActivitySelector.ActivityData _currentActivityData;
        /// <summary>
        /// Comes from the save selector, or is rebuilt from the static pending path when a load
        /// resumes in another scene.
        /// </summary>
        private SaveSystemSaveSelector.SaveItem _selectedSaveToLoad;
        /// <summary>
        /// An empty value makes StartSave and OnClickSave fall back to NotifyManager.sessionPath.
        /// </summary>
        private string _currentSaveFolder;
        private SaveSystemManifestFile _saveManifest = new SaveSystemManifestFile();

        /// <summary>
        /// Static, so it outlives this component: a new instance in another scene reads it through
        /// the save_system_try_load_from_other_scene message.
        /// </summary>
        private static string _currentLoadedSave;
        #endregion


        #region Current Screenshot Save
        private Sprite _currentScreenshot;
        #endregion
        public void Awake()
        {
            AsyncInitializerManager.Register(this);
        }

        public void OnDestroy()
        {
            AsyncInitializerManager.Unregister(this);
        }

        public IEnumerator AsyncInit()
        {
            // Yields once so the setup below runs on a later frame than the call that started this
            // coroutine.
            yield return null;
            IPassLockable passLockable = GetComponent<IPassLockable>();
            // The lock callbacks are linked only when IsDestroyed reports false; the lock overlay
            // then follows OnLockLicense and OnUnlockLicense.
            if (passLockable.IsDestroyed() == false)
            {
                passLockable.Link(OnLockLicense, OnUnlockLicense);
            }

            // Take screenshot
            _screenshotCamera.enabled = false;
            // The screenshot camera stays disabled and inactive except inside TakeScreenshot,
            // which switches it on for a single manual Render.
            _screenshotCamera.gameObject.SetActive(false);

            // Init UI
            Init();

            // Register events
            _loadButton.onClick.AddListener(OnClickLoad);

            // Multi loader
            _loadingObject.SetActive(false);
            _loadingLoaderName = _loadingLoaderNameTransform.GetComponent<ITextMeshProUGUI_Wrapper>();
            _loadingStep = _loadingStepTransform.GetComponent<ITextMeshProUGUI_Wrapper>();

            _title = _titleTransform.GetComponent<ITextMeshProUGUI_Wrapper>();

            // Sub-screens are found among inactive children too; each is initialised before its
            // events are subscribed, and all three are hidden until a message opens a flow.
            _saveSystemActivitySelector = GetComponentInChildren<SaveSystemActivitySelector>(true);
            _saveSystemActivitySelector.Init();
            _saveSystemActivitySelector.RequestWindowChange += ActivitySelected;

            _saveSystemSaveSelector = GetComponentInChildren<SaveSystemSaveSelector>(true);
            _saveSystemSaveSelector.Init();
            _saveSystemSaveSelector.OnSaveChanged += OnSaveSelectionChanged;

            _saveSystemSaveScreen = GetComponentInChildren<SaveSystemSaveScreen>(true);
            _saveSystemSaveScreen.Init();

            _saveSystemActivitySelector.Hide();
            _saveSystemSaveScreen.Hide();
            _saveSystemSaveSelector.Hide();

            // Button
            _backButton.onClick.AddListener(OnClickBack);
            _backButton.gameObject.SetActive(false);

            _saveSystemSaveScreen.OnClickSave += OnClickSave;
            NotifyManager.instance.OnMessage += OnMessage;
            NotifyManager.instance.OnMessageWithResult += OnMessageWithResult;
            _uiStretch = GetComponent<IUIStretch>();
            // Set last, so asyncInitDone reads true only once every field above is assigned.
            asyncInitDone = true;
        }

        /// <summary>
        /// Handle message from others ZALRAZO.Unity classes with a return result value
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="message"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        private object[] OnMessageWithResult(MonoBehaviour sender, string message, params object[] parameters)
        {
            object[] result = null;
            if (message == "save_system_try_load_from_other_scene")
            {
                bool isRunning = true;
                // Unsubscribes on the first call carrying this message, whether or not a pending
                // save exists, so this instance answers it at most once.
                NotifyManager.instance.OnMessageWithResult -= OnMessageWithResult;
                // Only OnClickLoad sets this path, when the save was made in another scene; when
                // it is empty, result stays null.
                if (string.IsNullOrEmpty(_currentLoadedSave) == false)
                {

                    // Get manifest and check buildIndex and save name
                    string fullPath = ExtractSaveContent(_currentLoadedSave);
                    if (string.IsNullOrEmpty(fullPath) == false)
                    {
                        string manifestPath = Path.Combine(fullPath, "manifest.json");
                        if (File.Exists(manifestPath))
                        {
                            // If the archive has no manifest, _saveManifest keeps whatever it held
                            // before.
                            _saveManifest = BaseFile.DeserializeBase(manifestPath) as SaveSystemManifestFile;
                        }
                    }

                    // We have our manifest, check if we need to come again for Loading or not
                    if (_saveManifest == null || _saveManifest.sceneBuildIndex == SceneManager.GetActiveScene().buildIndex)
                    {
                        Debug.Log("Load save data !!");
                        _selectedSaveToLoad = new SaveSystemSaveSelector.SaveItem() { path = _currentLoadedSave };
                        StartCoroutine(OnClickLoad_Delayed());
                        _currentLoadedSave = string.Empty;
                        isRunning = false;
                    }

                    // The caller receives a single bool, true while the pending save still targets
                    // another scene.
                    result = new object[] { isRunning };

                }
            }


            return result;
        }

        /// <summary>
        /// Message from a other classes from ZALRAZO.Unity
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="message">Name of the action you want to run</param>
        /// <param name="parameters">Parameters 0=string sessionFolder</param>
        private void OnMessage(MonoBehaviour sender, string message, params object[] parameters)
        {
            if (message == "quit" || message == "restart")
            {
                // Quit and restart drop any pending cross-scene load.
                _currentLoadedSave = null;
                return;
            }
            if (message == "save_system_show_load_ui")
            {
                _loadingObject.SetActive(false);
                _backButton.gameObject.SetActive(false);
                _loadButton.gameObject.SetActive(true);

                // Load stays disabled until OnSaveSelectionChanged receives a save.
                _loadButton.interactable = false;
                _loadDisabledImage.gameObject.SetActive(true);

                _saveSystemSaveScreen.Hide();
                _saveSystemSaveSelector.Hide();
                _saveSystemActivitySelector.Show();

                _title.text = "Choix de l'activité";
                _closeButton.interactable = true;

                GetComponent<UIWindow>().Show(true);

                return;
            }

            if (message == "save_system_show_save_ui")
            {
                _loadingObject.SetActive(false);
                _backButton.gameObject.SetActive(false);
                _loadButton.gameObject.SetActive(false);
                _loadDisabledImage.gameObject.SetActive(false);

                _saveSystemActivitySelector.Hide();
                _saveSystemSaveSelector.Hide();
                _saveSystemSaveScreen.Show();

                _title.text = "Enregistrer la scène";
                _closeButton.interactable = true;

                // A new screenshot is taken from the user's head pose each time the save screen
                // opens, and it is stored both on the screen and in the manifest.
                _saveSystemSaveScreen.saveScreenshot = TakeScreenshot();
                _saveManifest.imageSprite = _saveSystemSaveScreen.saveScreenshot;

                _saveManifest.date = DateTime.Now;
                _saveManifest.sceneName = SceneManager.GetActiveScene().name;
                _saveManifest.sceneBuildIndex = SceneManager.GetActiveScene().buildIndex;
                _saveManifest.scenePath = SceneManager.GetActiveScene().path;
                // RetrieveUserName returns the active user's name in play mode and a fixed string
                // otherwise.
                _saveManifest.user = SaveSystemGlobalUI.RetrieveUserName(NotifyManager.instance.activeUser.userName);

                // A new save starts with the same author for creation and last edit and the same
                // time for both, flagged as a first creation.
                _saveManifest.header = new SerializationHeader()
                {
                    creationAuthor = _saveManifest.user,
                    lastAuthor = _saveManifest.user,
                    creationTime = _saveManifest.date,
                    lastEditTime = _saveManifest.date,
                    firstCreation = true
                };

                // The default save name is the user name, a dot, then day, month, year, hour and
                // minute separated by dots; the user can edit it, and an empty name disables Save.
                string formattedDateTime = _saveManifest.date.ToString("dd'.'MM'.'yyyy'.'HH'.'mm");
                string saveName = $"{_saveManifest.user}.{formattedDateTime}";
                _saveSystemSaveScreen.saveName.text = saveName;

                if (_currentActivityData != null)
                {
                    _saveSystemSaveScreen.activity.text = string.Format("Activité en cours : {0}", _currentActivityData.name);
                    // The last save is the newest *.dat by LastWriteTime directly inside the
                    // activity folder; subfolders are not searched.
                    FileInfo last = new DirectoryInfo(_currentActivityData.path).GetFiles("*.dat", SearchOption.TopDirectoryOnly).OrderByDescending(f => f.LastWriteTime).FirstOrDefault();
                    _saveSystemSaveScreen.lastSave.text = string.Format(string.Format("Dernière sauvegarde : {0}", last != null ? last.LastWriteTime.ToString("f", ZALRAZO.Culture.fr) : "Pas de sauvegarde existante"));
                }
                else
                {
                    _saveSystemSaveScreen.activity.text = "Activité en cours : Pas d'information";
                    _saveSystemSaveScreen.lastSave.text = "Dernière sauvegarde : Pas d'informations";
                }

                GetComponent<UIWindow>().Show(true);
                GetComponent<UIWindow>().RebuildLayoutAsync(0);

                return;
            }

            if (message == "save_system_setup_save_folder")
            {
                // Sets the folder StartSave writes to; a later activity_started replaces it with
                // NotifyManager.sessionPath.
                _currentSaveFolder = parameters[0].ToString();
                return;
            }

            if (message == "activity_started")
            {
                // The activity ID is the third parameter and must be a boxed int; an ID the
                // selector does not know leaves everything unchanged.
                int activityID = (int)parameters[2];
                SaveSystemActivitySelector.ActivityData activityData = _saveSystemActivitySelector.activityDatas.FirstOrDefault(x => x.ID == activityID);
                if (activityData != null)
                {
                    _currentActivityData = activityData;
                    _currentSaveFolder = NotifyManager.sessionPath;

                    //Refresh label
                    if (_currentActivityData != null)
                    {
                        _saveSystemSaveScreen.activity.text = string.Format("Activité en cours : {0}", _currentActivityData.name);
                        // Here the newest *.dat is looked up in the parent of the session folder,
                        // not in the activity path.
                        FileInfo last = new DirectoryInfo(_currentSaveFolder).Parent.GetFiles("*.dat", SearchOption.TopDirectoryOnly).OrderByDescending(f => f.LastWriteTime).FirstOrDefault();
                        _saveSystemSaveScreen.lastSave.text = string.Format(string.Format("Dernière sauvegarde : {0}", last != null ? last.LastWriteTime.ToString("f", ZALRAZO.Culture.fr) : "Pas de sauvegarde existante"));
                    }
                    else
                    {
                        _saveSystemSaveScreen.activity.text = "Activité en cours : Pas d'information";
                        _saveSystemSaveScreen.lastSave.text = "Dernière sauvegarde : Pas d'informations";
                    }

                    // Hide at start
                    GetComponent<UIWindow>().Hide(true);
                }
                return;
            }

            if (message == "save_system_disable_save")
            {
                // Each of the four enable and disable messages only hides the window.
                GetComponent<UIWindow>().Hide(true);
                return;
            }

            if (message == "save_system_enable_save")
            {
                GetComponent<UIWindow>().Hide(true);
                return;
            }

            if (message == "save_system_disable_load")
            {
                GetComponent<UIWindow>().Hide(true);
                return;
            }

            if (message == "save_system_enable_load")
            {
                GetComponent<UIWindow>().Hide(true);
                return;
            }

            if (message == "save_system_add_activity")
            {
                // Passes the first two parameters as strings and the third as an int to the
                // activity selector.
                _saveSystemActivitySelector.AddActivity(parameters[0].ToString(), parameters[1].ToString(), (int)parameters[2]);
                return;
            }


        }

        /// <summary>
        /// Back leaves whichever sub-screen is active, checked in this order. The save screen and
        /// the activity selector are only hidden, while the save selector returns to the activity
        /// selector and disables Load again. The layout is restretched in every case.
        /// </summary>
        private void OnClickBack()
        {
            if (_saveSystemSaveScreen.isActive)
            {
                _backButton.gameObject.SetActive(false);
                _saveSystemSaveScreen.Hide();
                _title.text = "Sauvegarde de la scène";
            }
            else if (_saveSystemActivitySelector.isActive)
            {
                _backButton.gameObject.SetActive(false);
                _saveSystemActivitySelector.Hide();
                _title.text = "Sauvegarde de la scène";
            }
            else if (_saveSystemSaveSelector.isActive)
            {
                _backButton.gameObject.SetActive(false);
                _saveSystemSaveSelector.Hide();
                _saveSystemActivitySelector.Show();
                _loadButton.interactable = false;
                _title.text = "Choix de l'activité";
            }

            _uiStretch.Stretch();
        }

        private void OnClickSave()
        {
            // Only the prompt text depends on whether save.dat exists; both prompts call
            // StartSave, which acts on YES only.
            string saveFolder = string.IsNullOrEmpty(_currentSaveFolder) ? NotifyManager.sessionPath : _currentSaveFolder;
            if (File.Exists(Path.Combine(saveFolder, "save.dat")))
            {
                MessageBox.instance.ShowMessageBox("Un fichier de sauvegarde est déjà présent, voulez-vous le remplacer ?", "Sauvegarde", null, MessageBoxButtons.YesOrNo, StartSave);
            }
            else
            {
                MessageBox.instance.ShowMessageBox("Voulez-vous sauvegarder la scène actuelle ?", "Sauvegarde", null, MessageBoxButtons.YesOrNo, StartSave);
            }
        }

        private void StartSave(DialogResult result)
        {
            if (result == DialogResult.YES)
            {
                // Each save is staged in a new, randomly named temporary folder, which is then
                // zipped.
                string tempDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                Directory.CreateDirectory(tempDir);
                Debug.Log(tempDir);
                // Listeners of save_system_save return SaveSystemBaseFile objects; a null or empty
                // reply writes nothing.
                object[] results = NotifyManager.SendMessageWithResult(this, "save_system_save");
                if (results != null && results.Length > 0)
                {
                    _saveManifest.savedFiles.Clear();
                    for (int i = 0; i < results.Length; i++)
                    {
                        SaveSystemBaseFile file = results[i] as SaveSystemBaseFile;
                        if (file != null && file.baseFile != null)
                        {
                            // Each file is written as fileName.json in the staging folder. One
                            // that throws while serialising is logged and left out of savedFiles,
                            // and the rest of the save still goes ahead.
                            string fileName = Path.Combine(tempDir, $"{file.fileName}.json");
                            try
                            {
                                file.baseFile.Serialize(fileName);
                                _saveManifest.savedFiles.Add(fileName);
                            }
                            catch (Exception e)
                            {
                                Debug.Log(e);
                            }
                        }
                    }
                    // The manifest takes the title typed on the save screen and is written next to
                    // the files, where loading expects manifest.json.
                    _saveManifest.title = _saveSystemSaveScreen.saveName.text;
                    _saveManifest.Serialize(Path.Combine(tempDir, "manifest.json"));

                    string outputFolder = _currentSaveFolder;
                    if (string.IsNullOrEmpty(outputFolder))
                    {
                        outputFolder = NotifyManager.sessionPath;
                    }
                    if (Directory.Exists(outputFolder) == false)
                    {
                        Directory.CreateDirectory(outputFolder);
                    }
                    // The first free name among save.dat, save1.dat, save2.dat and so on is used.
                    // Example: with save.dat and save1.dat present, the loop tries save1.dat, then
                    // settles on save2.dat.
                    string saveOutputPath = Path.Combine(outputFolder, "save.dat");
                    if (File.Exists(saveOutputPath))
                    {
                        int counter = 1;
                        do
                        {
                            saveOutputPath = Path.Combine(outputFolder, string.Format("save{0}.dat", counter));
                            counter++;
                        } while (File.Exists(saveOutputPath));
                    }

                    Debug.LogFormat("Save file location : {0}", saveOutputPath);
                    using (ZipFile zip = new ZipFile())
                    {
                        // The archive holds the staging folder's contents, so manifest.json sits
                        // at the root once extracted.
                        zip.AddDirectory(tempDir);
                        zip.Save(saveOutputPath);
                    }

                }
            }
        }

        private Sprite TakeScreenshot()
        {
            Camera camera = _screenshotCamera;
            // The camera copies the user's head position and rotation so the capture matches the
            // user's view.
            camera.transform.position = NotifyManager.instance.activeUser.head.transform.position;
            camera.transform.rotation = NotifyManager.instance.activeUser.head.transform.rotation;
            camera.gameObject.SetActive(true);
            camera.enabled = true;

            // Renders once into a 256x256 RenderTexture with a 24-bit depth buffer.
            RenderTexture target = new RenderTexture(256, 256, 24, RenderTextureFormat.ARGB32);
            camera.targetTexture = target;
            camera.Render();

            // ReadPixels reads from RenderTexture.active, so the camera's target is made active
            // here and the previous one is restored afterwards.
            RenderTexture backupActiveRT = RenderTexture.active;
            RenderTexture.active = camera.targetTexture;

            Texture2D screenImage2D = new Texture2D(target.width, target.height, TextureFormat.ARGB32, false);
            screenImage2D.ReadPixels(new Rect(0, 0, 256, 256), 0, 0, false);
            screenImage2D.Apply(false);
            // In linear colour space each pixel is converted with Color.gamma, so the image holds
            // gamma-space values.
            if (QualitySettings.activeColorSpace == UnityEngine.ColorSpace.Linear)
            {
                Color[] pixels2 = screenImage2D.GetPixels();
                for (int i = 0; i < pixels2.Length; i++)
                {
                    pixels2[i] = pixels2[i].gamma;
                }
                screenImage2D.SetPixels(pixels2);
            }

            // Restores the camera and render target so the camera is idle until the next capture.
            camera.targetTexture = null;
            RenderTexture.active = backupActiveRT;
            camera.enabled = false;
            camera.gameObject.SetActive(false);

            _currentScreenshot = screenImage2D.CreateSprite();
            return _currentScreenshot;
        }

        /// <summary>
        /// Extract the save archive to a temporary folder
        /// </summary>
        /// <param name="savePath"></param>
        /// <returns></returns>
        private string ExtractSaveContent(string savePath)
        {
            // Returns empty for an empty file; otherwise it unzips into a new temporary folder and
            // returns that folder's path. A missing file throws from ReadAllBytes.
            string tempDir = string.Empty;
            byte[] buffer = File.ReadAllBytes(savePath);

            if (buffer != null && buffer.Length > 0)
            {
                tempDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                Directory.CreateDirectory(tempDir);
                using (Stream stream = new MemoryStream(buffer))
                {
                    using (ZipFile zip = ZipFile.Read(stream))
                    {
                        string basePath = Path.GetFullPath(tempDir);
                        // The prefix ends with a separator so that a sibling folder whose name
                        // merely starts with the same characters fails the check.
                        string basePrefix = basePath.EndsWith(Path.DirectorySeparatorChar.ToString()) ? basePath : basePath + Path.DirectorySeparatorChar;
                        foreach (ZipEntry entry in zip)
                        {
                            // Each entry's resolved full path must stay inside the extraction
                            // folder; entries that resolve elsewhere, for example through ..
                            // segments, are logged and skipped.
                            string targetPath = Path.GetFullPath(Path.Combine(basePath, entry.FileName));
                            if (targetPath.StartsWith(basePrefix, StringComparison.Ordinal) == false)
                            {
                                Debug.LogWarningFormat("Skipping archive entry outside of extraction folder : {0}", entry.FileName);
                                continue;
                            }
                            entry.Extract(tempDir, ExtractExistingFileAction.OverwriteSilently);
                        }
                    }
                }
            }

            return tempDir;
        }

        private IEnumerator OnClickLoad_Delayed()
        {
            // Defers the load by one frame so it does not run inside the message callback that
            // requested it.
            yield return null;
            OnClickLoad();
        }
        private void OnClickLoad()
        {
            // Nothing happens unless a save is selected and its file exists.
            if (_selectedSaveToLoad != null && File.Exists(_selectedSaveToLoad.path))
            {
                try
                {
                    // Back and Close stay disabled during the load; LoadingCoroutine hides the
                    // window when it ends.
                    _backButton.interactable = false;
                    _closeButton.interactable = false;

                    _loadingObject.SetActive(true);

                    string fullPath = ExtractSaveContent(_selectedSaveToLoad.path);
                    if (string.IsNullOrEmpty(fullPath) == false)
                    {
                        string manifestPath = Path.Combine(fullPath, "manifest.json");
                        if (File.Exists(manifestPath))
                        {
                            _saveManifest = BaseFile.DeserializeBase(manifestPath) as SaveSystemManifestFile;
                            // When the save belongs to another scene, its path is kept in the
                            // static _currentLoadedSave so an instance in that scene can resume;
                            // otherwise the path is cleared.
                            if (SceneManager.GetActiveScene().buildIndex != _saveManifest.sceneBuildIndex)
                            {
                                _currentLoadedSave = _selectedSaveToLoad.path;
                            }
                            else
                            {
                                _currentLoadedSave = null;
                            }
                        }

                        // Listeners of save_system_load receive the extracted folder and reply
                        // with loader objects, which LoadingCoroutine then runs.
                        object[] loaders = NotifyManager.SendMessageWithResult(this, "save_system_load", fullPath);
                        StartCoroutine(LoadingCoroutine(loaders));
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
            }
        }

        IEnumerator LoadingCoroutine(object[] objects)
        {
            // Every result must be a SaveSystemLoader: a null from a failed cast throws in
            // OrderBy, and an empty array ends the load at once.
            SaveSystemLoader[] loaders = new SaveSystemLoader[objects.Length];
            for (int i = 0; i < objects.Length; i++)
            {
                loaders[i] = objects[i] as SaveSystemLoader;
            }
            // Loaders run one at a time in ascending ID; for example, IDs 3, 1, 2 run as 1, 2, 3.
            loaders = loaders.OrderBy(x => x.ID).ToArray();

            Queue loaderQueue = new Queue();
            for (int i = 0; i < loaders.Length; i++)
            {
                Debug.LogFormat("Enqueuing the loader {0}", loaders[i].ID);
                loaderQueue.Enqueue(loaders[i]);
            }

            if (loaderQueue.Count == 0)
            {
                NotifyManager.SendMessage(this, "save_system_load_over");
                GetComponent<UIWindow>().Hide(true);
                yield break;
            }

            SaveSystemLoader activeLoaders = loaderQueue.Dequeue() as SaveSystemLoader;

            activeLoaders.StartLoading();
            _loadingLoaderName.text = activeLoaders.formattedID;
            Debug.LogFormat("{0}: {1}", activeLoaders.ID, activeLoaders.currentStep);
            bool loading = false;
            // Each frame the step label shows the active loader's currentStep. When a loader
            // finishes, the next one starts in the same pass. The loop ends after the last loader
            // finishes, or as soon as the active loader is in any state other than Running or
            // Finished.
            do
            {
                _loadingStep.text = activeLoaders.currentStep;
                loading = activeLoaders.state == SaveSystemLoader.State.Running;

                if (activeLoaders.state == SaveSystemLoader.State.Finished)
                {
                    if (loaderQueue.Count == 0)
                    {
                        loading = false;
                    }
                    else
                    {
                        activeLoaders = loaderQueue.Dequeue() as SaveSystemLoader;
                        activeLoaders.StartLoading();
                        _loadingLoaderName.text = activeLoaders.formattedID;
                        Debug.LogFormat("{0}: {1}", activeLoaders.ID, activeLoaders.currentStep);
                        loading = true;
                    }
                }

                if (loading)
                {
                    yield return null;
                }
            } while (loading);

            // load_over is sent and the window hidden however the loop ended.
            NotifyManager.SendMessage(this, "save_system_load_over");
            GetComponent<UIWindow>().Hide(true);
        }

        internal void ActivitySelected(System.Type windowType, params object[] args)
        {
            _title.text = "Choisir une session à charger";
            _saveSystemActivitySelector.Hide();
            // args[0] must be an ActivityData. The earlier save choice is cleared, so OnClickLoad
            // ignores clicks until a save of this activity is chosen.
            _currentActivityData = (SaveSystemActivitySelector.ActivityData)args[0];
            _saveSystemSaveSelector.selectedActivity = _currentActivityData;
            _saveSystemSaveSelector.Show();
            _backButton.gameObject.SetActive(true);
            _selectedSaveToLoad = null;
            _uiStretch.Stretch();

        }

        /// <summary>
        /// A null value disables Load without clearing _selectedSaveToLoad.
        /// </summary>
        private void OnSaveSelectionChanged(object value)
        {
            if (value == null)
            {
                _loadButton.interactable = false;
            }
            else
            {
                _selectedSaveToLoad = value as SaveSystemSaveSelector.SaveItem;
                _loadButton.interactable = true;
            }
        }

        /// <summary>
        /// The lock overlay is hidden when the license unlocks and shown while it is locked; both
        /// handlers are virtual and can be overridden.
        /// </summary>
        protected virtual void OnUnlockLicense()
        {
            _passLockabeScreen.SetActive(false);
        }

        protected virtual void OnLockLicense()
        {
            _passLockabeScreen.SetActive(true);
        }

        /// <summary>
        /// Outside play mode a fixed string is returned instead of the given name.
        /// </summary>
        public static string RetrieveUserName(string userName)
        {
            if (Application.isPlaying)
            {
                return userName;
            }
            else
            {
                return "ZALRAZO";
            }
        }
    }

}
