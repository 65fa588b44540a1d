/*
 * Reads and writes a class description as a pretty-printed JSON file, and walks a folder layout in
 * which a class folder holds a classManifest.json and each user subfolder below it holds a
 * userManifest.json. Data carries the class fields and the path they were loaded from: Load
 * records that path, and Save writes back to it when called without a path. The static helpers
 * find class manifests in sibling or child folders, load the users under a class folder, and climb
 * from a user manifest to its class. They also turn loaded classes into dropdown labels, a list
 * index and UI text. Load and Save log exceptions instead of rethrowing them.
 */
using ZALRAZO.Utils.IO;
using ZALRAZO.Utils.JSON;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// The component holds only a Data instance; the file work is done by Data and by the static
    /// helpers, which need no component.
    /// </summary>
    public class ClassManifest : MonoBehaviour
    {
        public Data data;

        /// <summary>
        /// Serializable so Unity can store and edit it on the component; the field initializers are
        /// the values a manifest that was never loaded is saved with.
        /// </summary>
        [Serializable]
        public class Data
        {
            //Serializable
            public string authorName = "Jean Martin";
            public string authorCompany = "ZALRAZO";

            /// <summary>
            /// Used as the level name in place of the enum whenever normalizedClassroom is Other.
            /// </summary>
            public string additionalClassroom = "";
            public string classLabel = "";

            /// <summary>
            /// Set by Load to the normalized path, even when loading then fails, and used by Save
            /// as its default target. GetClassIndex compares it and GetAllUsersFromClass takes its
            /// folder.
            /// </summary>
            [HideInInspector]
            public string manifestFile;
            /// <summary>
            /// Kept as text in "yyyy/MM/dd" and "HH:mm" form when Save fills them; an empty value
            /// makes the next Save stamp the current moment.
            /// </summary>
            public string date;
            public string time;

            /// <summary>
            /// Save stores the integer value of this enum, so reordering or inserting members
            /// changes how manifests already on disk are read back.
            /// </summary>
            public enum NormalizedClassroom
            {
                Other,
                Seconde,
                Premiere,
                Terminale,
                CAP,
                BTS,
            }
            /// <summary>
            /// Entries follow the enum's declaration order, so the label for a value sits at index
            /// (int)value.
            /// </summary>
            public static readonly List<string> normalizedClassroomLabels = new List<string>() { "Autre", "Seconde", "Première", "Terminale", "CAP", "BTS" };
            /// <summary>
            /// When set, GetClassesForDropdown shows a fixed placeholder label for this class
            /// instead of its level and label.
            /// </summary>
            public bool isDefault;
            public NormalizedClassroom normalizedClassroom;

            /// <summary>
            /// Builds "gr_" plus the lowercased level (additionalClassroom for Other, otherwise the
            /// enum name) and the lowercased label, e.g. Terminale with label "B" gives
            /// "gr_terminale b", and an empty label gives "gr_terminale" once the trailing space is
            /// trimmed. Invalid file-name characters are then trimmed from the two ends only.
            /// </summary>
            public string classFolder
            {
                get
                {
                    string classFolder;
                    if (normalizedClassroom == NormalizedClassroom.Other)
                        classFolder = string.Format("gr_{0} {1}", additionalClassroom.ToLower(), classLabel.ToLower()).Trim();
                    else
                        classFolder = string.Format("gr_{0} {1}", normalizedClassroom.ToString().ToLower(), classLabel.ToLower()).Trim();
                    return classFolder.Trim(Path.GetInvalidFileNameChars());
                }
            }

            /// <summary>
            /// Same level choice as classFolder but keeps case and is not trimmed, so an empty
            /// label leaves a trailing space, e.g. "Seconde ".
            /// </summary>
            public string formattedClass
            {
                get
                {
                    if (normalizedClassroom == NormalizedClassroom.Other)
                    {
                        return string.Format("{0} {1}", additionalClassroom, classLabel);
                    }
                    else
                    {
                        return string.Format("{0} {1}", normalizedClassroom.ToString(), classLabel);
                    }
                }
            }

            /// <summary>
            /// Load accepts versions from 1 up to this value, and Save always writes this value.
            /// </summary>
            const int JSON_VERSION = 1;

            /// <summary>
            /// A null argument falls back to manifestFile; if the normalized path is null or empty,
            /// nothing is written and nothing is logged. The parent directory is created before
            /// writing so that a new class folder works.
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

                    if (!string.IsNullOrEmpty(file))
                    {
                        Debug.LogFormat("Saving class manifest to {0}", file);

                        Directory.CreateDirectory(PathEx.Normalize(Path.GetDirectoryName(file)));

                        JSONNode node = new JSONClass();

                        DateTime now = DateTime.Now;



                        node["version"].AsInt = JSON_VERSION;
                        node["isDefault"].AsBool = isDefault;
                        // The loaded date and time are kept; when absent they are set to now.
                        node["date"] = string.IsNullOrEmpty(date) ? now.ToString("yyyy/MM/dd") : date;
                        node["time"] = string.IsNullOrEmpty(time) ? now.ToString("HH:mm") : time;


                        node["author"]["name"] = authorName;
                        node["author"]["company"] = authorCompany;

                        node["class"]["normalizedClassroom"].AsInt = (int)normalizedClassroom;
                        node["class"]["additionalClassroom"] = additionalClassroom;
                        node["class"]["classLabel"] = classLabel;
                        // Unlike the top-level date and time, this stamp is replaced with the save
                        // moment on every call; Load never reads it back.
                        node["user"]["last"]["date"] = now.ToString("yyyy/MM/dd");
                        node["user"]["last"]["time"] = now.ToString("HH:mm");


                        // A failed write reaches the catch below and is only logged, so callers
                        // get no signal that the file is unchanged.
                        File.WriteAllText(file, node.ToString(JSONFormat.PrettyPrint));
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            /// <summary>
            /// Returns true only when the file parses, its version lies between 1 and JSON_VERSION,
            /// and it contains an actual class object. Fields change only on success, except
            /// manifestFile, which is assigned before reading.
            /// </summary>
            public bool Load(string file)
            {
                bool succeed = false;

                try
                {
                    file = PathEx.Normalize(file);
                    manifestFile = file;

                    JSONNode node = JSONNode.Parse(File.ReadAllText(file));
                    if (node != null)
                    {
                        int version = node["version"].GetInt();
                        JSONNode node_class = node["class"];

                        // In this JSON library a missing key yields a JSONLazyCreator placeholder
                        // rather than null, so both checks are needed to insist on a real class
                        // object.
                        if (version > 0 && version <= JSON_VERSION && node_class != null && !(node_class is JSONLazyCreator))
                        {

                            isDefault = node["isDefault"].AsBool;
                            date = node["date"];
                            time = node["time"];

                            authorName = node["author"]["name"];
                            authorCompany = node["author"]["company"];

                            normalizedClassroom = (NormalizedClassroom)node_class["normalizedClassroom"].AsInt;
                            additionalClassroom = node_class["additionalClassroom"];
                            classLabel = node_class["classLabel"];

                            // classFolder calls ToLower on classLabel, so it is forced to a string
                            // here.
                            if (classLabel == null)
                            {
                                classLabel = string.Empty;
                            }
                            succeed = true;
                        }

                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }

                return succeed;
            }

        }

        /// <summary>
        /// Looks only at files directly in the folder and returns the first whose extension is
        /// ".json" and whose name is classManifest. It returns null when none matches or when the
        /// folder cannot be enumerated, because that error is swallowed.
        /// </summary>
        public static string GetClassManifestFromFolder(string folder)
        {
            string manifestFile = null;
            try
            {
                string manifestFilename = Path.GetFileNameWithoutExtension("classManifest.json");
                //fetch parent folders containing class manifests
                foreach (string dir in Directory.EnumerateFiles(folder))
                {
                    if (PathEx.GetExtension(dir) == ".json" && Path.GetFileNameWithoutExtension(dir) == manifestFilename)
                    {
                        manifestFile = dir;
                        break;
                    }
                }
            }
            catch (Exception)
            {


            }
            return manifestFile;
        }
        /// <summary>
        /// Goes from the manifest file to its folder's parent and loads the first
        /// classManifest.json in each subfolder there, so the result includes the current class
        /// along with its siblings. A failure in one subfolder is logged and skipped, while errors
        /// in locating or listing the parent folder reach the caller.
        /// </summary>
        public static List<ClassManifest.Data> GetParentClasses(string currentClassManifest)
        {
            string classRoot = new FileInfo(currentClassManifest).Directory.Parent.FullName;

            List<ClassManifest.Data> parentsClasses = new List<ClassManifest.Data>(5);
            //search in parent folder for class manifests
            foreach (string dir in Directory.EnumerateDirectories(classRoot))
            {
                try
                {
                    string[] manifests = Directory.GetFiles(dir, "classManifest.json", SearchOption.TopDirectoryOnly);

                    if (manifests.Length > 0)
                    {
                        ClassManifest.Data current = new ClassManifest.Data();

                        if (current.Load(manifests[0]))
                            parentsClasses.Add(current);

                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }


            }

            return parentsClasses;
        }
        /// <summary>
        /// The same scan over the direct subfolders of currentFolder, but one exception ends the
        /// whole loop silently and returns whatever was collected so far.
        /// </summary>
        public static List<ClassManifest.Data> GetAllChildClasses(string currentFolder)
        {
            List<ClassManifest.Data> parentsClasses = new List<ClassManifest.Data>(5);
            try
            {
                foreach (string dir in Directory.EnumerateDirectories(currentFolder))
                {
                    string[] manifests = Directory.GetFiles(dir, "classManifest.json", SearchOption.TopDirectoryOnly);

                    if (manifests.Length > 0)
                    {
                        ClassManifest.Data current = new ClassManifest.Data();

                        if (current.Load(manifests[0]))
                            parentsClasses.Add(current);

                    }

                }
            }
            catch (Exception)
            {


            }


            return parentsClasses;
        }

        /// <summary>
        /// Produces one label per class in list order, so a dropdown index maps straight back to
        /// the same list index. Non-default classes use the same text as formattedClass.
        /// </summary>
        public static List<string> GetClassesForDropdown(List<ClassManifest.Data> classes)
        {
            List<string> classesList = new List<string>(classes.Count);
            for (int i = 0; i < classes.Count; i++)
            {
                string option = "Pas de classe";
                if (!classes[i].isDefault)
                {
                    if (classes[i].normalizedClassroom == Data.NormalizedClassroom.Other)
                    {
                        option = string.Format("{0} {1}", classes[i].additionalClassroom, classes[i].classLabel);
                    }
                    else
                    {
                        option = string.Format("{0} {1}", classes[i].normalizedClassroom.ToString(), classes[i].classLabel);
                    }
                }

                classesList.Add(option);
            }
            return classesList;
        }
        /// <summary>
        /// Matches on the exact manifestFile string and returns 0 when nothing matches, which
        /// cannot be told apart from a match at position 0.
        /// </summary>
        public static int GetClassIndex(List<ClassManifest.Data> allClasses, ClassManifest.Data currentClass)
        {
            int index = 0;
            for (int i = 0; i < allClasses.Count; i++)
            {
                if (currentClass.manifestFile == allClasses[i].manifestFile)
                {
                    index = i;
                    break;
                }
            }
            return index;
        }

        /// <summary>
        /// Loads the first userManifest.json from each direct subfolder of the class manifest's
        /// folder, skipping users whose Load fails. Unlike the class scans, nothing here is caught,
        /// so IO errors reach the caller.
        /// </summary>
        public static List<UserManifest.Data> GetAllUsersFromClass(ClassManifest.Data selectedClass)
        {
            List<UserManifest.Data> userManifests = new List<UserManifest.Data>(10);

            string classFolder = Path.GetDirectoryName(selectedClass.manifestFile);
            foreach (string dir in Directory.GetDirectories(classFolder))
            {
                string[] manifests = Directory.GetFiles(dir, "userManifest.json", SearchOption.TopDirectoryOnly);
                if (manifests.Length > 0)
                {
                    UserManifest.Data user = new UserManifest.Data();
                    if (user.Load(manifests[0]))
                    {
                        userManifests.Add(user);
                    }
                }
            }
            return userManifests;
        }
        public static ClassManifest.Data GetClass(UserManifest.Data userManifest)
        {
            // The user manifest's folder is the user folder, and its parent is the class folder
            // that should hold classManifest.json.
            string classManifest = System.IO.Path.Combine(System.IO.Directory.GetParent(userManifest.manifestFile).Parent.FullName, "classManifest.json");
            ClassManifest.Data classData = null;
            if (File.Exists(classManifest))
            {
                classData = new ClassManifest.Data();
                if (!classData.Load(classManifest))
                    classData = null;

            }
            return classData;
        }

        /// <summary>
        /// With either manifest null, only the main text changes, to an error message. For Other,
        /// the class shown is additionalClassroom alone, without classLabel, and an empty value
        /// drops the parentheses and sets a no-class message. Other levels show the enum name and
        /// label.
        /// </summary>
        public static void UpdateUserLabel(ITextMeshProUGUI_Wrapper text, ClassManifest.Data classManifest, UserManifest.Data userManifest, ITextMeshProUGUI_Wrapper collabUserText = null, ITextMeshProUGUI_Wrapper collabClassText = null)
        {
            if (userManifest != null && classManifest != null)
            {
                if (collabUserText != null)
                    collabUserText.text = string.Format("{0} {1}", userManifest.firstname, userManifest.lastname);

                if (classManifest.normalizedClassroom == Data.NormalizedClassroom.Other)
                {
                    if (string.IsNullOrEmpty(classManifest.additionalClassroom))
                    {
                        if (collabClassText != null)
                            collabClassText.text = "Pas de classe spécifiée";
                        text.text = string.Format("L'utilisateur actuel est {0} {1}", userManifest.firstname, userManifest.lastname);
                    }
                    else
                    {
                        if (collabClassText != null)
                            collabClassText.text = string.Format("Classe : {0}", classManifest.additionalClassroom);
                        text.text = string.Format("L'utilisateur actuel est {0} {1} ({2})", userManifest.firstname, userManifest.lastname, classManifest.additionalClassroom);
                    }
                }
                else
                {
                    if (collabClassText != null)
                        collabClassText.text = string.Format("Classe : {0} {1}", classManifest.normalizedClassroom.ToString(), classManifest.classLabel);
                    text.text = string.Format("L'utilisateur actuel est {0} {1} ({2} {3})", userManifest.firstname, userManifest.lastname, classManifest.normalizedClassroom.ToString(), classManifest.classLabel);
                }
            }
            else
            {
                text.text = "Erreur, pas d'utilisateur par défaut !";
            }

        }
    }
}
