/*
 * Base for the save-system panels. It reports visibility from the window's canvas group, gives
 * subclasses an empty Init hook, and lets them ask for a switch to another window type through
 * RequestWindowChange.
 */
using ZALRAZO.Core.Unity.Utils;
using ZALRAZO.Unity.UI;

using UnityEngine;
namespace ZALRAZO.Unity.XR.SaveSystem
{
    public abstract class SaveSystemUIContentBase : UIWindow
    {
        #region Property
        public bool isActive
        {
            get
            {
                return _canvasGroup.IsCanvasGroupVisible();
            }
        }
        #endregion
        #region Event
        internal event TypeEvent RequestWindowChange;
        #endregion
        #region Methods
        internal virtual void Init()
        {

        }

        protected virtual void OnRequestWindowChange(System.Type type, params object[] args)
        {
            RequestWindowChange?.Invoke(type, args);
        }
        #endregion
    }
}
