/*
 * Restores and captures the per-scene state of replayable objects through ReplayManagerSaveFile.
 * SaveCurrentScene asks each live object in both collections for its JSON and returns the file
 * paired with its name, ready for whoever writes it. Load is a coroutine that reads the file back
 * and matches each saved entry to a live object by replay ID. It hands that object its node and
 * reports progress through the loader's currentStep text, then sets the loader's state to
 * Finished. Both methods take the same two collections: replayables grouped by ordering level and
 * unreplayables keyed by replay ID.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.Serialization;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ZALRAZO.Unity.XR.SaveSystem
{
    public static class ReplayManagerSaveSystem
    {
        public const string FILE_NAME = "02_replayManagerSaveFile";

        /// <summary>
        /// Must be run as a coroutine; it yields one frame after each object it loads, so a large
        /// save spreads over many frames. A missing file, a file of another type, or a file from a
        /// different scene loads nothing but still ends with the state set to Finished.
        /// </summary>
        internal static IEnumerator Load(SaveSystemLoader loader, string saveDirectory,
            Dictionary<OrderingLevel, List<IReplayable>> replayables, SortedList<string, IReplayable> unreplayables)
        {
            loader.currentStep = "Ouverture du fichier";
            // The file is saveDirectory/02_replayManagerSaveFile.json, the same name
            // SaveCurrentScene returns with the extension added.
            var file = Path.Combine(saveDirectory, string.Format("{0}{1}", FILE_NAME, ReplayManagerSaveFile.EXTENSION));
            if (File.Exists(file))
            {
                var replayManagerSaveFile = BaseFile.DeserializeBase(file) as ReplayManagerSaveFile;

                if (replayManagerSaveFile is not null && replayManagerSaveFile.sceneName == SceneManager.GetActiveScene().name)
                {
                    loader.currentStep = "Chargement des données \"replay\" : 0%";
                    var idx = 0;
                    // Dividing by Count + 1 keeps the percentage below 100 inside the loop; with 3
                    // entries it shows 25, 50 and 75, and the 100% step is set after the loop.
                    var i = replayManagerSaveFile.replayablesToSave.Count + 1;
                    foreach (var item in replayManagerSaveFile.replayablesToSave)
                    {
                        ++idx;
                        loader.currentStep = string.Format("Chargement des données \"replay\" : {0}%", (int)((float)idx / i * 100));

                        // Lookup order is unreplayables by key first, then each ordering level in
                        // dictionary order, stopping at the first object whose replayId matches;
                        // an ID found in neither is skipped without yielding a frame.
                        if (!unreplayables.TryGetValue(item.Key, out var replayable))
                        {
                            foreach (var e in replayables)
                            {
                                replayable = e.Value.FirstOrDefault(x => x.replayId == item.Key);

                                if (replayable != null)
                                    break;
                            }
                        }
                        if (replayable != null)
                        {
                            // Chargement des états
                            try
                            {
                                // An object that throws is logged and loading goes on with the
                                // next entry.
                                replayable.LoadFromJSON(item.Value);
                            }
                            catch (Exception ex)
                            {
                                Debug.LogException(ex);
                            }
                            yield return null;
                        }
                    }

                    loader.currentStep = "Chargement des données \"replay\" : 100%";


                    loader.currentStep = "Chargement des données \"unreplay\" : 0%";
                    idx = 0;
                    // Chargement des données "unreplayables"
                    i = replayManagerSaveFile.unreplayablesToSave.Count + 1;
                    foreach (var item in replayManagerSaveFile.unreplayablesToSave)
                    {
                        ++idx;
                        loader.currentStep = string.Format("Chargement des données \"unreplay\" : {0}%", (int)((float)idx / i * 100));

                        // Unreplayable entries are matched only against the unreplayables
                        // collection, never against the ordering levels.
                        if (unreplayables.TryGetValue(item.Key, out var replayable))
                        {
                            // Chargement des états
                            try
                            {
                                replayable.LoadFromJSON(item.Value);
                            }
                            catch (Exception ex)
                            {
                                Debug.LogException(ex);
                            }
                            yield return null;
                        }
                    }

                    loader.currentStep = "Chargement des données \"unreplay\" : 100%";
                }
                replayManagerSaveFile = null;
            }

            loader.state = SaveSystemLoader.State.Finished;
        }

        /// <summary>
        /// Returns the wrapper even when saving fails part way: entries gathered before an
        /// exception stay in the file, and if building the file itself throws, baseFile stays null.
        /// </summary>
        internal static SaveSystemBaseFile SaveCurrentScene(Dictionary<OrderingLevel, List<IReplayable>> replayables, SortedList<string, IReplayable> unreplayables)
        {
            ReplayManagerSaveFile rms = null!;
            var ret = new SaveSystemBaseFile
            {
                fileName = ReplayManagerSaveSystem.FILE_NAME,
                baseFile = rms
            };

            try
            {
                rms = new ReplayManagerSaveFile
                {
                    header = new Core.Unity.Serialization.SerializationHeader
                    {
                        creationAuthor = string.Empty,
                        firstCreation = true,
                        lastAuthor = string.Empty,
                        lastEditTime = System.DateTime.Now,
                    },
                    sceneName = SceneManager.GetActiveScene().name
                };

                ret.baseFile = rms;

                // Tous les replayables avec replayID valide (obtenu par le cycle de vie pour les replayables
                // dans replayables)
                foreach (var pair in replayables)
                {
                    foreach (var item in pair.Value)
                    {
                        // Destroyed objects are skipped rather than asked to serialize.
                        if (item.IsDestroyed())
                            continue;

                        var jsonNode = TrySave(() => item.SaveToJSON());

                        if (jsonNode is not null)
                        {
                            // When two objects share a replay ID, the first in iteration order is
                            // kept and each later one is logged; the check is per map, so the same
                            // ID may appear once in each.
                            if (!rms.replayablesToSave.ContainsKey(item.replayId))
                            {
                                rms.replayablesToSave.Add(item.replayId, jsonNode);
                            }
                            else
                            {
                                Debug.LogErrorFormat("Cannot save the replayID {0} because it has already been saved", item.replayId);
                            }
                        }
                    }
                }

                // Tous les unreplayables
                foreach (var pair in unreplayables)
                {
                    var item = pair.Value;

                    if (item.IsDestroyed())
                        continue;

                    var jsonNode = TrySave(() => item.SaveToJSON());

                    if (jsonNode is not null)
                    {
                        if (!rms.unreplayablesToSave.ContainsKey(item.replayId))
                        {
                            rms.unreplayablesToSave.Add(item.replayId, jsonNode);
                        }
                        else
                        {
                            Debug.LogErrorFormat("Cannot save the replayID {0} because it has already been saved", item.replayId);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }

            return ret;
        }

        // One object failing to save is logged and the others are still saved.
        private static T TrySave<T>(Func<T> save)
        {
            try
            {
                return save();
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
                // For a reference type such as JSONNode this is null, which both callers treat as
                // nothing to save.
                return default;
            }
        }
    }
}
