/*
 * Turns a floor type into footstep clips using the assigned library asset and plays one at random
 * through AudioManager. The last instance to wake becomes instance, and destroying any instance
 * clears it.
 */
using UnityEngine;
using System.Collections.Generic;
using ZALRAZO.Unity;
using ZALRAZO.Core.Unity.Audio;

namespace ZALRAZO.Unity.XR
{
    public class FloorTypeSoundsLibrary : MonoBehaviour
    {
        [System.NonSerialized]
        private static FloorTypeSoundsLibrary _instance;
        public static FloorTypeSoundsLibrary instance => _instance;

        [SerializeField]
        private FootStepsSoundsLibrarySO _footStepSoundsLibrarySO;

        private void Awake()
        {
            _instance = this;
        }

        private void OnDestroy()
        {
            _instance = null;
        }

        /// <summary>
        /// Only the first entry with a matching floor type is used; its clip IDs are resolved
        /// through AdvancedAudioClipResources and unresolved ones skipped, so the list may be
        /// empty. Null means no entry matches.
        /// </summary>
        public List<AudioClip> GetAudioListFromLibrary(FloorTypes key)
        {
            foreach(FootStepsLibraryDataSO data in _footStepSoundsLibrarySO.datas)
            {
                if(data.floorType == key)
                {
                    List<AudioClip> audioClipList = new List<AudioClip>();

                    if(data.audioClips != null && data.audioClips.Count > 0)
                    {
                        foreach(AdvancedAudioClipID audioClip in data.audioClips)
                        {
                            if (AdvancedAudioClipResources.TryGetAudioClip(audioClip.clipID, out AdvancedAudioClip clip)) audioClipList.Add(clip.clip);
                        }
                    }
                    return audioClipList;
                }
            }
            return null;
        }

        public void PlayFootStepSound(FloorTypes key, Vector3 position, float volume, float pitch, float minDistance, float maxDistance)
        {
            List<AudioClip> audioClips = GetAudioListFromLibrary(key);
            // A floor type with no library entry plays nothing.
            if (audioClips == null)
            {
                return;
            }
            AudioClip[] audioList = audioClips.ToArray();

            // Without an AudioManager nothing plays, though the clip list is still built.
            if (AudioManager.instance)
            {
                AudioManager.instance.PlayRandomOneShot(audioList, position, AudioManager.AudioGroup.SFX, volume, pitch, minDistance, maxDistance);
            }
        }
    }
}
