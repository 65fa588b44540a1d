/*
 * Reads and writes the per-user manifest JSON, which holds identity fields and the nested
 * application, activity and completion history defined in UserApplication. Save always writes
 * version 2. Load accepts versions 1 and 2, reads applications only from version 2, and renames a
 * file with the legacy base name manifest to the current user manifest name.
 * GetOrCreateApplication ties the user record to the current application by reading the
 * application manifest at XREnvironment.manifestFile. GetUserManifestFromFolder locates the file
 * inside a user folder.
 */
namespace ZALRAZO.Unity.XR
{
    using Core.Utils;
    using Core.Utils.IO;
    using Core.Utils.JSON;

    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    using UnityEngine;

    /// <summary>
    /// Scene component holding one user manifest in data; the static helper works on files only.
    /// </summary>
    public class UserManifest : MonoBehaviour
    {
        [Serializable]
        public class Data
        {
            /// <summary>
            /// Path last loaded or renamed to; Save uses it when no file is given, and
            /// ClassManifest derives the class folder from it.
            /// </summary>
            [HideInInspector]
            public string manifestFile;

            public string authorName = "Alex Sample";
            public string authorCompany = "ZALRAZO";

            public string date;
            public string time;
            public bool isDefault;

            public string firstname;
            public string lastname;
            public Gender gender = Gender.Undefined;
            /// <summary>
            /// Left at DateTime.MinValue when the stored value does not parse, since TryParseExact
            /// writes that on failure.
            /// </summary>
            public DateTime birthdate;
            public string schoolYear;

            public List<UserApplication> applications;

            private const int __JSON_VERSION = 2;

