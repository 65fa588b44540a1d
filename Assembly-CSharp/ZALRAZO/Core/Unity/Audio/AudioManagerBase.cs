/*
 * Plays AdvancedAudioClip instances through a growing pool of AudioSource children of this
 * component. Every Play overload ends in Play(AdvancedAudioClip, ...), which takes a free pooled
 * source, parents it to the target, routes it to the mixer group named after the clip's
 * AudioGroup, and sets its priority by group. A looping clip plays until stopped elsewhere, while
 * a one-shot starts a coroutine that returns its source to the manager once it falls silent. The
 * class also drives mixer volumes and snapshots, picks random clips, and loads clips from files on
 * disk.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Networking;

namespace ZALRAZO.Core.Unity.Audio
{
    public abstract class AudioManagerBase : CoreMonoBehaviour
    {
        protected static AudioManagerBase _instance;
        public static AudioManagerBase instance { get { return _instance; } }

        [SerializeField]
        AudioMixer _masterAudioMixer = null;
        public AudioMixer masterAudioMixer { get { return _masterAudioMixer; } }
        /// <summary>
        /// Holds every source made by CreateAudioSource for later reuse; the capacity of 10 is only
        /// an initial size, not a limit.
        /// </summary>
        public List<AudioSource> audioSourcePool { get; private set; } = new List<AudioSource>(10);

        public virtual void SetAudioGroupVolumeLevel(AudioGroup audioGroup, float level)
        {
            // Maps each group to the name of an exposed mixer parameter; an unlisted enum value
            // leaves the name empty, and then nothing is set.
            string volumenPropertyName = string.Empty;
            switch (audioGroup)
            {
                case AudioGroup.Master:
                    volumenPropertyName = "masterVolume";
                    break;
                case AudioGroup.Ambient:
                    volumenPropertyName = "ambientVolume";
                    break;
                case AudioGroup.SFX:
                    volumenPropertyName = "sfxVolume";
                    break;
                case AudioGroup.Voices:
                    volumenPropertyName = "voicesVolume";
                    break;
                case AudioGroup.Music:
                    volumenPropertyName = "musicVolume";
                    break;
            }

            if (!string.IsNullOrEmpty(volumenPropertyName))
            {
                try
                {
                    if (masterAudioMixer != null)
                    {
                        masterAudioMixer.SetFloat(volumenPropertyName, level);
                    }
                }
                catch (System.Exception ex)
                {
                    UnityEngine.Debug.LogException(ex);
                }
            }
        }

        public virtual void TransitionToSnapshot(string snapshotName, float duration)
        {
            AudioMixerSnapshot snapshot = null;
            // If the mixer is null, the resulting exception is logged and snapshot stays null, so
            // no transition happens.
            try
            {
                snapshot = masterAudioMixer.FindSnapshot(snapshotName);
            }
            catch (System.Exception ex)
            {
                UnityEngine.Debug.LogException(ex);
            }

            // The implicit Unity object check also skips a snapshot that has been destroyed.
            if (snapshot)
            {
                snapshot.TransitionTo(duration);
            }
        }

        public virtual AdvancedAudioClip PlayRandom(string[] audioClipNames, Transform target, Vector3? position = null)
        {
            if (audioClipNames != null && audioClipNames.Length > 0)
            {
                AdvancedAudioClip clip = GetRandomClip(audioClipNames);
                Play(clip, target, position);
            }
            return null;
        }

        public AdvancedAudioClip PlayRandom(AdvancedAudioClipID[] audioClips, Transform target, Vector3? position = null)
        {
            // A null array yields an empty name list, so this returns null without playing.
            string[] clipNames = AdvancedAudioClipIDsToString(audioClips);
            if (clipNames.Length > 0)
            {
                return PlayRandom(clipNames, target, position);
            }
            return null;
        }

        public AdvancedAudioClip PlayRandom(AdvancedAudioClip[] audioClips, Transform target, Vector3? position = null)
        {
            if (audioClips != null && audioClips.Length > 0)
            {
                AdvancedAudioClip clip = GetRandomClip(audioClips);
                Play(clip, target, position);
            }
            return null;
        }

        public AdvancedAudioClip Play(string audioClipName, Transform target, Vector3? position = null)
        {
            AdvancedAudioClip clip;
            // The looked-up clip is returned even when the Play call below declines to play it.
            if (AdvancedAudioClipResources.TryGetAudioClip(audioClipName, out clip))
                Play(clip, target, position);
            return clip;
        }

        public AdvancedAudioClip Play(AdvancedAudioClipID clipID, Transform target, Vector3? position = null)
        {
            if (clipID != null)
                return Play(clipID.clipID, target, position);
            return null;
        }

        public AudioSource Play(AdvancedAudioClip audioClip, Transform target, Vector3? localPosition = null)
        {
            AudioSource source = null;
            // Returns a null source unless the clip has audio data and is both active and
            // playable.
            if (audioClip != null && audioClip.clip != null && audioClip.active && audioClip.canPlay)
            {
                source = GetFreeAudioSource();
                source.enabled = true;
                // currentSource tracks only the latest source for this clip, while audioSources
                // collects every source the clip has used, without duplicates.
                audioClip.currentSource = source;
                if (!audioClip.audioSources.Contains(source))
                {
                    audioClip.audioSources.Add(source);
                }

                // With no position given, the source sits at the origin of its parent.
                Vector3 finalpos = Vector3.zero;
                if (localPosition != null && localPosition.HasValue)
                {
                    finalpos = localPosition.Value;
                }

                // If the target is gone, the source keeps its current parent and the position
                // applies relative to that parent.
                if (!IGameObjectHelper.IsComponentDestroyed(target))
                {
                    source.transform.SetParent(target);
                    source.transform.localPosition = finalpos;
                }
                else
                {
                    source.transform.localPosition = finalpos;
                }

                // Volume, pitch, distances, blend, loop flag, mixer group and priority all come
                // from the clip, overwriting whatever the pooled source held before.
                SetAudioSourceAttributes(ref source, audioClip);
                source.clip = audioClip.clip;
                // Looping clips use Play and keep the source busy until stopped elsewhere; only
                // one-shots are watched and handed back.
                if (audioClip.loop)
                {
                    source.Play();
                }
                else
                {
                    // PlayOneShot takes its level from source.volume, which
                    // SetAudioSourceAttributes set to the clip volume.
                    source.PlayOneShot(audioClip.clip);
                    StartCoroutine(WaitForOneShot(audioClip));
                }
            }
            return source;
        }

        IEnumerator WaitForOneShot(AdvancedAudioClip audioClip)
        {
            // Checked every frame. Because each Play of the same clip overwrites currentSource,
            // this waits on whichever source was assigned last.
            yield return new WaitUntil(() => audioClip.currentSource == null || !audioClip.currentSource.isPlaying);
            // Reparenting under the manager keeps the pooled source alive if the target is later
            // destroyed, and clearing clip and currentSource marks it as released.
            if (!IGameObjectHelper.IsComponentDestroyed(audioClip.currentSource))
            {
                audioClip.currentSource.transform.SetParent(transform);
                audioClip.currentSource.clip = null;
                audioClip.currentSource = null;
            }
        }

        protected void SetAudioSourceAttributes(ref AudioSource audioSource, AdvancedAudioClip clip)
        {
            SetAudioSourceAttributes(ref audioSource, clip.audioGroup, clip.volume, clip.pitch,
                clip.minDistance, clip.maxDistance, clip.spatialBlend, clip.loop);
        }

        protected void SetAudioSourceAttributes(ref AudioSource audioSource, AudioGroup audioGroup, float volume,
            float pitch, float minDistance, float maxDistance, float spatialBlend, bool loop = false)
        {
            try
            {
                if (masterAudioMixer != null)
                {
                    // The enum name is used as the group path, for example AudioGroup.SFX searches
                    // "SFX". If no group matches, the [0] access throws; the exception is logged
                    // and the previous output group is kept.
                    audioSource.outputAudioMixerGroup = masterAudioMixer.FindMatchingGroups(audioGroup.ToString())[0];
                }
            }
            catch (System.Exception ex)
            {
                UnityEngine.Debug.LogException(ex);
            }
            
            audioSource.volume = volume;
            audioSource.pitch = pitch;
            audioSource.minDistance = minDistance;
            audioSource.maxDistance = maxDistance;
            audioSource.loop = loop;
            audioSource.spatialBlend = spatialBlend;

            // Unity's spatializer plugin is turned off; positioning relies only on spatialBlend
            // and the distance settings.
            audioSource.spatialize = false;
            audioSource.spatializePostEffects = false;
            // In Unity, a priority of 0 is most important and 256 least, so Voices (5) are the
            // last to be culled when voices run short and Music (250) the first.
            switch (audioGroup)
            {
                case AudioGroup.Master:
                    audioSource.priority = 50;
                    break;

                case AudioGroup.Ambient:
                    audioSource.priority = 128;
                    break;

                case AudioGroup.SFX:
                    audioSource.priority = 150;
                    break;

                case AudioGroup.Voices:
                    audioSource.priority = 5;
                    break;

                case AudioGroup.Music:
                    audioSource.priority = 250;
                    break;
            }
        }

        public AudioSource GetFreeAudioSource()
        {
            AudioSource source = null;
            // Takes the first pooled source that still exists and is not playing, and re-enables
            // its GameObject if it was deactivated.
            for (int i = 0; i < audioSourcePool.Count; i++)
            {
                if (!IGameObjectHelper.IsComponentDestroyed(audioSourcePool[i]) && !audioSourcePool[i].isPlaying)
                {
                    source = audioSourcePool[i];
                    if (!source.gameObject.activeSelf)
                        source.gameObject.SetActive(true);
                    // A source that is active in the hierarchy can be used where it is; otherwise
                    // an inactive ancestor would keep it silent, so it is moved under this
                    // manager.
                    if (source.gameObject.activeInHierarchy)
                        break;
                    source.transform.SetParent(transform);
                    break;
                }
            }

            // A candidate that the helper reports as destroyed is replaced by a newly created
            // source, which is added to the pool.
            if (IGameObjectHelper.IsComponentDestroyed(source))
            {
                source = CreateAudioSource();
            }

            return source;
        }

        protected virtual AudioSource CreateAudioSource(int minDistance = 1, int maxDistance = 20)
        {
            // The source lives on its own child GameObject so it can be reparented to a target
            // without moving the manager.
            GameObject childAudio = new GameObject("AudioSource", new System.Type[] { typeof(AudioSource) });
            childAudio.transform.SetParent(transform);
            childAudio.transform.localScale = Vector3.one;

            AudioSource newAudioSource = childAudio.GetComponent<AudioSource>();
            newAudioSource.playOnAwake = false;
            // Rolloff mode and Doppler level persist, but Play later overwrites the distances and
            // spatialBlend with the clip's values.
            newAudioSource.rolloffMode = AudioRolloffMode.Linear;
            newAudioSource.minDistance = minDistance;
            newAudioSource.maxDistance = maxDistance;
            newAudioSource.spatialBlend = 1;
            newAudioSource.dopplerLevel = 0;
            newAudioSource.loop = false;

            audioSourcePool.Add(newAudioSource);

            return newAudioSource;
        }

        public static AdvancedAudioClip GetRandomClip(AdvancedAudioClip[] audioClips)
        {
            if (audioClips != null && audioClips.Length > 0)
            {
                // Random.Range with int arguments excludes its upper bound, so a length of 3 gives
                // an index from 0 to 2.
                int index = Random.Range(0, audioClips.Length);
                return audioClips[index];
            }
            return null;
        }

        public static string[] AdvancedAudioClipIDsToString(AdvancedAudioClipID[] audioClips)
        {
            // A null input gives an empty array instead of null. The caller relies on this when it
            // checks Length.
            string[] clipNames = new string[audioClips != null ? audioClips.Length : 0];

            if(audioClips != null && audioClips.Length > 0)
            {
                for(int i = 0; i < audioClips.Length; i++)
                {
                    clipNames[i] = audioClips[i].clipID;
                }
            }

            return clipNames;
        }

        public static AdvancedAudioClip GetRandomClip(string[] audioClips)
        {
            if (audioClips != null && audioClips.Length > 0)
            {
                // Draws names without replacement until one resolves. For ["a","b","c"] where only
                // "c" exists, there are at most three lookups, and the method returns null if none
                // of them resolve.
                List<string> clipList = new List<string>(audioClips);
                do
                {
                    int clipRandomIndex = Random.Range(0, clipList.Count);
                    string clipName = clipList[clipRandomIndex];
                    clipList.RemoveAt(clipRandomIndex);
                    AdvancedAudioClip clip;
                    if(AdvancedAudioClipResources.TryGetAudioClip(clipName, out clip))
                        return clip;
                } while (clipList.Count > 0);
            }
            return null;
        }

        public static AdvancedAudioClip GetRandomClip(UnityEngine.AudioClip[] audioClips,
            AudioGroup audioGroup, float volume, float pitch, float minDistance, float maxDistance, float spatialBlend, bool loop = false)
        {
            if (audioClips != null && audioClips.Length > 0)
            {
                // Wraps one raw AudioClip chosen at random, using the supplied playback settings.
                int index = Random.Range(0, audioClips.Length);
                return GetAudioClip(audioClips[index], audioGroup, volume, pitch, minDistance, maxDistance, spatialBlend, loop);
            }
            return null;
        }

        public static AdvancedAudioClip GetAudioClip(string audioClipName,
            AudioGroup audioGroup, float volume, float pitch, float minDistance, float maxDistance, float spatialBlend, bool loop = false)
        {
            // The clip is resolved by name through Pool<AudioClip> with the AudioClipPool type,
            // then wrapped like a raw clip.
            return GetAudioClip(Pool<AudioClip>.Get(audioClipName, typeof(AudioClipPool)), audioGroup, volume, pitch, minDistance, maxDistance, spatialBlend, loop);
        }

        public static AdvancedAudioClip GetAudioClip(UnityEngine.AudioClip audioClip,
            AudioGroup audioGroup = AudioGroup.SFX, float volume = 1f, float pitch = 1f, float minDistance = 0.1f, float maxDistance = 20f, float spatialBlend = 1, bool loop = false)
        {
            return new AdvancedAudioClip
            {
                clip = audioClip,
                audioGroup = audioGroup,
                volume = volume,
                pitch = pitch,
                minDistance = minDistance,
                maxDistance = maxDistance,
                spatialBlend = spatialBlend,
                loop = loop
            };
        }

        /// <summary>
        /// Must be run as a coroutine. A missing file or an extension other than mp3, ogg or wav
        /// does nothing, and a failed request is logged and leaves advancedAudioClip.clip
        /// unchanged.
        /// </summary>
        public static IEnumerator LoadAudioClipFromPath(string audioPath, AdvancedAudioClip advancedAudioClip)
        {
            if (System.IO.File.Exists(audioPath))
            {
                string extension = System.IO.Path.GetExtension(audioPath);
                AudioType type = AudioType.UNKNOWN;
                // The extension comparison ignores case, so ".WAV" maps to AudioType.WAV.
                switch (extension.ToLower())
                {
                    case ".mp3": type = AudioType.MPEG; break;
                    case ".ogg": type = AudioType.OGGVORBIS; break;
                    case ".wav": type = AudioType.WAV; break;
                }

                if (type != AudioType.UNKNOWN)
                {
                    UnityWebRequest webRequest = UnityWebRequestMultimedia.GetAudioClip(audioPath, type);
                    yield return webRequest.SendWebRequest();
                    if(webRequest.result != UnityWebRequest.Result.Success)
                    {
                        UnityEngine.Debug.LogError(webRequest.error);
                    }
                    else
                    {
                        UnityEngine.AudioClip audioClip = DownloadHandlerAudioClip.GetContent(webRequest);
                        if (audioClip != null)
                        {
                            advancedAudioClip.clip = audioClip;
                        }
                    }
                }
            }
        }
    }
}
