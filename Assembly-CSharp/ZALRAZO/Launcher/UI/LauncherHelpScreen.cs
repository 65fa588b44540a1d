/*
 * Shows a popup that lists the documentation and video resources attached to an application. The
 * static entry points go through the instance stored in Awake. ShowInternal hides the pooled rows,
 * fills one row for each referenced resource that has an all-targets release, sorts the pool by
 * descending resource type and reorders the siblings to match. Clicking a row starts a coroutine
 * that posts a started statistic, then opens a documentation URL or plays a video whose close
 * callback posts an exited statistic. A lock flag blocks a new opening while one is running.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.AsyncInit;
using ZALRAZO.Core.Unity.Extensions;
using ZALRAZO.Core.Unity.Validator;
using ZALRAZO.Unity;
using ZALRAZO.Unity.UI;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.UI;
using UnityEngine;

namespace ZALRAZO.Launcher.UI
{
	public class LauncherHelpScreen : PopupBase
	{
		#region Vaiables
		
		/// <summary>
		/// Assigned in Awake. The static Show methods dereference it, so they need an instance that
		/// has already awakened.
		/// </summary>
		private static LauncherHelpScreen _instance = null;
		
		private List<UIWelcomeItemData> _pool = new List<UIWelcomeItemData>();
		
		/// <summary>
		/// Index into _currentEntry.resources of the opened resource, or -1 when none is open.
		/// OnHidePopup uses it to send the exited message only once.
		/// </summary>
		private int _currentDisplayedIndex = -1;

		private ApplicationCustomData.Entry _currentEntry = null;
		
		#endregion
		#region Inspector fields

		[SerializeField] [Required] [Interface(typeof(ITextMeshProUGUI_Wrapper))] private UnityEngine.Object _windowTitle;
		[SerializeField] [Required] [Interface(typeof(ITextMeshProUGUI_Wrapper))] private UnityEngine.Object _windowDescription;
		
		[SerializeField] [Required] private GameObject _itemPrefab;
		[SerializeField] [Required] private Transform _itemsParent;
		[SerializeField] [Required] private Sprite _documentationSprite;
		[SerializeField] [Required] private Sprite _videoSprite;

		#endregion
		#region Private classes
		
		#pragma warning disable CS0169
		
		private class HelpElement
		{
			public GameObject gameObject { get; set; }
			public ResourceType resourceType { get; set; }
		}
		
		#pragma warning restore CS0169
		
		#endregion
		#region Properties

		public override string asyncInitFamily => LauncherAsyncInitFamiliesData.LAUNCHER_UI_APPS;

		#endregion
		#region PopupBase

		public override void Awake()
		{
			_instance = this;
			base.Awake();
		}
		
		#endregion
		#region Asynchronous initialization

		protected override IEnumerator InternalInit()
		{
			if (XREnvironment.isCave)
			{
				// In a cave environment, the scroll area's layout element is given a fixed size of
				// (0, 500).
				_itemsParent.transform.GetComponentInParent<UnityEngine.UI.ManualScrollRect>().GetComponent<IUIManualLayoutElement>().fixedSize = new Vector2(0, 500f);
			}

			yield return null;
		}

		#endregion
		#region Public methods

		public static void ShowPopupFromApplicationCustomData(ApplicationCustomData.Entry applicationEntry, string windowTitle = null)
		{
			_instance.ShowInternal(applicationEntry, windowTitle);
		}

		public static void ShowPopupFromApplicationReference(string applicationReference)
		{
			_instance.Show(applicationReference);
		}
		
		#endregion
		#region Private methods

		/// <summary>
		/// An unknown reference shows nothing.
		/// </summary>
		internal void Show(string applicationReference, string windowTitle = null)
		{
			ApplicationCustomData.Entry entry = LauncherStatic.GetApplicationCustomEntry(applicationReference);

			if (entry != null)
			{
				ShowInternal(entry, windowTitle);
			}
		}

		private void ShowInternal(ApplicationCustomData.Entry applicationEntry, string windowTitle)
		{
			// A null or empty title falls back to the default title.
			if (string.IsNullOrEmpty(windowTitle))
			{
				windowTitle = "Ressources documentaires";
			}

			_windowTitle.As<ITextMeshProUGUI_Wrapper>().text = windowTitle;
			_windowDescription.As<ITextMeshProUGUI_Wrapper>().text = string.Format("Depuis cet écran, accédez aux différentes ressources associées à l'application \"<b>{0}</b>\".", applicationEntry.name);
			
			_currentEntry = applicationEntry;

			// Every pooled row is hidden first; only rows for valid resources are shown again.
			for (int c = 0; c < _pool.Count; c++)
			{
				_pool[c].gameObject.SetActive(false);
			}

			for (int c = 0; c < applicationEntry.resources.Count; c++)
			{
				ResourceItem item = LauncherStatic.applicationCustomData.resources.FirstOrDefault(x => x.reference == applicationEntry.resources[c]);
				
				// A resource is skipped when it is not found, has no version map, or has no
				// release for Target.All.
				if (item != null && item.latestVersions != null && item.latestVersions.ContainsKey(Target.All))
				{
					int index = c;
#pragma warning disable CS0219
					UIWelcomeItemData helpElement;
					UnityEngine.Sprite sprite;
#pragma warning restore CS0219
					if (index < _pool.Count)
					{
						_pool[index].gameObject.SetActive(true);
					}
					else
					{
						// New rows are parented with their local transform reset. If the QR code
						// has not loaded yet, the event handler copies it into the row once
						// secondary images arrive.
						GameObject instance = Instantiate(_itemPrefab);
						instance.transform.SetParentResetLocals(_itemsParent);
						helpElement = new UIWelcomeItemData(instance)
						{
							name = item.name,
							url = item.latestVersions[Target.All].downloadURL,
							resourceType = item.resourceType
						};
						
						helpElement.Init(item.mainImage, item.qrCode);

						if (item.qrCode == null)
						{
							item.SecondaryImagesLoaded += () => helpElement.qrCode = item.qrCode;
						}

						index = _pool.Count;
						_pool.Add(helpElement);
					}

					_pool[index].name = item.name;
					_pool[index].url = item.latestVersions[Target.All].downloadURL;
					_pool[index].resourceType = item.resourceType;
					_pool[index].qrCode = item.qrCode;

					// A click opens the resource at its index in the entry through OnClickElement, in
					// place of the item's own listener; the pool is re-sorted below.
					int element = c;
					_pool[index].gameObject.GetComponent<UnityEngine.UI.Button>().onClick.RemoveAllListeners();
					_pool[index].gameObject.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => OnClickElement(element));
					
					// The resource's main image is preferred, then an icon for its type. For any
					// other type, the row keeps its previous sprite.
					sprite = null;
					
					if (item.mainImage != null)
					{
						sprite = item.mainImage;
					}
					else
					{
						switch (item.resourceType)
						{
							case ResourceType.Documentation: sprite = _documentationSprite; break;
							case ResourceType.Video: sprite = _videoSprite; break;
						}
					}

					if (sprite != null)
					{
						_pool[index].sprite = sprite;
					}
				}
			}
			
			// OrderByDescending builds a new list with a stable sort, so rows of the same type
			// keep their relative order. Setting the sibling indices makes the on-screen order
			// match the pool.
			_pool = _pool.OrderByDescending(x => x.resourceType).ToList();

			for (int c = 0; c < _pool.Count; c++)
			{
				_pool[c].gameObject.transform.SetSiblingIndex(c);
			}
			
			Show(true);
		}
		
		/// <summary>
		/// Clicks are ignored while another resource is opening.
		/// </summary>
		private void OnClickElement(int index)
		{
			if (!_locked)
			{
				StartCoroutine(OpenResourceInternal(index));
			}
		}

		private bool _locked = false;

		/// <summary>
		/// _locked is cleared only after the switch, so for videos it stays set across the yield on
		/// TryPlayVideo.
		/// </summary>
		private IEnumerator OpenResourceInternal(int index)
		{
			_locked = true;
			ResourceItem item = LauncherStatic.applicationCustomData.resources.FirstOrDefault(x => x.reference == _currentEntry.resources[index]);

			if (item != null)
			{
				_currentDisplayedIndex = index;
				NotifyManager.SendMessage(this, Statistics.StatisticsMessages.RESOURCE_STARTED, item.reference, item.resourceType);
				
				switch (item.resourceType)
				{
					case ResourceType.Documentation:
						if (item.latestVersions.TryGetValue(Target.All, out Release release))
						{
							UnityEngine.Application.OpenURL(release.downloadURL);
						}
						break;
					case ResourceType.Video:
						yield return LauncherStatic.TryPlayVideo(item, OnHidePopup);
						break;
				}
			}
			else
			{
				_currentDisplayedIndex = -1;
			}

			_locked = false;
		}

		/// <summary>
		/// Sends the exited statistic only when a valid index is recorded, then resets the index so
		/// repeated callbacks send nothing.
		/// </summary>
		private void OnHidePopup(UnityEngine.MonoBehaviour sender, bool result)
		{
			if (_currentDisplayedIndex >= 0 && _currentDisplayedIndex < _currentEntry.resources.Count)
			{
				ResourceItem item = LauncherStatic.applicationCustomData.resources.FirstOrDefault(x => x.reference == _currentEntry.resources[_currentDisplayedIndex]);
				NotifyManager.SendMessage(this, Statistics.StatisticsMessages.RESOURCE_EXITED, item.reference, item.resourceType);
				_currentDisplayedIndex = -1;
			}
		}

		public override void DoUpdate()
		{
			base.DoUpdate();
		}

		#endregion
	}
}
