/*
 * Slides its parent panel into view when the mouse reaches a thin strip at the bottom of the
 * screen, and slides it back down once the mouse has stayed above the panel for more than one
 * second. A stay mode, toggled by SwitchStayMode, keeps the panel up and fades its canvas group to
 * full opacity, while normal mode fades it to half opacity. The component also forwards menu
 * choices to the SelectDevice found under the collaborative user, caching it after the first
 * successful lookup.
 */
using ZALRAZO.Core.Unity.Validator;
using ZALRAZO.Unity.XR;
using DG.Tweening;
using UnityEngine;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.AsyncInit;

namespace ZALRAZO.Unity.UI
{
    /// <summary>
    /// Menu panel that slides in when the mouse nears the bottom of the screen.
    /// </summary>
    public class UIHelper : UIBase
    { 
        #region Fields

        /// <summary>
        /// Height in pixels of the bottom strip that opens the panel, and the margin above the
        /// panel that the mouse must pass to start the hide timer.
        /// </summary>
        public float mouseTriggerDelta = 10;

        private RectTransform rectTransform;
        private RectTransform parentRectTransform;

        public CanvasGroup menuCanvasGroup;
        /// <summary>
        /// Added to the hidden position, which is -height + positionDelta.
        /// </summary>
        public float positionDelta;

        private SelectDevice _selectDevice;

        #endregion // Fields

        #region Property

        /// <summary>
        /// Starts true, so the first slide-down needs the one-second timer before the panel moves.
        /// </summary>
        private bool panelVisible = true;
        /// <summary>
        /// Zero means the hide timer is not running; any other value is the time the mouse first
        /// left the panel area.
        /// </summary>
        private float panelOutsideTime = 0;

        private bool stay;

        #endregion //Property

        #region Methods
        private void Awake()
        {
            rectTransform = GetComponent<RectTransform>();
            // The parent, not this object, is what slides and whose height sets the hide
            // threshold.
            parentRectTransform = transform.parent as RectTransform;
            // Stay is false here, so the panel starts by fading to half opacity.
            UpdateStay();
        }

        protected System.Collections.IEnumerator Start()
        {
            yield return null;

         }

        public void SwitchStayMode()
        {
            stay = !stay;
            UpdateStay();
        }

        private void UpdateStay()
        {
            if(stay)
            {
                // Stops any running fade first so that two tweens do not drive the alpha at once.
                menuCanvasGroup.DOKill();
                menuCanvasGroup.DOFade(1f, 1f);
            }
            else
            {
                menuCanvasGroup.DOKill();
                menuCanvasGroup.DOFade(0.5f, 0.5f);
            }
        }

        private void Update()
        {
            // Mouse input is ignored while the initializer manager is destroyed or still needs to
            // initialize.
            if (!AsyncInitializerManager.instance.IsComponentDestroyed() && !AsyncInitializerManager.instance.needInit)
            {
                float height = parentRectTransform.sizeDelta.y;

                if (Input.mousePosition.y <= mouseTriggerDelta || stay)
                {
                    // The panel opens only if it has children, is hidden and no modal is open; the
                    // return skips the hide check for this frame.
                    if (rectTransform.childCount > 0 && !panelVisible && UIBase.modalCount == 0)
                    {
                        parentRectTransform.DOKill();
                        parentRectTransform.DOAnchorPosY(0, 0.2f);
                        panelVisible = true;
                        panelOutsideTime = 0;
                        return;
                    }
                }

                if (panelVisible && !stay)
                {
                    // Example: with height 80 and mouseTriggerDelta 10, the timer starts once the
                    // mouse is above 90 and the panel slides down if it stays there for more than
                    // one second.
                    if (Input.mousePosition.y > ( height + mouseTriggerDelta ) )
                    {
                        if (panelOutsideTime == 0)
                        {
                            panelOutsideTime = Time.timeSinceLevelLoad;
                        }
                        else if ((Time.timeSinceLevelLoad - panelOutsideTime) > 1)
                        {
                            parentRectTransform.DOKill();
                            parentRectTransform.DOAnchorPosY(-height + positionDelta, 0.1f);
                            panelVisible = false;
                        }
                    }
                    else
                    {
                        // Moving back over the panel cancels the timer, so the full second is
                        // counted again next time.
                        panelOutsideTime = 0;
                    }
                }
            }
        }

        public void SelectDeviceByName(string name)
        {
            if (NotifyManager.instance.collaborativeUser != null)
            {
                // Looked up only while the cache is empty; when no SelectDevice is found the
                // lookup is tried again on the next call.
                if (_selectDevice == null)
                {
                    _selectDevice = NotifyManager.instance.collaborativeUser.transform.GetComponentInChildren<SelectDevice>();
                }

                if (_selectDevice != null)
                {
                    _selectDevice.ByName(name);
                }
            }
        }

        public void SelectDeviceHelper(int type)
        {
            if(NotifyManager.instance.collaborativeUser != null)
            {
                if (_selectDevice == null)
                {
                    _selectDevice = NotifyManager.instance.collaborativeUser.transform.GetComponentInChildren<SelectDevice>();
                }

                if (_selectDevice != null)
                {
                    // The helper device is selected first, and the type is then set on the
                    // DeviceHelper under the same user.
                    _selectDevice.ByName("DeviceHelper");

                    // The int is cast to the enum; values matching none of the three cases only
                    // select the device.
                    switch ((DeviceHelper.Type)type)
                    {
                        case DeviceHelper.Type.look:
                            NotifyManager.instance.collaborativeUser.transform.GetComponentInChildren<DeviceHelper>().SetTypeToLook();
                            break;
                        case DeviceHelper.Type.warning:
                            NotifyManager.instance.collaborativeUser.transform.GetComponentInChildren<DeviceHelper>().SetTypeToWarning();
                            break;
                        case DeviceHelper.Type.hazard:
                            NotifyManager.instance.collaborativeUser.transform.GetComponentInChildren<DeviceHelper>().SetTypeToHazard();
                            break;
                    }
                }
            }
        }

        #endregion // Methods
    }
}
