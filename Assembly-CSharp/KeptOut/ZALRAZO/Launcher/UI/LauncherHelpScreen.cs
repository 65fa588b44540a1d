/*
 * Shows a popup listing an application's help resources as pooled, clickable items. The static
 * entry points go through the instance stored in Awake. ShowInternal hides all pooled items, then
 * fills one for each referenced resource that resolves in the global resource list and has a
 * Resources release, setting its name, icon and click listener. It then sorts the pool by resource
 * type and reorders the siblings to match. A click starts OpenResourceInternal, guarded against
 * re-entry, which sends resource_started, then plays a video or opens a reachable document.
 * OnHidePopup sends resource_exited when that viewer closes.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ZALRAZO.Unity.UI.WebBrowser;
using ZALRAZO.Unity.Validator;
using ZALRAZO.Unity;
using ZALRAZO.Unity.XR;
using ZALRAZO.Utils.Network;
using static ZALRAZO.Utils.Network.Network;

namespace ZALRAZO.Launcher.UI
{
    public class LauncherHelpScreen : PopupBase
    {
        /// <summary>
        /// Set in Awake; both static show methods use it.
        /// </summary>
        private static LauncherHelpScreen _instance;

        [SerializeField, Required] GameObject _itemPrefab = null;
        [SerializeField, Required] Transform _itemsParent = null;
        [SerializeField, Required] Sprite _documentationSprite = null;
        [SerializeField, Required] Sprite _videoSprite = null;

        /// <summary>
        /// Pooled item objects; the pool only grows and is re-sorted on every show.
        /// </summary>
        List<HelpElement> _pool = new List<HelpElement>();
        ApplicationCustomData.Entry _currentEntry;
        /// <summary>
        /// Position in _currentEntry.resources of the resource currently open, or -1 when none is
        /// open; OnHidePopup reads it to report the exit.
        /// </summary>
        int _currentDisplayedIndex = -1;
        /// <summary>
        /// True while OpenResourceInternal runs, so clicks made during a URL check or video start
        /// are ignored.
        /// </summary>
        bool _locked = false;

        public override string asyncInitFamily => "501_LOADING_UI_APPS";

        public override void Awake()
        {
            _instance = this;
            base.Awake();
        }

        protected override IEnumerator InternalInit()
        {
            yield return null;
        }

        public static void ShowPopupFromApplicationCustomData(ApplicationCustomData.Entry applicationEntry)
        {
            _instance.ShowInternal(applicationEntry);
        }

        public static void ShowPopupFromApplicationReference(string applicationReference)
        {
            _instance.Show(applicationReference);
        }

        public void Show(string applicationReference)
        {
            // An unknown reference yields null, and the popup is then not shown at all.
            ApplicationCustomData.Entry applicationEntry = LauncherStatic.GetApplicationCustomEntry(applicationReference);

            if (applicationEntry != null)
            {
                ShowInternal(applicationEntry);
            }
        }

        private void ShowInternal(ApplicationCustomData.Entry applicationEntry)
        {
            _currentEntry = applicationEntry;
            for (int i = 0; i < _pool.Count; i++)
            {
                _pool[i].gameObject.SetActive(false);
            }

            // A resource gets an item only when its reference is found and it has a latestVersions
            // entry for Target.Resources.
            for (int i = 0; i < applicationEntry.resources.Count; i++)
            {
                ResourceItem item = LauncherStatic.applicationCustomData.resources.FirstOrDefault(x => x.reference == applicationEntry.resources[i]);
                if (item != null && item.latestVersions != null && item.latestVersions.ContainsKey(Target.Resources))
                {
                    // The pool slot is chosen by the resource's position. A new prefab is created
                    // only when that position is beyond the pool, and it is then appended at the
                    // end.
                    int poolIndex = i;
                    if (poolIndex >= _pool.Count)
                    {
                        GameObject gameObject = Object.Instantiate(_itemPrefab);
                        gameObject.transform.SetParentResetLocals(_itemsParent);
                        HelpElement helpElement = new HelpElement
                        {
                            gameObject = gameObject,
                            resourceType = item.resourceType
                        };
                        poolIndex = _pool.Count;
                        _pool.Add(helpElement);
                    }
                    else
                    {
                        _pool[poolIndex].gameObject.SetActive(true);
                    }

                    _pool[poolIndex].gameObject.GetComponentInChildren<ITextMeshProUGUI_Wrapper>().text = item.name;
                    Sprite sprite = null;
                    // Audio and any unlisted type get no sprite, so the item keeps whatever icon
                    // it already had.
                    switch (item.resourceType)
                    {
                        case ResourceType.video:
                            sprite = _videoSprite;
                            break;
                        case ResourceType.documentation:
                            sprite = _documentationSprite;
                            break;
                        case ResourceType.audio:
                            break;
                    }

                    if (sprite != null)
                    {
                        // The icon is the Image found under the item's first child.
                        _pool[poolIndex].gameObject.transform.GetChild(0).GetComponentInChildren<Image>().sprite = sprite;
                    }

                    Button buttonComponent = _pool[poolIndex].gameObject.GetComponentInChildren<Button>();
                    // The copy keeps each listener's own resource position, which
                    // OpenResourceInternal uses to index _currentEntry.resources.
                    int element = i;
                    buttonComponent.onClick.RemoveAllListeners();
                    buttonComponent.onClick.AddListener(() => OnClickElement(element));
                }
            }

            // Items are sorted by the numeric value of their resource type, highest first, and
            // sibling indices are set to match, so the layout follows that order.
            _pool = _pool.OrderByDescending(x => x.resourceType).ToList();
            for (int i = 0; i < _pool.Count; i++)
            {
                _pool[i].gameObject.transform.SetSiblingIndex(i);
            }

            FinalizeShow();
        }

        void OnClickElement(int index)
        {
            if (!_locked)
            {
                StartCoroutine(OpenResourceInternal(index));
            }
        }

        IEnumerator OpenResourceInternal(int index)
        {
            _locked = true;
            // The resource is looked up again at click time from the stored entry.
            ResourceItem resourceItem = LauncherStatic.applicationCustomData.resources.FirstOrDefault(x => x.reference == _currentEntry.resources[index]);
            if (resourceItem != null)
            {
                _currentDisplayedIndex = index;
                NotifyManager.SendMessage(this, "resource_started", resourceItem.reference, resourceItem.resourceType);
                switch (resourceItem.resourceType)
                {
                    case ResourceType.audio:
                        break;
                    case ResourceType.video:
                        {
                            // The coroutine waits for TryPlayVideo, which receives OnHidePopup as
                            // its callback.
                            yield return LauncherStatic.TryPlayVideo(resourceItem, this.OnHidePopup);
                        }
                        break;
                    case ResourceType.documentation:
                        {
                            // A document opens only when a Resources release exists and its
                            // download URL answers a HEADER request.
                            if (resourceItem.latestVersions.TryGetValue(Target.Resources, out Release release))
                            {
                                URLData urlData = new URLData(release.downloadURL, RequestType.HEADER);
                                Network.CheckForInternetConnectionTaskAsync(urlData);
                                yield return urlData.WaitForValidation();
                                if (urlData.isReachable)
                                {
                                    if (!UIWebBrowserInstance.instance.IsDestroyed())
                                    {
                                        try
                                        {
                                            // OnHidePopup is subscribed before opening so the
                                            // close is reported. PDF mode is chosen from the URL's
                                            // extension.
                                            UIWebBrowserInstance.instance.OnHide += this.OnHidePopup;
                                            UIWebBrowserInstance.instance.Open(resourceItem.name, urlData.remoteURL, Utils.IO.PathEx.GetExtension(urlData.remoteURL) == ".pdf");
                                        }
                                        catch (System.Exception ex)
                                        {
                                            Debug.LogException(ex);
                                        }
                                    }
                                    else
                                    {
                                        Debug.LogError("Unable to find the UIWebBrowszerInstance");
                                    }
                                }
                                else
                                {
                                    // An unreachable document is reported in a message box with a
                                    // single close button.
                                    LauncherMessageBox.instance.Show("Accès à un document en ligne", "Impossible d'accéder au document.", "Vérifiez votre connexion internet.", null, null, null, "Fermer");
                                }
                            }
                        }
                        break;
                }
            }
            else
            {
                _currentDisplayedIndex = -1;
            }

            // The lock is released after every branch, including the waits above.
            _locked = false;
        }

        private void OnHidePopup(MonoBehaviour sender, bool result)
        {
            // After the bounds check, resource_exited is sent and the handler unsubscribes from
            // the browser, so one close is reported once per opening.
            if (_currentDisplayedIndex >= 0 && _currentDisplayedIndex < _currentEntry.resources.Count)
            {
                ResourceItem resourceItem = LauncherStatic.applicationCustomData.resources.FirstOrDefault(x => x.reference == _currentEntry.resources[_currentDisplayedIndex]);
                NotifyManager.SendMessage(this, "resource_exited", resourceItem.reference, resourceItem.resourceType);
                UIWebBrowserInstance.instance.OnHide -= this.OnHidePopup;
                _currentDisplayedIndex = -1;
            }
        }

        /// <summary>
        /// Pairs a pooled object with its resource type, which the pool is sorted by.
        /// </summary>
        private class HelpElement
        {
            public GameObject gameObject { get; set; }
            public ResourceType resourceType { get; set; }
        }
    }
}
