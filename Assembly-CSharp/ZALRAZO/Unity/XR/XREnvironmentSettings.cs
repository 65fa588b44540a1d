/*
 * Holds the machine-wide folder and tool settings for the XR applications and persists them as
 * JSON in xrenvironment.json under allUsersRootPath. Each stored folder property repairs itself:
 * when the value is empty or the folder is gone, the getter calls the setter with null, and the
 * setter stores a default. Most defaults derive from zalrazoRootFolder, which Android/WebGL force
 * to allUsersRootPath. Save and Load rewrite paths under the root to and from a %ZALRAZO_ROOT%
 * token, so Load sets the root before anything that depends on it.
 */
using UnityEngine;
using ZALRAZO.Core.Utils.IO;
using ZALRAZO.Core.Utils.JSON;

namespace ZALRAZO.Unity.XR
{
    [System.Serializable]
    public class XREnvironmentSettings
    {
        /// <summary>
        /// Plain file and folder names, not paths. XREnvironment searches for them inside folders,
        /// and Load overwrites them from the JSON.
        /// </summary>
        public string videoFolderName { get; private set; } = "Video";
        public string ffmpegExe { get; private set; } = "ffmpeg.exe";
        public string ttsExe { get; private set; } = "TTS.exe";
        /// <summary>
        /// Load falls back to the same 103 when otherSettings has no headsetType.
        /// </summary>
        public int headsetType { get; set; } = 103;

        string _eSpaceZALRAZOInstallFolder = null;
        public string eSpaceZALRAZOInstallFolder
        {
            get
            {
                // An empty or vanished folder routes through the setter with null. The setter
                // stores <root>/Applications/Classic/e-space ZALRAZO, which is returned even if
                // that folder doesn't exist either.
                if (string.IsNullOrEmpty(_eSpaceZALRAZOInstallFolder) || !System.IO.Directory.Exists(_eSpaceZALRAZOInstallFolder))
                    eSpaceZALRAZOInstallFolder = null;

                return _eSpaceZALRAZOInstallFolder;
            }
            set
            {
                _eSpaceZALRAZOInstallFolder = value;
                if (string.IsNullOrEmpty(value) || !System.IO.Directory.Exists(value))
                {
                    // The default depends on zalrazoRootFolder, so that root must resolve first.
                    _eSpaceZALRAZOInstallFolder = System.IO.Path.Combine(zalrazoRootFolder, "Applications", "Classic", "e-space ZALRAZO");
                }
            }
        }

        string _zalrazoRootFolder = null;
        public string zalrazoRootFolder
        {
            get
            {
                // Repairs itself like the other folders. Every default built from the root reads
                // this getter, so they all see the repaired value.
                if (string.IsNullOrEmpty(_zalrazoRootFolder) || !System.IO.Directory.Exists(_zalrazoRootFolder))
                    zalrazoRootFolder = null;

                return _zalrazoRootFolder;
            }
            set
            {
                //Because new directory cannot be created from android platform. Target directory should already be created
                //by admist during apk generation and application installation should copy everything in target directory
                if (Application.platform == RuntimePlatform.Android | Application.platform == RuntimePlatform.WebGLPlayer)
                {
                    // Android/WebG ignore the assigned value, including the one loaded from file,
                    // and always use allUsersRootPath.
                    _zalrazoRootFolder = allUsersRootPath;
                }
                else
                {
                    _zalrazoRootFolder = value;
                    if (string.IsNullOrEmpty(value) || !System.IO.Directory.Exists(value))
                    {
                        // Desktop fallback is a ZALRAZO folder in the user's documents; it is not
                        // created here.
                        _zalrazoRootFolder = PathEx.CombineAndNormalize(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "ZALRAZO");
                    }
                }
            }
        }

        string _applicationsRootInstallFolder = null;
        public string applicationsRootInstallFolder
        {
            get
            {
                if (string.IsNullOrEmpty(_applicationsRootInstallFolder) || !System.IO.Directory.Exists(_applicationsRootInstallFolder))
                    applicationsRootInstallFolder = null;

                return _applicationsRootInstallFolder;
            }
            set
            {
                _applicationsRootInstallFolder = value;
                if (string.IsNullOrEmpty(value) || !System.IO.Directory.Exists(value))
                {
                    // Default is <root>/Applications, stored without checking that it exists.
                    _applicationsRootInstallFolder = System.IO.Path.Combine(zalrazoRootFolder, "Applications");
                }
            }
        }

