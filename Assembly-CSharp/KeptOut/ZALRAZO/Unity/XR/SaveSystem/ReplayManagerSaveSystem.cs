/*
 * Saves and restores the JSON state of the replayable objects in the active scene through one file
 * per save directory. SaveCurrentScene walks the ordered replayable lists and the keyed
 * unreplayables, and collects each live object's SaveToJSON result into two dictionaries keyed by
 * replayId. It returns them wrapped in a SaveSystemBaseFile around a ReplayManagerSaveFile.
 * ReplayManagerSaveFile moves those dictionaries into and out of the "settings" node of its JSON.
 * Load is a coroutine that reads the file back, passes each stored node to the matching object's
 * LoadFromJSON one per frame, reports progress on the loader, and ends by setting the loader to
 * Finished, also when the file is missing or of another type.
 */
using System.Collections.Generic;
using System.IO;
using System.Collections;
using System.Linq;
using System;
using UnityEngine.SceneManagement;
using ZALRAZO.Unity.Serialization;
using ZALRAZO.Utils.JSON;
using ZALRAZO.Unity;
using System.Runtime.Serialization;

namespace ZALRAZO.Unity.XR.SaveSystem
{
    [Serializable]
    public class ReplayManagerSaveFile : BaseFile, ISerializable
    {
        public const string EXTENSION = ".json";
        public const int __VERSION = 1;

        public string sceneName;
        /// <summary>
        /// Both dictionaries map a replayId to the node that object wrote; the capacity of 100 only
        /// presizes them.
        /// </summary>
        public Dictionary<string, JSONNode> replayablesToSave = new Dictionary<string, JSONNode>(100);
        public Dictionary<string, JSONNode> unreplayablesToSave = new Dictionary<string, JSONNode>(100);
        /// <summary>
        /// Reports the int __VERSION as the float version that BaseFile expects.
        /// </summary>
        public override float contentVersion { get { return __VERSION; } }

        public override JSONNode ReadJSON(string fileName, JSONNode rootNode = null)
        {
            // Base reading handles the root and returns it; only its "settings" object is read
            // here.
            rootNode = base.ReadJSON(fileName, rootNode);
            JSONNode settingsNode = rootNode["settings"].AsObject;
            int versionInFile = settingsNode["settingsVersion"].AsInt;
            this.sceneName = settingsNode["sceneName"];
            JSONNode replayablesNode = settingsNode["replayables"].AsArray;
            for (int i = 0; i < replayablesNode.count; i++)
            {
                JSONNode replayableNode = replayablesNode[i].AsObject;
                // Entries are appended to whatever the dictionary already holds, and Add throws if
                // that replayID is already present.
                this.replayablesToSave.Add((string)replayableNode["replayID"], replayableNode);
            }
            JSONNode unreplayablesNode = settingsNode["unreplayables"].AsArray;
            for (int i = 0; i < unreplayablesNode.count; i++)
            {
                JSONNode replayableNode = unreplayablesNode[i].AsObject;
                this.unreplayablesToSave.Add((string)replayableNode["replayID"], replayableNode);
            }
            return rootNode;
        }

        public override JSONNode WriteJSON(string fileName)
        {
            // The base class builds the root node; the scene name and both maps go under its
            // "settings" object, mirroring ReadJSON.
            JSONNode rootNode = base.WriteJSON(fileName);
            JSONNode settingsNode = rootNode["settings"].AsObject;
            settingsNode["settingsVersion"].AsInt = __VERSION;
            settingsNode["sceneName"] = this.sceneName;
            JSONNode replayablesNode = settingsNode["replayables"].AsArray;
            foreach (KeyValuePair<string, JSONNode> item in this.replayablesToSave)
            {
                // Null nodes are left out of the written file.
                if (item.Value != null)
                {
                    replayablesNode[item.Key] = item.Value;
                }
            }
            JSONNode unreplayablesNode = settingsNode["unreplayables"].AsArray;
            foreach (KeyValuePair<string, JSONNode> item in this.unreplayablesToSave)
            {
                if (item.Value != null)
                {
                    unreplayablesNode[item.Key] = item.Value;
                }
            }
            return rootNode;
        }
    }

    public static class ReplayManagerSaveSystem
    {
        public const string __FILE_NAME = "02_replayManagerSaveFile";

