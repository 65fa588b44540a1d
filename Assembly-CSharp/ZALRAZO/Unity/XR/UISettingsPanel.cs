using System.IO;
using System.Collections;
using System.Collections.Generic;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.Extensions;
using ZALRAZO.Core.Unity.Utils;
using ZALRAZO.Core.Unity.Validator;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using ZALRAZO.Core.Unity.UI;
using ZALRAZO.Core.Utils.IO;
using ZALRAZO.Unity.UI;
using UnityEngine.AddressableAssets;

namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// Settings window with one content view per view type and one left button per view.
    /// </summary>
    public class UISettingsPanel : UIDoublePanels
    {
        private List<UISettingsPanelContentViewBase> _views;

        [SerializeField]
        [Optional]
        private Button _openSessionFolder;

        protected override IEnumerator SetupUI()
        {
            yield return base.SetupUI();

            uiTitle = "Paramètres";
            // Views already in the hierarchy, inactive ones included, come first and win over
            // addressable duplicates.
            _views = new List<UISettingsPanelContentViewBase>(GetComponentsInChildren<UISettingsPanelContentViewBase>(true));
            
            // Prefabs labelled "uiSettingsPanelView" are instantiated only when no view of the
            // exact same type exists. Prefabs without the component are skipped.
            yield return AddressablesUtils.LoadAllAddressablesWithLabel<GameObject>("uiSettingsPanelView", (GameObject r) =>
            {
                if(r != null)
                {
                    UISettingsPanelContentViewBase view = r.GetComponent<UISettingsPanelContentViewBase>();
                    if (!view.IsDestroyed())
                    {
                        bool alreadyExist = false;
                        for (int i = 0; i < _views.Count; i++)
                        {
                            if (_views[i].GetType() == view.GetType())
                            {
                                alreadyExist = true;
                                break;
                            }
                        }
                        if (!alreadyExist)
                        {
                            GameObject go = Instantiate(r, contentParent);
                            go.transform.ResetLocal();
                            _views.Add(go.GetComponent<UISettingsPanelContentViewBase>());
                        }
                    }
                }
            });

            if (_leftPanelButtonPrefab != null)
            {
                // Buttons follow _views order through the sibling index. The view is copied to a
                // local so each lambda switches to its own view.
                for (int i = 0; i < _views.Count; i++)
                {
                    GameObject go = Instantiate(_leftPanelButtonPrefab, leftPanelParent);
                    go.transform.SetSiblingIndex(i);
                    go.GetComponentInChildren<ITextMeshProUGUI_Wrapper>().text = _views[i].uiName;
                    UISettingsPanelContentViewBase view = _views[i];
                    UIAdvancedButton advancedButton = go.GetComponent<UIAdvancedButton>();
                    advancedButton.OnClick += (sender, ped) => { SwitchView(view); };
                    _views[i].Init(this, advancedButton);
                }                
            }
            else
            {
                Debug.LogError("The prefab _leftPanelButtonPrefab is null, please check the addressables bundle");
            }
            
            // Optional button. It is enabled only with an active user whose session folder exists,
            // and is rechecked on each visible update.
            if (!_openSessionFolder.IsComponentDestroyed())
            {
                _openSessionFolder.onClick.AddListener(OpenSessionFolder);
                _openSessionFolder.interactable = NotifyManager.isActiveUserAssigned &&
                                                  Directory.Exists(NotifyManager.instance.activeUser.GetSessionPath());
            }

            // Runs after the buttons are created so the highlight handler reaches all of them.
            AssignTextColorChangeEvent();
            Hide(false);
        }

        /// <summary>
        /// Opens the first view assignable to T, so subclasses match, and highlights its button.
        /// Returns false and leaves the panel untouched when none matches.
        /// </summary>
        public bool ShowPanelOfType<T>()
        {
            bool showed = false;
            for (int i = 0; i < _views.Count; i++)
            {
                if (_views[i] is T)
                {
                    base.Show(false);
                    OnClickLeftPanelButton(_views[i].linkedButton, null);
                    SwitchView(_views[i]);
                    showed = true;
                    break;
                }
            }
            
            return showed;
        }
        
        /// <summary>
        /// Always opens on the first view. rebuildLayout is ignored because SwitchView rebuilds.
        /// </summary>
        public override void Show(bool rebuildLayout = true)
        {
            base.Show(false);
            OnClickLeftPanelButton(_views[0].linkedButton, null);
            SwitchView(_views[0]);
        }

        /// <summary>
        /// Only the given view stays active. A view named "Audio" gives the title "Paramètres :
        /// Audio".
        /// </summary>
        private void SwitchView(UISettingsPanelContentViewBase viewToDisplay)
        {
            for (int i = 0; i < _views.Count; i++)
            {
                _views[i].SetActive(_views[i] == viewToDisplay);
            }
            uiTitle = $"Paramètres : {viewToDisplay.uiName}";
            RebuildLayout();
        }

        public override void DoUpdate()
        {
            base.DoUpdate();

            if (visible && !_openSessionFolder.IsComponentDestroyed())
            {
                _openSessionFolder.interactable = NotifyManager.isActiveUserAssigned &&
                                                  Directory.Exists(NotifyManager.instance.activeUser.GetSessionPath());
            }
        }

        private void OpenSessionFolder()
        {
            if (NotifyManager.isActiveUserAssigned &&
                Directory.Exists(NotifyManager.instance.activeUser.GetSessionPath()))
            {
                PathEx.Open(NotifyManager.sessionPath);
            }
        }

        /// <summary>
        /// Exact type match, unlike ShowPanelOfType. Returns null when no view has that type.
        /// </summary>
        public T GetPanelContentView<T>() where  T : UISettingsPanelContentViewBase
        {
            UISettingsPanelContentViewBase result = null;
            
            System.Type type = typeof(T);
            for (int i = 0; i < _views.Count; i++)
            {
                if (_views[i].GetType() == type)
                {
                    result = _views[i];
                    break;
                }
            }

            return (T)result;
        }
    }
}