        string _usersRootFolder = null;
        public string usersRootFolder
        {
            get
            {
                if (string.IsNullOrEmpty(_usersRootFolder) || !System.IO.Directory.Exists(_usersRootFolder))
                    usersRootFolder = null;
                return _usersRootFolder;
            }
            set
            {
                _usersRootFolder = value;
                if (string.IsNullOrEmpty(value) || !System.IO.Directory.Exists(value))
                {
                    // Default is the root's "Utilisateurs" subfolder; XREnvironment.userRootPath
                    // and the default manifests build on it.
                    _usersRootFolder = System.IO.Path.Combine(zalrazoRootFolder, "Utilisateurs");
                }
            }
        }

        string _applicationDataFolder = null;
        public string applicationDataFolder
        {
            get
            {
                if (string.IsNullOrEmpty(_applicationDataFolder) || !System.IO.Directory.Exists(_applicationDataFolder))
                    applicationDataFolder = null;

                return _applicationDataFolder;
            }
            set
            {
                //Because new directory cannot be created from android platform. Target directory should already be created
                //by admist during apk generation and application installation should copy everything in target directory
                if (Application.platform == RuntimePlatform.Android | Application.platform == RuntimePlatform.WebGLPlayer)
                {
                    // As with the root, Android/WebGL ignore the assigned value and use
                    // allUsersRootPath.
                    _applicationDataFolder = allUsersRootPath;
                }
                else
                {
                    _applicationDataFolder = value;
                    if (string.IsNullOrEmpty(value) || !System.IO.Directory.Exists(value))
                    {
                        // The desktop default is ZALRAZO under the user's application data folder.
                        // It does not depend on zalrazoRootFolder, which is why Save stores it
                        // absolute.
                        _applicationDataFolder = PathEx.CombineAndNormalize(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "ZALRAZO");
                    }
                }
            }
        }

        string _toolsDataFolder = null;
        public string toolsDataFolder
        {
            get
            {
                if (string.IsNullOrEmpty(_toolsDataFolder) || !System.IO.Directory.Exists(_toolsDataFolder))
                    toolsDataFolder = null;

                return _toolsDataFolder;
            }
            set
            {
                _toolsDataFolder = value;
                if (string.IsNullOrEmpty(value) || !System.IO.Directory.Exists(value))
                {
                    // Default is <root>/Outils. This folder is also searched for pythonw.exe and
                    // holds the video tools folder.
                    _toolsDataFolder = System.IO.Path.Combine(zalrazoRootFolder, "Outils");
                }
            }
        }

        public string downloadsFolder
        {
            get
            {
                // Created on each read when missing. Unlike the other folders it has no stored
                // value and isn't saved.
                string path = PathEx.Normalize(System.IO.Path.Combine(zalrazoRootFolder, "Downloads"));
                if (!System.IO.Directory.Exists(path))
                    System.IO.Directory.CreateDirectory(path);
                
                return path;
            }          
        }

        string _pythonExe = null;
        public string pythonExe
        {
            get
            {
                //if current null or invalid value, try to restore
                if (string.IsNullOrEmpty(_pythonExe) || !System.IO.File.Exists(_pythonExe))
                {
                    if (System.IO.Directory.Exists(toolsDataFolder))
                        PathEx.ContainsFile(out _pythonExe, toolsDataFolder, "pythonw.exe", "*.exe");
                }
                return _pythonExe;
            }
            set
            {
                // A value naming no existing file is replaced by a search for pythonw.exe under
                // toolsDataFolder. If that folder is missing, the previous value stays.
                if (System.IO.File.Exists(value))
                    _pythonExe = value;
                else
                {
                    if (System.IO.Directory.Exists(toolsDataFolder))
                        PathEx.ContainsFile(out _pythonExe, toolsDataFolder, "pythonw.exe", "*.exe");
                }
            }
        }

        public static string allUsersRootPath
        {
            get
            {
                // Holds xrenvironment.json. On Android/WebGL it is also the forced root and data
                // folder.
                if (Application.platform == RuntimePlatform.Android | Application.platform == RuntimePlatform.WebGLPlayer)
                {
                    return System.IO.Path.Combine(Application.persistentDataPath, "ZALRAZO");
                }
                else
                {
                    return PathEx.allUsersRootPath;
                }
            }
        }

        const string __FILE_NAME = "xrenvironment.json";
        const string __ZALRAZO_ROOT_RELATIVE_KEY = "%ZALRAZO_ROOT%";

