/*
 * Holds one scene's saved replay state as two maps from replay ID to JSON node, and converts them
 * to and from JSON under a "settings" object. That object holds a format version, the scene name,
 * and "replayables" and "unreplayables" arrays. ReadJSON fills the maps from a parsed file,
 * WriteJSON builds the nodes from whatever the maps hold, and the base class handles the
 * surrounding file.
 */
using ZALRAZO.Core.Unity.Serialization;
using ZALRAZO.Core.Utils.JSON;
using System.Collections.Generic;
using System.Runtime.Serialization;
using DateTime = System.DateTime;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ZALRAZO.Unity.XR.SaveSystem
{
    [System.Serializable]
    public class ReplayManagerSaveFile : BaseFile, ISerializable
    {
        public const string EXTENSION = ".json"; // all replayables

        public const int __VERSION = 1;

        public string sceneName;

        public override float contentVersion => __VERSION;

        /// <summary>
        /// Keys are replay IDs; each value is the node the object itself produced with SaveToJSON
        /// and later reads back with LoadFromJSON.
        /// </summary>
        public Dictionary<string, JSONNode> replayablesToSave = new Dictionary<string, JSONNode>(100);
        public Dictionary<string, JSONNode> unreplayablesToSave = new Dictionary<string, JSONNode>(100);

        public override JSONNode ReadJSON(string fileName, JSONNode rootNode = null)
        {
            rootNode = base.ReadJSON(fileName, rootNode);

            var settingsNode = rootNode["settings"].AsObject;

            // The stored format version is read but nothing depends on it.
            var _ = settingsNode["settingsVersion"].AsInt;

            sceneName = settingsNode["sceneName"];

            var repNode = settingsNode["replayables"].AsArray;

            for (int i = 0; i < repNode.count; i++)
            {
                var objNode = repNode[i].AsObject;

                // Each element must carry its own "replayID"; Dictionary.Add throws if two
                // elements share one, and entries already in the map are kept since it is never
                // cleared here.
                replayablesToSave.Add(objNode["replayID"], objNode);
            }

            var unrepNode = settingsNode["unreplayables"].AsArray;

            for (int i = 0; i < unrepNode.count; i++)
            {
                var objNode = unrepNode[i].AsObject;

                unreplayablesToSave.Add(objNode["replayID"], objNode);
            }

            return rootNode;
        }

        public override JSONNode WriteJSON(string fileName)
        {
            var rootNode = base.WriteJSON(fileName);

            var settingsNode = rootNode["settings"].AsObject;


            settingsNode["settingsVersion"].AsInt = __VERSION;
            settingsNode["sceneName"] = sceneName;

            var repNode = settingsNode["replayables"].AsArray;

            foreach (var item in replayablesToSave)
            {
                // Null nodes are left out, so an object with nothing to save writes no entry.
                if (item.Value != null)
                    repNode[item.Key] = item.Value;
            }

            var unRepNode = settingsNode["unreplayables"].AsArray;

            foreach (var item in unreplayablesToSave)
            {
                if (item.Value != null)
                    unRepNode[item.Key] = item.Value;
            }

            return rootNode;
        }



    }
}
