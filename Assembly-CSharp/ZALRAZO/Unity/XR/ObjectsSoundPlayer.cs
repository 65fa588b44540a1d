using UnityEngine;
using ZALRAZO.Core.Unity.Interfaces;

namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// Plays a target's interaction clips; a missing clip plays nothing.
    /// </summary>
    [RequireComponent(typeof(AudioSource))]
    public class ObjectsSoundPlayer : MonoBehaviour, IGameObject
    {
        [SerializeField] private AudioClip _enableClip;
        [SerializeField] private AudioClip _disableClip;
        [SerializeField] private AudioClip _actionClip;
        [SerializeField] private AudioClip _enterHoverClip;
        [SerializeField] private AudioClip _exitHoverClip;

        /// <summary>
        /// PlayOneShot lets clips overlap without stopping the one already playing.
        /// </summary>
        private void Play(AudioClip clip)
        {
            // The AudioSource is fetched on every call.
            AudioSource source = GetComponent<AudioSource>();
            if (clip != null && source != null)
                source.PlayOneShot(clip);
        }

        public void PlayEnableClip() => Play(_enableClip);
        public void PlayDisableClip() => Play(_disableClip);
        public void PlayActionClip() => Play(_actionClip);
        public void PlayEnterHoverClip() => Play(_enterHoverClip);
        public void PlayExitHoverClip() => Play(_exitHoverClip);
    }
}