            /// <summary>
            /// Writes the record as pretty-printed JSON, creating the folder if it is missing; any
            /// exception is logged and not rethrown.
            /// </summary>
            public void Save(string file = null)
            {
                try
                {
                    if (file == null)
                    {
                        file = manifestFile;
                    }

                    file = PathEx.Normalize(file);

                    if (!String.IsNullOrEmpty(file))
                    {
                        string dir = PathEx.Normalize(Path.GetDirectoryName(file));
                        if (!Directory.Exists(dir))
                        {
                            Directory.CreateDirectory(dir);
                        }

                        JSONNode node = new JSONClass();

                        DateTime now = DateTime.Now;

                        node["version"].AsInt = __JSON_VERSION;
                        node["isDefault"].AsBool = isDefault;
                        if (node["date"] == "")
                        {
                            node["date"] = now.ToString("yyyy/MM/dd");
                        }
                        if (node["time"] == "")
                        {
                            node["time"] = now.ToString("HH:mm");
                        }

                        node["author"]["name"] = authorName;
                        node["author"]["company"] = authorCompany;

                        node["user"]["firstname"] = firstname;
                        node["user"]["lastname"] = lastname;
                        node["user"]["gender"] = gender.ToString().ToLower();
                        node["user"]["gradelevel"] = "";
                        // Written with the French culture so Load's TryParseExact, which uses the
                        // same culture and format, can read it back.
                        node["user"]["birthdate"] = birthdate.ToString("yyyy/MM/dd", ZALRAZO.Culture.fr);

                        // Computed from the current year Y as "Y/Y+1" on every save; the loaded
                        // schoolYear field is not written back.
                        node["user"]["schoolyear"] = $"{now.ToString("yyyy")}/{now.AddYears(1).ToString("yyyy")}";
                        node["user"]["last"]["date"] = now.ToString("yyyy/MM/dd");
                        node["user"]["last"]["time"] = now.ToString("HH:mm");

                        // Written as an empty array when applications is null, so later loads
                        // still find the key.
                        JSONNode applicationsArray = node["applications"].AsArray;
                        if (applications != null)
                        {
                            for (int y = 0; y < applications.Count; y++)
                            {
                                applications[y].SaveToJSON(applicationsArray, isDefault);
                            }
                        }

                        File.WriteAllText(file, node.ToString(JSONFormat.prettyPrint));
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }

            /// <summary>
            /// Returns true only for an existing file with version 1 or 2 and a user object.
            /// manifestFile is set before the checks, so it holds the path even on failure.
            /// </summary>
            public bool Load(string file)
            {
                bool success = false;
                try
                {
                    file = PathEx.Normalize(file);

                    manifestFile = file;

                    if (File.Exists(file))
                    {
                        JSONNode node = JSONNode.Parse(File.ReadAllText(file));
                        if (node != null)
                        {
                            int version = node["version"].GetInt(0);
                            JSONNode nodeUser = node["user"];
                            if (version > 0 && version <= 2 && nodeUser != null && !(nodeUser is JSONLazyCreator))
                            {
                                isDefault = node["isDefault"].AsBool;
                                firstname = nodeUser["firstname"];
                                lastname = nodeUser["lastname"];

                                // The birthdate is parsed as yyyy/MM/dd with the French culture,
                                // matching Save.
                                if (nodeUser["birthdate"] != null)
                                {
                                    DateTime.TryParseExact(nodeUser["birthdate"], "yyyy/MM/dd", ZALRAZO.Culture.fr, System.Globalization.DateTimeStyles.None, out birthdate);
                                }

                                schoolYear = nodeUser["schoolyear"];

                                try
                                {
                                    // Case-insensitive parse of the stored lowercase name. An
                                    // unknown name throws and lands in the catch below.
                                    gender = (Gender)Enum.Parse(typeof(Gender), nodeUser["gender"].value.ToLower(), true);

                                    // Undefined is replaced by a random Female or Male;
                                    // Random.Range with int bounds excludes the maximum, so it
                                    // returns only 0 or 1.
                                    if (gender == Gender.Undefined)
                                    {
                                        switch (UnityEngine.Random.Range(0, 2))
                                        {
                                            case 0:
                                                gender = Gender.Female;
                                                break;
                                            case 1:
                                                gender = Gender.Male;
                                                break;
                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                    switch (UnityEngine.Random.Range(0, 2))
                                    {
                                        case 0:
                                            gender = Gender.Female;
                                            break;
                                        case 1:
                                            gender = Gender.Male;
                                            break;
                                    }

                                    Debug.LogException(e);
                                }


                                date = node["date"];
                                time = node["time"];

                                authorName = node["author"]["name"];
                                authorCompany = node["author"]["company"];

                                // Always replaced with a new list, so a version 1 file loads with
                                // an empty application history.
                                applications = new List<UserApplication>();
                                if (version > 1)
                                {
                                    JSONNode applicationsArray = node["applications"].AsArray;

                                    for (int y = 0; y < applicationsArray.count; y++)
                                    {
                                        applications.Add(UserApplication.LoadFromJSON(applicationsArray[y].AsObject));
                                    }
                                }

                                // A legacy file with the base name manifest is renamed to the
                                // current user manifest name on load, and manifestFile takes the
                                // path the rename returns, so later saves go to the new name.
                                if (Path.GetFileNameWithoutExtension(file) == "manifest")
                                {
                                    manifestFile = PathEx.RenameFile(file, XREnvironment.USER_MANIFEST_FILENAME);
                                }

                                success = true;
                            }
                        }
                    }
                    else
                    {
                        Debug.LogErrorFormat("Cannot find the file {0}", file);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }

                return success;
            }

            /// <summary>
            /// Finds this user's entry for the running application, matching on the application
            /// path from the manifest at XREnvironment.manifestFile, and appends a new entry when
            /// none matches. If that file is missing, no match is tried, and each call adds an
            /// entry built from an unloaded Manifest.Data.
            /// </summary>
            public UserApplication GetOrCreateApplication()
            {
                Manifest.Data manifestData = new Manifest.Data();
                string manifestFile = XREnvironment.manifestFile;

                UserApplication application = null;

                if (this.applications == null)
                {
                    this.applications = new List<UserApplication>();
                }

                if (File.Exists(manifestFile))
                {
                    manifestData.Load(manifestFile);

                    for (int i = 0; i < this.applications.Count; i++)
                    {
                        if (this.applications[i].path == manifestData.applicationPath)
                        {
                            application = this.applications[i];
                            break;
                        }
                    }
                }

                if (application == null)
                {
                    application = new UserApplication(manifestData, manifestFile);
                    this.applications.Add(application);
                }


                return application;
            }
        }

        /// <summary>
        /// The record this component exposes; it is not loaded or saved automatically here.
        /// </summary>
        public Data data;

        /// <summary>
        /// Returns the first .json file in folder whose base name is the user manifest name, or
        /// which has the application manifest's base name and loads as user data. Files are checked
        /// in enumeration order, and any exception yields null.
        /// </summary>
        public static string GetUserManifestFromFolder(string folder)
        {
            string found = null;
            try
            {
                string nameUser = Path.GetFileNameWithoutExtension(XREnvironment.USER_MANIFEST_FILENAME);
                string nameManif = Path.GetFileNameWithoutExtension(XREnvironment.manifestFile);
                string[] files = Directory.EnumerateFiles(folder).ToArray();
                for (int i = 0; i < files.Length; i++)
                {
                    string file = files[i];

                    if (PathEx.GetExtension(file) == ".json")
                    {
                        string name = Path.GetFileNameWithoutExtension(file);
                        if (name == nameUser)
                        {
                            found = file;
                            break;
                        }
                        else if (name == nameManif && new Data().Load(file))
                        {
                            found = file;
                            break;
                        }
                    }
                }
            }
            catch (Exception) { }

            return found;
        }
    }
}
