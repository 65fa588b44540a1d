using ZALRAZO.Core.Unity.Validator;
using ZALRAZO.Core.Utils;
using ZALRAZO.Core.Utils.Log;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.Audio;

using Debug = UnityEngine.Debug;
using ILogger = ZALRAZO.Core.Utils.Log.ILogger;
using ZALRAZO.Core.Unity.Interfaces;
using ZALRAZO.Core.Unity;

namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// Scene-wide audio service: hands out pooled AudioSources for one-shot and looping playback,
    /// and drives mixer group volumes and snapshots. Only one instance survives; any extra copy
    /// destroys itself in Awake.
    /// </summary>
    public class AudioManager : ZALRAZO.Core.Unity.Audio.AudioManagerBase, IGameObject
    {
        /// <summary> An enum for audio group target. </summary>
        public enum AudioGroup
        {
            /// <summary> Implicitly audio group "MasterAudio" will be the target XD. </summary>
            Master,
            /// <summary> Implicitly audio group "AmbientAudio" will be the target XD. </summary>
            Ambient,
            /// <summary> Implicitly audio group "SfxAudio" will be the target XD. </summary>
            SFX,
            /// <summary> Implicitly audio group "VoicesAudio" will be the target XD. </summary>
            Voices,
            /// <summary> Implicitly audio group "MusicAudio" will be the target XD. </summary>
            Music
        }

        /// <summary>
        /// Set by the first Awake or by GetOrCreateInstance; Unity's overloaded null check makes it
        /// read as null again once that object is destroyed.
        /// </summary>
        private static AudioManager _instance;

        /// <summary> The master audio mixer. </summary>
        [Required]
        public AudioMixer masterAudioMixer;

        /// <summary> Pool of <see cref="UnityEngine.AudioSource">AudioSources</see>. </summary>
        public List<AudioSource> audioSourcePool { get { return _audioSourcePool; } }
        /// <summary>
        /// Grows on demand through CreateAudioSource and never shrinks; destroyed entries stay in
        /// the list and are skipped when searching.
        /// </summary>
        private List<AudioSource> _audioSourcePool = new List<AudioSource>(10);

        /// <summary>
        ///   <para>Should be used as Singleton.</para>
        ///   <para>If there is no <see cref="AudioManager"/> instance, this method will create a new one.</para>
        /// </summary>
        public static AudioManager instance
        {
            get
            {
                // Every read may instantiate a prefab, so cache the result in hot paths rather
                // than reading this property repeatedly.
                return GetOrCreateInstance();
            }
        }

        /// <summary> If there is not instance, it will create a new one. </summary>
        /// <returns><see cref="AudioManager"/> instance.</returns>
        public static AudioManager GetOrCreateInstance()
        {
            // Outside play mode it returns null instead of creating objects in the editor, so
            // callers must handle null.
            if(Application.isPlaying == false)
            {
                return null;
            }
            // Creation is skipped once the application is quitting, so no new manager is spawned
            // during teardown; the result can then be null.
            if(_instance == null && PreDefaultTime.applicationQuit == false)
            {
                // The manager comes from a prefab registered under "AudioManager" in the prefab
                // pool; if that lookup gives null, nothing is created and null is returned.
                GameObject prefab = Pool<GameObject>.Get("AudioManager", typeof(PrefabPool));
                if(prefab != null)
                {
                    GameObject go = Instantiate(prefab);
                    // Awake of the new copy normally assigns _instance before this line runs; this
                    // assignment keeps the same reference.
                    _instance = go.GetComponent<AudioManager>();
                }
            }

            return _instance;
        }

        #region MonoBehaviour Methods

        private void Awake()
        {
            // A copy already registered wins, so a manager placed in a scene and one created on
            // demand never coexist.
            if(_instance == null)
            {
                _instance = this;

                // Subscribes only for the surviving instance, so a destroyed duplicate never
                // receives mixer volume messages.
                NotifyManager.instance.OnMessage += OnMessage;
            }
            else
            {
                Destroy(gameObject);
            }
        }

        private void OnDestroy()
        {
            // Checks isInstantiated instead of reading NotifyManager.instance, so no notify
            // manager is touched or recreated while shutting down.
            if (NotifyManager.isInstantiated)
            {
                NotifyManager.instance.OnMessage -= OnMessage;
            }
        }

        #endregion

        private void OnMessage(MonoBehaviour sender, string message, params object[] parameters)
        {
            switch (message)
            {
                case "change_mixer_volume":
                    
                    // Expects parameters[0] to be a boxed AudioGroup and parameters[1] a boxed
                    // float; other types make these casts throw.
                    AudioGroup audioGroup = (AudioGroup)parameters[0];
                    float volume = (float)parameters[1]; // Linear

                    // Converts a linear gain to decibels: 1 gives 0 dB, 0.5 about -6 dB, 0.1 gives
                    // -20 dB. A volume of 0 gives negative infinity, and a negative volume gives
                    // NaN.
                    SetAudioGroupVolumeLevel(audioGroup, Mathf.Log10(volume) * 20.0f); // Logaritmic whit a x20 multiplier

                    break;
            }
        }

        /// <summary>
        /// Level is in decibels and is written to the mixer parameter exposed under the matching
        /// name; a value outside the enum leaves the name empty and changes nothing.
        /// </summary>
        public void SetAudioGroupVolumeLevel(AudioGroup audioGroup, float level)
        {
            string audioGroupName = string.Empty;
            switch (audioGroup)
            {
                case AudioGroup.Master:
                    audioGroupName = "masterVolume";
                    break;
                case AudioGroup.Ambient:
                    audioGroupName = "ambientVolume";
                    break;
                case AudioGroup.SFX:
                    audioGroupName = "sfxVolume";
                    break;
                case AudioGroup.Voices:
                    audioGroupName = "voicesVolume";
                    break;
                case AudioGroup.Music:
                    audioGroupName = "musicVolume";
                    break;
            }

            if (!string.IsNullOrEmpty(audioGroupName))
            {
                try
                {
                    // Each name must be an exposed parameter on masterAudioMixer. A missing name
                    // makes SetFloat return false with no exception, so the catch only logs real
                    // errors such as an unassigned mixer.
                    masterAudioMixer.SetFloat(audioGroupName, level);
                }
                catch(Exception e)
                {
                    Debug.LogException(e);
                }
            }

        }

        /// <summary>
        /// A snapshot name that is not found, or a failed lookup, leaves the current mix unchanged.
        /// </summary>
        public void TransitionToSnapshot(string snapshotName, float duration)
        {
            AudioMixerSnapshot snapshot = null;
            try
            {
                snapshot = masterAudioMixer.FindSnapshot(snapshotName);
            }
            catch(Exception e)
            {
                Debug.LogException(e);
            }

            if(snapshot)
            {
                snapshot.TransitionTo(duration);
            }
        }

        /// <summary>
        /// Returns null for a null or empty array; otherwise picks one name at random, since the
        /// int overload of Random.Range excludes its upper bound, and loads it from the clip pool,
        /// which can itself give null.
        /// </summary>
        public static AudioClip GetRandomClip(string[] audioClips)
        {
            if (audioClips != null && audioClips.Length > 0)
            {
                return Pool<AudioClip>.Get(audioClips[UnityEngine.Random.Range(0, audioClips.Length)], typeof(AudioClipPool));
            }
            else
                return null;
        }

        #region PlayOneShot
        /// <summary>
        /// <para>Plays an AudioClip once.</para>
        /// <para>-The AudioClip played will be attached to a AudioSource in the specified position.</para>
        /// <para>-The AudioSource's transform will have <see cref="NotifyManager"/> as parent.</para>
        /// <para>-The AudioSource's transform could be modified in its position, but it cannot be attached to any other transform.</para>
        /// <para></para>
        /// <para>If <see cref="NotifyManager"/> is deleted, the AudioSource instance will be deleted.</para>
        /// <para>If the AudioClip finish playing the AudioSource instance will be inactivated.</para>
        /// </summary>
        /// <param name="audioClip">Audio clip to play.</param>
        /// <param name="position">Position where is played.</param>
        /// <param name="audioGroup">Implicitly is <see cref="AudioGroup.SFX"/>.</param>
        /// <param name="volume">Implicitly is 1.</param>
        /// <param name="pitch">Implicitly is 1.</param>
        /// <param name="minDistance">Set the Min distance AudioSource param. Implicitly is 1.</param>
        /// <param name="maxDistance">Set the Max distance AudioSource param. Implicitly is 20.</param>
        /// <param name="sendMessage">If true, when the AudioClip has finish playing, it will send a message "audioclip_played".</param>
        /// <param name="spatialBlend">Implicitly is 1.</param>
        public AudioSource PlayOneShot(AudioClip audioClip, Vector3 position, AudioGroup audioGroup = AudioGroup.SFX, float volume = 1f, float pitch = 1f, float minDistance = 1f, float maxDistance = 20f, bool sendMessage = true, float spatialBlend = 1f)
        {
            // A null clip logs an error and returns null without taking a pooled source, so
            // callers must handle null.
            AudioSource playingAudioSource = null;

            if (audioClip != null)
            {
                playingAudioSource = GetFreeAudioSource();

                // A reused source may still have a parent from an earlier call, so it is moved
                // back under the manager before being placed.
                playingAudioSource.transform.SetParent(transform);
                playingAudioSource.transform.position = position;

                SetAudioSourceAttributes(ref playingAudioSource, audioGroup, volume, pitch, minDistance, maxDistance, spatialBlend);

                // Volume is applied through audioSource.volume only; this overload passes no
                // volume scale to PlayOneShot.
                playingAudioSource.PlayOneShot(audioClip);

                // The coroutine lives on the manager, so disabling or destroying the manager stops
                // it and then no "audioclip_played" message is sent.
                StartCoroutine(OnAudioClipPlayed(playingAudioSource, sendMessage));
            }
            else
            {
                Debug.LogError("Parameter AudioClip audioClip is null.");
            }

            return playingAudioSource;
        }

        /// <summary>
        /// <para>Plays an AudioClip once.</para>
        /// <para>-The AudioClip played will be attached to a AudioSource in the specified position.</para>
        /// <para>-The AudioSource's transform will have <see cref="NotifyManager"/> as parent.</para>
        /// <para>-The AudioSource's transform could be modified in its position, but it cannot be attached to any other transform.</para>
        /// <para></para>
        /// <para>If <see cref="NotifyManager"/> is deleted, the AudioSource instance will be deleted.</para>
        /// <para>If the AudioClip finish playing the AudioSource instance will be inactivated.</para>
        /// </summary>
        /// <param name="audioClip">Audio clip to play.</param>
        /// <param name="target">If the target is not null, the position of the new audio source apper in the target position.</param>
        /// <param name="audioGroup">Implicitly is <see cref="AudioGroup.SFX"/>.</param>
        /// <param name="volume">Implicitly is 1.</param>
        /// <param name="pitch">Implicitly is 1.</param>
        /// <param name="minDistance">Set the Min distance AudioSource param. Implicitly is 1.</param>
        /// <param name="maxDistance">Set the Max distance AudioSource param. Implicitly is 20.</param>
        /// <param name="sendMessage">If true, when the AudioClip has finish playing, it will send a message "audioclip_played".</param>
        /// <param name="spatialBlend">Implicitly is 1.</param>
        public AudioSource PlayOneShot(AudioClip audioClip, Transform target, AudioGroup audioGroup = AudioGroup.SFX, float volume = 1f, float pitch = 1f, float minDistance = 1f, float maxDistance = 20f, bool sendMessage = true, float spatialBlend = 1f)
        {
            AudioSource playingAudioSource = null;

            if (audioClip != null)
            {
                playingAudioSource = GetFreeAudioSource();

                // A null target leaves the source at the scene root at the world origin. A
                // non-null target takes the source with it, so destroying the target also destroys
                // the pooled source.
                playingAudioSource.transform.parent = target;
                playingAudioSource.transform.localPosition = Vector3.zero;

                SetAudioSourceAttributes(ref playingAudioSource, audioGroup, volume, pitch, minDistance, maxDistance, spatialBlend);

                // Volume is applied through audioSource.volume only; this overload passes no
                // volume scale to PlayOneShot.
                playingAudioSource.PlayOneShot(audioClip);

                StartCoroutine(OnAudioClipPlayed(playingAudioSource, sendMessage));
            }
            else
            {
                Debug.LogError("Parameter AudioClip audioClip is null.");
            }

            return playingAudioSource;
        }

        /// <summary>
        /// <para>Plays an AudioClip once.</para>
        /// <para>-The AudioClip played will be attached to a AudioSource in the specified position.</para>
        /// <para>-The AudioSource's transform will have <see cref="NotifyManager"/> as parent.</para>
        /// <para>-The AudioSource's transform could be modified in its position, but it cannot be attached to any other transform.</para>
        /// <para></para>
        /// <para>If <see cref="NotifyManager"/> is deleted, the AudioSource instance will be deleted.</para>
        /// <para>If the AudioClip finish playing the AudioSource instance will be inactivated.</para>
        /// </summary>
        /// <param name="audioClipName">Audio clip to play.</param>
        /// <param name="position">Position where is played.</param>
        /// <param name="audioGroup">Implicitly is <see cref="AudioGroup.SFX"/>.</param>
        /// <param name="volume">Implicitly is 1.</param>
        /// <param name="pitch">Implicitly is 1.</param>
        /// <param name="minDistance">Set the Min distance AudioSource param. Implicitly is 1.</param>
        /// <param name="maxDistance">Set the Max distance AudioSource param. Implicitly is 20.</param>
        /// <param name="sendMessage">If true, when the AudioClip has finish playing, it will send a message "audioclip_played".</param>
        /// <param name="spatialBlend">Implicitly is 1.</param>
        public AudioSource PlayOneShot(string audioClipName, Vector3 position, AudioGroup audioGroup = AudioGroup.SFX, float volume = 1f, float pitch = 1f, float minDistance = 1f, float maxDistance = 20f, bool sendMessage = true, float spatialBlend = 1f)
        {
            // A name missing from the clip pool reaches the clip overload as null, which logs an
            // error and returns null.
            AudioClip audioClip = null;

            audioClip = Pool<AudioClip>.Get(audioClipName, typeof(AudioClipPool));

            return PlayOneShot(audioClip, position, audioGroup, volume, pitch, minDistance, maxDistance, sendMessage, spatialBlend);
        }

        /// <summary>
        /// <para>Plays an AudioClip once.</para>
        /// <para>-The AudioClip played will be attached to a AudioSource in the specified position.</para>
        /// <para>-The AudioSource's transform will have <see cref="NotifyManager"/> as parent.</para>
        /// <para>-The AudioSource's transform could be modified in its position, but it cannot be attached to any other transform.</para>
        /// <para></para>
        /// <para>If <see cref="NotifyManager"/> is deleted, the AudioSource instance will be deleted.</para>
        /// <para>If the AudioClip finish playing the AudioSource instance will be inactivated.</para>
        /// </summary>
        /// <param name="audioClipName">Audio clip to play.</param>
        /// <param name="target">If the target is not null, the position of the new audio source apper in the target position.</param>
        /// <param name="audioGroup">Implicitly is <see cref="AudioGroup.SFX"/>.</param>
        /// <param name="volume">Implicitly is 1.</param>
        /// <param name="pitch">Implicitly is 1.</param>
        /// <param name="minDistance">Set the Min distance AudioSource param. Implicitly is 1.</param>
        /// <param name="maxDistance">Set the Max distance AudioSource param. Implicitly is 20.</param>
        /// <param name="sendMessage">If true, when the AudioClip has finish playing, it will send a message "audioclip_played".</param>
        /// <param name="spatialBlend">Implicitly is 1.</param>
        public AudioSource PlayOneShot(string audioClipName, Transform target, AudioGroup audioGroup = AudioGroup.SFX, float volume = 1f, float pitch = 1f, float minDistance = 1f, float maxDistance = 20f, bool sendMessage = true, float spatialBlend = 1f)
        {
            AudioClip audioClip = null;

            audioClip = Pool<AudioClip>.Get(audioClipName, typeof(AudioClipPool));

            return PlayOneShot(audioClip, target, audioGroup, volume, pitch, minDistance, maxDistance, sendMessage, spatialBlend);
        }

        /// <summary>
        /// <para>Plays a random AudioClip in the audio clips array once.</para>
        /// <para>-The AudioClip played will be attached to a AudioSource in the specified position.</para>
        /// <para>-The AudioSource's transform will have <see cref="NotifyManager"/> as parent.</para>
        /// <para>-The AudioSource's transform could be modified in its position, but it cannot be attached to any other transform.</para>
        /// <para></para>
        /// <para>If <see cref="NotifyManager"/> is deleted, the AudioSource instance will be deleted.</para>
        /// <para>If the AudioClip finish playing the AudioSource instance will be inactivated.</para>
        /// </summary>
        /// <param name="audioClipNames">Audio clip names array. This method get an real AudioClip of the array with a random index.</param>
        /// <param name="position">Position where is played.</param>
        /// <param name="audioGroup">Implicitly is <see cref="AudioGroup.SFX"/>.</param>
        /// <param name="volume">Implicitly is 1.</param>
        /// <param name="pitch">Implicitly is 1.</param>
        /// <param name="minDistance">Set the Min distance AudioSource param. Implicitly is 1.</param>
        /// <param name="maxDistance">Set the Max distance AudioSource param. Implicitly is 20.</param>
        /// <param name="sendMessage">If true, when the AudioClip has finish playing, it will send a message "audioclip_played".</param>
        /// <param name="spatialBlend">Implicitly is 1.</param>
        public void PlayRandomOneShot(string[] audioClipNames, Vector3 position, AudioGroup audioGroup = AudioGroup.SFX, float volume = 1f, float pitch = 1f, float minDistance = 1f, float maxDistance = 20f, bool sendMessage = true, float spatialBlend = 1f)
        {
            // A null or empty array plays nothing and logs nothing; a chosen name that cannot be
            // loaded still logs through PlayOneShot.
            if (audioClipNames != null && audioClipNames.Length > 0)
            {
                AudioClip audioClip = GetRandomClip(audioClipNames);

                PlayOneShot(audioClip, position, audioGroup, volume, pitch, minDistance, maxDistance, sendMessage, spatialBlend);
            }
        }

        /// <summary>
        /// <para>Plays a random AudioClip in the audio clips array once.</para>
        /// <para>-The AudioClip played will be attached to a AudioSource in the specified position.</para>
        /// <para>-The AudioSource's transform will have <see cref="NotifyManager"/> as parent.</para>
        /// <para>-The AudioSource's transform could be modified in its position, but it cannot be attached to any other transform.</para>
        /// <para></para>
        /// <para>If <see cref="NotifyManager"/> is deleted, the AudioSource instance will be deleted.</para>
        /// <para>If the AudioClip finish playing the AudioSource instance will be inactivated.</para>
        /// </summary>
        /// <param name="audioClipNames">Audio clip names array. This method get an real AudioClip of the array with a random index.</param>
        /// <param name="target">If the target is not null, the position of the new audio source apper in the target position.</param>
        /// <param name="audioGroup">Implicitly is <see cref="AudioGroup.SFX"/>.</param>
        /// <param name="volume">Implicitly is 1.</param>
        /// <param name="pitch">Implicitly is 1.</param>
        /// <param name="minDistance">Set the Min distance AudioSource param. Implicitly is 1.</param>
        /// <param name="maxDistance">Set the Max distance AudioSource param. Implicitly is 20.</param>
        /// <param name="sendMessage">If true, when the AudioClip has finish playing, it will send a message "audioclip_played".</param>
        /// <param name="spatialBlend">Implicitly is 1.</param>
        public void PlayRandomOneShot(string[] audioClipNames, Transform target, AudioGroup audioGroup = AudioGroup.SFX, float volume = 1f, float pitch = 1f, float minDistance = 1f, float maxDistance = 20f, bool sendMessage = true, float spatialBlend = 1f)
        {
            if (audioClipNames != null && audioClipNames.Length > 0)
            {
                AudioClip audioClip = GetRandomClip(audioClipNames);

                PlayOneShot(audioClip, target, audioGroup, volume, pitch, minDistance, maxDistance, sendMessage, spatialBlend);
            }
        }

        /// <summary>
        /// <para>Plays a random AudioClip in the audio clips array once.</para>
        /// <para>-The AudioClip played will be attached to a AudioSource in the specified position.</para>
        /// <para>-The AudioSource's transform will have <see cref="NotifyManager"/> as parent.</para>
        /// <para>-The AudioSource's transform could be modified in its position, but it cannot be attached to any other transform.</para>
        /// <para></para>
        /// <para>If <see cref="NotifyManager"/> is deleted, the AudioSource instance will be deleted.</para>
        /// <para>If the AudioClip finish playing the AudioSource instance will be inactivated.</para>
        /// </summary>
        /// <param name="audioClips">Audio clip array. This method get an real AudioClip of the array with a random index.</param>
        /// <param name="position">Position where is played.</param>
        /// <param name="audioGroup">Implicitly is <see cref="AudioGroup.SFX"/>.</param>
        /// <param name="volume">Implicitly is 1.</param>
        /// <param name="pitch">Implicitly is 1.</param>
        /// <param name="minDistance">Set the Min distance AudioSource param. Implicitly is 1.</param>
        /// <param name="maxDistance">Set the Max distance AudioSource param. Implicitly is 20.</param>
        /// <param name="sendMessage">If true, when the AudioClip has finish playing, it will send a message "audioclip_played".</param>
        /// <param name="spatialBlend">Implicitly is 1.</param>
        public void PlayRandomOneShot(AudioClip[] audioClips, Vector3 position, AudioGroup audioGroup = AudioGroup.SFX, float volume = 1f, float pitch = 1f, float minDistance = 1f, float maxDistance = 20f, bool sendMessage = true, float spatialBlend = 1f)
        {
            if (audioClips != null && audioClips.Length > 0)
            {
                // The int overload of Random.Range excludes its upper bound, so the index stays
                // inside the array.
                AudioClip audioClip = audioClips[UnityEngine.Random.Range(0, audioClips.Length)];

                PlayOneShot(audioClip, position, audioGroup, volume, pitch, minDistance, maxDistance, sendMessage, spatialBlend);
            }
        }

        /// <summary>
        /// <para>Plays a random AudioClip in the audio clips array once.</para>
        /// <para>-The AudioClip played will be attached to a AudioSource in the specified position.</para>
        /// <para>-The AudioSource's transform will have <see cref="NotifyManager"/> as parent.</para>
        /// <para>-The AudioSource's transform could be modified in its position, but it cannot be attached to any other transform.</para>
        /// <para></para>
        /// <para>If <see cref="NotifyManager"/> is deleted, the AudioSource instance will be deleted.</para>
        /// <para>If the AudioClip finish playing the AudioSource instance will be inactivated.</para>
        /// </summary>
        /// <param name="audioClips">Audio clip array. This method get an real AudioClip of the array with a random index.</param>
        /// <param name="target">If the target is not null, the position of the new audio source apper in the target position.</param>
        /// <param name="audioGroup">Implicitly is <see cref="AudioGroup.SFX"/>.</param>
        /// <param name="volume">Implicitly is 1.</param>
        /// <param name="pitch">Implicitly is 1.</param>
        /// <param name="minDistance">Set the Min distance AudioSource param. Implicitly is 1.</param>
        /// <param name="maxDistance">Set the Max distance AudioSource param. Implicitly is 20.</param>
        /// <param name="sendMessage">If true, when the AudioClip has finish playing, it will send a message "audioclip_played".</param>
        /// <param name="spatialBlend">Implicitly is 1.</param>
        public void PlayRandomOneShot(AudioClip[] audioClips, Transform target, AudioGroup audioGroup = AudioGroup.SFX, float volume = 1f, float pitch = 1f, float minDistance = 1f, float maxDistance = 20f, bool sendMessage = true, float spatialBlend = 1f)
        {
            if (audioClips != null && audioClips.Length > 0)
            {
                AudioClip audioClip = audioClips[UnityEngine.Random.Range(0, audioClips.Length)];

                PlayOneShot(audioClip, target, audioGroup, volume, pitch, minDistance, maxDistance, sendMessage, spatialBlend);
            }
        }
        #endregion

        #region PlayLoop
        /// <summary>
        /// <para>Plays an AudioClip with a loop wrap.</para>
        /// <para>-The AudioClip played will be attached to a free AudioSource in the specified position.</para>
        /// <para>-The AudioSource's transform will have <see cref="NotifyManager"/> as parent.</para>
        /// <para>-The AudioSource's transform could be modified in its position, but it cannot be attached to any other transform.</para>
        /// <para></para>
        /// <para>If <see cref="NotifyManager"/> is deleted, the AudioSource instance will be deleted.</para>
        /// <para>If the AudioClip finish playing the AudioSource instance will be inactivated.</para>
        /// </summary>
        /// <param name="audioClip">Audio clip to play.</param>
        /// <param name="position">Position where is played.</param>
        /// <param name="audioGroup">Implicitly is <see cref="AudioGroup.SFX"/>.</param>
        /// <param name="volume">Implicitly is 1.</param>
        /// <param name="pitch">Implicitly is 1.</param>
        /// <param name="minDistance">Set the Min distance AudioSource param. Implicitly is 1.</param>
        /// <param name="maxDistance">Set the Max distance AudioSource param. Implicitly is 20.</param>
        /// <param name="spatialBlend">Implicitly is 1.</param>
        public AudioSource PlayLoop(AudioClip audioClip, Vector3 position, AudioGroup audioGroup = AudioGroup.SFX, float volume = 1f, float pitch = 1f, float minDistance = 1f, float maxDistance = 20f, float spatialBlend = 1f)
        {
            // Looping sources get no completion coroutine and keep isPlaying true, so they are not
            // reused until the caller stops them.
            AudioSource playingAudioSource = null;

            if (audioClip != null)
            {
                playingAudioSource = GetFreeAudioSource();

                playingAudioSource.transform.SetParent(transform);
                playingAudioSource.transform.position = position;

                // The final true argument turns on AudioSource.loop; the one-shot paths pass
                // false.
                SetAudioSourceAttributes(ref playingAudioSource, audioGroup, volume, pitch, minDistance, maxDistance, spatialBlend,true);

                // Assigning clip replaces whatever clip a reused source held before.
                playingAudioSource.clip = audioClip;

                playingAudioSource.Play();
            }
            else
            {
                Debug.LogError("Parameter AudioClip audioClip is null.");
            }

            return playingAudioSource;
        }

        /// <summary>
        /// <para>Plays an AudioClip with a loop wrap.</para>
        /// <para>-The AudioClip played will be attached to a free AudioSource in the specified position.</para>
        /// <para>-The AudioSource's transform will have <see cref="NotifyManager"/> as parent.</para>
        /// <para>-The AudioSource's transform could be modified in its position, but it cannot be attached to any other transform.</para>
        /// <para></para>
        /// <para>If <see cref="NotifyManager"/> is deleted, the AudioSource instance will be deleted.</para>
        /// <para>If the AudioClip finish playing the AudioSource instance will be inactivated.</para>
        /// </summary>
        /// <param name="audioClip">Audio clip to play.</param>
        /// <param name="target">If the target is not null, the position of the new audio source apper in the target position.</param>
        /// <param name="audioGroup">Implicitly is <see cref="AudioGroup.SFX"/>.</param>
        /// <param name="volume">Implicitly is 1.</param>
        /// <param name="pitch">Implicitly is 1.</param>
        /// <param name="minDistance">Set the Min distance AudioSource param. Implicitly is 1.</param>
        /// <param name="maxDistance">Set the Max distance AudioSource param. Implicitly is 20.</param>
        /// <param name="spatialBlend">Implicitly is 1.</param>
        public AudioSource PlayLoop(AudioClip audioClip, Transform target, AudioGroup audioGroup = AudioGroup.SFX, float volume = 1f, float pitch = 1f, float minDistance = 1f, float maxDistance = 20f, float spatialBlend = 1f)
        {
            AudioSource playingAudioSource = null;

            if (audioClip != null)
            {
                playingAudioSource = GetFreeAudioSource();

                // Same parenting rule as the transform overload of PlayOneShot: a null target
                // leaves the source at the world origin.
                playingAudioSource.transform.parent = target;
                playingAudioSource.transform.localPosition = Vector3.zero;

                SetAudioSourceAttributes(ref playingAudioSource, audioGroup, volume, pitch, minDistance, maxDistance, spatialBlend, true);

                playingAudioSource.clip = audioClip;

                playingAudioSource.Play();
            }
            else
            {
                Debug.LogError("Parameter AudioClip audioClip is null.");
            }

            return playingAudioSource;
        }

        /// <summary>
        /// <para>Plays an AudioClip with a loop wrap.</para>
        /// <para>-The AudioClip played will be attached to a AudioSource in the specified position.</para>
        /// <para>-The AudioSource's transform will have <see cref="NotifyManager"/> as parent.</para>
        /// <para>-The AudioSource's transform could be modified in its position, but it cannot be attached to any other transform.</para>
        /// <para></para>
        /// <para>If <see cref="NotifyManager"/> is deleted, the AudioSource instance will be deleted.</para>
        /// <para>If the AudioClip finish playing the AudioSource instance will be inactivated.</para>
        /// <para></para>
        /// <para>WARNING: If the audioClipName parameter is not a native file, in scene running, is not possible to access to the file, use as a parameter the name of the file.</para>
        /// </summary>
        /// <param name="audioClipName">Audio clip name to play.</param>
        /// <param name="position">Position where is played.</param>
        /// <param name="audioGroup">Implicitly is <see cref="AudioGroup.SFX"/>.</param>
        /// <param name="volume">Implicitly is 1.</param>
        /// <param name="pitch">Implicitly is 1.</param>
        /// <param name="minDistance">Set the Min distance AudioSource param. Implicitly is 1.</param>
        /// <param name="maxDistance">Set the Max distance AudioSource param. Implicitly is 20.</param>
        /// <param name="spatialBlend">Implicitly is 1.</param>
        public AudioSource PlayLoop(string audioClipName, Vector3 position, AudioGroup audioGroup = AudioGroup.SFX, float volume = 1f, float pitch = 1f, float minDistance = 1f, float maxDistance = 20f, float spatialBlend = 1f)
        {
            AudioClip audioClip = null;

            audioClip = Pool<AudioClip>.Get(audioClipName, typeof(AudioClipPool));

            return PlayLoop(audioClip, position, audioGroup, volume, pitch, minDistance, maxDistance, spatialBlend);
        }

        /// <summary>
        /// <para>Plays an AudioClip with a loop wrap.</para>
        /// <para>-The AudioClip played will be attached to a AudioSource in the specified position.</para>
        /// <para>-The AudioSource's transform will have <see cref="NotifyManager"/> as parent.</para>
        /// <para>-The AudioSource's transform could be modified in its position, but it cannot be attached to any other transform.</para>
        /// <para></para>
        /// <para>If <see cref="NotifyManager"/> is deleted, the AudioSource instance will be deleted.</para>
        /// <para>If the AudioClip finish playing the AudioSource instance will be inactivated.</para>
        /// <para></para>
        /// <para>WARNING: If the audioClipName parameter is not a native file, in scene running, is not possible to access to the file, use as a parameter the name of the file.</para>
        /// </summary>
        /// <param name="audioClipName">Audio clip name to play.</param>
        /// <param name="target">If the target is not null, the position of the new audio source apper in the target position.</param>
        /// <param name="audioGroup">Implicitly is <see cref="AudioGroup.SFX"/>.</param>
        /// <param name="volume">Implicitly is 1.</param>
        /// <param name="pitch">Implicitly is 1.</param>
        /// <param name="minDistance">Set the Min distance AudioSource param. Implicitly is 1.</param>
        /// <param name="maxDistance">Set the Max distance AudioSource param. Implicitly is 20.</param>
        /// <param name="spatialBlend">Implicitly is 1.</param>
        public AudioSource PlayLoop(string audioClipName, Transform target, AudioGroup audioGroup = AudioGroup.SFX, float volume = 1f, float pitch = 1f, float minDistance = 1f, float maxDistance = 20f, float spatialBlend = 1f)
        {
            AudioClip audioClip = null;

            audioClip = Pool<AudioClip>.Get(audioClipName, typeof(AudioClipPool));

            return PlayLoop(audioClip, target, audioGroup, volume, pitch, minDistance, maxDistance, spatialBlend);
        }
        #endregion

        /// <summary>
        /// Every playback setting is reassigned here because pooled sources keep values from their
        /// previous use.
        /// </summary>
        private void SetAudioSourceAttributes(ref AudioSource audioSource, AudioGroup audioGroup, float volume, float pitch, float minDistance, float maxDistance, float spatialBlend, bool loop = false)
        {
            try
            {
                // Takes the first mixer group whose path matches the enum name, for example "SFX".
                // No match throws an IndexOutOfRange exception, which is logged, and the source
                // keeps its previous output group.
                audioSource.outputAudioMixerGroup = masterAudioMixer.FindMatchingGroups(audioGroup.ToString())[0];
            }
            catch(Exception e)
            {
                Debug.LogException(e);
            }

            audioSource.volume = volume;
            audioSource.pitch = pitch;
            audioSource.minDistance = minDistance;
            audioSource.maxDistance = maxDistance;
            audioSource.loop = loop;
            audioSource.spatialBlend = spatialBlend;
        }

        #region Audio Source

        /// <summary>
        /// Get a free <see cref="UnityEngine.AudioSource"/>. 
        /// If there is no free AudioSource, it will create new.
        /// </summary>
        /// <returns></returns>
        public AudioSource GetFreeAudioSource()
        {
            AudioSource audioSource = null;
            // The loop does not break, so the last free source in the list is the one returned;
            // earlier free matches are overwritten.
            for (int i = 0; i < _audioSourcePool.Count; i++)
            {
                // Destroyed entries stay in the list and are skipped here; a source is free when
                // it is not playing.
                if (IGameObjectHelper.IsComponentDestroyed(_audioSourcePool[i]) == false)
                {
                    if (!_audioSourcePool[i].isPlaying)
                    {
                        audioSource = _audioSourcePool[i];

                        if (!audioSource.gameObject.activeSelf)
                        {
                            // Activation happens on every free candidate, not only on the one
                            // finally returned, so several idle sources can be switched on in a
                            // single call.
                            audioSource.gameObject.SetActive(true);
                        }
                        // A source that is still inactive after SetActive sits under an inactive
                        // parent, so it is detached to the scene root where it can play.
                        if (!audioSource.gameObject.activeInHierarchy)
                            audioSource.transform.parent = null;
                    }
                }
            }

            // Unity's overloaded bool check; a new source is created only when no free live source
            // was found.
            if (!audioSource)
            {
                audioSource = CreateAudioSource();
            }

            return audioSource;
        }

        /// <summary>
        /// Create a <see cref="UnityEngine.AudioSource"/> in the <see cref="AudioManager"/> transform.
        /// Is necesary the check if the <see cref="UnityEngine.AudioSource"/> has the attributes that you need.
        /// </summary>
        /// <returns></returns>
        private AudioSource CreateAudioSource(int minDistance = 1, int maxDistance = 20)
        {
            // The new source is parented to the manager, so it is destroyed together with the
            // manager.
            GameObject go = new GameObject("AudioSource", typeof(AudioSource));
            go.transform.SetParent(transform);

            AudioSource audioSource = go.GetComponent<AudioSource>();
            audioSource.playOnAwake = false;

            // Linear rolloff with the Doppler effect off; the play methods overwrite distances,
            // spatial blend and loop, but never rolloff or Doppler.
            audioSource.rolloffMode = AudioRolloffMode.Linear;
            audioSource.minDistance = minDistance;
            audioSource.maxDistance = maxDistance;
            audioSource.spatialBlend = 1;
            audioSource.dopplerLevel = 0;
            audioSource.loop = false;

            // Added only after full setup, so the free-source search never returns a
            // half-configured source.
            _audioSourcePool.Add(audioSource);

            return audioSource;
        }
        #endregion

        #region Private Methods

        private IEnumerator OnAudioClipPlayed(AudioSource playingAudioSource, bool sendMessage)
        {
            if (playingAudioSource != null)
            {
                // Waits until playback stops, whether the clip ended or another caller stopped the
                // source; if the source object is destroyed first, reading isPlaying throws and
                // the coroutine ends without sending the message.
                yield return new WaitUntil(() => playingAudioSource.isPlaying == false);
            }

            // The message carries the AudioSource, which may already be reused by another playback
            // by the time listeners handle it.
            if(sendMessage)
                NotifyManager.SendMessage(this, "audioclip_played", playingAudioSource);
        }

        #endregion

        #region Logging

        private static ILogger _logger;
        public static ILogger logger
        {
            get
            {
                // Created lazily; if no ILogging implementation is registered, it stays null and
                // is looked up again on the next read.
                if (_logger == null)
                {
                    ILogging logging = Implementator.Get<ILogging>();
                    if (logging != null)
                        _logger = logging.Get("UnityLogger", "AUDIO");
                }
                return _logger;
            }
        }
        /// <summary>
        /// Calls to these methods are removed at compile time unless DEBUG_AUDIO is defined. When
        /// it is defined, a missing logger makes these calls throw a NullReferenceException.
        /// </summary>
        [Conditional("DEBUG_AUDIO")]
        public static void Log(string format, params object[] paramList)
        {
            logger.Info(format, paramList);
        }
        [Conditional("DEBUG_AUDIO")]
        public static void LogWarning(string format, params object[] paramList)
        {
            logger.Warn(format, paramList);
        }
        [Conditional("DEBUG_AUDIO")]
        public static void LogError(string format, params object[] paramList)
        {
            logger.Error(format, paramList);
        }

        #endregion

        #region IGameObject implements

        Transform IGameObject.transform
        {
            get
            {
                return transform;
            }
        }

        GameObject IGameObject.gameObject
        {
            get
            {
                return gameObject;
            }
        }

        bool IGameObject.enabled
        {
            get
            {
                return enabled;
            }

            set
            {
                enabled = value;
            }
        }

        #endregion
    }
}