        internal static IEnumerator Load(SaveSystemLoader loader, string saveDirectory,
            Dictionary<ReplayManager.OrderingLevel, List<IReplayable>> replayables,
            SortedList<string, IReplayable> unreplayables)
        {
            loader.currentStep = "Ouverture du fichier";
            // The name is the fixed base name plus .json inside the save directory, the same base
            // name SaveCurrentScene gives the file it returns.
            string fileName = Path.Combine(saveDirectory, string.Format("{0}{1}", __FILE_NAME, ReplayManagerSaveFile.EXTENSION));
            if (File.Exists(fileName))
            {
                // A file that deserializes to another BaseFile type yields null here, and nothing
                // is loaded.
                ReplayManagerSaveFile rms = BaseFile.DeserializeBase(fileName) as ReplayManagerSaveFile;
                if (rms != null)
                {
                    // Gives up one frame after reading the file, before any object is loaded.
                    yield return null;
                    loader.currentStep = "Chargement des données \"replay\" : 0%";
                    // Progress example: with 3 stored replayables, total is 4, so the loop reports
                    // 25, 50 and 75 percent and the line after the loop sets 100.
                    int total = rms.replayablesToSave.Count + 1; //+1 for unreplayables
                    // Data saved in another scene is skipped entirely, and the loader still
                    // reaches Finished.
                    if (rms != null && rms.sceneName == SceneManager.GetActiveScene().name)
                    {
                        int current = 0;
                        foreach (var item in rms.replayablesToSave)
                        {
                            loader.currentStep = string.Format("Chargement des données \"replay\" : {0}%", (int)((++current / (float)total) * 100));
                            //most of the time, it's in the list
                            IReplayable replayable;
                            if(!unreplayables.TryGetValue(item.Key, out replayable))
                            {
                                //we've got to search long and far
                                foreach (var p in replayables)
                                {
                                    // Linear search through each ordering level; the first object
                                    // with a matching replayId wins and ends the search.
                                    replayable = p.Value.FirstOrDefault(x => x.replayId == item.Key);
                                    if (replayable != null)
                                    {
                                        break;
                                    }
                                }
                            }
                            // Saved entries with no matching object in the scene are skipped
                            // without yielding a frame.
                            if (replayable != null)
                            {
                                try
                                {
                                    // A failing object is logged and the rest still load; the
                                    // yield after it spreads loading over frames, one object per
                                    // frame.
                                    replayable.LoadFromJSON(item.Value);
                                }
                                catch (Exception e)
                                {
                                    UnityEngine.Debug.LogException(e);
                                }
                                yield return null;
                            }
                        }
                        loader.currentStep = "Chargement des données \"replay\" : 100%";
                        loader.currentStep = "Chargement des données \"unreplay\" : 0%";
                        current = 0;
                        total = rms.unreplayablesToSave.Count + 1;
                        // Unreplayable nodes are matched only against the keyed unreplayables
                        // collection, with no fallback search.
                        foreach (var item in rms.unreplayablesToSave)
                        {
                            loader.currentStep = string.Format("Chargement des données \"unreplay\" : {0}%", (int)((++current / (float)total) * 100));
                            IReplayable replayable;
                            if(unreplayables.TryGetValue(item.Key, out replayable))
                            {
                                try
                                {
                                    replayable.LoadFromJSON(item.Value);
                                }
                                catch (Exception e)
                                {
                                    UnityEngine.Debug.LogException(e);
                                }
                                yield return null;
                            }
                        }
                    }
                    loader.currentStep = "Chargement des données \"unreplay\" : 100%";
                }
            }
            loader.state = SaveSystemLoader.State.Finished;
        }

        internal static SaveSystemBaseFile SaveCurrentScene(Dictionary<ReplayManager.OrderingLevel, List<IReplayable>> replayables, SortedList<string, IReplayable> unreplayables)
        {
            ReplayManagerSaveFile rms = null;
            // The wrapper is created before the try so that it is returned even when building the
            // save fails; its baseFile stays null until the assignment below succeeds.
            SaveSystemBaseFile ssbf = new SaveSystemBaseFile() { fileName = __FILE_NAME, baseFile = rms };
            try
            {
                // The header marks a fresh file stamped with the local current time; the scene
                // name is what Load later compares with the active scene.
                rms = new ReplayManagerSaveFile()
                {
                    header = new SerializationHeader()
                    {
                        firstCreation = true,
                        creationAuthor = string.Empty,
                        lastAuthor = string.Empty,
                        lastEditTime = DateTime.Now
                    },
                    sceneName = SceneManager.GetActiveScene().name
                };
                ssbf.baseFile = rms;
                foreach (var orderingLevel in replayables)
                {
                    for (int i = 0; i < orderingLevel.Value.Count; i++)
                    {
                        IReplayable replayable = orderingLevel.Value[i];
                        // Objects reported destroyed are skipped, as are those whose SaveToJSON
                        // returns null or throws.
                        if(IGameObjectHelper.IsDestroyed(replayable) == false)
                        {
                            JSONNode node = TrySave(() => replayable.SaveToJSON());
                            if (node != null)
                            {
                                // On a repeated replayId the first object's data is kept and the
                                // later one is only logged.
                                if (!rms.replayablesToSave.ContainsKey(replayable.replayId))
                                {
                                    rms.replayablesToSave.Add(replayable.replayId, node);
                                }
                                else
                                {
                                    UnityEngine.Debug.LogErrorFormat("Cannot save the replayID {0} because it has already been saved", replayable.replayId);
                                }
                            }
                        }
                    }
                }
                // Unreplayables are saved the same way into their own map, so Load can restore
                // them separately.
                foreach (var item in unreplayables)
                {
                    IReplayable replayable = item.Value;
                    if (IGameObjectHelper.IsDestroyed(replayable) == false)
                    {
                        JSONNode node = TrySave(() => replayable.SaveToJSON());
                        if (node != null)
                        {
                            if (!rms.unreplayablesToSave.ContainsKey(replayable.replayId))
                            {
                                rms.unreplayablesToSave.Add(replayable.replayId, node);
                            }
                            else
                            {
                                UnityEngine.Debug.LogErrorFormat("Cannot save the replayID {0} because it has already been saved", replayable.replayId);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // An exception outside the per-object saves stops the collecting, and the partly
                // filled file is still returned.
                UnityEngine.Debug.LogException(e);
            }
            return ssbf;
        }

        // One object failing to save is logged and the others are still saved.
        private static T TrySave<T>(Func<T> save)
        {
            try
            {
                return save();
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);
                // For a JSONNode result the default is null, which the callers treat as nothing to
                // save.
                return default;
            }
        }
    }
}
