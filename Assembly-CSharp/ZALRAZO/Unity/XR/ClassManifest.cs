/*
 * Reads and writes class manifests, which are JSON files named classManifest.json that describe
 * one class folder, and builds the class and user lists and labels the UI needs from them. A class
 * folder sits next to its sibling classes under a common parent, and each user folder sits inside
 * its class folder. The static helpers look for classManifest.json one level down (sibling or
 * child classes) or two levels up (from a user manifest), and they look for userManifest.json in
 * the subfolders of a class. Each loaded Data keeps the normalized path it came from in
 * manifestFile, and the helpers use that path both to find related folders and to tell manifests
 * apart.
 */
namespace ZALRAZO.Unity.XR
{
    using Core.Unity;
    using Core.Utils;
    using Core.Utils.IO;
    using Core.Utils.JSON;

    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    using UnityEngine;

    /// <summary>
    /// Scene component holding one class manifest in data; the static members work on Data objects
    /// and never touch a component instance.
    /// </summary>
    public class ClassManifest : MonoBehaviour
    {
        /// <summary>
        /// Serializable class record: its fields map to the JSON written by Save, and Load fills
        /// them back from a file.
        /// </summary>
        [Serializable]
        public class Data
        {
            /// <summary>
            /// Enum values are written to JSON as integers, so their order must stay fixed or
            /// stored files will load as a different classroom.
            /// </summary>
            public enum NormalizedClassroom
            {
                Other = 0,
                Seconde,
                Premiere,
                Terminale,
                CAP,
                BTS,
            };

            /// <summary>
            /// Display labels in the same order as NormalizedClassroom, so a value cast to int
            /// indexes its label, for example Terminale (3) gives "Terminale".
            /// </summary>
            public static readonly List<string> normalizedClassroomLabels = new List<string>()
            {
                "Autre",
                "Seconde",
                "Première",
                "Terminale",
                "CAP",
                "BTS",
            };

            /// <summary>
            /// Path this record was last loaded from; Save falls back to it when no file is given,
            /// and GetClassIndex and GetAllUsersFromClass rely on it.
            /// </summary>
            [HideInInspector]
            public string manifestFile;
            public string authorName = "Alex Sample";
            public string authorCompany = "ZALRAZO";
            public string date;
            public string time;
            /// <summary>
            /// Marks the catch-all class; GetClassesForDropdown shows it as "Pas de classe" rather
            /// than by name.
            /// </summary>
            public bool isDefault;
            public NormalizedClassroom normalizedClassroom;
            public string additionalClassroom = "";
            public string classLabel = "";

            private const int __JSON_VERSION = 1;

            public string classFolder
            {
                get
                {
                    // Lowercases and prefixes with gr_, then trims spaces and invalid file-name
                    // characters, but only at the ends. For example, Premiere with label "A" gives
                    // "gr_premiere a", and Other with additionalClassroom "Prepa" and an empty
                    // label gives "gr_prepa". Both strings must be non-null, since ToLower is
                    // called on them.
                    return ((normalizedClassroom == NormalizedClassroom.Other) ? $"gr_{additionalClassroom.ToLower()} {classLabel.ToLower()}".Trim() : $"gr_{normalizedClassroom.ToString().ToLower()} {classLabel.ToLower()}".Trim()).Trim(Path.GetInvalidFileNameChars());
                }
            }

            public string formattedClass
            {
                get
                {
                    // Uses the enum name rather than the accented label, so Premiere with "A"
                    // gives "Premiere A"; for Other, additionalClassroom takes the enum's place.
                    return (normalizedClassroom != NormalizedClassroom.Other) ? $"{normalizedClassroom.ToString()} {classLabel}" : $"{additionalClassroom} {classLabel}";
                }
            }

            /// <summary>
            /// Writes the whole record as pretty-printed JSON, creating the folder if needed.
            /// Failures are logged and not rethrown, so callers cannot tell whether the write
            /// happened.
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
                        Debug.LogFormat("Saving class manifest to {0}", file);
                        // CreateDirectory does nothing when the folder already exists, so no
                        // existence check is needed first.
                        Directory.CreateDirectory(PathEx.Normalize(Path.GetDirectoryName(file)));

                        JSONNode node = new JSONClass();

                        DateTime now = DateTime.Now;

                        node["version"].AsInt = __JSON_VERSION;
                        node["isDefault"].AsBool = isDefault;
                        // The date and time fields keep their loaded values; they are set to now
                        // only when empty.
                        if (String.IsNullOrEmpty(date))
                        {
                            date = now.ToString("yyyy/MM/dd");
                        }
                        if (String.IsNullOrEmpty(time))
                        {
                            time = now.ToString("HH:mm");
                        }
                        node["date"] = date;
                        node["time"] = time;

