/*
 * Keeps one scene-wide manager that holds two popup references and a list of registered highlight
 * components, and ticks each registered component on every replay update while the static active
 * flag is set. Awake stores the instance and OnDestroy clears it, so Register takes effect only
 * between those calls; calls made outside that window log an error and are dropped. AsyncInit
 * waits a frame, re-enables the flag, initializes both popups and assigns a replay id before the
 * base initialization runs.
 */
using ZALRAZO.Unity.XR;
using ZALRAZO.Core.Unity.Validator;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using ZALRAZO.Core;
using ZALRAZO.Core.Unity.Interfaces;

namespace ZALRAZO.Unity.UI
{
	public class UIHighlightInformationPopupManager : ReplayableBase
	{
		[SerializeField]
		[Required]
		private UIHighlightInformationPopup _collaborativeInstance;

		[SerializeField]
		[Required]
		private UIHighlightInformationPopup _worldInstance;

		/// <summary>
		/// Register refuses duplicates, so each component gets at most one DoUpdate per tick.
		/// </summary>
		private List<IUIAdvancedHighlightInformation> _registeredComponents = new List<IUIAdvancedHighlightInformation>();
		public static UIHighlightInformationPopup collaborativeInstance
		{
			// Both static accessors return null when no manager is alive.
			get { return instance != null ? instance._collaborativeInstance : null; }
		}

		public static UIHighlightInformationPopup worldInstance
		{
			get { return instance != null ? instance._worldInstance : null; }
		}

		private static UIHighlightInformationPopupManager instance = null;

		public static bool active { get; set; } = true;

		public static void Register(IUIAdvancedHighlightInformation uiAdvancedHighlightInformation)
		{
			if (instance != null)
			{
				if (!instance._registeredComponents.Contains(uiAdvancedHighlightInformation))
				{
					instance._registeredComponents.Add(uiAdvancedHighlightInformation);
				}
			}
			else
			{
				Debug.LogError($"No UIHighlightInformationPopupManager instance found");
			}
		}

		public static void Unregister(IUIAdvancedHighlightInformation uiAdvancedHighlightInformation)
		{
			// Silently does nothing when no manager exists or the component was never registered.
			if (instance != null && instance._registeredComponents.Contains(uiAdvancedHighlightInformation))
			{
				instance._registeredComponents.Remove(uiAdvancedHighlightInformation);
			}
		}

		public override OrderingLevel orderingLevel => OrderingLevel.Unordered1;
		public override string asyncInitFamily => "003_XR_UI";

		public override void Awake()
		{
			base.Awake();
			instance = this;
		}

		public override IEnumerator AsyncInit()
		{
			yield return null;

			// Reset on every init, so a false value set earlier is overwritten here.
			active = true;

			if (_collaborativeInstance != null)
			{
				_collaborativeInstance.Init();
			}

			if (_worldInstance != null)
			{
				_worldInstance.Init();
			}

			// A new id is generated only when none was assigned, so an existing id is kept.
			if (replayId == null)
			{
				GenerateReplayId();
			}

			yield return base.AsyncInit();
		}

		public override void OnDestroy()
		{
			base.OnDestroy();
			instance = null;
		}

		public override void GenerateReplayId() => ApplyNewReplayId($"{"@"}_024_highlightPopupManager_{System.Guid.NewGuid()}");

		public override void ReplayUpdate()
		{
			if (active)
			{
				for (var i = 0; i < _registeredComponents.Count; ++i)
				{
					// Every component receives the same Time.time value within one frame.
					_registeredComponents[i].DoUpdate(Time.time);
				}
			}
		}
	}
}
