/*
 * Runs a save and load panel. To save, it captures a screenshot and scene and user data into a
 * manifest, collects files from listeners through a SAVE_SYSTEM_SAVE broadcast, writes them with a
 * versions file into a temporary folder, and zips that folder into save.dat or the next free
 * saveN.dat. To load, it unzips the chosen archive, reads the manifest and versions, broadcasts
 * SAVE_SYSTEM_LOAD with the extracted folder, and runs the returned loaders one after another in a
 * coroutine. AsyncInit finds and wires the three child panels and subscribes the message handlers,
 * so messages sent earlier are not seen. If the saved scene differs from the active one, the
 * static _currentLoadedSave keeps the archive path so that an instance in the next scene can
 * resume the load when asked.
 */
using System;
using System.Collections;
using System.IO;
using System.IO.Compression;
using System.Linq;

using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Activity;
using ZALRAZO.Core.Unity.AsyncInit;
using ZALRAZO.Core.Unity.Serialization;
using ZALRAZO.Core.Unity.Utils;
using ZALRAZO.Core.Unity.Validator;
using ZALRAZO.License;
using ZALRAZO.Unity.UI;

using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace ZALRAZO.Unity.XR.SaveSystem
{
    public class SaveSystemGlobalUI : SaveSystemUIContentBase, IAsyncInitable
    {
        [SerializeField, Required] private Button _backButton;
        [SerializeField, Required] private Button _closeButton;
        [SerializeField, Required] private Button _loadButton;
        [SerializeField, Required] private Image _loadDisabledImage;
        /// <summary>
        /// Overlay toggled by OnLockLicense and OnUnlockLicense, which AsyncInit links to an
        /// IPassLockable on the same object.
        /// </summary>
        [SerializeField, Required] private GameObject _passLockabeScreen;
        [SerializeField, Required] private Transform _titleTransform;
        /// <summary>
        /// Resolved from _titleTransform in AsyncInit and null before that, so handlers that set
        /// the title depend on AsyncInit having run.
        /// </summary>
        private ITextMeshProUGUI_Wrapper _title;

        [SerializeField, Required] private GameObject _loadingObject;
        /// <summary>
        /// Awake and AsyncInit both switch this camera off; only TakeScreenshot turns it on, and it
        /// switches it off again afterwards.
        /// </summary>
        [SerializeField, Required] private Camera _screenshotCamera;
        [SerializeField, Required] private Transform _loadingLoaderNameTransform;
        private ITextMeshProUGUI_Wrapper _loadingLoaderName;
        [SerializeField, Required] private Transform _loadingStepTransform;
        private ITextMeshProUGUI_Wrapper _loadingStep;

        private SaveSystemActivitySelector _saveSystemActivitySelector;
        private SaveSystemSaveSelector _saveSystemSaveSelector;
        private SaveSystemSaveScreen _saveSystemSaveScreen;

        private SaveSystemActivitySelector.ActivityData _currentActivityData;
        /// <summary>
        /// Reused across saves: SAVE_SYSTEM_SHOW_SAVE_UI refreshes its scene and user fields and
        /// StartSave refills savedFiles. A load replaces it with the deserialized manifest, which
        /// is null when the file is not a SaveSystemManifestFile.
        /// </summary>
        private SaveSystemManifestFile _saveManifest = new SaveSystemManifestFile();

        /// <summary>
        /// Set by the save selector callback or by OnMessageWithResult, and cleared whenever a new
        /// activity is picked.
        /// </summary>
        SaveSystemSaveSelector.SaveItem _selectedSaveToLoad;
        string _currentSaveFolder;
        /// <summary>
        /// Static, so the pending archive path outlives this instance across a scene change. It is
        /// cleared on QUIT and RESTART, and when a load starts in the matching scene.
        /// </summary>
        static string _currentLoadedSave;
        Sprite _currentScreenshot;

        /// <summary>
        /// Non-null only inside StartSave, around the SAVE_SYSTEM_SAVE broadcast, so only
        /// SAVE_SYSTEM_ADD_VERSION messages sent during that save are recorded.
        /// </summary>
        VersionsSaveFile _versions;

        public override string asyncInitFamily => ZALRAZOAssetsAsyncInitFamiliesData.UI_SCREENS;

        /// <summary>
        /// Switches the screenshot camera off as soon as the object wakes, before AsyncInit's first
        /// frame has passed.
        /// </summary>
        public override void Awake()
        {
            base.Awake();

            _screenshotCamera.enabled = false;
            _screenshotCamera.gameObject.SetActive(false);
        }

        /// <summary>
        /// Waits one frame, then resolves text wrappers and child panels, wires button and panel
        /// events, hides every panel, subscribes to NotifyManager, and calls the base AsyncInit
        /// last.
        /// </summary>
        public override System.Collections.IEnumerator AsyncInit()
        {
            yield return null;

            // Don't remove this function
            IPassLockable lockable = this.GetComponent<IPassLockable>();
            if (!IGameObjectHelper.IsDestroyed(lockable))
            {
                lockable.Link(OnLockLicense, OnUnlockLicense);
            }

            _screenshotCamera.enabled = false;
            _screenshotCamera.gameObject.SetActive(false);

            this.Init();

            _loadButton.onClick.AddListener(OnClickLoad);
            _loadingObject.SetActive(false);
            _loadingLoaderName = _loadingLoaderNameTransform.GetComponent<ITextMeshProUGUI_Wrapper>();
            _loadingStep = _loadingStepTransform.GetComponent<ITextMeshProUGUI_Wrapper>();

            _title = _titleTransform.GetComponent<ITextMeshProUGUI_Wrapper>();

            // Passing true includes inactive children, so the panel is found even while hidden.
            _saveSystemActivitySelector = GetComponentInChildren<SaveSystemActivitySelector>(true);
            _saveSystemActivitySelector.Init();
            _saveSystemActivitySelector.RequestWindowChange += ActivitySelected;

            _saveSystemSaveSelector = GetComponentInChildren<SaveSystemSaveSelector>(true);
            _saveSystemSaveSelector.Init();
            _saveSystemSaveSelector.OnSaveChanged += OnSaveSelectionChanged;

            _saveSystemSaveScreen = GetComponentInChildren<SaveSystemSaveScreen>(true);
            _saveSystemSaveScreen.Init();

            // hide all activers for init
            _saveSystemActivitySelector.Hide(false);
            _saveSystemSaveScreen.Hide(false);
            _saveSystemSaveSelector.Hide(false);

            _backButton.onClick.AddListener(OnClickBack);
            _backButton.gameObject.SetActive(false);

            _saveSystemSaveScreen.OnClickSave += OnClickSave;

            // OnMessageWithResult removes itself after its first
            // SAVE_SYSTEM_TRY_LOAD_FROM_OTHER_SCENE, so each instance answers that query once.
            NotifyManager.instance.OnMessage += OnMessage;
            NotifyManager.instance.OnMessageWithResult += OnMessageWithResult;

            yield return base.AsyncInit();
        }

        /// <summary>
        /// Returns null for other messages and when no save is pending. Otherwise it returns one
        /// bool that is false only when this instance started the load.
        /// </summary>
        object[] OnMessageWithResult(MonoBehaviour sender, string message, params object[] parameters)
        {
            object[] result = null;
            if (message == Message.SAVE_SYSTEM_TRY_LOAD_FROM_OTHER_SCENE)
            {
                var blockOthers = true;
                // Removed before any checks, so an instance whose scene does not match still stops
                // answering later queries.
                NotifyManager.instance.OnMessageWithResult -= OnMessageWithResult;
                if (!string.IsNullOrEmpty(_currentLoadedSave))
                {
                    var contentPath = ExtractSaveContent(_currentLoadedSave);
                    if (!string.IsNullOrEmpty(contentPath))
                    {
                        var manifestPath = Path.Combine(contentPath, "manifest.json");
                        if (File.Exists(manifestPath))
                        {
                            var manifest = BaseFile.DeserializeBase(manifestPath) as SaveSystemManifestFile;

                            _saveManifest = manifest;
                        }
                    }

                    // Example: a save made in build index 3 with scene 3 active starts the load,
                    // clears the path and returns false. With scene 2 active it returns true and
                    // keeps the path for another scene. A null manifest also takes the load
                    // branch.
                    if (_saveManifest == null || _saveManifest.sceneBuildIndex == SceneManager.GetActiveScene().buildIndex)
                    {
                        Debug.Log("Load save data !!");
                        _selectedSaveToLoad = new SaveSystemSaveSelector.SaveItem { path = _currentLoadedSave };
                        // Load runs one frame later through OnClickLoad_Delayed, after this
                        // handler has returned its result.
                        StartCoroutine(OnClickLoad_Delayed());
                        _currentLoadedSave = string.Empty;
                        blockOthers = false;
                    }

                    result = new object[] { blockOthers };
                }
            }

            return result;
        }

        /// <summary>
        /// Dispatches broadcast messages by comparing the message string against each known
        /// constant in turn; unmatched messages are ignored.
        /// </summary>
        void OnMessage(MonoBehaviour sender, string message, params object[] parameters)
        {
            if (message == Message.QUIT || message == Message.RESTART)
            {
                _currentLoadedSave = null;
            }
            else if (message == Message.SAVE_SYSTEM_ADD_VERSION)
            {
                if (_versions != null)
                {
                    // Expects an int version at [0] and a Type at [1], with an optional file name
                    // at [2]; an unboxing cast throws if [0] is not a boxed int.
                    int version = (int)parameters[0];
                    var basefileType = (Type)parameters[1];
                    var fileName = string.Empty;

                    if (parameters.Length > 2)
                    {
                        fileName = parameters[2].ToString();
                    }

                    _versions.AddVersion(version, basefileType, fileName);
                }
            }
            else if (message == Message.SAVE_SYSTEM_SHOW_LOAD_UI)
            {
                // Opens on the activity selector with the load button visible but not
                // interactable; OnSaveSelectionChanged enables it once a save is picked.
                _loadingObject.SetActive(false);
                _backButton.gameObject.SetActive(false);
                _loadButton.gameObject.SetActive(true);
                _loadButton.interactable = false;
                _loadDisabledImage.gameObject.SetActive(true);
                _saveSystemSaveScreen.Hide(false);
                _saveSystemSaveSelector.Hide(false);
                _saveSystemActivitySelector.Show(true);

                _title.text = "Choix de l'activité";
                _closeButton.interactable = true;
                Show(true);
            }
            else if (message == Message.SAVE_SYSTEM_SHOW_SAVE_UI)
            {
                _loadingObject.SetActive(false);
                _backButton.gameObject.SetActive(false);
                _loadButton.gameObject.SetActive(false);
                _loadDisabledImage.gameObject.SetActive(false);
                 _saveSystemActivitySelector.Hide(false);
                _saveSystemSaveSelector.Hide(false);
                _saveSystemSaveScreen.Show(true);

                _title.text = "Enregistrer la scène";
                _closeButton.interactable = true;

                // The screenshot is taken before Show(true) is called further down, and the same
                // sprite is given to the save screen and the manifest.
                _saveSystemSaveScreen.saveScreenshot = TakeScreenshot();

                _saveManifest.imageSprite = _saveSystemSaveScreen.saveScreenshot;

                _saveManifest.date = DateTime.Now;
                _saveManifest.sceneName = SceneManager.GetActiveScene().name;
                _saveManifest.sceneBuildIndex = SceneManager.GetActiveScene().buildIndex;
                _saveManifest.scenePath = SceneManager.GetActiveScene().path;
                _saveManifest.user = ActivityUtils.RetrieveUserName(NotifyManager.instance.activeUser.userName);
                _saveManifest.header = new Core.Unity.Serialization.SerializationHeader
                {
                    creationAuthor = _saveManifest.user,
                    lastAuthor = _saveManifest.user,
                    creationTime = _saveManifest.date,
                    lastEditTime = _saveManifest.date,
                    firstCreation = true
                };

                // Quoted dots make the separators literal, giving two-digit day, month, hour and
                // minute and a four-digit year joined by dots; the default name becomes
                // user.day.month.year.hour.minute.
                var saveFile = _saveManifest.date.ToString("dd'.'MM'.'yyyy'.'HH'.'mm");

                var fileName = $"{_saveManifest.user}.{saveFile}";
                _saveSystemSaveScreen.saveName.text = fileName;

                if (_currentActivityData != null)
                {
                    _saveSystemSaveScreen.activity.text = $"Activité en cours : {_currentActivityData.name}";

                    // Newest .dat file anywhere under the activity folder by LastWriteTime;
                    // FirstOrDefault gives null when there is none, which selects the fallback
                    // text.
                    var lastSave = new DirectoryInfo(_currentActivityData.path).GetFiles("*.dat", SearchOption.AllDirectories).OrderByDescending(f => f.LastWriteTime).FirstOrDefault();
                    _saveSystemSaveScreen.lastSave.text = string.Format($"Dernière sauvegarde : {(lastSave != null ? lastSave.LastWriteTime.ToString("f", Culture.fr) : "Pas de sauvegarde existante")}");
                }
                else
                {
                    _saveSystemSaveScreen.activity.text = $"Activité en cours : Pas d'information";
                    _saveSystemSaveScreen.lastSave.text = $"Dernière sauvegarde : Pas d'informations";
                }
                Show(true);

                RebuildLayoutAsync(0f);
            }
            else if (message == Message.SAVE_SYSTEM_SETUP_SAVE_FOLDER)
            {
                // Sets the folder that StartSave writes to; a later ACTIVITY_STARTED replaces it
                // with the session path.
                _currentSaveFolder = parameters[0].ToString();
            }
            else if (message == Message.ACTIVITY_STARTED)
            {
                // Activity ID is read from [2] and matched against the IDs that
                // SAVE_SYSTEM_ADD_ACTIVITY registered; an unknown ID leaves the state and panel
                // unchanged.
                int activityID = (int)parameters[2];
                var currentActivity = _saveSystemActivitySelector.activityDatas.FirstOrDefault(x => x.ID == activityID);
                if (currentActivity != null)
                {
                    _currentActivityData = currentActivity;
                    _currentSaveFolder = NotifyManager.sessionPath;

                    if (_currentActivityData != null)
                    {
                        _saveSystemSaveScreen.activity.text = $"Activité en cours : {_currentActivityData.name}";

                        // Searches the parent of the session folder, so .dat files in sibling
                        // session folders count as the last save too.
                        FileInfo lastSave = new DirectoryInfo(_currentSaveFolder).Parent.GetFiles("*.dat", SearchOption.AllDirectories).OrderByDescending(f => f.LastWriteTime).FirstOrDefault();
                        _saveSystemSaveScreen.lastSave.text = string.Format($"Dernière sauvegarde : {(lastSave != null ? lastSave.LastWriteTime.ToString("f", Culture.fr) : "Pas de sauvegarde existante")}");
                    }
                    else
                    {
                        _saveSystemSaveScreen.activity.text = $"Activité en cours : Pas d'information";
                        _saveSystemSaveScreen.lastSave.text = $"Dernière sauvegarde : Pas d'informations";
                    }

                    Hide(true);
                }
            }
            else if (message == Message.SAVE_SYSTEM_DISABLE_SAVE)
            {
                // In this handler each of the four enable and disable messages only closes the
                // panel.
                Hide(true);
            }
            else if (message == Message.SAVE_SYSTEM_ENABLE_SAVE)
            {
                Hide(true);
            }
            else if (message == Message.SAVE_SYSTEM_DISABLE_LOAD)
            {
                Hide(true);
            }
            else if (message == Message.SAVE_SYSTEM_ENABLE_LOAD)
            {
                Hide(true);
            }
            else if (message == Message.SAVE_SYSTEM_ADD_ACTIVITY)
            {
                // Takes [0] and [1] as strings and unboxes [2] as an int.
                _saveSystemActivitySelector.AddActivity(parameters[0].ToString(), parameters[1].ToString(), (int)parameters[2]);
            }
        }

        /// <summary>
        /// Goes back one level and checks panels in order, handling only the first active one. The
        /// save screen and activity selector just close, while the save selector returns to the
        /// activity selector with loading disabled.
        /// </summary>
        void OnClickBack()
        {
            if (_saveSystemSaveScreen.isActive)
            {
                _backButton.gameObject.SetActive(false);
                _saveSystemSaveScreen.Hide(false);
                _title.text = "Sauvegarde de la scène";
            }
            else if (_saveSystemActivitySelector.isActive)
            {
                _backButton.gameObject.SetActive(false);
                _saveSystemActivitySelector.Hide(false);
                _title.text = "Sauvegarde de la scène";
            }
            else if (_saveSystemSaveSelector.isActive)
            {
                _backButton.gameObject.SetActive(false);
                _saveSystemSaveSelector.Hide(false);
                _saveSystemActivitySelector.Show(true);
                _loadButton.interactable = false;
                _title.text = "Choix de l'activité";
            }
            _stretchComponent.Stretch();
        }

        /// <summary>
        /// Resolves the folder the same way StartSave does; both branches lead to StartSave and
        /// differ only in the prompt text.
        /// </summary>
        void OnClickSave()
        {
            var saveFolder = string.IsNullOrEmpty(_currentSaveFolder) ? NotifyManager.sessionPath : _currentSaveFolder;
            if (File.Exists(Path.Combine(saveFolder, "save.dat")))
            {
                MessageBox.instance.ShowMessageBox("Un fichier de sauvegarde est déjà présent, voulez-vous le remplacer ?", "Sauvegarde", null, MessageBoxButtons.yesNo, StartSave);
            }
            else
            {
                MessageBox.instance.ShowMessageBox("Voulez-vous sauvegarder la scène actuelle ?", "Sauvegarde", null, MessageBoxButtons.yesNo, StartSave);
            }
        }

        /// <summary>
        /// Runs only on a yes answer, and writes the archive only when at least one listener
        /// answers SAVE_SYSTEM_SAVE.
        /// </summary>
        void StartSave(DialogResult result)
        {
            if (result == DialogResult.yes)
            {
                // Created before the broadcast so that SAVE_SYSTEM_ADD_VERSION messages sent by
                // listeners while they build their files are recorded.
                _versions = new VersionsSaveFile();
                var temporaryPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                Directory.CreateDirectory(temporaryPath);
                Debug.Log(temporaryPath);
                var saveResult = NotifyManager.SendMessageWithResult(this, Message.SAVE_SYSTEM_SAVE);
                if (saveResult != null && saveResult.Length > 0)
                {
                    _saveManifest.savedFiles.Clear();
                    for (int i = 0; i < saveResult.Length; i++)
                    {
                        // Results that are not SaveSystemBaseFile, or that have no baseFile, are
                        // skipped.
                        if (saveResult[i] is SaveSystemBaseFile saveSystemBase && saveSystemBase.baseFile != null)
                        {
                            var path = Path.Combine(temporaryPath, $"{saveSystemBase.fileName}.json");
                            try
                            {
                                saveSystemBase.baseFile.Serialize(path);
                                _saveManifest.savedFiles.Add(path);
                            }
                            catch (System.Exception ex)
                            {
                                // A file that fails to serialize is logged and left out of
                                // savedFiles, and the save goes on with the rest.
                                Debug.Log(ex);
                            }

                        }
                    }
                    _saveManifest.title = _saveSystemSaveScreen.saveName.text;
                    _saveManifest.Serialize(Path.Combine(temporaryPath, "manifest.json"));
                    _versions.Serialize(Path.Combine(temporaryPath, "00_versions.json"));
                    // Reset so that version messages arriving after this save are ignored.
                    _versions = null;

                    string savePath = _currentSaveFolder;

                    if (string.IsNullOrEmpty(savePath))
                    {
                        savePath = NotifyManager.sessionPath;
                    }

                    if (!Directory.Exists(savePath))
                    {
                        Directory.CreateDirectory(savePath);
                    }

                    savePath = Path.Combine(savePath, "save.dat");

                    // Existing archives are never overwritten. Example: with save.dat and
                    // save1.dat present, save1.dat is tested, then save2.dat is free and becomes
                    // the target.
                    if (File.Exists(savePath))
                    {
                        int i = 1;

                        bool exists = false;

                        do
                        {
                            savePath = Path.Combine(Path.GetDirectoryName(savePath), $"save{i}.dat");


                            exists = File.Exists(savePath);
                            i++;

                        } while (exists);
                    }
                    Debug.LogFormat("Save file location : {0}", savePath);
                    // Entries are stored at the archive root without the temp folder name, which
                    // is where loading expects manifest.json and 00_versions.json.
                    ZipFile.CreateFromDirectory(temporaryPath, savePath);
                }
            }
        }

        /// <summary>
        /// Renders one 256×256 frame from the active user's head pose into a temporary render
        /// texture and reads it back into a Texture2D for a sprite.
        /// </summary>
        Sprite TakeScreenshot()
        {
            Camera scrCam = _screenshotCamera;

            scrCam.transform.SetPositionAndRotation(NotifyManager.instance.activeUser.head.transform.position, NotifyManager.instance.activeUser.head.transform.rotation);
            scrCam.gameObject.SetActive(true);
            scrCam.enabled = true;
            var renderTexture = new RenderTexture(256, 256, 24, RenderTextureFormat.ARGB32);
            scrCam.targetTexture = renderTexture;
            scrCam.Render();

            // ReadPixels reads from RenderTexture.active, so the camera target is made active here
            // and the previous one is restored afterwards.
            var oldRT = RenderTexture.active;
            RenderTexture.active = scrCam.targetTexture;

            var image = new Texture2D(256, 256, TextureFormat.RGBA32, false);
            image.ReadPixels(new Rect(0, 0, 256, 256), 0, 0, false);
            image.Apply(false);
            // In a linear colour space project each pixel is converted to gamma space with
            // Color.gamma.
            if (QualitySettings.activeColorSpace == ColorSpace.Linear)
            {
                Color[] pixels = image.GetPixels();
                for (int i = 0; i < pixels.Length; i++)
                {
                    pixels[i] = pixels[i].gamma;
                }
                image.SetPixels(pixels);
            }

            scrCam.targetTexture = null;
            RenderTexture.active = oldRT;
            scrCam.enabled = false;
            scrCam.gameObject.SetActive(false);

            _currentScreenshot = image.CreateSprite();

            return _currentScreenshot;
        }
        /// <summary>
        /// Unzips into a new random folder under the system temp path, overwriting entries. It
        /// returns an empty string when the archive does not exist, which callers test for.
        /// </summary>
        private string ExtractSaveContent(string savePath)
        {
            var path = string.Empty;
            if (File.Exists(savePath))
            {
                path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                Directory.CreateDirectory(path);

                using (ZipArchive archive = ZipFile.OpenRead(savePath))
                {
                    archive.ExtractToDirectory(path, true);
                }
            }
            return path;
        }
        /// <summary>
        /// Waits one frame before loading, so the load starts outside the message callback that
        /// requested it.
        /// </summary>
        IEnumerator OnClickLoad_Delayed()
        {
            yield return null;
            OnClickLoad();
        }
        /// <summary>
        /// Does nothing unless a save is selected and its file exists. It locks the buttons, shows
        /// the loading overlay, extracts the archive, reads the manifest and versions, and passes
        /// the extracted folder to the SAVE_SYSTEM_LOAD listeners.
        /// </summary>
        void OnClickLoad()
        {
            if (_selectedSaveToLoad != null && File.Exists(_selectedSaveToLoad.path))
            {
                try
                {
                    _backButton.interactable = false;
                    _closeButton.interactable = false;
                    _loadingObject.SetActive(true);

                    var path = ExtractSaveContent(_selectedSaveToLoad.path);


                    if (!string.IsNullOrEmpty(path))
                    {
                        var manifestPath = Path.Combine(path, "manifest.json");
                        if (File.Exists(manifestPath))
                        {

                            var manifest = BaseFile.DeserializeBase(manifestPath) as SaveSystemManifestFile;
                            _saveManifest = manifest;

                            // When the save belongs to another scene its path is kept statically
                            // for SAVE_SYSTEM_TRY_LOAD_FROM_OTHER_SCENE in the next scene;
                            // otherwise the pending path is cleared.
                            if (SceneManager.GetActiveScene().buildIndex != _saveManifest.sceneBuildIndex)
                                _currentLoadedSave = _selectedSaveToLoad.path;
                            else _currentLoadedSave = null;
                        }

                        var versionsPath = Path.Combine(path, "00_versions.json");
                        if (File.Exists(versionsPath))
                        {
                            VersionsSaveFile.Load(versionsPath);
                        }

                        // Each listener is expected to answer with a SaveSystemLoader, which
                        // LoadingCoroutine then runs.
                        var loadObjects = NotifyManager.SendMessageWithResult(this, Message.SAVE_SYSTEM_LOAD, path);
                        StartCoroutine(LoadingCoroutine(loadObjects));
                    }
                    else
                    {
                        Debug.LogError("Unable to extract default files");
                    }

                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                }
            }
        }
        /// <summary>
        /// Runs loaders one at a time in ascending ID order. The next one starts only after the
        /// current one reports Finished. With no loader the load ends at once; every object must be a
        /// SaveSystemLoader.
        /// </summary>
        IEnumerator LoadingCoroutine(object[] objects)
        {
            var loaders = new SaveSystemLoader[objects.Length];

            for (int i = 0; i < objects.Length; i++)
            {
                loaders[i] = objects[i] as SaveSystemLoader;
            }

            // OrderBy is stable: IDs 3, 1, 2 run as 1, 2, 3, and equal IDs keep their broadcast
            // order.
            loaders = loaders.OrderBy(x => x.ID).ToArray();

            var stack = new Queue();

            for (int i = 0; i < loaders.Length; i++)
            {
                Debug.LogFormat("Enqueuing the loader {0}", loaders[i].ID);
                stack.Enqueue(loaders[i]);
            }

            if (stack.Count == 0)
            {
                NotifyManager.SendMessage(this, Message.SAVE_SYSTEM_LOAD_OVER);
                Hide(true);
                yield break;
            }

            var loader = stack.Dequeue() as SaveSystemLoader;
            loader.StartLoading();
            _loadingLoaderName.text = loader.formattedID;
            Debug.LogFormat("{0}: {1}", loader.ID, loader.currentStep);

            bool loading;
            do
            {
                _loadingStep.text = loader.currentStep;
                // Each frame shows the current step. Running keeps looping, Finished starts the
                // next loader or ends, and any other state ends the loop, leaving later loaders
                // unstarted.
                loading = loader.state == SaveSystemLoader.State.Running;

                switch (loader.state)
                {
                    case SaveSystemLoader.State.Finished:
                        if (stack.Count == 0)
                        {
                            loading = false;
                        }
                        else
                        {
                            loader = stack.Dequeue() as SaveSystemLoader;
                            loader.StartLoading();
                            _loadingLoaderName.text = loader.formattedID;
                            Debug.LogFormat("{0}: {1}", loader.ID, loader.currentStep);
                            // After starting the next loader, the loop yields a frame before
                            // reading its state.
                            loading = true;
                        }
                        break;
                }

                if (loading)
                    yield return null;
            } while (loading);

            // SAVE_SYSTEM_LOAD_OVER is sent and the panel hidden on both the empty path and the
            // normal path.
            NotifyManager.SendMessage(this, Message.SAVE_SYSTEM_LOAD_OVER);

            Hide(true);
        }

        /// <summary>
        /// windowType is not read. args[0] must be an ActivityData, and it becomes both the current
        /// activity and the save selector's filter.
        /// </summary>
        internal void ActivitySelected(Type windowType, params object[] args)
        {
            _title.text = "Choisir une session à charger";
            _saveSystemActivitySelector.Hide(false);
            _currentActivityData = (SaveSystemActivitySelector.ActivityData)args[0];
            _saveSystemSaveSelector.selectedActivity = _currentActivityData;
            _saveSystemSaveSelector.Show(true);
            _backButton.gameObject.SetActive(true);
            _selectedSaveToLoad = null;
            _stretchComponent.Stretch();
        }

        /// <summary>
        /// A non-null value that is not a SaveItem leaves _selectedSaveToLoad null but enables the
        /// button; OnClickLoad then does nothing.
        /// </summary>
        void OnSaveSelectionChanged(System.Object value)
        {
            if (value != null)
            {
                _selectedSaveToLoad = value as SaveSystemSaveSelector.SaveItem;
                _loadButton.interactable = true;
            }
            else
            {
                _loadButton.interactable = false;
            }
        }
            
        protected virtual void OnUnlockLicense()
        {
            _passLockabeScreen.SetActive(false);
        }
            
        protected virtual void OnLockLicense()
        {
            _passLockabeScreen.SetActive(true);
        }
    }
}
