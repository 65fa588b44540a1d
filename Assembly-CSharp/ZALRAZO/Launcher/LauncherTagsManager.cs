/*
 * Builds and manages a horizontal strip of tag buttons for the launcher. Each distinct tag string
 * gets one button made from a prefab, which is kept and reused, and the tag remembers which
 * product references carry it. Clicking a tag toggles its selection and sends a notification, and
 * other code reads the selection through HasActivatedTag and IsEnabled to decide which products
 * match. Two arrow buttons move a scrollbar, and their transparency shows whether there is more
 * content to either side. AsyncInit must finish before ShowTags, because it fetches the
 * _manualLayout that ShowTags rebuilds.
 */
using ZALRAZO.Core;
using ZALRAZO.Core.Events;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.AsyncInit;
using ZALRAZO.Core.Unity.Events;
using ZALRAZO.Core.Unity.Extensions;
using ZALRAZO.Core.Unity.UI;
using ZALRAZO.Core.Unity.Validator;
using ZALRAZO.Launcher.UI;
using ZALRAZO.Unity;
using ZALRAZO.Unity.UI;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.UI;
using JetBrains.Annotations;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ZALRAZO.Launcher
{
    [UsedImplicitly]
    public class LauncherTagsManager : SimpleAsyncInitable
    {
        /// <summary>
        /// Assigned in Awake, so the last instance to wake is the one reachable through this
        /// property.
        /// </summary>
        public static LauncherTagsManager instance { get; private set; }

        public const int __JSON_VERSION = 2;

        [SerializeField, Required] private GameObject _tagEntryPrefab;
        [SerializeField, Required] private Transform _tagParent;
        [SerializeField, Required] private UIAdvancedButton _leftButton;
        [SerializeField, Required] private UIAdvancedButton _rightButton;

        /// <summary>
        /// Hover flags for the arrow buttons, set by the enter and exit handlers attached in
        /// AsyncInit.
        /// </summary>
        private bool _rightHighlighted;
        private bool _leftHighlighted;

        public bool interactable { get; set; } = true;
        /// <summary>
        /// The list only grows, and hidden tags stay in it; the capacity of 50 is an initial
        /// allocation, not a limit.
        /// </summary>
        public List<Tag> tags { get; private set; } = new List<Tag>(50);

        [SerializeField, Required] private Scrollbar _scrollbar;
        private IUIManualLayout _manualLayout;

        public override string asyncInitFamily => LauncherAsyncInitFamiliesData.LAUNCHER_UI_APPS;

        public override void Awake()
        {
            // Set before base.Awake so the instance is already reachable when the base
            // initialisation runs.
            instance = this;

            base.Awake();
        }

        public override IEnumerator AsyncInit()
        {
            _manualLayout = GetComponent<IUIManualLayout>();

            // Both arrows start dimmed to alpha 0.2 until CheckScrollData decides whether
            // scrolling is possible.
            var graphic = _rightButton.selectable.targetGraphic as Image;

            // ReSharper disable once PossibleNullReferenceException
            graphic.color = graphic.color.Alpha(0.2f);

            _rightButton.selectable.onClick.AddListener(() =>
            {
                ButtonRight();
            });

            _rightButton.OnEnter += (_, _) =>
            {
                _rightHighlighted = true;
            };

            _rightButton.OnExit += (_, _) =>
            {
                _rightHighlighted = false;
            };

            graphic = _leftButton.selectable.targetGraphic as Image;

            // ReSharper disable once PossibleNullReferenceException
            graphic.color = graphic.color.Alpha(0.2f);

            _leftButton.selectable.onClick.AddListener(() =>
            {
                ButtonLeft();
            });

            _leftButton.OnEnter += (_, _) =>
            {
                _leftHighlighted = true;
            };

            _leftButton.OnExit += (_, _) =>
            {
                _leftHighlighted = false;
            };

            _manualLayout.Rebuild();

            // Waits one frame after the layout rebuild before reporting that initialisation is
            // done.
            yield return null;

            asyncInitDone = true;
        }

        /// <summary>
        /// Only hides the tag objects; they remain in tags with their product references and
        /// selection state, so a later ShowTags shows them again.
        /// </summary>
        public void ClearTags()
        {
            for (int i = 0; i < tags.Count; i++)
            {
                tags[i].gameObject.SetActive(false);
            }
        }

        internal void ShowTags(ApplicationEntryBase applicationEntry)
        {
            if (applicationEntry.tags != null)
            {
                for (int i = 0; i < applicationEntry.tags.Length; i++)
                {
                    ShowTag(applicationEntry.tags[i].tag, applicationEntry.reference, applicationEntry.tags[i].isSecondary);
                }

                // The layout is rebuilt once after all of the entry's tags are placed, and only
                // while its component still exists.
                if (!this._manualLayout.IsDestroyed())
                {
                    _manualLayout.Rebuild();
                }
            }
            else
            {
                Debug.LogErrorFormat("The tags collection is null for the application {0} (ref:{1})", applicationEntry.name, applicationEntry.reference);
            }
        }

        /// <summary>
        /// Tags match by exact string equality here. An existing tag gains the product reference if
        /// it lacks it and is shown unless it is secondary. A new tag is instantiated under
        /// _tagParent, labelled, sized, linked to the main UI's scroll rect and registered, and it
        /// is hidden when secondary, so secondary tags appear only through ShowSecondaryTag.
        /// </summary>
        private void ShowTag(string tag, string productName, bool isSecondary)
        {
            bool added = false;

            for (int i = 0; i < tags.Count; i++)
            {
                if (tags[i].tag == tag)
                {
                    added = true;

                    if (!tags[i].productReferences.Contains(productName))
                    {
                        tags[i].AddProductReference(productName);
                    }

                    if (!tags[i].isSecondary)
                    {
                        tags[i].gameObject.SetActive(true);
                    }

                    break;
                }
            }

            if (!added)
            {
                GameObject newTagGo = GameObject.Instantiate(_tagEntryPrefab);
                newTagGo.transform.SetParentResetLocals(_tagParent);
                newTagGo.GetComponentInChildren<ITextMeshProUGUI_Wrapper>().text = tag;
                newTagGo.GetComponentInChildren<TextSizeFitter>().Stretch();
                newTagGo.GetComponent<ScrollPropagator>().manualScrollRect = LauncherRoot.instance.mainUI.GetComponent<ManualScrollRect>();
                newTagGo.GetComponent<IUIManualLayout>().Rebuild();

                Tag tagObj = new Tag(tag, productName, newTagGo, isSecondary);
                // The lambda captures the tag string, so the click handler finds its tag by name
                // rather than by list position.
                tagObj.button.onClick.AddListener(() => OnClickTag(tag));

                tags.Add(tagObj);

                if (tagObj.isSecondary)
                {
                    tagObj.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Collects, in list order, every tag that references the product and joins them after a
        /// fixed underlined label. For example, tags "A" and "B" give the label followed by "A, B",
        /// with no trailing separator. If no tag matches, the text object is hidden and left
        /// unchanged.
        /// </summary>
        public void ShowTagsAsString(string productName, ITextMeshProUGUI_Wrapper textComponent)
        {
            List<string> storedTags = new List<string>(tags.Count);

            for (int i = 0; i < tags.Count; i++)
            {
                if (tags[i].productReferences.Contains(productName))
                {
                    storedTags.Add(tags[i].tag);
                }
            }

            if (storedTags.Count == 0)
            {
                textComponent.gameObject.SetActive(false);

                return;
            }

            string finalText = "<u>Mots clefs :</u> ";

            textComponent.gameObject.SetActive(true);

            for (int i = 0; i < storedTags.Count; i++)
            {
                if (i == storedTags.Count - 1)
                {
                    finalText = $"{finalText}{storedTags[i]}";
                }
                else
                {
                    finalText = $"{finalText}{storedTags[i]}, ";
                }
            }

            textComponent.text = finalText;
        }

        /// <summary>
        /// Ignores clicks while interactable is false. Otherwise it toggles the first tag whose
        /// name matches ignoring case, refreshes stretching under that tag's object and sends
        /// "TAG_EVENT" with no sender.
        /// </summary>
        private void OnClickTag(string tagID)
        {
            if (interactable)
            {
                for (int i = 0; i < tags.Count; i++)
                {
                    if (tags[i].tag.Equals(tagID, StringComparison.OrdinalIgnoreCase))
                    {
                        tags[i].currentlySelected = !tags[i].currentlySelected;

                        UIStretchToParent.PropagateToChildren(tags[i].gameObject.transform, null);

                        NotifyManager.SendMessage((MonoBehaviour)null, "TAG_EVENT");

                        break;
                    }
                }
            }
        }

        /// <summary>
        /// A true state locks the tags by making every tag button non-interactable; false unlocks
        /// them.
        /// </summary>
        public void SetTagLockState(bool state)
        {
            for (int i = 0; i < tags.Count; i++)
            {
                tags[i].button.interactable = !state;
            }
        }

        public bool HasActivatedTag()
        {
            bool activatedTag = false;

            for (int i = 0; i < tags.Count; i++)
            {
                if (tags[i].currentlySelected)
                {
                    activatedTag = true;

                    break;
                }
            }

            return activatedTag;
        }

        /// <summary>
        /// Clears every selection, then re-propagates stretching from this object, because
        /// OnClickTag refreshes only the clicked tag's object.
        /// </summary>
        public void DeactivateAllTags()
        {
            for (int i = 0; i < tags.Count; i++)
            {
                tags[i].currentlySelected = false;
            }

            UIStretchToParent.PropagateToChildren(transform, null);
        }

        /// <summary>
        /// True when at least one selected tag references the product. With no tag selected it
        /// returns false for every product, so callers check HasActivatedTag first if "no filter"
        /// should mean "all".
        /// </summary>
        public bool IsEnabled(string productName)
        {
            bool enabled = false;

            for (int i = 0; i < tags.Count; i++)
            {
                if (tags[i].currentlySelected && tags[i].productReferences.Contains(productName))
                {
                    enabled = true;

                    break;
                }
            }

            return enabled;
        }

        /// <summary>
        /// Coroutine that shows, moves to the end of the strip and selects the first tag with this
        /// exact name. The parent layout rebuild and the arrow update run two frames later instead
        /// of in the same frame. An unknown name does nothing.
        /// </summary>
        public IEnumerator ShowSecondaryTag(string tag)
        {
            for (int i = 0; i < tags.Count; i++)
            {
                if (tags[i].tag == tag)
                {
                    tags[i].gameObject.SetActive(true);
                    tags[i].gameObject.transform.SetAsLastSibling();
                    tags[i].currentlySelected = true;

                    yield return null;
                    yield return null;

                    tags[i].gameObject.transform.parent.GetComponent<IUIManualLayout>().Rebuild();

                    CheckScrollData();

                    break;
                }
            }
        }

        /// <summary>
        /// Compares the widths of the content and its viewport, which must be a RectTransform
        /// parent. If the content is narrower, both arrows dim to 0.2. Otherwise, with scrollbar
        /// value 0 the left arrow is dimmed and the right is opaque, at 0.5 both are opaque, and at
        /// 1 only the right is dimmed.
        /// </summary>
        private void CheckScrollData()
        {
            RectTransform scrollWindow = _tagParent.parent as RectTransform;

            if ((_tagParent as RectTransform).sizeDelta.x < scrollWindow.sizeDelta.x)
            {
                var graphic = _leftButton.selectable.targetGraphic as Image;

                // ReSharper disable once PossibleNullReferenceException
                graphic.color = graphic.color.Alpha(0.2f);
                graphic = _rightButton.selectable.targetGraphic as Image;

                // ReSharper disable once PossibleNullReferenceException
                graphic.color = graphic.color.Alpha(0.2f);
            }
            else
            {
                var graphic = _leftButton.selectable.targetGraphic as Image;

                // ReSharper disable once PossibleNullReferenceException
                graphic.color = graphic.color.Alpha(_scrollbar.value > 0.005f ? 1.0f : 0.2f);
                graphic = _rightButton.selectable.targetGraphic as Image;

                // ReSharper disable once PossibleNullReferenceException
                graphic.color = graphic.color.Alpha(_scrollbar.value > 0.995f ? 0.2f : 1.0f);
            }
        }

        /// <summary>
        /// Each click moves the scrollbar by 20 times the frame time, which is about 0.33 at 60
        /// frames per second. Unity's Scrollbar clamps the value to the range 0 to 1.
        /// </summary>
        public void ButtonLeft()
        {
            _scrollbar.value = _scrollbar.value - Time.deltaTime * 20.0f;
        }

        public void ButtonRight()
        {
            _scrollbar.value = _scrollbar.value + Time.deltaTime * 20.0f;
        }
    }
}
