/*
 * Popup that, only when running in a cave environment, builds one UIProjector row for each
 * projector in the attached Projectors component. It reconciles each projector's ip with the saved
 * settings and wires the resync, power-on and power-off buttons to act on all projectors. While
 * visible, it lets every row update each frame, and it refreshes all row values just before being
 * shown.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.Extensions;
using ZALRAZO.Core.Unity.Validator;
using ZALRAZO.Launcher.UI;
using ZALRAZO.Unity;
using ZALRAZO.Unity.XR;

namespace ZALRAZO.Launcher.Cave.UI
{
    public class ProjectorsPopup : PopupBase
    {
        [SerializeField] [Required] private GameObject _projectorPrefab;
        [SerializeField] [Required] private Transform _container;
        [SerializeField] [Required] private Button _resyncAllButton;
        [SerializeField] [Required] private Button _powerOnAllButton;
        [SerializeField] [Required] private Button _powerOffAllButton;
        
        /// <summary>
        /// Filled in the same order as projectors.projectors, so index i of the array and of the
        /// list refer to the same projector.
        /// </summary>
        private UIProjector[] _uiProjectors;

        internal override bool isCave => true;

        public Projectors projectors { get; private set; }

        protected override IEnumerator InternalInit()
        {
            // Everything after this line runs on a later frame, not during the call that starts
            // the coroutine.
            yield return null;

            if (XREnvironment.isCave)
            {
                projectors = GetComponent<Projectors>();
                projectors.Init();
                
                _uiProjectors = new UIProjector[projectors.projectors.Count];

                for (int i = 0; i < projectors.projectors.Count; i++)
                {
                    UIProjector uiProjector = _projectorPrefab.gameObject.InstantiateTo(_container).GetComponent<UIProjector>();
                    uiProjector.Init(projectors.projectors[i]);
                    _uiProjectors[i] = uiProjector;
                    
                    // The first time an id is seen, its configured ip is saved to the settings.
                    // Afterwards the saved ip overrides the configured one. Example: if "left" is
                    // already stored, the stored value replaces projectors[i].ip.
                    if(!LauncherOptionsSettings.projectorIPs.ContainsKey(projectors.projectors[i].id))
                    {
                        LauncherOptionsSettings.projectorIPs.Add(projectors.projectors[i].id, projectors.projectors[i].ip);
                    }
                    else
                    {
                        projectors.projectors[i].ip = LauncherOptionsSettings.projectorIPs[projectors.projectors[i].id];
                    }
                }
                    
                // Buttons are wired only in the cave branch, each calling the all-projector method
                // on the shared Projectors component.
                _resyncAllButton.onClick.AddListener(projectors.ResyncAll);
                _powerOnAllButton.onClick.AddListener(projectors.PowerOnAll);
                _powerOffAllButton.onClick.AddListener(projectors.PowerOffAll);
            }
        }

        /// <summary>
        /// Rows are updated only while the popup is visible. Hidden rows are refreshed instead by
        /// Show.
        /// </summary>
        public override void DoUpdate()
        {
            base.DoUpdate();
            if (visible)
            {
                for (int i = 0; i < _uiProjectors.Length; i++)
                {
                    _uiProjectors[i].DoUpdate();
                }
            }
        }

        /// <summary>
        /// Row values are refreshed before base.Show, so the popup never appears with stale data
        /// from the last time it was open.
        /// </summary>
        public override void Show(bool rebuildLayout = true)
        {
            for (int i = 0; i < _uiProjectors.Length; i++)
            {
                _uiProjectors[i].UpdateValues();
            }
            
            base.Show(rebuildLayout);
        }
    }
}
