/*
 * License screen contract: Init supplies the license, legal text and HTTP client, OnClickQuit
 * reports quit clicks, and HideAndDestroy removes the screen.
 */
using System.Net.Http;
using ZALRAZO.Core;
using ZALRAZO.Core.Unity.Interfaces;
// ReSharper disable EventNeverSubscribedTo.Global

namespace ZALRAZO.Unity.License.UI
{
    public interface IUILicense : IGameObject
    {
        event EmptyEvent OnClickQuit;
        void Init(LicenseBase license, string legalText, HttpClient client);
        void HideAndDestroy();
    }
}
