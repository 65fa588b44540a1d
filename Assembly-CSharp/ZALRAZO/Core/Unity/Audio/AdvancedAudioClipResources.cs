/*
 * Holds a named set of AdvancedAudioClip entries and offers static lookup across loaded sets.
 * LoadAddressablesResources fills the shared list from assets labeled advancedAudioResources, then
 * InitializeAudioData runs each set's Init to resolve every entry's clip. TryGetAudioClip searches
 * that list, then the pooled ScriptableObject sets, then wraps a pooled AudioClip as a new entry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using Debug = UnityEngine.Debug;
using ZALRAZO.Core.Unity.Utils;

namespace ZALRAZO.Core.Unity.Audio
{
    [CreateAssetMenu(fileName = "AdvancedAudioClipResources", menuName = "ScriptableObjects/AdvancedAudioClip", order = 5)]
    public class AdvancedAudioClipResources : ScriptableObject
    {
        [SerializeField]
        private string _resourceName;

        /// <summary>
        /// Falls back to the asset name; lookups compare it case-insensitively.
        /// </summary>
        public string resourceName => !string.IsNullOrEmpty(_resourceName) ? _resourceName : name;
        
        [SerializeField] 
        AdvancedAudioClip[] _data;

        public AdvancedAudioClip[] data => _data;

        /// <summary>
        /// Case-insensitive, so "none" and "NONE" are rejected as well.
        /// </summary>
        public static bool IsValidId(string clipId)
        {
            return !string.Equals(clipId, AdvancedAudioClipID.NONE, StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(clipId);
        }
        
        /// <summary>
        /// LoadAddressablesResources must run first, since the list is null until then and reading
        /// Count would throw.
        /// </summary>
        internal static IEnumerator InitializeAudioData()
        {
            for (int i = 0; i < loadedResourcesFromAddressables.Count; i++)
            {
                yield return loadedResourcesFromAddressables[i].Init();
            }
        }

        public static List<AdvancedAudioClipResources> loadedResourcesFromAddressables { get; private set; }

        /// <summary>
        /// The list is created before loading starts, so any later call, even one made while
        /// loading is still running, only logs.
        /// </summary>
        internal static IEnumerator LoadAddressablesResources()
        {
            if (loadedResourcesFromAddressables == null)
            {
                if(loadedResourcesFromAddressables == null)
                    loadedResourcesFromAddressables = new List<AdvancedAudioClipResources>();
                yield return AddressablesUtils.LoadAllAddressablesWithLabel<AdvancedAudioClipResources>("advancedAudioResources", result =>
                {
                    loadedResourcesFromAddressables.Add(result);
                });
            }
            else
                Debug.LogFormat("Audio data already loaded");
            
            yield break;
        }
        public static bool TryGetAudioClip(string name, out AdvancedAudioClip audioClip)
        {
            var found = false;
            audioClip = null;
            if (IsValidId(name))
            {
                var audioGroup = String.Empty;
                var scriptableObj = String.Empty;
                var audioClipName = name;
                // With two or more slashes the greedy groups split "a/b/c/d" into resource "a/b",
                // group "c" and name "d". With fewer slashes, such as "Ui/Click", nothing matches
                // and the whole id is the name, with no resource or group filter.
                Match match = Regex.Match(name, AdvancedAudioClipID.ID_REGEX);
                if (match.Success)
                {
                    scriptableObj = match.Groups["scriptableObject"].Value;
                    audioGroup = match.Groups["audioGroup"].Value;
                    audioClipName = match.Groups["name"].Value; 
                }
                if (loadedResourcesFromAddressables != null)
                {
                    for (int i = 0; i < loadedResourcesFromAddressables.Count; i++)
                    {
                        // An empty resource part matches every set, so "/SFX/Click" searches all
                        // sets for Click in group SFX.
                        if(string.IsNullOrEmpty(scriptableObj) || string.Equals(loadedResourcesFromAddressables[i].resourceName, scriptableObj, StringComparison.OrdinalIgnoreCase))
                        {
                            if (loadedResourcesFromAddressables[i].TryGetClip(audioClipName, out audioClip, audioGroup))
                            {
                                found = true;
                                break;
                            }
                        }
                    }
                }
                else
                {
                    Debug.LogErrorFormat("Cannot load the audioclip {0}, because the addressables has not been loaded !", name);
                }
                
                //if not found, search the scriptable object pool
                if (!found)
                {
                    // Second source: sets returned by Pool<ScriptableObject> for
                    // ScriptableObjectPool, filtered by the same resource and group rules.
                    List<AdvancedAudioClipResources> audioClipResources = Pool<ScriptableObject>.GetObjectsOfType<AdvancedAudioClipResources>(typeof(ScriptableObjectPool));
                    for (int i = 0; i < audioClipResources.Count; i++)
                    {
                        if(string.IsNullOrEmpty(scriptableObj) || string.Equals(audioClipResources[i].resourceName, scriptableObj, StringComparison.OrdinalIgnoreCase))
                        {
                            if (audioClipResources[i].TryGetClip(audioClipName, out audioClip, audioGroup))
                            {
                                found = true;
                                break;
                            }
                        }
                    }
                }
                
                //if not found, search the clip pool
                if (!found)
                {
                    // The last resort looks up only the bare name, ignoring any resource or group
                    // part, and builds a new entry from the pooled clip.
                    var clip = Pool<AudioClip>.Get(audioClipName, typeof(AudioClipPool));
                    if (clip != null)
                    {
                        audioClip =
                            AudioManagerBase.GetAudioClip(clip, AudioGroup.SFX, 1, 1, 0.1f, 20, 1, false);
                        found = true;
                    }
                }
            }

            return found;
        }
        
        /// <summary>
        /// Runs each entry's Init in sequence, so one entry's addressable load finishes before the
        /// next one starts.
        /// </summary>
        private IEnumerator Init()
        {
            for (int i = 0; i < _data.Length; i++)
            {
                yield return _data[i].Init();
            }
        }

        /// <summary>
        /// Returns the first active entry whose name matches case-insensitively. A given audioGroup
        /// must equal the enum name exactly, so "SFX" matches AudioGroup.SFX but "sfx" matches
        /// nothing. Inactive or mismatched entries are skipped and the search goes on.
        /// </summary>
        public bool TryGetClip(string name, out AdvancedAudioClip clip, string audioGroup = null)
        {
            var result = false;
            clip = null;
            for (int i = 0; i < _data.Length; i++)
            {
                if (string.Equals(_data[i].name, name, StringComparison.OrdinalIgnoreCase) && _data[i].active)
                {
                    if (!string.IsNullOrEmpty(audioGroup))
                    {
                        if (_data[i].audioGroup.ToString() == audioGroup)
                        {
                            result = true;
                            clip = _data[i];
                            break;
                        }
                    }
                    else
                    {
                        result = true;
                        clip = _data[i];
                        break;
                    }
                }
            }
            return result;
        }
    }
}