                        node["author"]["name"] = authorName;
                        node["author"]["company"] = authorCompany;

                        node["class"]["normalizedClassroom"].AsInt = (int)normalizedClassroom;
                        node["class"]["additionalClassroom"] = additionalClassroom;
                        node["class"]["classLabel"] = classLabel;

                        // Unlike date and time, the user.last stamp is refreshed on every save.
                        node["user"]["last"]["date"] = now.ToString("yyyy/MM/dd");
                        node["user"]["last"]["time"] = now.ToString("HH:mm");

                        File.WriteAllText(file, node.ToString(JSONFormat.prettyPrint));
                    }
                    else
                    {
                        Debug.LogError("The specified path for the class manifest is null, this should not happen");
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }

            /// <summary>
            /// Returns true only when the file exists, parses, has a version from 1 to the current
            /// one, and has a class object. manifestFile is set before these checks, so it holds
            /// the path even when loading fails.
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
                            JSONNode nodeClass = node["class"];

                            // A missing key comes back as a JSONLazyCreator placeholder rather
                            // than null, so the type test is what rejects a file without a class
                            // object.
                            if (version > 0 && version <= __JSON_VERSION && nodeClass != null && !(nodeClass is JSONLazyCreator))
                            {
                                isDefault = node["isDefault"].AsBool;
                                normalizedClassroom = (NormalizedClassroom)nodeClass["normalizedClassroom"].AsInt;
                                additionalClassroom = nodeClass["additionalClassroom"];
                                classLabel = nodeClass["classLabel"];

                                // Normalised to empty because classFolder calls ToLower on
                                // classLabel.
                                if (classLabel == null)
                                {
                                    classLabel = string.Empty;
                                }

                                date = node["date"];
                                time = node["time"];

                                authorName = node["author"]["name"];
                                authorCompany = node["author"]["company"];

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
        }
        public Data data;


