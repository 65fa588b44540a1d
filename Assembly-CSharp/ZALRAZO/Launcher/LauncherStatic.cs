using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using UnityEngine;
using ZALRAZO.Core;
using ZALRAZO.Core.Unity.AsyncInit;
using ZALRAZO.Core.Utils.IO;
using ZALRAZO.Core.Utils.Network;
using ZALRAZO.Odoo;
using ZALRAZO.Odoo.License;
using ZALRAZO.Unity;
using ZALRAZO.Unity.XR;
using ZALRAZO.Core.Unity.UI;
using ZALRAZO.Unity.XR.UI;
using Debug = UnityEngine.Debug;
using Network = ZALRAZO.Core.Utils.Network.Network;

namespace ZALRAZO.Launcher
{
    /// <summary>
    /// Launcher-wide state (internet, catalogue, favourites), cache file locations and process helpers.
    /// </summary>
    public static class LauncherStatic
    {
        public static event Action OnInternetStateChanged;

        public static bool globalInternetState { get; private set; }
        public static bool isODOOReachable { get; private set; }
        public static bool isZALRAZOSupportReachable { get; private set; }
        public static bool skipInternetCheckWhenLoading { get; set; }
        public static bool isFocusLost { get; set; }
        public static string hardwareID { get; set; }
        public static string sessionID { get; set; }

        public static ApplicationCustomData applicationCustomData { get; set; } = new ApplicationCustomData();
        public static Dictionary<Target, List<FavoriteItem>> favorites { get; } = new Dictionary<Target, List<FavoriteItem>>();
        public static List<string> installPaths { get; } = new List<string>();

        /// <summary>
        /// Each read creates the folder if needed, so callers can write into it directly.
        /// </summary>
        public static string cacheFolder => Directory.CreateDirectory(PathEx.CombineAndNormalize(XREnvironment.tempCacheFolder, "Launcher")).FullName;
        public static string newsFolder => Directory.CreateDirectory(PathEx.CombineAndNormalize(cacheFolder, "News")).FullName;
        public static string newsFile => PathEx.CombineAndNormalize(newsFolder, "news.json");
        public static string partnershipFile => PathEx.CombineAndNormalize(cacheFolder, "partnersData.json");
        public static string favoritesFile => PathEx.CombineAndNormalize(cacheFolder, "favorites.json");
        public static string applicationCustomDataFile => PathEx.CombineAndNormalize(cacheFolder, "applicationCustomData.json");
        public static string odooSessionFile => ZALRAZO.Odoo.OdooRequests.odooSessionFile;
        /// <summary>
        /// Unlike cacheFolder, this folder is not created here.
        /// </summary>
        public static string unzippedFolder => PathEx.CombineAndNormalize(cacheFolder, "Unzipped");
        public const string lastLaunchProcessPath = "lastLaunchProcess.exe";
        public const string windowsStartupRegisterPath = "windowsStartupRegister.exe";

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        public static void UpdateLoadingTexts(string text)
        {
            Debug.Log(text);
            if (AsyncSceneLoaderBase.masterInstance != null)
            {
                AsyncSceneLoaderBase.masterInstance.UpdateLoadingTexts(text);
            }
        }

        /// <summary>
        /// Checks the sign-in server and the content server (their address and the proxy settings are loaded first); offline mode reports both unreachable.
        /// </summary>
        public static IEnumerator CheckInternetConnection()
        {
            // The content server address is only known once the paths are loaded.
            if (!ZALRAZOPaths.loadingDone)
            {
                ZALRAZOPaths.LoadData();
                yield return new WaitUntil(() => ZALRAZOPaths.loadingDone);
            }

            if (Proxy.proxyData == null)
            {
                // The returned task is dropped; completion is detected through the busy flag
                // instead.
                _ = Proxy.UpdateWebProxy(true, false);
                yield return new WaitUntil(() => !Proxy.busy);
            }

            bool odoo = false, support = false;
            DateTime start = DateTime.Now;
            // When skipped, both servers count as unreachable and globalInternetState is false.
            if (!skipInternetCheckWhenLoading)
            {
                var odooURL = new Network.URLData(OdooLinks.GetUrlBase());
                var supportURL = new Network.URLData(ZALRAZOPaths.zalrazoServer);
                // Both checks start before either wait, so they run at the same time.
                _ = Network.CheckForInternetConnectionTaskAsync(odooURL);
                _ = Network.CheckForInternetConnectionTaskAsync(supportURL);
                yield return odooURL.WaitForValidation();
                yield return supportURL.WaitForValidation();
                // The skip flag is read again after the waits, so setting it during the check
                // reports both servers unreachable.
                odoo = odooURL.isReachable && !skipInternetCheckWhenLoading;
                support = supportURL.isReachable && !skipInternetCheckWhenLoading;
            }

            // The event fires only when either server's state flips; globalInternetState is
            // derived from the two.
            bool changed = odoo != isODOOReachable || support != isZALRAZOSupportReachable;
            isODOOReachable = odoo;
            isZALRAZOSupportReachable = support;
            globalInternetState = odoo || support;
            // The connection is marked slow only when online and when the whole check, including
            // the waits, took over 5 seconds.
            UI.InternetSlowWindow.isSlow = globalInternetState && (DateTime.Now - start).TotalSeconds > 5;
            if (changed)
            {
                OnInternetStateChanged?.Invoke();
            }
        }

