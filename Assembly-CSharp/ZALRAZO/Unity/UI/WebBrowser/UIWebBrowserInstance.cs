/*
 * Keeps one process-wide web browser reference, where the first registration wins and only that
 * same browser can clear it.
 */
using UnityEngine;

namespace ZALRAZO.Unity.UI.WebBrowser
{
    /// <summary>
    /// Holds the registered web browser instance
    /// </summary>
    public static class UIWebBrowserInstance
    {
        #region Properties

        /// <summary>
        /// Get the registered instance
        /// </summary>
        public static IUIWebBrowser instance { get; private set; }

        #endregion // Properties

        #region Methods

        public static bool Register(IUIWebBrowser webBrowser)
        {
            bool result = false;

            // Later calls return false and leave the registered browser in place.
            if (instance == null)
            {
                instance = webBrowser;
                result = true;
            }
            return result;
        }

        public static void UnRegister(IUIWebBrowser webBrowser)
        {
            // A browser that was never registered cannot clear another one's registration.
            if (instance == webBrowser)
            {
                instance = null;
            }
        }

        #endregion // Methods
    }
}
