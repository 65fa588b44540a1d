/*
 * Records which save-format version each class used, so loading code can compare a type's current
 * constant with the version stored in the save. VersionInfo is one entry with value equality over
 * version, name and class full name. VersionsSaveFile collects entries through AddVersion and
 * writes them under a "versions" object. Its static Load keeps the last file read, so that
 * TryGetVersion can look up any type by full name. GetAllVersionConsts finds a type's version
 * constants by reflection and announces each one as a SAVE_SYSTEM_ADD_VERSION message instead of
 * adding it directly.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Runtime.Serialization;
using UnityEngine.SceneManagement;
using System.Reflection;
using ZALRAZO.Core.Events;
using ZALRAZO.Core.Unity.Serialization;
using ZALRAZO.Core.Utils.JSON;

namespace ZALRAZO.Unity.XR.SaveSystem
{
    public class VersionInfo : IEquatable<VersionInfo>
    {
        int __BASE_VERSION = 1;
        /// <summary>
        /// -1 marks a version that was never set or was missing from the JSON.
        /// </summary>
        public int version { get; set; } = -1;
        public string classFullName { get; set; }
        public string name { get; set; }

        internal void LoadFromJSON(JSONNode node)
        {
            var baseVersion = node["baseVersion"].GetInt(-1);
            version = node["version"].GetInt(-1);
            classFullName = node["classFullName"];
            name = node["name"];
        }

        internal JSONNode SaveToJSON()
        {
            var node = new JSONClass();

            node["baseVersion"].AsInt = __BASE_VERSION;
            node["version"].AsInt = version;
            node["classFullName"] = classFullName;
            node["name"] = name;

            return node;
        }

        public bool Equals(VersionInfo version)
        {
            // Entries are equal only when all three fields match, so the same class listed under
            // two names counts as two entries.
            return this.version == version.version && name == version.name && classFullName == version.classFullName;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (obj == this) // test reference : c'est le même
            {
                return true;
            }

            VersionInfo versionInfo = obj as VersionInfo;
            if (versionInfo == null)
            {
                return false;
            }

            return Equals(versionInfo);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }


        public override string ToString()
        {
            // For example name "Door", class "A.Door" and version 2 give "Door (A.Door) v.2".
            return string.Format("{0} ({1}) v.{2}", name, classFullName, version);
        }
    }



    [Serializable]
    public class VersionsSaveFile : BaseFile, ISerializable
    {
        public const string __FILE_NAME = "00_versions";
        public const string EXTENSION = ".json";

        /// <summary>
        /// Shared by every instance; it holds whichever versions file Load read last, and is null
        /// before that or when the file was not a VersionsSaveFile.
        /// </summary>
        static VersionsSaveFile _loadedVersions = null;

        public const int __VERSION = 1;

        public string sceneName;

        public override float contentVersion => __VERSION;

        readonly List<VersionInfo> _versions = new List<VersionInfo>(50);


        internal static void Load(string file)
        {
            // On charge le fichier de version
            _loadedVersions = BaseFile.DeserializeBase(file) as VersionsSaveFile;
        }

        /// <summary>
        /// Scans the loaded entries in order and returns the first whose classFullName equals
        /// type.FullName; with nothing loaded or no match it returns false and version stays -1.
        /// </summary>
        public static bool TryGetVersion(Type type, out int version)
        {
            bool ret = false;
            version = -1;
            if (_loadedVersions != null)
            {
                string fullname = type.FullName;
                //find type version
                for (int i = 0; i < _loadedVersions._versions.Count; ++i)
                {
                    if (_loadedVersions._versions[i].classFullName == fullname)
                    {
                        version = _loadedVersions._versions[i].version;
                        ret = true;
                        break;
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Récupère tous les attributs Version (version = _SAVE_VERSION / name)
        /// </summary>
        /// <param name="type"></param>
        public static void GetAllVersionConsts(Type type)
        {
            // FlattenHierarchy adds public and protected static fields inherited from base
            // classes; NonPublic adds private ones declared on the type itself.
            var flags = BindingFlags.FlattenHierarchy | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
            var fields = type.GetFields(flags);

            for (int i = 0; i < fields.Length; i++)
            {
                var fi = fields[i];

                // IsLiteral without IsInitOnly selects const fields only, so static readonly
                // fields never match; the name test is lower-cased, so both _SAVE_VERSION and
                // __save_version match.
                if (fi.IsLiteral && !fi.IsInitOnly && fi.Name.ToLower().Contains("save_version"))
                {
                    // The value is read with a null target because consts are static; the field's
                    // declaring type is sent, not the type passed in, so an inherited constant is
                    // reported under its base class.
                    NotifyManager.SendMessage(null, Message.SAVE_SYSTEM_ADD_VERSION, fi.GetValue(null), fi.DeclaringType, fi.Name);
                }
            }
        }

        public void AddVersion(VersionInfo version)
        {
            // Contains uses the value Equals above, so adding an identical entry twice keeps one.
            if (!_versions.Contains(version))
            {
                _versions.Add(version);
            }
        }

        public void AddVersion(int version, Type classType, string name = "")
        {
            var versionInfo = new VersionInfo
            {
                version = version,
                classFullName = classType.FullName,
                name = string.IsNullOrEmpty(name) ? classType.Name : name
            };

            AddVersion(versionInfo);
        }

        public override JSONNode ReadJSON(string fileName, JSONNode rootNode = null)
        {
            rootNode = base.ReadJSON(fileName, rootNode);

            var settingsNode = rootNode["versions"].AsObject;

            var _ = settingsNode["fileVersion"].AsInt;

            sceneName = settingsNode["sceneName"];

            var versionsNode = settingsNode["versions"].AsArray;

            // Entries are appended to whatever the list already holds, with no duplicate check.
            for (int i = 0; i < versionsNode.count; i++)
            {
                var json = versionsNode[i].AsObject;
                var v = new VersionInfo();

                v.LoadFromJSON(json);

                _versions.Add(v);
            }

            return rootNode;
        }

        public override JSONNode WriteJSON(string fileName)
        {
            var rootNode = base.WriteJSON(fileName);

            var settingsNode = rootNode["versions"].AsObject;

            settingsNode["fileVersion"].AsInt = __VERSION;
            settingsNode["sceneName"] = sceneName;

            var versionsNode = settingsNode["versions"].AsArray;

            for (int i = 0; i < _versions.Count; i++)
            {
                // Entries are written in the order they were added.
                versionsNode[i] = _versions[i].SaveToJSON();
            }

            return rootNode;
        }
    }
}
