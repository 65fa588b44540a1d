/*
 * Reads and writes a user's profile and application history as a JSON manifest file. The nested
 * Data holds the fields. Save builds a fresh JSON tree, fills the author and user sections, lets
 * each UserApplication append itself under applications, and writes it pretty-printed. Load parses
 * a file back into the same fields and rejects unsupported versions. GetOrCreateApplication ties
 * the loaded history to the application described by the environment's manifest file, and
 * GetUserManifestFromFolder scans a folder for a file that is, or loads as, a user manifest;
 * errors in these methods are logged or swallowed rather than thrown.
 */
using ZALRAZO.Utils.IO;
using ZALRAZO.Utils.JSON;
using ZALRAZO.XR.LMS.Recorder;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    public class UserManifest : MonoBehaviour
    {
        [Serializable]
        public class Data
        {
            /// <summary>
            /// Written to every saved file; Load accepts versions from 1 up to this value and reads
            /// applications only above 1.
            /// </summary>
            private const int JSON_VERSION = 2;

            /// <summary>
            /// Path that Save falls back to; Load sets it, possibly to a renamed path.
            /// </summary>
            [HideInInspector]
            public string manifestFile;
            public string authorName = "John Doe";
            public string authorCompany = "ZALRAZO";

            public Gender gender = Gender.NONE;
            public string date;
            public string time;

            public bool isDefault = false;

            public string firstname;
            public string lastname;
            public DateTime birthdate;
            public string schoolYear;

            public List<UserApplication> applications;

            /// <summary>
            /// With no argument, writes to manifestFile. A null or empty path after normalizing
            /// writes nothing, and any exception is only logged, so the caller cannot tell from
            /// this method whether the file was written.
            /// </summary>
            public void Save(string file = null)
            {
                try
                {
                    if (file == null)
                        file = manifestFile;

                    file = PathEx.Normalize(file);

                    if (!string.IsNullOrEmpty(file))
                    {
                        string dir = PathEx.Normalize(Path.GetDirectoryName(file));
                        // Creates the parent directory first so WriteAllText has a folder to write
                        // into.
                        if (!Directory.Exists(dir))
                            Directory.CreateDirectory(dir);

                        JSONNode usermasterNode = new JSONClass();
                        var now = DateTime.Now;

                        usermasterNode["version"].AsInt = JSON_VERSION;
                        usermasterNode["isDefault"].AsBool = isDefault;

                        // Date and time come from the current clock on this fresh node; the date
                        // and time fields of Data are not written here.
                        if (usermasterNode["date"] == string.Empty)
                            usermasterNode["date"] = now.ToString("yyyy/MM/dd");

                        if (usermasterNode["time"] == string.Empty)
                            usermasterNode["time"] = now.ToString("HH:mm");

                        usermasterNode["author"]["name"] = authorName;
                        usermasterNode["author"]["company"] = authorCompany;

                        usermasterNode["user"]["firstname"] = firstname;
                        usermasterNode["user"]["lastname"] = lastname;
                        // Gender is written lower-case; Load parses it case-insensitively.
                        usermasterNode["user"]["gender"] = gender.ToString().ToLower();
                        usermasterNode["user"]["gradelevel"] = "";
                        // The birthdate uses the same yyyy/MM/dd format and culture that Load
                        // parses with, so the two round-trip.
                        usermasterNode["user"]["birthdate"] = birthdate.ToString("yyyy/MM/dd", ZALRAZO.Culture.fr);
                        // The school year is rebuilt from the current year and the next, separated
                        // by a slash; the schoolYear field is not written.
                        usermasterNode["user"]["schoolyear"] = string.Format("{0}/{1}", now.ToString("yyyy"), now.AddYears(1).ToString("yyyy"));

                        usermasterNode["user"]["last"]["date"] = now.ToString("yyyy/MM/dd");
                        usermasterNode["user"]["last"]["time"] = now.ToString("HH:mm");

                        JSONNode applicationsArrayNode = usermasterNode["applications"].AsArray;

                        if (applications != null)
                        {
                            for (int applicationIndex = 0; applicationIndex < applications.Count; applicationIndex++)
                            {
                                // isDefault is passed down so activities can limit how many
                                // completions they store.
                                applications[applicationIndex].SaveToJSON(applicationsArrayNode, isDefault);
                            }
                        }

                        File.WriteAllText(file, usermasterNode.ToString(JSONFormat.PrettyPrint));
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }

            /// <summary>
            /// Returns true only when the file parses, has a version from 1 to JSON_VERSION and has
            /// a user object; otherwise fields may be left partly unchanged and exceptions are
            /// logged. manifestFile is set before reading, so it holds the path even on failure.
            /// </summary>
            public bool Load(string file)
            {
                bool loaded = false;

                try
                {
                    file = PathEx.Normalize(file);
                    manifestFile = file;

                    string json = File.ReadAllText(file);
                    JSONNode node = JSONNode.Parse(json);

                    if (node != null)
                    {
                        int version = node["version"].GetInt(0);
                        JSONNode userNode = node["user"];

                        if (version > 0 && version <= JSON_VERSION && userNode != null && !(userNode is JSONLazyCreator))
                        {
                            isDefault = node["isDefault"].AsBool;
                            firstname = userNode["firstname"];
                            lastname = userNode["lastname"];

                            // On a parse failure TryParseExact leaves birthdate at
                            // DateTime.MinValue.
                            if (userNode["birthdate"] != null)
                                DateTime.TryParseExact(userNode["birthdate"], "yyyy/MM/dd", ZALRAZO.Culture.fr, System.Globalization.DateTimeStyles.None, out birthdate);

                            schoolYear = userNode["schoolyear"];

                            try
                            {
                                // An unknown or missing gender throws and lands in the catch, and
                                // NONE is replaced too; both pick BOY or GIRL at random, since
                                // Random.Range with ints excludes its upper bound and returns 0 or
                                // 1.
                                gender = (Gender)Enum.Parse(typeof(Gender), userNode["gender"].value.ToLower(), true);
                                if (gender == Gender.NONE)
                                    gender = (UnityEngine.Random.Range(0, 2) == 0) ? Gender.BOY : Gender.GIRL;
                            }
                            catch (Exception e)
                            {
                                switch (UnityEngine.Random.Range(0, 2))
                                {
                                    case 0:
                                        gender = Gender.BOY;
                                        break;
                                    case 1:
                                        gender = Gender.GIRL;
                                        break;
                                    default:
                                        break;
                                }

                                Debug.LogException(e);
                            }

                            date = node["date"];
                            time = node["time"];

                            authorName = node["author"]["name"];
                            authorCompany = node["author"]["company"];

                            // Replaced rather than appended, so a Data reused for several loads
                            // holds only the last file's applications; version 1 files leave it
                            // empty.
                            applications = new List<UserApplication>();

                            if (version > 1)
                            {
                                JSONNode applicationsArrayNode = node["applications"].AsArray;
                                for (int applicationIndex = 0; applicationIndex < applicationsArrayNode.count; applicationIndex++)
                                {
                                    applications.Add(UserApplication.LoadFromJSON(applicationsArrayNode[applicationIndex].AsObject));
                                }
                            }

                            // A file named manifest gets manifestFile set to what RenameFile
                            // returns for userManifest.json, so later Save calls without a path
                            // write to that name instead.
                            if (Path.GetFileNameWithoutExtension(file) == "manifest")
                                manifestFile = file.RenameFile("userManifest.json");

                            loaded = true;
                        }
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }

                return loaded;
            }

            /// <summary>
            /// Finds the entry whose path equals applicationPath of the environment's manifest, or
            /// creates and adds one. applications must be non-null, as after a successful Load. If
            /// the environment's manifest file does not exist, the manifest stays empty and a new
            /// entry is always added.
            /// </summary>
            public UserApplication GetOrCreateApplication()
            {
                var manifest = new Manifest.Data();
                var manifestFilePath = XREnvironment.manifestFile;
                UserApplication userApplication = null;

                if (File.Exists(manifestFilePath))
                {
                    manifest.Load(manifestFilePath);

                    // Search for userApplication with path = manifest.applicationPath;
                    for (int i = 0; i < applications.Count; i++)
                    {
                        if (applications[i].path == manifest.applicationPath)
                        {
                            userApplication = applications[i];
                            break;
                        }
                    }
                }

                if (userApplication == null)
                {
                    userApplication = new UserApplication(manifest, manifestFilePath);
                    applications.Add(userApplication);
                }

                return userApplication;
            }
        }

        public Data data;

        /// <summary>
        /// Returns the path of the first valid user manifest file in the specified folder
        /// </summary>
        /// <param name="folder">The folder to search for user manifest</param>
        /// <returns>The full path of the userManifest if found, null otherwise</returns>
        public static string GetUserManifestFromFolder(string folder)
        {
            string result = null;

            try
            {
                // Names are compared without extension, and only .json files are checked.
                string userManifestFileName = Path.GetFileNameWithoutExtension("userManifest.json");
                string manifestFileName = Path.GetFileNameWithoutExtension(XREnvironment.manifestFile);

                foreach (string filePath in Directory.EnumerateFiles(folder))
                {
                    if (PathEx.GetExtension(filePath) == ".json")
                    {
                        var fileName = Path.GetFileNameWithoutExtension(filePath);
                        // An exact userManifest name wins at once; a file named like the
                        // application manifest counts only if it loads as a valid user manifest.
                        // Enumeration order decides which match is found first, and any error
                        // leaves result null.
                        if (fileName == userManifestFileName)
                        {
                            result = filePath;
                            break;
                        }
                        else if (fileName == manifestFileName)
                        {

                            // Check if this is a valid userManifest
                            if (new UserManifest.Data().Load(filePath))
                            {
                                result = filePath;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {

            }

            return result;
        }

    }
}
