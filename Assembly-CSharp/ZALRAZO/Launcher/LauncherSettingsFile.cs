/*
 * Saves and loads the launcher options as one JSON file under PathEx.allUsersRootPath. Save
 * serializes the LauncherOptionsSettings type through JSONSettings into an "options" entry and
 * writes it pretty-printed. Load reads that entry back. When no file exists, Load calls Save, so
 * the values currently held in memory become the file's first content.
 */
using ZALRAZO.Core;
using ZALRAZO.Core.Utils.IO;
using ZALRAZO.Core.Utils.JSON;
using ZALRAZO.Unity.XR;
using System.IO;
using UnityEngine;

namespace ZALRAZO.Launcher
{
    public class LauncherSettingsFile
    {
        private const string __FILE_NAME = "e-spaceZALRAZO_settings.json";

        private static JSONNode SaveCurrentSettingsToJSON()
        {
            JSONClass result = new JSONClass();
            result["options"] = JSONSettings.SaveToJSON(null, typeof(LauncherOptionsSettings), true);

            return result;
        }

        private static void LoadCurrentSettingsFromJSON(JSONNode settingsNode)
        {
            JSONSettings.LoadFromJSON(settingsNode["options"], typeof(LauncherOptionsSettings));
        }

        public static void Save()
        {
            JSONNode systemSettings = SaveCurrentSettingsToJSON();

            // WriteAllText fails when the folder is missing, so the folder is created first;
            // CreateDirectory does nothing when it already exists.
            Directory.CreateDirectory(PathEx.allUsersRootPath);
            string fileToWriteTo = PathEx.CombineAndNormalize(PathEx.allUsersRootPath, __FILE_NAME);
            Debug.LogFormat("Saving the current e-space ZALRAZO settings to {0}", fileToWriteTo);
            File.WriteAllText(fileToWriteTo, systemSettings.ToString(JSONFormat.prettyPrint));
        }

        public static void Load()
        {
            string fileToLoadFrom = PathEx.CombineAndNormalize(PathEx.allUsersRootPath, __FILE_NAME);
            // An existing file is parsed and its "options" node applied; a missing file is created
            // from the values currently held.
            if (File.Exists(fileToLoadFrom))
            {
                string fileContent = File.ReadAllText(fileToLoadFrom);
                LoadCurrentSettingsFromJSON(JSON.Parse(fileContent));
            }
            else
            {
                Save();
            }
        }
    }
}
