/*
 * Holds the launcher's remote URLs and one name string as static properties. Each URL starts with
 * a default built from ZALRAZOPaths.zalrazoServer or zalrazoWebsite. LoadData loads the
 * addressable asset "LauncherPaths" as a GenericScriptableData and hands it to
 * LauncherPaths_Completed. That method overwrites each property whose key the asset holds and
 * leaves the rest at their defaults. loadingDone goes false when LoadData starts and true once the
 * load has been awaited, so readers can check it before relying on overridden values.
 */
using ZALRAZO.Core.Unity.Utils;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core;
using System;
using UnityEngine;
namespace ZALRAZO.Unity
{
    public static class LauncherPaths
    {
        /// <summary>
        /// Stays false until the first LoadData finishes its await; a later LoadData call sets it
        /// false again while that load runs.
        /// </summary>
        public static bool loadingDone { get; private set; } = false;
        
        public static string rustDeskName { get; private set; } = "rustDesk";
        
        /// <summary>
        /// Defaults apply until a load finds the matching key. A stored override is appended to the
        /// same base with no separator added, so a stored "/app-v2/" yields zalrazoServer +
        /// "/app-v2/". Without a leading slash, the path would run straight onto the base.
        /// </summary>
        public static string applicationRootURL { get; private set; } = ZALRAZOPaths.zalrazoServer + @"/app-v2/";
        public static string applicationManifestsURL { get; private set; } = ZALRAZOPaths.zalrazoServer + @"/launcher-v2/ApplicationManifests.zip";
        public static string appCustomData { get; private set; } = ZALRAZOPaths.zalrazoServer + @"/launcher-v2/applicationCustomData.json";
        public static string launcherDocumentationURL { get; private set; } = ZALRAZOPaths.zalrazoServer + @"/applications/launcher-userguide/";
        public static string caseDocumentationURL { get; private set; } = ZALRAZOPaths.zalrazoServer + @"/launcher-v2/plaquette_explicative_valise_sans_rallonges.pdf";
        public static string newsJSON_URL { get; private set; } = ZALRAZOPaths.zalrazoServer + @"/launcher-v2/news/news.json";
        public static string partnerDataJSON_URL { get; private set; } = ZALRAZOPaths.zalrazoServer + @"/launcher-v2/partnersData.json";
        public static string caveWebpage { get; private set; } = ZALRAZOPaths.zalrazoWebsite + @"/espaceZALRAZO/CAVE";
        /// <summary>
        /// Declared async void, so callers cannot await it; the only sign of completion is
        /// loadingDone.
        /// </summary>
        public static async void LoadData()
        {
            loadingDone = false;
            // loadingDone is set only after this await returns, whatever the callback did with the
            // asset.
            await AddressablesUtils.LoadAddressableAsync<GenericScriptableData>("LauncherPaths", LauncherPaths_Completed);
            loadingDone = true;
        }
        
        /// <summary>
        /// Applies overrides from the asset one key at a time. A null asset leaves every property
        /// at its current value.
        /// </summary>
        private static void LauncherPaths_Completed(GenericScriptableData launcherPaths)
        {
            if(launcherPaths != null)
            {
                string storedPath;
                if(launcherPaths.TryGetValue("CAVEWebpage", out storedPath))
                {
                    // Unlike every other override here, this path is appended to zalrazoWebsite
                    // rather than zalrazoServer.
                    caveWebpage = ZALRAZOPaths.zalrazoWebsite + storedPath;
                }
                
                // Read once so that every server-relative override below is built on the same
                // base.
                string domainBase = ZALRAZOPaths.zalrazoServer;
                if(launcherPaths.TryGetValue("ApplicationRootURL", out storedPath))
                {
                    applicationRootURL = domainBase + storedPath;
                }
                if(launcherPaths.TryGetValue("ApplicationManifestsURL", out storedPath))
                {
                    applicationManifestsURL = domainBase + storedPath;
                }
                if(launcherPaths.TryGetValue("AppCustomData", out storedPath))
                {
                    appCustomData = domainBase + storedPath;
                }
                if(launcherPaths.TryGetValue("LauncherDocumentationURL", out storedPath))
                {
                    launcherDocumentationURL = domainBase + storedPath;
                }
                if(launcherPaths.TryGetValue("CaseDocumentationURL", out storedPath))
                {
                    caseDocumentationURL = domainBase + storedPath;
                }
                if(launcherPaths.TryGetValue("NewsJSON_URL", out storedPath))
                {
                    newsJSON_URL = domainBase + storedPath;
                }
                if(launcherPaths.TryGetValue("PartnerDataJSON_URL", out storedPath))
                {
                    partnerDataJSON_URL = domainBase + storedPath;
                }

                // Stored verbatim, with no base prepended.
                if(launcherPaths.TryGetValue("RustDesk", out string storedRustDeskName))
                {
                    rustDeskName = storedRustDeskName;
                }
            }
        }
        
    }
}
