/*
 * Holds five global volume levels (master, ambient, SFX, voices, music) as static state and
 * broadcasts each change two ways: a CHANGE_MIXER_VOLUME message through NotifyManager tagged with
 * the matching AudioGroup, and the OnSettingsChanged event. The static constructor resets all
 * levels to 1 through the setters, so those messages are sent when the type is first touched.
 */
using System.Reflection;
using UnityEngine;
using ZALRAZO.Core;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.Audio;
using ZALRAZO.Core.Unity.Extensions;
using ZALRAZO.Core.Unity.Utils;
using ZALRAZO.Core.Utils.JSON;
using ZALRAZO.Core.Utils.Log;

namespace ZALRAZO.Unity.XR
{
    public static class GlobalAudioSettings
    {
        /// <summary>
        /// Raised after a volume setter has stored its value and sent the mixer message; the
        /// payload is the new value.
        /// </summary>
        public static event GenericKeyedEvent OnSettingsChanged;
        
        /// <summary>
        /// Drops all OnSettingsChanged subscribers at once; the stored volumes keep their values.
        /// </summary>
        internal static void ClearEvent()
        {
            OnSettingsChanged = null;
        }
        
        private static float _masterVolume;
		
        private static float _ambientVolume;
		
        private static float _sfxVolume;
		
        private static float _voicesVolume;
		
        private static float _musicVolume;
		
        
        public static float masterVolume
        {
            get => _masterVolume;
            set
            {
                _masterVolume = value;
                NotifyManager.SendMessage(null, Message.CHANGE_MIXER_VOLUME, AudioGroup.Master, value);
                // Inside a property setter GetCurrentMethod().Name yields the accessor name, e.g.
                // "set_masterVolume", so listeners receive that string as the key rather than
                // "masterVolume"; the four setters below behave the same way.
                OnSettingsChanged?.Invoke(MethodBase.GetCurrentMethod().Name, value);
            }
        }

        public static float ambientVolume
        {
            get => _ambientVolume;
            set
            {
                _ambientVolume = value;
                NotifyManager.SendMessage(null, Message.CHANGE_MIXER_VOLUME, AudioGroup.Ambient, value);
                OnSettingsChanged?.Invoke(MethodBase.GetCurrentMethod().Name, value);
            }
        }

        public static float sfxVolume
        {
            get => _sfxVolume;
            set
            {
                _sfxVolume = value;
                NotifyManager.SendMessage(null, Message.CHANGE_MIXER_VOLUME, AudioGroup.SFX, value);
                OnSettingsChanged?.Invoke(MethodBase.GetCurrentMethod().Name, value);
            }
        }

        public static float voicesVolume
        {
            get => _voicesVolume;
            set
            {
                _voicesVolume = value;
                NotifyManager.SendMessage(null, Message.CHANGE_MIXER_VOLUME, AudioGroup.Voices, value);
                OnSettingsChanged?.Invoke(MethodBase.GetCurrentMethod().Name, value);
            }
        }

        public static float musicVolume
        {
            get => _musicVolume;
            set
            {
                _musicVolume = value;
                NotifyManager.SendMessage(null, Message.CHANGE_MIXER_VOLUME, AudioGroup.Music, value);
                OnSettingsChanged?.Invoke(MethodBase.GetCurrentMethod().Name, value);
            }
        }

        static GlobalAudioSettings()
        {
            Reset();
        }

        /// <summary>
        /// Goes through the public setters rather than the fields, so a reset also emits five mixer
        /// messages and five OnSettingsChanged events, one per group.
        /// </summary>
        internal static void Reset()
        {
            masterVolume = 1;
            ambientVolume = 1;
            sfxVolume = 1;
            voicesVolume = 1;
            musicVolume = 1;
        }
    }
}
