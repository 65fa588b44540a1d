/*
 * Enables the save system for one named activity once asynchronous initialization reaches it. If
 * loading or saving is enabled, it sends the load and save flags, builds the save folder from the
 * active user's manifest folder, the session path's folder and the activity name, creates that
 * folder if needed and then registers the activity and the folder through NotifyManager messages.
 * With both flags off it sends nothing and only reports itself done.
 */
using ZALRAZO.Core.Unity.Validator;
using System.Collections;
using System.IO;
using UnityEngine;
using ZALRAZO.Core.Unity.AsyncInit;

namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// Enables the save system and sets up the save folder of the activity.
    /// </summary>
    public class ActivateSaveSystem : MonoBehaviour, IAsyncInitable
    { 
        [SerializeField]
        private bool _enableSave = true;
        [SerializeField]
        private bool _enableLoad = true;

        /// <summary>
        /// Used both as the last folder name of the save path and as the name of the registered
        /// activity.
        /// </summary>
        [SerializeField, Required]
        private string _activityName = "Démonstration";

        public string asyncInitFamily => "103_GENERAL_BEHAVIOURS";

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

            // Both messages are sent when either flag is set, so the disabled one is switched off
            // explicitly.
            if ((_enableLoad || _enableSave))
            {
                NotifyManager.SendMessage(this, (_enableLoad) ? "save_system_enable_load" : "save_system_disable_load");
                NotifyManager.SendMessage(this, (_enableSave) ? "save_system_enable_save" : "save_system_disable_save");

                // Example: manifest "Data/user/manifest.xml" and session path "Sessions/run.sav"
                // give "Data/user/Sessions", followed by the activity name.
                string SaveDirectory = Path.Combine(Path.GetDirectoryName((NotifyManager.instance.activeUser as UserBase).manifestData.manifestFile), Path.GetDirectoryName(XREnvironment.sessionPath));
                SaveDirectory = Path.Combine(SaveDirectory, _activityName);
                Debug.LogFormat("The save directory will be {0}",SaveDirectory);

                if (!Directory.Exists(SaveDirectory))
                {
                    Debug.Log("The directory does not exist, creating a new one...");
                    // CreateDirectory also creates any missing parent folders on the path.
                    Directory.CreateDirectory(SaveDirectory);
                }

                // The activity is registered with the value 0 before the save folder is set up.
                NotifyManager.SendMessage(this, "save_system_add_activity", _activityName, SaveDirectory, 0);
                NotifyManager.SendMessage(this, "save_system_setup_save_folder", SaveDirectory);
            }
            asyncInitDone = true;
        }
    }
}
