/*
 * Wraps a serialized clip id string; IsValidClipID rejects null, empty and the exact,
 * case-sensitive "None".
 */
using System;
using UnityEngine;

namespace ZALRAZO.Core.Unity.Audio
{
    [Serializable]
    public class AdvancedAudioClipID
    {
        public const string NONE = "None"; 
        
        [SerializeField]
        private string _clipID;

        public AdvancedAudioClipID()
        {
            
        }

        public AdvancedAudioClipID(string clipID)
        {
            _clipID = clipID;
        }
        
        public string clipID => _clipID;

        public bool IsValidClipID()
        {
            return clipID != NONE && !string.IsNullOrEmpty(clipID);
        }
        
        /// <summary>
        /// Splits an id like "Ui/SFX/Click" into resource, group and name.
        /// </summary>
        public const string ID_REGEX = "(?<scriptableObject>.*)\\/(?<audioGroup>.*)\\/(?<name>.*)";
    }
}
