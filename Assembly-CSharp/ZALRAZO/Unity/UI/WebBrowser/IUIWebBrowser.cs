/*
 * Defines the browser change categories and a callback that carries one category plus untyped
 * arguments. It also declares a contract for an asynchronously initialized web browser that opens
 * pages visibly or hidden, raises show and hide events and exposes a cookie manager.
 */
using UnityEngine;
using ZALRAZO.Core.Unity.AsyncInit;
using ZALRAZO.Core.Unity.Interfaces;
using ZALRAZO.Core;
using ZALRAZO.Unity;
using UnityEngine.SceneManagement;

namespace ZALRAZO.Unity.UI.WebBrowser
{
    public enum ChangeType
    {
        CHT_CURSOR,
        CHT_BROWSER_CLOSE,
        CHT_FETCH_FINISHED,
        CHT_FETCH_FAILED,
        CHT_LOAD_FINISHED,
        CHT_CERT_ERROR,
        CHT_SAD_TAB,
        CHT_DOWNLOAD_STARTED,
        CHT_DOWNLOAD_STATUS,
        CHT_FOCUSED_NODE
    }

    /// <summary>
    /// The arguments are untyped, so each handler must know which values come with each change
    /// type.
    /// </summary>
    public delegate void BrowserEvent(ChangeType changeType, params object[] arguments);

    /// <summary>
    /// This Interface encapsulates all the fields and methods used from UniWebView.
    /// </summary>
    public interface IUIWebBrowser : IGameObject, IAsyncInitable
    {
        #region PROPERTIES
        event OnShowDelegate OnShow;
        event OnHideDelegate OnHide;
        BrowserEvent OnBrowserStateChanged { get; set; }
        object cookieManager { get; }

        void OpenHidden(string url);
        void Open(string title, string url, bool isPDF = false);
        void ForceDisableBrowser();
        #endregion
    }
}
