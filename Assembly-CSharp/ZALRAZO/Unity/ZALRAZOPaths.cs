/*
 * Holds web addresses and a tool location as static strings with built-in defaults. LoadData
 * replaces them from an addressable key-value asset named by the class key. Document and video
 * addresses are built by appending relative values to the server address, so they are overwritten
 * only when the asset also supplies the server. loadingDone marks when the load has finished.
 */
#nullable enable
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.Utils;
using System;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace ZALRAZO.Unity
{
    public static class ZALRAZOPaths
    {
        public static bool loadingDone { get; private set; } = false;
        public static string zalrazoWebsite { get; private set; } = "https://www.company.example";
        public static string zalrazoServer { get; private set; } = "https://support.company.example";
        /// <summary>
        /// Property initializers run in textual order, so zalrazoServer must stay above the
        /// addresses that are built from it.
        /// </summary>
        public static string videoLinks { get; private set; } = zalrazoServer + "/app-remote-settings/videos.json";
        public static string inputsDocumentation { get; private set; } = zalrazoServer + "/app-remote-settings/inputs.pdf";
        public static string hardwareSetupDocumentation { get; private set; } = zalrazoServer + "/app-remote-settings/hardwareSetup.pdf";
        public static string pythonInstallLocation { get; private set; } = zalrazoServer + "/internal_tools/python.exe";


        public static async void LoadData()
        {
            // loadingDone reads false until the awaited load returns, and it is set to true even
            // when the callback received no asset.
            loadingDone = false;
            await AddressablesUtils.LoadAddressableAsync<GenericScriptableData>("ZALRAZOPaths", ZALRAZOPaths_Completed);
            loadingDone = true;
        }

        private static void ZALRAZOPaths_Completed(GenericScriptableData? zalrazoPaths)
        {
            if (zalrazoPaths != null)
            {
                if (zalrazoPaths.TryGetValue("ZALRAZOWebsite", out string value))
                {
                    zalrazoWebsite = value;
                }
                // If the asset has no server entry, any relative document or video values in it
                // are ignored and the defaults built from the default server remain.
                if (zalrazoPaths.TryGetValue("ZALRAZOServer", out value))
                {
                    zalrazoServer = value;
                    if (zalrazoPaths.TryGetValue("VideoLinks", out value))
                    {
                        // The value is appended with no separator added, so the stored relative
                        // value has to start with its own slash.
                        videoLinks = zalrazoServer + value;
                    }
                    if (zalrazoPaths.TryGetValue("InputsDocumentation", out value))
                    {
                        inputsDocumentation = zalrazoServer + value;
                    }
                    if (zalrazoPaths.TryGetValue("HardwareSetupDocumentation", out value))
                    {
                        hardwareSetupDocumentation = zalrazoServer + value;
                    }
                }
                // Read as a full value and not prefixed with the server, unlike the entries above.
                if (zalrazoPaths.TryGetValue("PythonInstallLocation", out value))
                {
                    pythonInstallLocation = value;
                }
            }
        }
    }
}