        public void Save()
        {
            // Reading each property here runs its repairing getter, so defaults are written for
            // folders that are missing.
            JSONNode node = new JSONClass();
            {
                JSONClass pathNode = node["paths"].AsObject;
                // The root and applicationDataFolder are stored absolute; other paths under the
                // root become %ZALRAZO_ROOT% so the file survives moving the root.
                pathNode["zalrazoRootFolder"] = zalrazoRootFolder;
                pathNode["eSpaceZALRAZOInstallFolder"] = TryChangeAbsoluteToRelative(eSpaceZALRAZOInstallFolder);
                pathNode["applicationsRootInstallFolder"] = TryChangeAbsoluteToRelative(applicationsRootInstallFolder);
                pathNode["usersRootFolder"] = TryChangeAbsoluteToRelative(usersRootFolder);
                pathNode["toolsDataFolder"] = TryChangeAbsoluteToRelative(toolsDataFolder);
                pathNode["videoFolderName"] = videoFolderName;
                pathNode["ffmpegExe"] = ffmpegExe;
                pathNode["pythonExe"] = TryChangeAbsoluteToRelative(pythonExe);
                pathNode["ttsExe"] = ttsExe;
                pathNode["applicationDataFolder"] = applicationDataFolder;
            }
            {
                JSONClass device = node["otherSettings"].AsObject;
                device["headsetType"].AsInt = headsetType;
            }

            // Creating the folder first keeps the write from failing on a first run. Any existing
            // file is overwritten.
            System.IO.Directory.CreateDirectory(allUsersRootPath);
            System.IO.File.WriteAllText(System.IO.Path.Combine(allUsersRootPath, __FILE_NAME), node.ToString(JSONFormat.prettyPrint));
        }
        public void Load()
        {
            // When the file is missing, Save writes the current defaults, so the first run creates
            // the file.
            string savePath = System.IO.Path.Combine(allUsersRootPath, __FILE_NAME);
            try
            {
                if (System.IO.File.Exists(savePath))
                {
                    JSONNode node = JSON.Parse(System.IO.File.ReadAllText(savePath));
                    {
                        JSONNode pathNode = node["paths"].AsObject;
                        // The root must be loaded before the relative paths, since
                        // TryChangeRelativeToAbsolute expands %ZALRAZO_ROOT% with the current
                        // root.
                        zalrazoRootFolder = pathNode["zalrazoRootFolder"];
                        eSpaceZALRAZOInstallFolder = TryChangeRelativeToAbsolute(pathNode["eSpaceZALRAZOInstallFolder"]);
                        applicationsRootInstallFolder = TryChangeRelativeToAbsolute(pathNode["applicationsRootInstallFolder"]);
                        usersRootFolder = TryChangeRelativeToAbsolute(pathNode["usersRootFolder"]);
                        toolsDataFolder = TryChangeRelativeToAbsolute(pathNode["toolsDataFolder"]);
                        videoFolderName = pathNode["videoFolderName"];
                        ffmpegExe = pathNode["ffmpegExe"];
                        pythonExe = TryChangeRelativeToAbsolute(pathNode["pythonExe"]);
                        ttsExe = pathNode["ttsExe"];
                        applicationDataFolder = pathNode["applicationDataFolder"];
                    }
                    {
                        JSONNode device = node["otherSettings"].AsObject;
                        headsetType = device["headsetType"].GetInt(103);
                    }
                }
                else //create one !
                {
                    Save();
                }
            }
            catch(System.Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// With root R, "R\Outils" becomes "%ZALRAZO_ROOT%\Outils". The match is a substring test,
        /// not a prefix test, and every occurrence is replaced. Null and empty input are returned
        /// as given.
        /// </summary>
        string TryChangeAbsoluteToRelative(string absolutePath)
        {
            string res = absolutePath;
            if(!string.IsNullOrEmpty(absolutePath) && absolutePath.Contains(zalrazoRootFolder))
            {
                res = absolutePath.Replace(zalrazoRootFolder, __ZALRAZO_ROOT_RELATIVE_KEY);
            }
            return res;
        }
        /// <summary>
        /// Reverses the token using the root current at call time. Strings without the token,
        /// including null, are returned unchanged for the setter to repair.
        /// </summary>
        string TryChangeRelativeToAbsolute(string relativePath)
        {
            string res = relativePath;
            if (!string.IsNullOrEmpty(relativePath) && relativePath.Contains(__ZALRAZO_ROOT_RELATIVE_KEY))
            {
                res = relativePath.Replace(__ZALRAZO_ROOT_RELATIVE_KEY, zalrazoRootFolder);
            }
            return res;
        }
    }
}
