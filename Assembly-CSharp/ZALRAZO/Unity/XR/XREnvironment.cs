/*
 * Resolves, as static properties, the folder and file locations the XR applications use, plus
 * session naming and a few platform and product facts. Almost all paths derive from
 * loadedSettings, an XREnvironmentSettings that is created and loaded from disk on first access.
 * Most getters branch three ways: the editor, Android/WebGL, and other standalone builds. Several
 * getters create or move folders as a side effect, so reading them touches the disk. Session paths
 * combine an application name read from the manifest, the optional sessionName and a time-stamped
 * session ID that stays fixed until ResetSessionID clears it.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Utils.JSON;
using ZALRAZO.Core.Utils.IO;
using ZALRAZO.Core.Unity.Utils;
using ZALRAZO.Core.Unity.Events;
using System.Text.RegularExpressions;
using ZALRAZO.Core.Unity.Interfaces;
using ZALRAZO.Core.Unity.Extensions;
using PlayMode = ZALRAZO.Core.Unity.PlayMode;

namespace ZALRAZO.Unity.XR
{  
    /// <summary>
    /// All members shown here are static, so the component adds no per-instance state and callers
    /// reach everything through the class name.
    /// </summary>
    [AddComponentMenu("ZALRAZO/XR/Environment (XREnvironment)")]
    public class XREnvironment : ZALRAZO.Unity.Defines
    {
        public const string HOMOGRAPHY_FILE = "homography.json";
        public const string USER_MANIFEST_FILENAME = "userManifest.json";
        public const string CLASS_MANIFEST_FILENAME = "classManifest.json";
        /// <summary>
        /// Class folder used by defaultClassManifest and defaultUserManifest, giving
        /// &lt;usersRootFolder&gt;/gr_default/classManifest.json.
        /// </summary>
        public const string DEFAULT_CLASS = "gr_default";

        //Settings
        static XREnvironmentSettings _loadedSettings = null;

        /// <summary>
        /// The first read constructs the settings and calls Load, which reads xrenvironment.json
        /// from the all-users root or writes a fresh one when it is missing. Later reads return the
        /// same instance, so changes made to it are seen by every path getter.
        /// </summary>
        public static XREnvironmentSettings loadedSettings
        {
            get
            {
                if (_loadedSettings == null)
                {
                    _loadedSettings = new XREnvironmentSettings();
                    _loadedSettings.Load();
                }
                return _loadedSettings;
            }
        }

        /// <summary>
        /// Both comparisons are evaluated with the non-short-circuit |, which gives the same result
        /// as || for these plain bool values.
        /// </summary>
        public static bool isAndroidOrWebGLPlatform => Application.platform == RuntimePlatform.Android | Application.platform == RuntimePlatform.WebGLPlayer;
        public static string manifestPath
        {
            get
            {
                // Editor: the project's Assets/Manifest folder, created if absent. Android/WebGL:
                // StreamingAssets/Manifest, not created. Other builds: appExePath.
                if (PlayMode.isEditor)
                {
                    PathEx.Normalize(Path.Combine(Application.streamingAssetsPath, "Manifest"));
                    string path = Path.Combine(Application.dataPath, "Manifest");
                    Directory.CreateDirectory(path);
                    return path;
                }
                else if (Application.platform == RuntimePlatform.Android | Application.platform == RuntimePlatform.WebGLPlayer)
                {
                    return Path.Combine(Application.streamingAssetsPath, "Manifest");
                }
                else
                {
                    return appExePath;
                }
            }
        }

        /// <summary>
        /// Recomputed on every read and may hit the disk. A legacy "XR" folder under
        /// applicationDataFolder is renamed to "Settings" only while "Settings" doesn't exist yet,
        /// then "Settings" is created. Errors from the move or the creation are logged, and the
        /// path is still returned, so callers may get a folder that isn't there.
        /// </summary>
        public static string settingsPath
        {
            get
            {
                string path = PathEx.CombineAndNormalize(loadedSettings.applicationDataFolder, "Settings");
                string oldPath = PathEx.CombineAndNormalize(loadedSettings.applicationDataFolder, "XR");
                try
                {
                    if (Directory.Exists(oldPath) && !Directory.Exists(path))
                        Directory.Move(oldPath, path);

                    Directory.CreateDirectory(path);
                }
                catch(Exception e)
                {
                    Debug.LogException(e);
                }
                return path;
            }
        }

        public static string userRootPath
        {
            get
            {
                // The settings getter replaces an empty or missing folder with its default before
                // returning, so this is never the raw stored value.
                return loadedSettings.usersRootFolder;
            }
        }
        public static string appRootPath
        {
            get
            {
                return loadedSettings.applicationsRootInstallFolder;
            }
        }
        /// <summary>
        /// Serves as the manifest folder in non-editor desktop builds and, through its file name,
        /// as the default session application name.
        /// </summary>
        public static string appExePath
        {
            get
            {
                return EditorUtils.projectPath;
            }
        }
        public static string pythonExePath
        {
            get
            {
                return loadedSettings.pythonExe;
            }
        }

        /// <summary>
        /// Keeps the last found path: when the video folder is missing the search is skipped, and
        /// the previous result, or null, is returned.
        /// </summary>
        static string _ffmpegExePath = null;
        public static string ffmpegExePath
        {
            get
            {
                // Searched on every read in <toolsDataFolder>/<videoFolderName> for ffmpegExe,
                // with an *.exe filter.
                string _videoPath = PathEx.Normalize(Path.Combine(loadedSettings.toolsDataFolder, loadedSettings.videoFolderName));
                if(Directory.Exists(_videoPath))
                    PathEx.ContainsFile(out _ffmpegExePath, _videoPath, loadedSettings.ffmpegExe, "*.exe");
                return _ffmpegExePath;
            }
        }

        /// <summary>
        /// Same caching rule as _ffmpegExePath. The search folder is eSpaceZALRAZOInstallFolder,
        /// whose getter already falls back to a default under the root.
        /// </summary>
        static string _ttsExePath = null;
        public static string ttsExePath
        {
            get
            {
                if(Directory.Exists(loadedSettings.eSpaceZALRAZOInstallFolder))
                    PathEx.ContainsFile(out _ttsExePath, loadedSettings.eSpaceZALRAZOInstallFolder, loadedSettings.ttsExe, "*.exe");
                return _ttsExePath;
            }
        }

        /// <summary>
        /// Sits under settingsPath, so reading it also runs the folder move and creation done
        /// there.
        /// </summary>
        public static string systemUserFile
        {
            get
            {
                return PathEx.CombineAndNormalize(settingsPath, "user.json");
            }
        }
        public static string homographyFile
        {
            get
            {
                // Lives in the folder returned by settingsPath, so it follows the move from the
                // old "XR" folder.
                return PathEx.CombineAndNormalize(settingsPath, HOMOGRAPHY_FILE);
            }
        }

        /// <summary>
        /// Set only by IsCAVE, and it stays false until that method runs.
        /// </summary>
        public static bool isCave { get; private set; } = false;

        /// <summary>
        /// Call it only once and after asyncInit has been done !!!! otherwise will throw exceptions
        /// </summary>
        /// <returns></returns>
        public static bool IsCAVE()
        {
            // A desktop resolution wider than 6000 pixels counts as a CAVE without consulting
            // NotifyManager.
            if(Screen.currentResolution.width > 6000)
            {
                isCave = true;
            }
            else
            {
                try
                {
                    // Requires an active user. A SecurityException is logged and leaves isCave at
                    // its previous value.
                    isCave = NotifyManager.instance != null && !NotifyManager.instance.activeUser.IsDestroyed() && NotifyManager.instance.activeUser.userType == UserType.CAVE;
                }
                catch(System.Security.SecurityException e)
                {
                    Debug.LogException(e);
                }
            }
            return isCave;
        }

        public static string defaultClassManifest { get { return Path.Combine(userRootPath, Path.Combine(DEFAULT_CLASS, CLASS_MANIFEST_FILENAME)); } }
        /// <summary>
        /// Takes the gr_default folder of defaultClassManifest and adds the OS user name, giving
        /// &lt;usersRootFolder&gt;/gr_default/&lt;UserName&gt;/classManifest.json.
        /// </summary>
        public static string defaultUserManifest { get { return Path.Combine(Path.GetDirectoryName(defaultClassManifest), Path.Combine(System.Environment.UserName, CLASS_MANIFEST_FILENAME)); } }

        /// <summary>
        /// Looks only in the given folder, not in subfolders, and uses the file name as the search
        /// pattern. It returns true with the first hit, or false with null when the folder is
        /// missing or has no match.
        /// </summary>
        public static bool ContainsClassManifest(string path, out string classManifest)
        {
            classManifest = null;
            if (Directory.Exists(path))
            {
                var files = Directory.GetFiles(path, CLASS_MANIFEST_FILENAME);
                if (files != null && files.Length != 0)
                    classManifest = files[0];
            }
            return !string.IsNullOrEmpty(classManifest);
        }
        public static string applicationReference { get; set; }
        public static string manifestFile
        {
            get
            {
                string manifestPath;
                // Both branches join manifestPath with GetManifestFileName(); only the join helper
                // differs by platform.
                if (Application.platform == RuntimePlatform.Android | Application.platform == RuntimePlatform.WebGLPlayer)
                {
                    manifestPath = Path.Combine(XREnvironment.manifestPath, GetManifestFileName());
                }
                else
                {
                    manifestPath = PathEx.CombinePaths(XREnvironment.manifestPath, GetManifestFileName());
                }
                return manifestPath;
            }
        }
        /// <summary>
        /// Captured on the first read of sessionTime and cleared by ResetSessionID, so a session ID
        /// and its timestamp always come from the same moment.
        /// </summary>
        static DateTime? _sessionTime;
        public static DateTime sessionTime { get { _sessionTime = _sessionTime ?? DateTime.Now; return _sessionTime.Value; } }

        static string _sessionName = string.Empty;
        /// <summary>
        /// Recomputed by the sessionName setter. It is true only while the name is empty, which
        /// lets ResetSessionID start a new ID on restart.
        /// </summary>
        public static bool canChangeSessionIDOnRestart = true;
        public static string sessionName
        {
            get
            {
                return _sessionName;
            }
            set
            {
                if(value != _sessionName)
                {
                    _sessionName = value;
                }
                // Runs even when the value is unchanged, so assigning the same name again still
                // refreshes the flag.
                canChangeSessionIDOnRestart = string.IsNullOrEmpty(_sessionName);
            }
        }

        static string _sessionID = null;
        static string _sessionApplicationName = null;

        public static string sessionPath
        {
            get
            {
                string res;

                // Built once and cached. The application name defaults to the file name of
                // appExePath and is replaced by the manifest's applicationName when the manifest
                // file exists and names one.
                if (_sessionID == null)
                {
                    _sessionApplicationName = Path.GetFileName(XREnvironment.appExePath);

                    string manifestFile = XREnvironment.manifestFile;
                    if (System.IO.File.Exists(manifestFile))
                    {
                        Manifest.Data manifest = new Manifest.Data();
                        manifest.Load(manifestFile);
                        if (!string.IsNullOrEmpty(manifest.applicationName))
                        {
                            _sessionApplicationName = manifest.applicationName;
                        }

                    }

                    // Month and weekday use Culture.fr names. The format is "<yyyy> <MMM><dd><ddd>
                    // <HH>h<mm> <ss>s", so hour 09, minute 05 and second 07 end the ID with "09h05
                    // 07s". GetSessionIDDateTime parses this form back.
                    string yearString = sessionTime.ToString("yyyy");
                    string dayInWeekString = sessionTime.ToString("ddd", Culture.fr);
                    string dayInMonthString = sessionTime.ToString("dd");
                    string monthString = sessionTime.ToString("MMM", Culture.fr);
                    string hourString = sessionTime.ToString("HH");
                    string minuteString = sessionTime.ToString("mm");
                    string secondString = sessionTime.ToString("ss");

                    _sessionID = string.Format("{0} {1}{2}{3} {4}h{5} {6}s", yearString, monthString, dayInMonthString, dayInWeekString, hourString, minuteString, secondString);
                    XRLogger.Log("Session ID set to {0}", _sessionID);
                }

                // Gives <application name>/<sessionName>/<session ID>. Only the ID and application
                // name are cached, so a later sessionName change shows up on the next read.
                res = LongPathEx.Combine(sessionName, _sessionID);
                res = LongPathEx.Combine(_sessionApplicationName, res);
                return res;
            }
        }

        /// <summary>
        /// Clears the cached ID and time so the next sessionPath read builds new ones. The
        /// condition parses as _sessionID != null &amp;&amp; (canChangeSessionIDOnRestart | force):
        /// force overrides a named session, but nothing happens before an ID exists. Returns
        /// whether a reset happened.
        /// </summary>
        public static bool ResetSessionID(bool force = false)
        {
            bool res = false;
            if(_sessionID != null && canChangeSessionIDOnRestart | force)
            {
                XRLogger.Log("Reseting session ID");
                res = true;
                _sessionID = null;
                _sessionTime = null;
            }
            return res;
        }

        /// <summary>
        /// Parses a sessionID string to find date encoded in and return it in DateTime object
        /// </summary>
        /// <param name="sessionID"></param>
        /// <returns>true if a date could be read from sessionID</returns>
        public static bool GetSessionIDDateTime(string sessionID, out DateTime dateTime)
        {
            bool res = false;
            // The month group takes an optional trailing dot (mars, mai, juin and août have none)
            // and the weekday group one extra character for its dot; only the weekday is dropped
            // before parsing.
            Match patternMatch = new Regex(@"^(?<year>[0-9]{4}) (?<month>\p{L}*\.?)(?<dayNb>[0-9]*)(?<day>[a-z]*.) (?<hour>[0-9]*)h(?<min>[0-9]*) (?<sec>[0-9]*)s$").Match(sessionID);
            if (patternMatch.Success)
            {
                // The kept fields are rebuilt as space-separated text and parsed exactly with
                // Culture.fr month names. If the regex or the parse fails, dateTime is
                // DateTime.Now and the result is false, so the out value alone can't show success.
                if(!DateTime.TryParseExact($"{patternMatch.Groups["year"].Value} {patternMatch.Groups["month"].Value} {patternMatch.Groups["dayNb"].Value} {patternMatch.Groups["hour"].Value} {patternMatch.Groups["min"].Value} {patternMatch.Groups["sec"].Value}", "yyyy MMM dd HH mm ss", Culture.fr, System.Globalization.DateTimeStyles.None, out dateTime))
                {
                    dateTime = DateTime.Now;
                }
                else
                {
                    res = true;
                }
            }
            else
            {
                dateTime = DateTime.Now;
            }
                
            return res;
        }

        public static string sessionLogPath
        {
            get
            {
                return Path.Combine(sessionPath, "Logs");
            }
        }

        public static string activitiesPath
        {
            get
            {
                string res;
                // In the editor with simulateStandalone on, this branch is skipped and the last
                // one is used, so the editor reads the desktop build's productDataPath folder.
                if (Application.isEditor && !simulateStandalone)
                {
                    res = PathEx.Normalize(Path.Combine(appExePath, Path.Combine("ZALRAZO", "Activities")));
                }
                else if (Application.platform == RuntimePlatform.Android | Application.platform == RuntimePlatform.WebGLPlayer)
                {
                    //In android we would either have access to activities through a directory or a file with activity name
                    res = PathEx.Normalize(Path.Combine(loadedSettings.applicationDataFolder, "Activities"));
                }
                else
                {
                    res = PathEx.Normalize(Path.Combine(productDataPath, "Activities"));
                }

                // Created when missing, whichever branch produced the path.
                if (!Directory.Exists(res))
                {
                    Directory.CreateDirectory(res);
                }
                return res;
            }
        }

        /// <summary>
        /// Stays null until the first editor read, then holds the PlayerPrefs value so the key is
        /// read only once.
        /// </summary>
        static bool? _simulateStandalone = null;
        const string __SIMULATE_STANDALONE_REG_KEY = "ZALRAZO.Unity.XR.XREnvironment.simulateStandalone";

        /// <summary>
        /// simulate standalone build for edition mode (data paths will lead to simulation mode)
        /// </summary>
        public static bool simulateStandalone
        {
            get
            {
                // Outside the editor this is always false, whatever was assigned.
                bool res = false;
                if (Application.isEditor)
                {
                    if (_simulateStandalone != null)
                    {
                        res = _simulateStandalone.Value;
                    }
                    else
                    {
                        _simulateStandalone = PlayerPrefs.GetInt(__SIMULATE_STANDALONE_REG_KEY, 0) == 1;
                        res = _simulateStandalone.Value;
                    }
                }
                return res;
            }
            set
            {
                _simulateStandalone = value;
                // The cache is set on every platform, but the value is persisted only in the
                // editor, as 1 or 0 under __SIMULATE_STANDALONE_REG_KEY.
                if (Application.isEditor)
                {
                    PlayerPrefs.SetInt(__SIMULATE_STANDALONE_REG_KEY, value ? 1 : 0);
                }
            }
        }

        /// <summary>
        /// Returns "&lt;applicationReference&gt;.json" when a reference is set, else
        /// "manifest.json". Both manifestFile and sessionPath get the name from here.
        /// </summary>
        public static string GetManifestFileName()
        {
            string manifestName = "manifest.json";
            if (!string.IsNullOrEmpty(applicationReference))
            {
                manifestName = applicationReference + ".json";
            }
            return manifestName;
        }

        public static string commonProductName
        {
            get
            {
                return XRPlayer.GetCommonProductName();
            }
        }
        public static string productName
        {
            get
            {
                return Application.productName;
            }
        }
        public static string shortProductName
        {
            get
            {
                // Takes the lazy segment after "ZALRAZO.Unity." up to the next dot; names not in
                // that form are returned whole.
                Match patternMatch = new Regex(@"ZALRAZO\.Unity\.(?<val>.*?)\.[a-zA-Z]*").Match(productName);
                if(!patternMatch.Success)
                    return productName;
                // For a product name "ZALRAZO.Unity.Demo.Viewer", the lazy group stops at the next
                // dot and captures "Demo".
                return patternMatch.Groups["val"].Value;
            }
        }
        public static string productDataPath
        {
            get
            {
                string res;
                // Android/WebGL use the data folder itself. Other builds add a subfolder named
                // after commonProductName and create it.
                if (Application.platform == RuntimePlatform.Android | Application.platform == RuntimePlatform.WebGLPlayer)
                {
                    //In android we would either have access to activities through a directory or a file with activity name
                    res = loadedSettings.applicationDataFolder;
                }
                else
                {
                    res = PathEx.CombinePaths(loadedSettings.applicationDataFolder, commonProductName);
                    Directory.CreateDirectory(res);
                }
                return res;
            }
        }
        public static string tempCacheFolder 
        {
            get
            {                
                // With the desktop default data folder, which already ends in ZALRAZO, this gives
                // <ApplicationData>/ZALRAZO/ZALRAZO/Cache.
                string cacheFolder = Path.Combine(loadedSettings.applicationDataFolder, "ZALRAZO", "Cache");
                if(!Directory.Exists(cacheFolder))
                    Directory.CreateDirectory(cacheFolder);

                return cacheFolder;
            }
        }
        /// <summary>
        /// Returns an empty string on Android/WebGL, so callers must handle that case; elsewhere it
        /// returns the system temp folder.
        /// </summary>
        public static string GetTempFolder()
        {
            if (Application.platform == RuntimePlatform.Android | Application.platform == RuntimePlatform.WebGLPlayer)
                return string.Empty;

            return Path.GetTempPath();
        }

        public static string version
        {
            get
            {
                // Read from the metadata of the assembly that contains this class.
                return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }

        /// <summary>
        /// A fixed relative path with Windows separators; nothing here resolves it against a base
        /// folder.
        /// </summary>
        public static string autoBuildAppPath { get { return @"Plugins\ZALRAZO\XR\Plugins\x86_64\AutoBuild.exe"; } }
    }
}