        public static void SetOnlineButtonState(bool state, UIAdvancedButton button)
        {
            if (button != null)
            {
                button.interactable = state;
            }
        }

        public static void PurgeUnzippedAndOtherFiles()
        {
            try
            {
                if (Directory.Exists(unzippedFolder))
                {
                    Directory.Delete(unzippedFolder, true);
                }

                // Only the top level of the cache folder is searched for partial downloads. A
                // failure stops the rest of the purge and is logged.
                foreach (string part in Directory.GetFiles(cacheFolder, "*.part"))
                {
                    File.Delete(part);
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        public static Sprite CreateSprite(Texture2D texture)
        {
            // Covers the whole texture with the pivot at its centre.
            return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        }

        /// <summary>
        /// -1, 0 or 1 as a is older, equal or newer than b; a missing or unreadable version is the oldest.
        /// </summary>
        public static int CompareVersions(string a, string b)
        {
            System.Version va = ParseVersion(a), vb = ParseVersion(b);
            // Sign keeps the result to -1, 0 or 1 whatever CompareTo returns.
            return Math.Sign(va.CompareTo(vb));
        }

        private static System.Version ParseVersion(string value)
        {
            // Keeps the run of digits and dots that starts at the first digit, e.g. "v1.2.3-beta"
            // gives "1.2.3". No digit gives an empty string.
            string digits = string.IsNullOrEmpty(value) ? string.Empty : new string(value.SkipWhile(c => !char.IsDigit(c)).TakeWhile(c => char.IsDigit(c) || c == '.').ToArray());
            int[] parts = digits.Split('.', StringSplitOptions.RemoveEmptyEntries).Select(p => int.TryParse(p, out int n) ? n : 0).Concat(new int[4]).Take(4).ToArray();
            return new System.Version(parts[0], parts[1], parts[2], parts[3]);
        }

        public static string GetProductFullName(string reference, bool removeVersionTag = false)
        {
            return LicensesActivation.GetProductFullName(reference, removeVersionTag);
        }

        public static string GetLicenseApplicationName(string reference)
        {
            return LicensesActivation.GetLicenseApplicationName(reference);
        }

        public static ApplicationCustomData.Entry GetApplicationCustomEntry(string reference)
        {
            // References compare ignoring case, and the first match wins. Null or empty returns
            // null.
            return string.IsNullOrEmpty(reference) ? null : applicationCustomData.applications.FirstOrDefault(x => string.Equals(x.reference, reference, StringComparison.OrdinalIgnoreCase));
        }

        public static ApplicationCustomData.Entry GetApplicationCustomEntry(int applicationID)
        {
            return applicationCustomData.applications.FirstOrDefault(x => x.applicationID == applicationID);
        }

        /// <summary>
        /// An installed manifest matches the catalogue by its application id, or else by its name without version tag.
        /// </summary>
        public static ApplicationCustomData.Entry GetApplicationCustomEntry(Manifest.Data manifestHeader)
        {
            // Only a positive id is looked up; otherwise, or when no entry has it, the name
            // without version tag is used.
            if (int.TryParse(manifestHeader.applicationID, out int id) && id > 0)
            {
                var entry = GetApplicationCustomEntry(id);
                if (entry != null)
                {
                    return entry;
                }
            }

            return GetApplicationCustomEntry(GetLicenseApplicationName(manifestHeader.applicationName));
        }

        public static ApplicationCustomData.Entry CreateApplicationCustomEntry(Manifest.Data manifestHeader, Target target)
        {
            // The reference is stored in lower case, and an unreadable id becomes -1. The entry is
            // added without checking for an existing one.
            var entry = new ApplicationCustomData.Entry()
            {
                name = manifestHeader.applicationName,
                reference = GetLicenseApplicationName(manifestHeader.applicationName).ToLower(),
                applicationID = int.TryParse(manifestHeader.applicationID, out int id) ? id : -1,
                applicationDescription = manifestHeader.applicationDescription,
                applicationWebsite = manifestHeader.applicationWebsite
            };
            entry.LoadDataFromManifest(manifestHeader, target);
            applicationCustomData.applications.Add(entry);
            return entry;
        }

        /// <summary>
        /// Install folders per target: the applications root and the legacy "Applications" folder of the ZALRAZO root.
        /// </summary>
        public static void SetupInstallPaths()
        {
            // Rebuilt from scratch: the subfolders of each existing root, with duplicates skipped.
            installPaths.Clear();
            string legacyRoot = PathEx.CombineAndNormalize(XREnvironment.loadedSettings.zalrazoRootFolder, "Applications");
            foreach (string root in new[] { XREnvironment.appRootPath, legacyRoot })
            {
                if (Directory.Exists(root))
                {
                    installPaths.AddRange(Directory.GetDirectories(root).Where(d => !installPaths.Contains(d)));
                }
            }
        }

        /// <summary>
        /// Prepares (does not start) the process of an installed application; 0 when ready, 1 unknown reference,
        /// 2 not installed for this target, 3 executable missing.
        /// </summary>
        public static int StartApplication(string reference, Target target, out Process process)
        {
            process = null;
            var entry = GetApplicationCustomEntry(reference);
            if (entry == null)
            {
                return 1;
            }

            if (!entry.manifestFiles.TryGetValue(target, out string manifestFile))
            {
                return 2;
            }

            string folder = Path.GetDirectoryName(manifestFile);
            // A relative applicationPath is taken from the manifest's folder, which is also the
            // working directory.
            string exe = Path.IsPathRooted(entry.applicationPath) ? entry.applicationPath : PathEx.CombineAndNormalize(folder, entry.applicationPath);
            if (!File.Exists(exe))
            {
                return 3;
            }

            process = new Process();
            process.StartInfo = new ProcessStartInfo(exe, entry.applicationParams ?? string.Empty) { WorkingDirectory = folder, UseShellExecute = false };
            return 0;
        }

        public static bool IsProcessOpen(string name)
        {
            // A process name has no extension, e.g. "app" rather than "app.exe".
            return Process.GetProcessesByName(name).Length > 0;
        }

        public static void KillProcess(string name)
        {
            foreach (Process p in Process.GetProcessesByName(name))
            {
                // One failing kill is logged and the others are still tried.
                try { p.Kill(); } catch (Exception ex) { Debug.LogException(ex); }
            }
        }

        /// <summary>
        /// Runs a command line tool and hands its standard output and error, in that order, to onCompleted.
        /// </summary>
        public static Task ExecuteTaskAsync(string fileName, string arguments, Action<string[]> onCompleted)
        {
            return Task.Run(() =>
            {
                string output = string.Empty, error = string.Empty;
                try
                {
                    var info = new ProcessStartInfo(fileName, arguments) { UseShellExecute = false, CreateNoWindow = true, RedirectStandardOutput = true, RedirectStandardError = true };
                    using (Process p = Process.Start(info))
                    {
                        // Standard error is read in the background while standard output is read
                        // here. This way neither pipe can fill up and stall the child.
                        Task<string> err = p.StandardError.ReadToEndAsync();
                        output = p.StandardOutput.ReadToEnd();
                        error = err.Result;
                        p.WaitForExit();
                    }
                }
                catch (Exception ex)
                {
                    // On failure output stays empty and error holds the exception message.
                    // onCompleted is always called, on the worker thread.
                    error = ex.Message;
                }

                onCompleted?.Invoke(new[] { output, error });
            });
        }

        /// <summary>
        /// Video resources play in the launcher's video popup (addressable "VideoPlayer"); onHide is called when it closes.
        /// </summary>
        public static IEnumerator TryPlayVideo(ResourceItem item, OnHideDelegate onHide)
        {
            CollaborativeVideoPlayer player = CollaborativeVideoPlayer.instance;
            // A video needs a release for Target.All with a non-empty URL; otherwise onHide is
            // called at once.
            if (!player.IsDestroyed() && item.latestVersions != null && item.latestVersions.TryGetValue(Target.All, out Release release) && !string.IsNullOrEmpty(release.downloadURL))
            {
                bool hidden = false;
                OnHideDelegate done = (sender, result) => hidden = true;
                player.OnHide += done;
                CollaborativeVideoPlayer.Show(release.downloadURL, item.name);
                // Also ends if the player is destroyed before it closes.
                yield return new WaitUntil(() => hidden || player.IsDestroyed());
                // Removed so a later close of the player does not touch this finished wait.
                player.OnHide -= done;
            }

            // Always called, with true, whether or not a video was shown.
            onHide?.Invoke(player, true);
        }
    }
}
