using ZALRAZO.Unity;
using ZALRAZO.Unity.UI.WebBrowser;
using ZALRAZO.Unity.Validator;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.UI;
using ZALRAZO.Utils;
using ZALRAZO.Utils.Network;
using ZALRAZO.Utils.JSON;

namespace ZALRAZO.Launcher.UI
{
    public class FAQPopup : PopupBase
    {
        [SerializeField, Required]
        private Transform _elementSelectorTransform;
        private ITextMeshProDropdown_Wrapper _elementSelector;

        [SerializeField, Required]
        private Transform _elementDisplayTextTransform;
        private ITextMeshProUGUI_Wrapper _elementDisplayText;

        // Flag for signaling when the Json file is downloaded
        private bool _downloadDone;

        private FAQData[] _displayedFAQ;

        public override string asyncInitFamily => "501_LOADING_UI_APPS";

        /// <summary>
        /// Initializes the loading of the popups.
        /// @Original_Method Init_popup
        /// </summary>
        protected override IEnumerator InternalInit()
        {
            _elementSelector = _elementSelectorTransform.GetComponent<ITextMeshProDropdown_Wrapper>();
            _elementSelector.onValueChanged.AddListener(OnValueChanged);

            _elementDisplayText = _elementDisplayTextTransform.GetComponent<ITextMeshProUGUI_Wrapper>();

            yield return LoadFAQ();
            yield return null;
        }

        private IEnumerator LoadFAQ()
        {
            yield return null;
            _downloadDone = false;
            if (LauncherStatic.isZALRAZOSupportReachable && !LauncherStatic.skipInternetCheckWhenLoading)
            {
                LauncherStatic.UpdateLoadingTexts("Chargement de la FAQ : Téléchargement du fichier");
                Network.GetFileTask(new Network.URLData("https://support.example/launcher-v2/faq.json", RequestType.GET), LauncherStatic.faqFile, JsonDownloadCompleted);
                yield return new WaitUntil(() => _downloadDone);
            }
            else
            {
                LauncherStatic.UpdateLoadingTexts("Chargement de la FAQ : Lecture du fichier");
            }
            bool success = true;
            if (File.Exists(LauncherStatic.faqFile) == false)
            {
                success = false;
            }
            string buffer = string.Empty;
            // Read json and store infos like : folder, files, foler path
            if (success)
            {
                try
                {
                    buffer = File.ReadAllText(LauncherStatic.faqFile);
                    if (string.IsNullOrEmpty(buffer))
                        success = false;
                }
                catch (Exception e)
                {
                    success = false;
                    Debug.LogException(e);
                }
            }

            this._elementSelector.ClearOptions();
            if (success)
            {
                JSONArray faqArray = JSONNode.Parse(buffer)["faq"].AsArray;
                var faqList = new List<FAQData>(faqArray.count);
                var options = new List<string>(faqArray.count);
                for (int i = 0; i < faqArray.count; i++)
                {
                    var faqObject = faqArray[i].AsObject;

                    try
                    {
                        var faqData = FAQData.ReadFromJSON(faqObject);
                        options.Add(faqData.title);
                        faqList.Add(faqData);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
                _displayedFAQ = faqList.ToArray();
                this._elementSelector.AddOptions(options);
                this._elementSelector.value = 0;
            }
            else
            {
                this._elementSelector.AddOptions(new List<string> { "PAS DE DONNÉES" });
                this._elementSelector.interactable = false;

                _displayedFAQ = Array.Empty<FAQData>();
            }
        }

        public void Show()
        {
            this._elementSelector.value = 0;
            FinalizeShow();
            OnValueChanged(0);
        }

        /// <summary>
        /// Event for Network Class to check if the Json file who gives info about every product has been correctly downloaded
        /// </summary>
        /// <param name="httpStatusCode">Current Status</param>
        public void JsonDownloadCompleted(HttpStatusCode httpStatusCode)
        {
            _downloadDone = true;
        }

        private void OnValueChanged(int newIndex)
        {
            if (newIndex >= 0 && newIndex < _displayedFAQ.Length)
            {
                this._elementDisplayText.text = _displayedFAQ[newIndex].details;
            }
            else
            {
                this._elementDisplayText.text = string.Empty;
            }

            RebuildLayout();
        }

        public void OpenFAQ()
        {
            // Comply with general support platform of the pdf file
            if (LauncherStatic.isZALRAZOSupportReachable && !LauncherStatic.skipInternetCheckWhenLoading)
            {
                OpenInternal();
            }
            // If internet is blocked, open the local file
            else
            {
                if (File.Exists(LauncherStatic.FAQFile))
                {
                    UIWebBrowserInstance.instance.Open("F.A.Q.", LauncherStatic.FAQFile);
                }
            }
        }

        public void OpenFAQWebBrowser()
        {
            try
            {
                // Invoke the default browser with a proper uri
                System.Diagnostics.Process.Start("https://support.example/launcher-v2/FAQ-launcher.pdf");
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);

                // use new cmd instance to trigger the default browser with this uri
                // Fix case like mail:
                // see https://stackoverflow.com/questions/5966036/process-start-file-with-mailto-arguments
                var urlStr = "https://support.example/launcher-v2/FAQ-launcher.pdf";
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    urlStr = urlStr.Replace("&", "^&");
                    try
                    {
                        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(urlStr) { UseShellExecute = true });
                    }
                    catch (Exception ex2)
                    {
                        Debug.LogException(ex2);
                    }
                }
            }
        }

        /// <summary>
        /// Open the FAQ if internets services are reachable
        /// </summary>
        private async void OpenInternal()
        {
            // Check if Internet is available
            var urlData = new Network.URLData("https://support.example/launcher-v2/FAQ-launcher.pdf");
            await Network.CheckForInternetConnectionTaskAsync(urlData);
            if (urlData.isReachable)
            {
                // Don't re-download the PDF if the app is considered slow
                if (!InternetSlowWindow.isSlow)
                {
                    // Get PDF file
                    urlData = new Network.URLData("https://support.example/launcher-v2/FAQ-launcher.pdf", RequestType.GET);
                    await Network.GetFileTask(urlData, LauncherStatic.FAQFile);
                }

                // Open the URL downloaded or from URL
                UIWebBrowserInstance.instance.Open("F.A.Q.", "https://support.example/launcher-v2/FAQ-launcher.pdf");
            }

            // In the case of internet is not available, open the file into the hard drive
            else if (File.Exists(LauncherStatic.FAQFile))
            {
                // Load PDF into the Webview
                UIWebBrowserInstance.instance.Open("F.A.Q.", LauncherStatic.FAQFile);
            }
        }
    }
}
