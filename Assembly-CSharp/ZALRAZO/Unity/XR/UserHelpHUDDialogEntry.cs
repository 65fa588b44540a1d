using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using ZALRAZO.Core;
using ZALRAZO.Core.Unity.Audio;
using ZALRAZO.Core.Unity.Utils;

namespace ZALRAZO.Unity.XR
{
	/// <summary>
	/// Entry point that save a text, but also possibly a sprite and an audioclip.
	/// </summary>
	[System.Serializable]
	public class UserHelpHUDDialogEntry
	{
		/// <summary>
		/// Name of the entry.
		/// </summary>
		public string name => _name;
		[SerializeField]
		private string _name;
		/// <summary>
		/// Cache keys that we used to count each displayCount.
		/// </summary>
		public string cacheKey { get; internal set; }
		/// <summary>
		/// The text that we display.
		/// </summary>
		public string dialogText => _dialogText;
		[SerializeField]
		private string _dialogText;
		/// <summary>
		/// The sprite that we display.
		/// </summary>
		[SerializeField]
		private AssetReferenceT<Sprite> _spriteReference;
		/// <summary>
		/// The audio clip that we display.
		/// </summary>
		[SerializeField]
		private AdvancedAudioClipID _audioClip;
		/// <summary>
		/// How much time we keep the entry.
		/// </summary>
		[SerializeField]
		private float _displayTime;
		/// <summary>
		/// Time in seconds that we display the current entry.
		/// </summary>
		public float displayTime
		{
			get
			{
				// When a loaded clip runs longer than the configured time, the clip length wins,
				// so voice lines are never cut short. Example: _displayTime 3 and a 5.2 s clip
				// gives 5.2.
				if (audioClip != null && audioClip.clip != null)
				{
					if (audioClip.clip.length > _displayTime)
					{
						return audioClip.clip.length;
					}
				}

				return _displayTime;
			}
			set => _displayTime = value;
		}
		/// <summary>
		/// The maximum number of times we display the entry.
		/// </summary>
		[SerializeField, Range(0, 20)]
		private int _maxDisplayCount;
		/// <summary>
		/// The sprite loaded.
		/// </summary>
		public Sprite sprite { get; private set; }
		/// <summary>
		/// The number of times we display the entry.
		/// </summary>
		internal static Dictionary<string, int> displayCount { get; set; } = new Dictionary<string, int>();
		/// <summary>
		/// The audio clip loaded.
		/// </summary>
		public AdvancedAudioClip audioClip { get; private set; }
		/// <summary>
		/// Do we wait the end of the whole dialog sequence to validate previous entry?
		/// </summary>
		/// <remarks>
		/// Ex: Answer the question of previous entry? Wait until new entries are displayed.
		/// </remarks>
		[SerializeField]
		private bool _wait;
		/// <summary>
		/// Do we wait the end of the whole dialog sequence to validate previous entry?
		/// </summary>
		/// <remarks>
		/// Ex: Answer the question of previous entry? Wait until new entries are displayed.
		/// </remarks>
		public bool wait
		{
			get => _wait;
			set => _wait = value;
		}
		/// <summary>
		/// Share whether we can manually validate the current entry.
		/// </summary>
		/// <remarks>
		/// Default is true.
		/// Can be false, if we want to validate an interaction.
		/// </remarks>
		[SerializeField]
		private bool _canValidateManually;
		/// <summary>
		/// Share whether we can manually validate the current entry.
		/// </summary>
		/// <remarks>
		/// Default is true.
		/// Can be false, if we want to validate an interaction.
		/// </remarks>
		public bool canValidateManually
		{
			get => _canValidateManually;
			set => _canValidateManually = value;
		}

		/// <summary>
		/// reset displayCount
		/// </summary>
		internal static void ResetDisplayCount()
		{
			// Keys are copied to a list first because assigning through the indexer while
			// enumerating the live key collection would throw. Keys are kept and zeroed, not
			// removed, so TryToDisplay still finds them.
			foreach (string key in new List<string>(displayCount.Keys))
			{
				displayCount[key] = 0;
			}
		}

		#region Methods
		/// <summary>
		/// Stores the cache key before any yield so TryToDisplay can use it even while the sprite
		/// is still loading.
		/// </summary>
		internal System.Collections.IEnumerator LoadReferences(string cacheKey)
		{
			this.cacheKey = cacheKey;

			yield return AddressablesUtils.LoadAddressable<Sprite>(_spriteReference, new GenericEvent<Sprite>(result => sprite = result));

			// A missing or invalid clip ID leaves audioClip null, and displayTime then falls back
			// to _displayTime.
			if (_audioClip != null)
			{
				if (AdvancedAudioClipResources.IsValidId(_audioClip.clipID))
				{
					if (AdvancedAudioClipResources.TryGetAudioClip(_audioClip.clipID, out AdvancedAudioClip advancedAudioClip))
					{
						audioClip = advancedAudioClip;
					}
					else
					{
						Debug.LogErrorFormat("Cannot load the audio {0} for the entry {1}", _audioClip.clipID, name);
					}
				}
			}
		}

		/// <summary>
		/// Determine if we participate in count down.
		/// </summary>
		internal bool TryToDisplay()
		{
			bool result = false;

			// An entry whose key was never registered in displayCount is never displayed; this
			// method does not add keys.
			if (!string.IsNullOrEmpty(cacheKey) && displayCount.ContainsKey(cacheKey))
			{
				// A max of 0 means unlimited. Otherwise, with a max of 2, the third call finds 2 +
				// 1 > 2 and returns false without incrementing.
				if (_maxDisplayCount == 0 || displayCount[cacheKey] + 1 <= _maxDisplayCount)
				{
					displayCount[cacheKey]++;
					result = true;
				}
			}

			return result;
		}
		#endregion
	}
}
