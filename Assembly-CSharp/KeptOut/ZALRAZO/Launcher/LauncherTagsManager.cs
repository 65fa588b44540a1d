/*
 * Manages a strip of clickable tag bubbles, each tied to the product references that carry it.
 * ShowTags creates or reuses one bubble per tag of an application entry. A click toggles the tag's
 * selection and broadcasts TAG_EVENT, and callers then query HasActivatedTag and IsEnabled. Awake
 * registers the component with AsyncInitializerManager, whose AsyncInit wires the left and right
 * scroll arrows. Update reads the arrows' hover flags and scrolls while the left controller grip
 * is held.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using ZALRAZO.Unity;
using ZALRAZO.Unity.Validator;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.UI;
using ZALRAZO.Unity.XR.Interfaces;
using TMPro;

namespace ZALRAZO.Launcher
{
	public class LauncherTagsManager : MonoBehaviour, IAsyncInitable
	{
		public static LauncherTagsManager instance { get; private set; }

		[SerializeField, Required] private GameObject _tagEntryPrefab = null;
		[SerializeField, Required] private Transform _tagParent = null;

		[SerializeField, Required] private UIAdvancedButton _leftButton = null;
		[SerializeField, Required] private UIAdvancedButton _rightButton = null;

		private bool _rightHighlighted = false;
		private bool _leftHighlighted = false;

		[SerializeField, Required] private Scrollbar _scrollbar = null;

		public const int __JSON_VERSION = 2;

		private IUIManualLayout _manualLayout = null;

		//--------------------------------------

		public List<Tag> tags { get; private set; } = new List<Tag>(50);

		/// <summary>
		/// When false, OnClickTag ignores clicks. SetTagLockState works separately, through each
		/// button's own interactable flag.
		/// </summary>
		public bool interactable { get; set; } = true;

		//--------------------------------------

		public void Awake()
		{
			instance = this;

			AsyncInitializerManager.Register(this, 1);
		}

		//--------------------------------------

		public void OnDestroy()
		{
			AsyncInitializerManager.Unregister(this);
		}

		//--------------------------------------

		public string asyncInitFamily => "501_LOADING_TAGS";
		public bool asyncInitDone { get; private set; } = false;

		public IEnumerator AsyncInit()
		{
			// ShowTags calls Rebuild on this layout, so AsyncInit must have run before any tags
			// are shown.
			_manualLayout = GetComponent<IUIManualLayout>();

			(_rightButton.button.targetGraphic as Image).color = (_rightButton.button.targetGraphic as Image).color.Alpha(0.2f);
			// The arrows start at 20% alpha. A click scrolls by one frame's step, and the hover
			// flags drive continuous scrolling in Update.
			_rightButton.button.onClick.AddListener(() => { ButtonRight(); });
			_rightButton.OnEnter += () => { _rightHighlighted = true; };
			_rightButton.OnExit += () => { _rightHighlighted = false; };

			(_leftButton.button.targetGraphic as Image).color = (_leftButton.button.targetGraphic as Image).color.Alpha(0.2f);
			_leftButton.button.onClick.AddListener(() => { ButtonLeft(); });
			_leftButton.OnEnter += () => { _leftHighlighted = true; };
			_leftButton.OnExit += () => { _leftHighlighted = false; };

			yield return null;

			asyncInitDone = true;
		}

		//---------------------------------------------

		public void ClearTags()
		{
			// This only hides the bubbles. Tags stay in the list with their references and
			// selection, so a later ShowTag reuses them.
			for (int i = 0; i < tags.Count; ++i)
			{
				tags[i].gameObject.SetActive(false);
			}
		}

		//---------------------------------------------

		public void ShowTags(ApplicationEntryBase applicationEntry)
		{
			// Every tag is added or re-shown first, and the container layout is then rebuilt once.
			for (int i = 0; i < applicationEntry.tags.Length; i++)
			{
				ShowTag(applicationEntry.tags[i].tag, applicationEntry.reference, applicationEntry.tags[i].isSecondary);
			}

			_manualLayout.Rebuild();
		}

		//--------------------------------------

		private void ShowTag(string tag, string productName, bool isSecondary)
		{
			// check if Tag already exist
			bool foundTag = false;
			for (int i = 0; i < tags.Count; i++)
			{
				// Tags match by exact string. An existing tag keeps the secondary flag it was
				// created with and ignores the argument; a secondary tag stays hidden here.
				if (tags[i].tag == tag)
				{
					foundTag = true;

					if (!tags[i].isSecondary)
					{
						tags[i].gameObject.SetActive(true);
					}

					if (tags[i].productReferences.Contains(productName))
					{
						// this reference is already associated to this int, just break
						break;
					}

					tags[i].AddProductReference(productName);
					break;
				}
			}

			// tag has not been found, let's create one
			if (!foundTag)
			{
				GameObject newBubble = Instantiate(_tagEntryPrefab);
				newBubble.transform.SetParentResetLocals(_tagParent);
				newBubble.GetComponentInChildren<ITextMeshProUGUI_Wrapper>().text = tag;

				newBubble.GetComponentInChildren<TextSizeFitter>().Stretch();
				newBubble.GetComponent<IUIManualLayout>().Rebuild();

				Tag newTag = new Tag(tag, productName, newBubble, isSecondary);
				newTag.button.onClick.AddListener(() => { OnClickTag(tag); });
				tags.Add(newTag);

				// A secondary tag is created hidden but already holds this product reference, so
				// ShowTagsAsString lists it, and IsEnabled counts it once it is selected.
				if (newTag.isSecondary)
				{
					newTag.gameObject.SetActive(false);
				}
			}
		}

		//---------------------------------------------

		public void ShowTagsAsString(string productName, TextMeshProUGUI_Wrapper textComponent)
		{
			List<string> tagsFound = new List<string>(tags.Count);
			for (int i = 0; i < tags.Count; ++i)
			{
				if (tags[i].productReferences.Contains(productName))
					tagsFound.Add(tags[i].tag);
			}

			if (tagsFound.Count == 0)
			{
				textComponent.gameObject.SetActive(false);
				return;
			}

			// Tags are listed in creation order, whether or not they are visible or selected. For
			// example, tags A and B give the underlined label followed by "A, B"; a single tag
			// gets no comma.
			string finalTags = "<u>Mots clefs :</u> ";

			textComponent.gameObject.SetActive(true);

			for (int i = 0; i < tagsFound.Count; i++)
			{
				// make sure there is not coma on last element
				if (i == tagsFound.Count - 1)
				{
					finalTags = $"{finalTags}{tagsFound[i]}";
				}
				else
				{
					finalTags = $"{finalTags}{tagsFound[i]}, ";
				}
			}

			textComponent.text = finalTags;
		}

		//--------------------------------------

		private void OnClickTag(string tagID)
		{
			if (interactable)
			{
				// We have to invert state
				for (int i = 0; i < tags.Count; i++)
				{
					// Only the first tag with this name is toggled. TAG_EVENT is then sent with a
					// null sender.
					if (tags[i].tag == tagID)
					{
						tags[i].currentlySelected = !tags[i].currentlySelected;

						UIStretchToParent.PropagateToChildren(tags[i].gameObject.transform);
						NotifyManager.SendMessage(null, "TAG_EVENT");

						break;
					}
				}
			}
		}

		/// <summary>
		/// Passing true locks the existing tag buttons only. Bubbles created later keep their
		/// default interactable state.
		/// </summary>
		public void SetTagLockState(bool state)
		{
			for (int i = 0; i < tags.Count; ++i)
			{
				tags[i].button.interactable = !state;
			}
		}

		//--------------------------------------
		// return true if there is at least 1 activated tag

		public bool HasActivatedTag()
		{
			bool ret = false;
			for (int i = 0; i < tags.Count; i++)
			{
				if (tags[i].currentlySelected)
				{
					ret = true;
					break;
				}
			}

			return ret;
		}

		//--------------------------------------
		// return true if one of the tags attach to the application
		// is enabled

		public bool IsEnabled(string productName)
		{
			bool ret = false;
			for (int i = 0; i < tags.Count; i++)
			{
				if (tags[i].currentlySelected)
				{
					if (tags[i].productReferences.Contains(productName))
					{
						ret = true;
						break;
					}
				}
			}

			return ret;
		}

		//--------------------------------------

		public IEnumerator ShowSecondaryTag(string tag)
		{
			// This coroutine reveals, moves to the end and selects the first tag with this name.
			// The layout rebuild and arrow update run two frames later, so stopping it earlier
			// skips them. No TAG_EVENT is sent for this selection.
			for (int i = 0; i < tags.Count; ++i)
			{
				if (tags[i].tag == tag)
				{
					tags[i].gameObject.SetActive(true);
					tags[i].gameObject.transform.SetAsLastSibling();
					tags[i].currentlySelected = true;

					yield return null;
					yield return null;

					tags[i].gameObject.transform.parent.GetComponent<IUIManualLayout>().Rebuild();
					this.CheckScrollData();

					break;
				}
			}
		}

		private void Update()
		{
			if (asyncInitDone)
			{
				if (_leftHighlighted || _rightHighlighted)
				{
					// Scrolling needs a collaborative user whose left-hand input lists Grip as
					// pressed. When both flags are true, the left and right steps cancel out.
					if (NotifyManager.instance.collaborativeUser != null && NotifyManager.instance.collaborativeUser.input.left.buttonPressed.Contains(ButtonID.Grip))
					{
						if (_leftHighlighted)
						{
							ButtonLeft();
						}

						if (_rightHighlighted)
						{
							ButtonRight();
						}
					}
				}
			}
		}

		/// <summary>
		/// When the container's parent is at least as wide as the container, arrow alpha follows
		/// the scrollbar. At 0 the left arrow is 0.2 and the right is 1, at 0.5 both are 1, and
		/// above 0.995 the right arrow drops to 0.2. Otherwise both arrows are dimmed.
		/// </summary>
		private void CheckScrollData()
		{
			RectTransform parentRT = _tagParent.parent as RectTransform;
			RectTransform selfRT = _tagParent as RectTransform;

			if (parentRT.sizeDelta.x >= selfRT.sizeDelta.x)
			{
				(_leftButton.button.targetGraphic as Image).color = (_leftButton.button.targetGraphic as Image).color.Alpha((_scrollbar.value > 0.005f) ? 1 : 0.2f);
				(_rightButton.button.targetGraphic as Image).color = (_rightButton.button.targetGraphic as Image).color.Alpha((_scrollbar.value > 0.995f) ? 0.2f : 1);
			}
			else
			{
				(_leftButton.button.targetGraphic as Image).color = (_leftButton.button.targetGraphic as Image).color.Alpha(0.2f);
				(_rightButton.button.targetGraphic as Image).color = (_rightButton.button.targetGraphic as Image).color.Alpha(0.2f);
			}
		}

		public void ButtonLeft()
		{
			// Unity clamps Scrollbar.value to the 0..1 range. At 60 frames per second each call
			// moves the bar about 0.0167, so a held grip takes roughly one second to cross the
			// whole range.
			_scrollbar.value -= Time.deltaTime;
		}

		public void ButtonRight()
		{
			_scrollbar.value += Time.deltaTime;
		}
	}
}
