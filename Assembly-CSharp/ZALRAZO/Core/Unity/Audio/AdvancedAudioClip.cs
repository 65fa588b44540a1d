/*
 * Describes one configurable sound entry: its flags, name, group, AudioSource settings and a clip
 * given either directly or through an Addressables reference. Init resolves the clip before use.
 * Once a source is bound to currentSource, the property setters and Change methods push each new
 * value to it at once, and Pause, UnPause and Stop act on that same source.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Serialization;
using Debug = UnityEngine.Debug;
using ZALRAZO.Core.Unity.Utils;

namespace ZALRAZO.Core.Unity.Audio
{
    [Serializable]
    public class AdvancedAudioClip
    {
        [Tooltip("Is the clip active and can be played")]
        public bool active = true;
        [Tooltip("Name of the clip")]
        public string name = string.Empty;
        public AudioGroup audioGroup = AudioGroup.SFX;

        /// <summary>
        /// The Range limits bind only the Inspector; code can set pitch or the distances to any
        /// value, while volume and spatial blend are clamped again in their Change methods.
        /// </summary>
        [SerializeField, Range(0, 10f), Tooltip("Pitch property on the AudioSource")]
        private float _pitch = 1f;
        [SerializeField, Range(0, 1f), Tooltip("Spatial blend property on the AudioSource")]
        private float _spatialBlend = 1f;
        [SerializeField, Range(0, 1f), Tooltip("Volume property on the AudioSource")]
        private float _volume = 1f;
        [SerializeField, Range(0, 500f), Tooltip("Min distance property on the AudioSource")]
        private float _minDistance = 1f;
        [SerializeField, Range(0, 500f), Tooltip("Max distance property on the AudioSource")]
        private float _maxDistance = 20f;
        /// <summary>
        /// Lets assets serialized with a field named clip load into this field.
        /// </summary>
        [SerializeField,Tooltip("The clip to play")]
        [FormerlySerializedAs("clip")]
        private AudioClip _clip;
        [SerializeField]
        private AssetReferenceT<AudioClip> _addressableClip;

        [SerializeField,Tooltip("Wait the current clip to finish play before starting a new play session")] 
        private bool _waitPlayOverToReplay = true;
        [Tooltip("Is this clip will be played as a loop?")] 
        public bool loop;
        
        public AudioClip clip { get => _clip; set => _clip = value; }
        public float pitch
        {
            get => _pitch;
            set => ChangePitch(value);
        }
        public float spatialBlend
        {
            get => _spatialBlend;
            set => ChangeSpatialBlend(value);
        }
        public float volume
        {
            get => _volume;
            set => ChangeVolume(value);
        }
        public float minDistance
        {
            get => _minDistance;
            set => ChangeMinDistance(value);
        }
        public float maxDistance
        {
            get => _maxDistance;
            set => ChangeMaxDistance(value);
        }

        /// <summary>
        /// False when no source is bound, so a clip never bound or stopped through Stop() reports
        /// not playing.
        /// </summary>
        public bool isPlaying => currentSource != null && currentSource.isPlaying;

        /// <summary>
        /// False only while the wait flag is set and the bound source is playing; with
        /// _waitPlayOverToReplay false it is always true.
        /// </summary>
        public bool canPlay => !_waitPlayOverToReplay || !isPlaying;

        /// <summary>
        /// Nothing in this class assigns it except Stop(), which resets it to null.
        /// </summary>
        public AudioSource currentSource { get; set; }
        
        private List<AudioSource> _audioSources;
        public List<AudioSource> audioSources
        {
            // Created on first access with room for 50 sources, so reading it never yields null.
            get
            {
                if (_audioSources == null)
                    _audioSources = new List<AudioSource>(50);
                return _audioSources;
            }
        }

        /// <summary>
        /// A direct clip wins; otherwise a valid addressable is loaded, its result is stored in
        /// _clip by the callback, and the coroutine ends before the error check.
        /// </summary>
        internal IEnumerator Init()
        {
            if (_clip == null && AddressablesUtils.ValidateAssetReference(_addressableClip, false))
            {
                yield return AddressablesUtils.LoadAddressable<AudioClip>(_addressableClip, result =>
                {
                    _clip = result;
                });
                yield break;
            }

            if (_clip == null)
            {
                PrintAddressableError();
            }
        }

        /// <summary>
        /// Conditional removes calls to this method unless UNITY_EDITOR is defined, so the error is
        /// only logged in the editor.
        /// </summary>
        [Conditional("UNITY_EDITOR")]
        private void PrintAddressableError()
        {
            Debug.LogErrorFormat("No clip or valid addressable is linked to the audio resource {0}", name);
        }
            
        public void Pause()
        {
            if (currentSource != null)
            {
                currentSource.Pause();
            }
        }

        public void UnPause()
        {
            if (currentSource != null)
            {
                currentSource.UnPause();
            }
        }
        
        /// <summary>
        /// Clearing the clip and dropping the reference makes isPlaying false and canPlay true
        /// immediately.
        /// </summary>
        public void Stop()
        {
            if (currentSource != null)
            {
                currentSource.Stop();
                currentSource.clip = null;
                currentSource = null;
            }
        }
        
        /// <summary>
        /// Acts only on sources in audioSources and leaves currentSource as it is, even when it is
        /// the same source.
        /// </summary>
        public void Stop(AudioSource source)
        {
            if (source != null && audioSources.Contains(source))
            {
                audioSources.Remove(source);
                source.Stop();
                source.clip = null;
            }
        }

        /// <summary>
        /// When the source routes to a mixer group, the mixer's Pitch parameter gets the inverse:
        /// pitch 2 sets it to 0.5.
        /// </summary>
        public void ChangePitch(float value)
        {
            _pitch = value;
            if (currentSource != null)
            {
                currentSource.pitch = pitch;
                if (currentSource.outputAudioMixerGroup != null)
                    currentSource.outputAudioMixerGroup.audioMixer.SetFloat("Pitch", 1 / pitch);
            }
        }

        public void ChangeSpatialBlend(float value)
        {
            _spatialBlend = Mathf.Clamp(value, 0, 1);
            if (currentSource != null)
            {
                currentSource.spatialBlend = spatialBlend;
            }
        }
        
        public void ChangeVolume(float value)
        {
            _volume = Mathf.Clamp(value, 0, 1);
            if (currentSource != null)
            {
                currentSource.volume = volume;
            }
        }

        public void ChangeMinDistance(float min)
        {
            _minDistance = min;
            if (currentSource != null)
            {
                currentSource.minDistance = minDistance;
            }
        }

        public void ChangeMaxDistance(float max)
        {
            _maxDistance = max;
            if (currentSource != null)
            {
                currentSource.maxDistance = maxDistance;
            }
        }

        /// <summary>
        /// Shallow copy: the clone shares the clip, currentSource and an already created
        /// audioSources list; if the list was still null, each copy creates its own.
        /// </summary>
        public AdvancedAudioClip Clone()
        {
            return MemberwiseClone() as AdvancedAudioClip;
        }
    }
}