        /// <summary>
        /// Returns the first file in folder whose extension is .json and whose base name is
        /// classManifest, with a case-sensitive comparison. Returns null when nothing matches or
        /// when the folder cannot be enumerated, since any exception is swallowed.
        /// </summary>
        public static string GetClassManifestFromFolder(string folder)
        {
            string found = null;
            try
            {
                string name = Path.GetFileNameWithoutExtension("classManifest.json");
                string[] files = Directory.EnumerateFiles(folder).ToArray();
                for (int i = 0; i < files.Length; i++)
                {
                    string file = files[i];

                    if (PathEx.GetExtension(file) == ".json")
                    {
                        if (Path.GetFileNameWithoutExtension(file) == name)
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


        /// <summary>
        /// Lists the classes that are siblings of the given manifest's class: it goes up from the
        /// manifest's folder to that folder's parent and loads classManifest.json from each
        /// subfolder. The manifest's own class is included. A failure in one subfolder is logged
        /// and skipped, but a failure to enumerate the parent propagates to the caller.
        /// </summary>
        public static List<Data> GetParentClasses(string currentClassManifest)
        {
            string parentDir = new FileInfo(currentClassManifest).Directory.Parent.FullName;

            List<Data> allClasses = new List<Data>(5);

            foreach (string dir in Directory.EnumerateDirectories(parentDir))
            {
                try
                {
                    string[] files = Directory.GetFiles(dir, "classManifest.json");
                    if (files.Length > 0)
                    {
                        Data data = new Data();
                        if (data.Load(files[0]))
                        {
                            allClasses.Add(data);
                        }
                    }

                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }

            return allClasses;
        }

        /// <summary>
        /// Loads classManifest.json from each direct subfolder of currentFolder, skipping files
        /// that fail Load. The try wraps the whole loop, so an exception ends the scan and returns
        /// the classes collected up to that point.
        /// </summary>
        public static List<Data> GetAllChildClasses(string currentFolder)
        {
            List<Data> allClasses = new List<Data>(5);

            try
            {
                foreach (string dir in Directory.EnumerateDirectories(currentFolder))
                {
                    string[] files = Directory.GetFiles(dir, "classManifest.json");
                    if (files.Length > 0)
                    {
                        Data data = new Data();
                        if (data.Load(files[0]))
                        {
                            allClasses.Add(data);
                        }
                    }
                }
            }
            catch (Exception) { }
            return allClasses;
        }

        /// <summary>
        /// Builds one label per class at the same index, so a dropdown selection index maps
        /// straight back to classes; the text matches Data.formattedClass except for default
        /// classes.
        /// </summary>
        public static List<string> GetClassesForDropdown(List<Data> classes)
        {
            List<string> allClasses = new List<string>(classes.Count);

            for (int i = 0; i < classes.Count; i++)
            {
                string sClass = "Pas de classe";
                if (!classes[i].isDefault)
                {
                    sClass = (classes[i].normalizedClassroom == Data.NormalizedClassroom.Other) ? $"{classes[i].additionalClassroom} {classes[i].classLabel}" : $"{classes[i].normalizedClassroom.ToString()} {classes[i].classLabel}";
                }

                allClasses.Add(sClass);
            }

            return allClasses;
        }

        /// <summary>
        /// Matches on manifestFile, which Load stores normalized. Returns 0 when currentClass is
        /// not found, which cannot be told apart from a match at index 0.
        /// </summary>
        public static int GetClassIndex(List<Data> allClasses, Data currentClass)
        {
            int classIndex = 0;

            for (int i = 0; i < allClasses.Count; i++)
            {
                if (currentClass.manifestFile == allClasses[i].manifestFile)
                {
                    classIndex = i;
                    break;
                }
            }

            return classIndex;
        }

        /// <summary>
        /// Loads userManifest.json from each subfolder of the class manifest's folder. Files that
        /// fail Load are skipped, but directory errors are not caught and reach the caller.
        /// </summary>
        public static List<UserManifest.Data> GetAllUsersFromClass(Data selectedClass)
        {
            List<UserManifest.Data> allUsers = new List<UserManifest.Data>(10);

            string[] dirs = Directory.GetDirectories(Path.GetDirectoryName(selectedClass.manifestFile));

            foreach (string dir in dirs)
            {
                string[] files = Directory.GetFiles(dir, "userManifest.json");
                if (files.Length > 0)
                {
                    UserManifest.Data data = new UserManifest.Data();
                    if (data.Load(files[0]))
                    {
                        allUsers.Add(data);
                    }
                }
            }

            return allUsers;
        }

        /// <summary>
        /// Returns null when the class manifest is missing or fails to load. Callers must check for
        /// null before use.
        /// </summary>
        public static Data GetClass(UserManifest.Data userManifest)
        {
            // The first GetParent gives the user's folder, and its Parent is the class folder,
            // where classManifest.json is expected.
            string classManifest = Path.Combine(Directory.GetParent(userManifest.manifestFile).Parent.FullName, "classManifest.json");

            Data selectedClass = null;
            if (File.Exists(classManifest))
            {
                selectedClass = new Data();
                if (!selectedClass.Load(classManifest))
                {
                    selectedClass = null;
                }
            }

            return selectedClass;
        }

        /// <summary>
        /// text is always written and must be non-null. The two collab targets are optional and are
        /// skipped when null. Without a user or a class, only the error message is shown.
        /// </summary>
        public static void UpdateUserLabel(ITextMeshProUGUI_Wrapper text, Data classManifest, UserManifest.Data userManifest, ITextMeshProUGUI_Wrapper collabUserText = null, ITextMeshProUGUI_Wrapper collabClassText = null)
        {
            if (userManifest != null && classManifest != null)
            {
                if (collabUserText != null)
                {
                    collabUserText.text = $"{userManifest.firstname} {userManifest.lastname}";
                }

                // With Other, only additionalClassroom is shown and classLabel is ignored; an
                // empty additionalClassroom drops the parenthesised class entirely.
                if (classManifest.normalizedClassroom == Data.NormalizedClassroom.Other)
                {
                    if (String.IsNullOrEmpty(classManifest.additionalClassroom))
                    {
                        if (collabClassText != null)
                        {
                            collabClassText.text = $"Pas de classe spécifiée";
                        }
                        text.text = $"L'utilisateur actuel est {userManifest.firstname} {userManifest.lastname}";
                    }
                    else
                    {
                        if (collabClassText != null)
                        {
                            collabClassText.text = $"{classManifest.additionalClassroom}";
                        }

                        text.text = $"L'utilisateur actuel est {userManifest.firstname} {userManifest.lastname} ({classManifest.additionalClassroom})";
                    }
                }
                else
                {

                    if (collabClassText != null)
                    {
                        collabClassText.text = $"{classManifest.normalizedClassroom.ToString()} {classManifest.classLabel}";
                    }

                    // For example, Seconde with label "B" gives "... (Seconde B)".
                    text.text = $"L'utilisateur actuel est {userManifest.firstname} {userManifest.lastname} ({classManifest.normalizedClassroom.ToString()} {classManifest.classLabel})";
                }
            }
            else
            {
                text.text = $"Erreur, pas d'utilisateur par défaut !";
            }
        }
    }

}
