/*
 * Resolves the folders, files and tool locations that the XR runtime reads and writes, and builds
 * the folder name for each run's session. Most getters compute a path on each read and often
 * create the folder as they go. A few cache their result in private static fields: the root folder
 * read from root.json, the registry-based tool paths, the session ID and its timestamp, and the
 * simulateStandalone preference. The session ID is built on the first read of sessionPath from
 * sessionTime and the manifest's application name, and stays until ResetSessionID or
 * OnApplicationQuit clears it. Logging goes through a lazily fetched logger and is compiled in
 * only where DEBUG_XR is defined.
 */
#define DEBUG_XR

using ZALRAZO.Unity;
using ZALRAZO.Utils;
using ZALRAZO.Utils.IO;
using ZALRAZO.Utils.JSON;
using Microsoft.Win32;
using System;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    [AddComponentMenu("ZALRAZO/XR/Environment (XREnvironment)")]
    public class XREnvironment : Defines
    {
        /// <summary>
        /// Clears the root, python and session caches so the next reads recompute them, which
        /// matters whenever static fields outlive a play session. Assigning sessionName through its
        /// setter also sets canChangeSessionIDOnRestart back to true, since the name becomes empty.
        /// </summary>
        private void OnApplicationQuit()
        {
            _rootPath = null;
            _pythonExePath = null;
            _sessionTime = null;
            _sessionID = null;
            _sessionApplicationName = null;
            sessionName = string.Empty;
        }

        /// <summary>
        /// Written by IsCAVE, so it reads false until that method has run at least once.
        /// </summary>
        public static bool isCave { get; private set; } = false;
        public const string USER_MANIFEST_FILENAME = "userManifest.json";
        public const string CLASS_MANIFEST_FILENAME = "classManifest.json";
        public const string DEFAULT_CLASS = "gr_default";
        /// <summary>
        /// Turned off whenever sessionName is given a non-empty value, which makes ResetSessionID
        /// keep the current ID unless it is forced.
        /// </summary>
        public static bool canChangeSessionIDOnRestart = true;

        /// <summary>
        /// Build folder under appExePath; the directory is created on every read, so callers can
        /// write into it directly.
        /// </summary>
        public static string buildPath
        {
            get
            {
                string path = appExePath;

                path = PathEx.Normalize(Path.Combine(path, "Build"));

                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>
        /// Same rule as buildPath, for the Dist folder that GetDistFile builds on.
        /// </summary>
        public static string distPath
        {
            get
            {
                string path = appExePath;

                path = PathEx.Normalize(Path.Combine(path, "Dist"));

                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>
        /// Relative to the process working directory and created there on every read; unlike
        /// manifestPath it does not depend on Application.dataPath.
        /// </summary>
        public static string manifestRelativePath
        {
            get
            {
                string path = "Assets/Manifest";
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>
        /// In the editor the manifest lives in the Manifest folder under Application.dataPath,
        /// created if absent; in a player it is read from appExePath, which is not created here.
        /// </summary>
        public static string manifestPath
        {
            get
            {
                if (PlayMode.isEditor)
                {
                    string path = Path.Combine(Application.dataPath, "Manifest" );
                    Directory.CreateDirectory(path);
                    return path;
                }
                else
                {
                    return appExePath;
                }
            }
        }

        public static string androidManifestAPKPath
        {
            get
            {
                return manifestPath;
            }
        }

        public static string applicationData
        {
            get
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            }
        }

        /// <summary>
        /// Per-user folder under the ApplicationData special folder. root.json, user.json and
        /// homography.json all sit here, and reading any of those file paths creates the folder.
        /// </summary>
        public static string systemPath
        {
            get
            {
                string path = applicationData;
                path = PathEx.CombinePaths(path, "ZALRAZO/XR");

                Directory.CreateDirectory(path);
                return path;
            }
        }

        [NonSerialized]
        private static string _rootPath = null;

        /// <summary>
        /// Defaults to CommonDocuments/ZALRAZO. root.json may redirect this, but only to a folder
        /// that exists. When the file is missing, it is written with the default so the path can be
        /// edited later. The result is cached until the application quits.
        /// </summary>
        public static string rootPath
        {
            get
            {
                // A null or empty cache triggers resolution, so the first read after
                // OnApplicationQuit resolves the root again.
                if (string.IsNullOrEmpty(_rootPath))
                {
                    _rootPath = PathEx.Normalize(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "ZALRAZO"));
                    // Reading rootFile creates the systemPath folder as a side effect, so the
                    // write in the else branch has a folder to land in.
                    if (File.Exists(rootFile))
                    {
                        try
                        {
                            JSONNode json = JSONNode.Parse(File.ReadAllText(rootFile));
                            if (json != null)
                            {
                                try
                                {
                                    // A redirect is taken as written, without PathEx.Normalize,
                                    // while the default is normalized. Access errors during this
                                    // check are dropped silently and keep the default, whereas
                                    // read or parse failures are logged by the outer catch.
                                    if (Directory.Exists(json["root"]))
                                    {
                                        _rootPath = json["root"];
                                    }
                                }
                                catch (UnauthorizedAccessException) { }
                            }
                        }
                        catch (Exception e)
                        {
                            Debug.LogException(e);
                        }
                    }
                    else
                    {
                        try
                        {
                            // Besides the root key, the new file carries a version of 1, the
                            // current local date and time, and author fields. A write failure is
                            // logged and the default root is still returned.
                            JSONNode json = new JSONClass();
                            json["version"].AsInt = 1;
                            json["date"] = System.DateTime.Now.ToString("yyyy/MM/dd");
                            json["time"] = System.DateTime.Now.ToString("HH:mm");
                            json["author"]["name"] = "Jordan Smith";
                            json["author"]["company"] = "ZALRAZO";
                            json["root"] = _rootPath;
                            File.WriteAllText(rootFile, json.ToString(JSONFormat.PrettyPrint));
                        }
                        catch (Exception e)
                        {
                            Debug.LogException(e);
                        }

                    }
                }

                return _rootPath;
            }
        }

        public static string userRootPath
        {
            get
            {
                // Built on rootPath, so the first read of any of these three folders triggers root
                // resolution; none of them creates its folder.
                return PathEx.Normalize(Path.Combine(rootPath, "Utilisateurs"));
            }
        }

        public static string appRootPath
        {
            get
            {
                return PathEx.Normalize(Path.Combine(rootPath, "Applications"));
            }
        }

        public static string toolRootPath
        {
            get
            {
                return PathEx.Normalize(Path.Combine(rootPath, "Outils"));
            }
        }

        public static string appExePath
        {
            get
            {
                return EditorUtils.projectPath;
            }
        }

        [NonSerialized]
        private static string _pythonExePath = null;

        public static string pythonExePath
        {
            get
            {
                // The registry is read only while the cache is null. A missing key is therefore
                // looked up again on each read, while a found value stays cached even if the file
                // later disappears.
                if (_pythonExePath == null)
                {
                    RegistryKey u = Registry.CurrentUser.OpenSubKey(@"Software\ZALRAZO\Tools");
                    if (u != null)
                    {
                        if (u.GetValue("python") != null)
                        {
                            _pythonExePath = u.GetValue("python") as string;
                        }

                        u.Close();
                    }
                }

                // The error is logged on every read that finds no usable file, and the getter
                // still returns the value, which can be null or a path that does not exist.
                if (_pythonExePath == null || !System.IO.File.Exists(_pythonExePath))
                {
                    Debug.LogErrorFormat("Python path not found at {0}, did you run TOOLS_Python_Setup_*.exe ?", _pythonExePath);
                }

                return _pythonExePath;
            }
        }

        private static string _ffmpegExePath = null;

        public static string ffmpegExePath
        {
            get
            {
                // Same lookup and caching rules as pythonExePath, using the ffmpeg value of the
                // Tools key.
                if (_ffmpegExePath == null)
                {
                    RegistryKey u = Registry.CurrentUser.OpenSubKey(@"Software\ZALRAZO\Tools");
                    if (u != null)
                    {
                        if (u.GetValue("ffmpeg") != null)
                        {
                            _ffmpegExePath = u.GetValue("ffmpeg") as string;
                        }

                        u.Close();
                    }
                }

                if (_ffmpegExePath == null || !System.IO.File.Exists(_ffmpegExePath))
                {
                    Debug.LogErrorFormat("FFmpeg path not found at {0}, did you run TOOLS_Video Resources_Setup_*.exe ?", _ffmpegExePath);
                }

                return _ffmpegExePath;
            }
        }

        private static string _ttsExePath = null;

        /// <summary>
        /// Looks through the Applications key for the first value whose name contains "e-space
        /// ZALRAZO". That value is taken as an install folder, and ZALRAZO\TTS.exe is appended to
        /// it.
        /// </summary>
        public static string ttsExePath
        {
            get
            {
                if (_ttsExePath == null)
                {
                    RegistryKey u = Registry.CurrentUser.OpenSubKey(@"Software\ZALRAZO\Applications");
                    if (u != null)
                    {
                        // Value names are scanned in registry order and the first matching name
                        // wins, even if its value is null, because the loop breaks there.
                        foreach (string name in u.GetValueNames())
                        {
                            if (name.Contains("e-space ZALRAZO"))
                            {
                                if (u.GetValue(name) != null)
                                {
                                    _ttsExePath = u.GetValue(name) as string;
                                    _ttsExePath = PathEx.CombinePaths(_ttsExePath, @"ZALRAZO\TTS.exe");
                                    Debug.Log(_ttsExePath);
                                }

                                u.Close();

                                break;
                            }
                        }
                    }
                }

                if (_ttsExePath == null || !System.IO.File.Exists(_ttsExePath))
                {
                    Debug.LogErrorFormat("TTS path not found at {0}, did you run e-space ZALRAZO ?", _ttsExePath);
                }

                return _ttsExePath;
            }
        }

        public static string systemUserFile
        {
            get
            {
                return systemPath + @"/user.json";
            }
        }

        public static string homographyFile
        {
            get
            {
                return systemPath + @"/homography.json";
            }
        }

        public static string rootFile
        {
            get
            {
                return systemPath + @"/root.json";
            }
        }

        /// <summary>
        /// Tries three signals in order, stops at the first hit, and stores the outcome in isCave
        /// each time it is called.
        /// </summary>
        public static bool IsCAVE()
        {
            Debug.Log("Checking CAVE state...");

            // A current resolution wider than 6000 pixels is treated as a CAVE with no further
            // checks. For example, a 7680-wide span returns true at once, while a 1920-wide screen
            // falls through to the registry test.
            if(Screen.currentResolution.width > 6000)
            {
                isCave = true;
                return isCave;
            }

            // Otherwise, the mere presence of a fixed registry key under the current user decides,
            // whatever values it holds.
            isCave = Registry.CurrentUser.OpenSubKey(@"Software\Motive") != null;

            if (!isCave)
            {
                if (NotifyManager.instance != null)
                {
                    // As a last check, an active user on the NotifyManager instance that is a
                    // CaveUser counts, unless activeUser.IsDestroyed() reports it gone.
                    if (!NotifyManager.instance.activeUser.IsDestroyed() && NotifyManager.instance.activeUser is CaveUser)
                    {
                        isCave = true;
                    }
                }
            }

            return isCave;
        }

        [NonSerialized]
        private static System.DateTime? _sessionTime = null;

        [NonSerialized]
        private static string _sessionName = string.Empty;

        /// <summary>
        /// Selects the manifest and dist file names. While it is null or empty, GetManifestFileName
        /// falls back to manifest.json and GetDistFile returns null.
        /// </summary>
        public static string applicationReference
        {
            get
            {
                return _applicationReference;
            }
            set
            {
                _applicationReference = value;
            }
        }

        private static string _applicationReference;

        [NonSerialized]
        private static string _sessionID = null;

        [NonSerialized]
        private static string _sessionApplicationName = null;

        /// <summary>
        /// Recomputed on each read, so changing applicationReference switches the manifest used by
        /// later reads; sessionPath reads it only when it builds a new session ID.
        /// </summary>
        public static string manifestFile
        {
            get
            {
                return PathEx.CombinePaths(manifestPath, GetManifestFileName());
            }
        }

        public static string APKManifestFile
        {
            get
            {
                return manifestFile;
            }
        }

        /// <summary>
        /// Example: with applicationReference set to Demo, the result is the app.iss file inside
        /// the Demo folder under distPath, and reading distPath also creates the Dist folder.
        /// </summary>
        public static string GetDistFile()
        {
            string finalDistFile = null;
            if (!string.IsNullOrEmpty(applicationReference))
            {
                finalDistFile = PathEx.CombinePaths(distPath, applicationReference, "app.iss");
            }

            return finalDistFile;
        }

        /// <summary>
        /// Captured on the first read and then fixed, so every path derived from the session ID
        /// shares one timestamp until ResetSessionID or OnApplicationQuit clears it.
        /// </summary>
        public static System.DateTime sessionTime
        {
            get
            {
                if (_sessionTime == null)
                {
                    _sessionTime = System.DateTime.Now;
                }

                return (System.DateTime)_sessionTime;
            }
        }

        public static string sessionName
        {
            get
            {
                return _sessionName;
            }
            set
            {
                if (value != _sessionName)
                {
                    _sessionName = value;
                }

                // The flag is recomputed on every assignment, even when the name is unchanged. Any
                // non-empty name locks the session ID against an unforced ResetSessionID, and an
                // empty one unlocks it.
                canChangeSessionIDOnRestart = string.IsNullOrEmpty(_sessionName);
            }
        }

        public static string sessionPath
        {
            get
            {
                // This block runs once per session ID. Later reads reuse the cached ID and
                // application name and redo only the final combine, so a changed sessionName takes
                // effect at once.
                if (_sessionID == null)
                {
                    // The application name defaults to the last segment of appExePath. The
                    // manifest's applicationName replaces it only when the manifest file exists
                    // and that field is non-empty.
                    _sessionApplicationName = Path.GetFileName(appExePath);
                    string manifestStudio = manifestFile;
                    if (File.Exists(manifestStudio))
                    {
                        Manifest.Data manifest = new Manifest.Data();
                        manifest.Load(manifestStudio);

                        if (!string.IsNullOrEmpty(manifest.applicationName))
                        {
                            _sessionApplicationName = manifest.applicationName;
                        }
                    }

                    // Month and day names use Culture.fr, so the text depends on that culture's
                    // abbreviations; GetSessionIDDateTime parses this layout back with the same
                    // culture.
                    string year = sessionTime.ToString("yyyy");
                    string dayName = sessionTime.ToString("ddd", Culture.fr);
                    string dayNumber = sessionTime.ToString("dd");
                    string monthName = sessionTime.ToString("MMM", Culture.fr);
                    string hour = sessionTime.ToString("HH");
                    string minute = sessionTime.ToString("mm");
                    string second = sessionTime.ToString("ss");

                    // The layout is: year, space, month name, two-digit day, day name, space,
                    // hours, h, minutes, space, seconds, s. For a time of 14:07:09 the tail reads
                    // 14h07 09s. IDs made within the same second are identical.
                    _sessionID = string.Format("{0} {1}{2}{3} {4}h{5} {6}s", year, monthName, dayNumber, dayName, hour, minute, second);

                    Log("Session ID set to {0}", _sessionID);
                }

                // Nests the session ID under sessionName, and both under the application name.
                string final = LongPathEx.Combine(sessionName, _sessionID);
                final = LongPathEx.Combine(_sessionApplicationName, final);

                return final;
            }
        }

        /// <summary>
        /// Clears the ID only when one exists and the session is unlocked or force is set. Example:
        /// after sessionName is set to a non-empty name, ResetSessionID() leaves the ID alone.
        /// ResetSessionID(true) clears both the ID and the timestamp, so the next sessionPath read
        /// builds a fresh ID.
        /// </summary>
        public static bool ResetSessionID(bool force = false)
        {
            bool update = false;

            if (_sessionID != null && (canChangeSessionIDOnRestart || force))
            {
                Log("Reseting session ID");

                update = true;
                _sessionID = null;
                _sessionTime = null;
            }

            return update;
        }

        /// <summary>
        /// Reads back an ID in the layout that sessionPath builds. Whenever the text does not match
        /// the pattern or the extracted parts do not parse, dateTime is set to the current time.
        /// </summary>
        public static bool GetSessionIDDateTime(string sessionID, out System.DateTime dateTime)
        {
            bool error = false;
            // The month group ends with an optional "." and the day group with "." because most
            // French abbreviated names carry a trailing dot. The day name is matched only so the hour group lines
            // up; it is not part of the parsed date.
            Regex reg = new Regex(@"^(?<year>[0-9]{4}) (?<month>\p{L}*\.?)(?<dayNb>[0-9]*)(?<day>[a-z]*.) (?<hour>[0-9]*)h(?<min>[0-9]*) (?<sec>[0-9]*)s$");

            Match m = reg.Match(sessionID);

            if (m.Success)
            {
                // The day name is dropped, and the remaining groups are rejoined with single
                // spaces to fit the exact format parsed below.
                string datetimeString = string.Format("{0} {1} {2} {3} {4} {5}",
                             m.Groups["year"].Value,
                             m.Groups["month"].Value,
                             m.Groups["dayNb"].Value,
                             m.Groups["hour"].Value,
                             m.Groups["min"].Value,
                             m.Groups["sec"].Value
                );

                if (!System.DateTime.TryParseExact(datetimeString, "yyyy MMM dd HH mm ss", Culture.fr, System.Globalization.DateTimeStyles.None, out dateTime))
                {
                    dateTime = System.DateTime.Now;
                }
                else
                {
                    error = true;
                }
            }
            else
            {
                dateTime = System.DateTime.Now;
            }

            return error;
        }

        /// <summary>
        /// Reading it builds the session ID if none exists yet, which also fixes sessionTime.
        /// </summary>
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
                // productDataPath is read first in every case, so its folder is created even when
                // the editor branch below replaces the path.
                string path = PathEx.Normalize(Path.Combine(productDataPath, @"ZALRAZO/Activities"));

                // In the editor, unless standalone simulation is on, activities live under
                // appExePath instead of the per-user product folder.
                if (UnityEngine.Application.isEditor && !simulateStandalone)
                {
                    path = PathEx.Normalize(Path.Combine(appExePath, @"ZALRAZO/Activities"));
                }

                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }

                return path;
            }
        }

        const string SIMULATE_STANDALONE_REG_KEY = "ZALRAZO.Unity.XR.XREnvironment.simulateStandalone";

        private static bool? _simulateStandalone = null;

        public static bool simulateStandalone
        {
            get
            {
                // Outside the editor this is always false, whatever was stored; in the editor the
                // PlayerPrefs value is read once and then served from the cache.
                bool value = false;

                if (Application.isEditor)
                {
                    if (_simulateStandalone != null)
                    {
                        value = (bool)_simulateStandalone;
                    }
                    else
                    {
                        _simulateStandalone = UnityEngine.PlayerPrefs.GetInt(SIMULATE_STANDALONE_REG_KEY, 0) == 1;
                        value = (bool)_simulateStandalone;
                    }
                }

                return value;
            }
            set
            {
                // Writes both the cache and PlayerPrefs, so later sessions read the same choice
                // through PlayerPrefs.
                _simulateStandalone = value;
                UnityEngine.PlayerPrefs.SetInt(SIMULATE_STANDALONE_REG_KEY, value ? 1 : 0);
            }
        }

        /// <summary>
        /// Example: an applicationReference of Demo gives Demo.json, and a null or empty one gives
        /// manifest.json.
        /// </summary>
        public static string GetManifestFileName()
        {
            string manifestFilename = "manifest.json";

            if (!string.IsNullOrEmpty(_applicationReference))
            {
                manifestFilename = _applicationReference + ".json";
            }

            return manifestFilename;
        }

        public static string commonProductName
        {
            get { return XRPlayer.GetCommonProductName(); }
        }

        public static string productName
        {
            get { return Application.productName; }
        }

        /// <summary>
        /// For example, "ZALRAZO.Unity.Trainer.App" gives "Trainer". Names that do not match are
        /// returned unchanged.
        /// </summary>
        public static string shortProductName
        {
            get
            {
                // The pattern is unanchored, and the lazy group stops at the first dot after the
                // fixed prefix, so only the first segment after the prefix is returned. A name
                // with a single segment after the prefix does not match and comes back whole.
                Regex reg = new Regex(@"ZALRAZO\.Unity\.(?<val>.*?)\.[a-zA-Z]*");

                Match m = reg.Match(productName);

                if (m.Success)
                {
                    return m.Groups["val"].Value;
                }
                else
                {
                    return productName;
                }
            }
        }

        public static string productDataPath
        {
            get
            {
                // Per-user product folder: ApplicationData, then Application.companyName, then the
                // common product name; both levels are created on every read.
                string path = PathEx.CombinePaths(companyDataPath, commonProductName);
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static string companyDataPath
        {
            get
            {
                string path = applicationData;
                path = PathEx.CombinePaths(path, Application.companyName);

                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static string version
        {
            get
            {
                // Version of the assembly that contains this class, not Application.version.
                return Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }

        public static string autoBuildAppPath
        {
            get
            {
                // This is a relative path, so it resolves against the working directory unless a
                // caller combines it with a base folder.
                return @"Plugins\ZALRAZO\XR\Plugins\x86_64\AutoBuild.exe";
            }
        }

        private static ZALRAZO.Utils.Log.ILogger _logger;
        public static ZALRAZO.Utils.Log.ILogger logger
        {
            get
            {
                // Created once from the ILogging implementation that Implementator returns. While
                // none is registered, it stays null and the lookup repeats on each read.
                if (_logger == null)
                {
                    var loggingImp = Implementator.Get<ZALRAZO.Utils.Log.ILogging>();
                    if (loggingImp != null)
                    {
                        _logger = loggingImp.Get("UnityLogger", "XR");
                    }
                }
                return _logger;
            }
        }


        /// <summary>
        /// Because of the Conditional attribute, calls compile only where DEBUG_XR is defined at
        /// the call site. This file's own calls are kept by the define at its top, while calls from
        /// other files may be removed along with their argument evaluation.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG_XR")]
        new public static void Log(string format, params object[] paramList)
        {
            logger.Info(format, paramList);
        }

        [System.Diagnostics.Conditional("DEBUG_XR")]
        new public static void LogWarning(string format, params object[] paramList)
        {
            logger.Warn(format, paramList);
        }

        [System.Diagnostics.Conditional("DEBUG_XR")]
        new public static void LogError(string format, params object[] paramList)
        {
            logger.Error(format, paramList);
        }
    }
}
