/*
 * Builds the launcher's two views of applications per target platform: allManifests from the
 * catalog parsed out of the application custom data file, and installedManifests from manifest
 * JSON files found in install folders on disk. Init runs these steps in order. It parses the data
 * file over several frames into LauncherStatic.applicationCustomData, groups that catalog by
 * target, then scans the install folders. Each installed manifest updates or creates its catalog
 * entry, sets its download URLs and may register a license product. CheckForUpdates and
 * FindTargetWithMostInstalledApps then read these dictionaries to list outdated apps and to choose
 * a default target.
 */
using ZALRAZO.Core.Utils.JSON;
using ZALRAZO.Odoo.License;
using ZALRAZO.Unity.XR;
using static ZALRAZO.Unity.XR.Manifest;
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using ZALRAZO.Core;
using ZALRAZO.Launcher.UI;

namespace ZALRAZO.Launcher
{
    /// <summary>
    /// Uses the base class's ReadFile, _fileReadOver, _lastFileContent and InvokeStepEvent for the
    /// asynchronous file read and the loading-step messages.
    /// </summary>
    public class ManifestsManager : JSONManagerFileBase
    {
        /// <summary>
        /// Maps a target to the license application names of apps found on disk. It is filled by
        /// LoadInstalledManifest, and by the adb check, which adds raw catalog references under
        /// Quest.
        /// </summary>
        internal System.Collections.Generic.Dictionary<Target, System.Collections.Generic.List<string>> installedManifests { get; private set; } = new System.Collections.Generic.Dictionary<Target, System.Collections.Generic.List<string>>(10);
        /// <summary>
        /// Maps a target to catalog references. An application is listed under every target in its
        /// latestVersions; Content and Switch entries are listed only under Resources.
        /// </summary>
        internal System.Collections.Generic.Dictionary<Target, System.Collections.Generic.List<string>> allManifests { get; private set; } = new System.Collections.Generic.Dictionary<Target, System.Collections.Generic.List<string>>(50);

        public ManifestsManager(StringEvent loadingStepEvent) : base(loadingStepEvent)
        {
        }

        internal override IEnumerator Init()
        {
            // Must complete first, because GetAllManifests reads
            // LauncherStatic.applicationCustomData, which this step assigns.
            yield return ParseApplicationManifests();

            GetAllManifests();
            GetInstalledManifests();

            yield break;
        }

        /// <summary>
        /// Starts the base class read, waits for its completion flag, parses the JSON and loads
        /// images, yielding a frame between the heavy steps. A missing file or a null parse result
        /// leaves an empty ApplicationCustomData. A file that exists but reads empty leaves the
        /// previous value untouched.
        /// </summary>
        private IEnumerator ParseApplicationManifests()
        {
            string filePath = LauncherStatic.applicationCustomDataFile;
            if (File.Exists(filePath))
            {
                InvokeStepEvent("Création du cache...Ouverture du fichier");
                ReadFile(filePath);
                yield return new WaitUntil(() => _fileReadOver);
                if (!string.IsNullOrEmpty(_lastFileContent))
                {
                    InvokeStepEvent("Création du cache...Lecture du fichier");
                    JSONNode jNode = JSONNode.Parse(_lastFileContent);
                    yield return null;
                    LauncherStatic.applicationCustomData = ApplicationCustomData.FromJSON(jNode);
                    yield return null;
                    if (LauncherStatic.applicationCustomData != null)
                    {
                        yield return LauncherStatic.applicationCustomData.LoadImages(new StringEvent(InvokeStepEvent));
                    }
                    else
                    {
                        UnityEngine.Debug.LogError("LauncherStatic.applicationCustomData is null ! This should not happen");
                        LauncherStatic.applicationCustomData = new ApplicationCustomData();
                    }
                }

                // Releases the read text once it has been parsed, whatever the outcome.
                _lastFileContent = null;
            }
            else
            {
                UnityEngine.Debug.LogError("The application custom data file does not exit");
                LauncherStatic.applicationCustomData = new ApplicationCustomData();
            }
        }

        /// <summary>
        /// Not part of Init. It expects applicationCustomData to be set, which Init does except
        /// when the data file exists but reads empty.
        /// </summary>
        internal IEnumerator LoadSecondaryImages()
        {
            yield return LauncherStatic.applicationCustomData.LoadSecondaryImages();
        }

        /// <summary>
        /// Rebuilds allManifests from scratch. Example: application "A" with latest versions for
        /// Classic and OpenXR is listed under both. An application with no latest versions is
        /// listed only when isSoon, and then under every Target value, Resources included. Content
        /// or Switch "C" goes under Resources only, and other types are skipped. A reference that
        /// appears twice in the catalog is added twice.
        /// </summary>
        private void GetAllManifests()
        {
            InvokeStepEvent("Chargement des manifestes des applications");
            allManifests.Clear();
            // Every enum value, used for "soon" applications that have no version yet.
            Array targets = Enum.GetValues(typeof(Target));
            for (int i = 0; i < LauncherStatic.applicationCustomData.applications.Count; i++)
            {
                if (LauncherStatic.applicationCustomData.applications[i].type == Unity.XR.Manifest.Data.Type.Application)
                {
                    if (LauncherStatic.applicationCustomData.applications[i].latestVersions != null && LauncherStatic.applicationCustomData.applications[i].latestVersions.Count > 0)
                    {
                        foreach (var kvp in LauncherStatic.applicationCustomData.applications[i].latestVersions)
                        {
                            if (!allManifests.TryGetValue(kvp.Key, out var manifests))
                            {
                                allManifests.Add(kvp.Key, new System.Collections.Generic.List<string>(10) { LauncherStatic.applicationCustomData.applications[i].reference });
                            }
                            else
                            {
                                manifests.Add(LauncherStatic.applicationCustomData.applications[i].reference);
                            }
                        }
                    }
                    else
                    {
                        if (LauncherStatic.applicationCustomData.applications[i].isSoon)
                        {
                            foreach (var target  in targets)
                            {
                                if (!allManifests.TryGetValue((Target)target, out var manifests))
                                {
                                    allManifests.Add((Target)target, new System.Collections.Generic.List<string>(10) { LauncherStatic.applicationCustomData.applications[i].reference });
                                }
                                else
                                {
                                    manifests.Add(LauncherStatic.applicationCustomData.applications[i].reference);
                                }
                            }
                        }
                    }
                }
                else if (LauncherStatic.applicationCustomData.applications[i].type == Unity.XR.Manifest.Data.Type.Content ||
                    LauncherStatic.applicationCustomData.applications[i].type == Unity.XR.Manifest.Data.Type.Switch)
                {
                    if (!allManifests.TryGetValue(Target.Resources, out var manifests))
                    {
                        allManifests.Add(Target.Resources, new System.Collections.Generic.List<string>(10) { LauncherStatic.applicationCustomData.applications[i].reference });
                    }
                    else
                    {
                        manifests.Add(LauncherStatic.applicationCustomData.applications[i].reference);
                    }
                }
            }
        }

        /// <summary>
        /// Collects the folders to scan: each child of the app root, sorted, plus each configured
        /// install path not already present by exact string. Each folder's name is read as its
        /// target, and each of its subfolders as one app folder holding manifest JSON files.
        /// </summary>
        internal void GetInstalledManifests()
        {
            InvokeStepEvent("Récupération des manifestes installés");
            installedManifests.Clear();
            System.Collections.Generic.List<string> searchedDir = new System.Collections.Generic.List<string>();
            if(Directory.Exists(XREnvironment.appRootPath))
            {
                searchedDir.AddRange(Directory.GetDirectories(XREnvironment.appRootPath).OrderBy(f => f));
            }

            // Refreshes installPaths before the loop below reads it.
            LauncherStatic.SetupInstallPaths();
            for (int i = 0; i < LauncherStatic.installPaths.Count; i++)
            {
                if(!searchedDir.Contains(LauncherStatic.installPaths[i]))
                {
                    searchedDir.Add(LauncherStatic.installPaths[i]);
                }
            }

            foreach (var item in searchedDir)
            {
                if (!Directory.Exists(item))
                {
                    UnityEngine.Debug.LogWarningFormat("The directory {0} does not exist", item);
                    continue;
                }
                
                // A folder name such as "openxr" gives the initial target. LoadInstalledManifest
                // may replace it from the manifest itself.
                string target = Path.GetFileName(item);
                Target manifestTarget = LauncherUtils.SystemTargetFromString(target);
                string[] subDirs = null;
                // An unreadable folder is logged and treated as empty, so the rest of the scan
                // continues.
                try
                {
                    subDirs = Directory.GetDirectories(item);
                }
                catch (Exception ex)
                {
                    subDirs = Array.Empty<string>();
                    UnityEngine.Debug.LogException(ex);
                }

                foreach (var subItem in subDirs)
                {
                    bool loaded = false;
                    string[] files = null;
                    try
                    {
                        files = Directory.GetFiles(subItem, "manifest.json");
                    }
                    catch (Exception ex)
                    {
                        files = null;
                        UnityEngine.Debug.LogException(ex);
                    }
                    // Only the result for the last file found is kept in loaded.
                    if (files != null && files.Length > 0)
                    {
                        for (int i = 0; i < files.Length; i++)
                        {
                            loaded = LoadInstalledManifest(files[i], manifestTarget, target);
                        }
                    }
                    // Fallback: each JSON file in the folder is tried in order until one loads.
                    // IBL manifests return false, so the next file is tried.
                    if (!loaded)
                    {
                        try
                        {
                            files = Directory.GetFiles(subItem, "*.json");
                        }
                        catch (Exception ex)
                        {
                            files = null;
                            UnityEngine.Debug.LogException(ex);
                        }
                        if (files != null && files.Length > 0)
                        {
                            for (int i = 0; i < files.Length; i++)
                            {
                                if (LoadInstalledManifest(files[i], manifestTarget, target))
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lists Android packages on a connected headset through adb. For each package whose name
        /// matches a catalog reference, it adds that reference under Quest in installedManifests.
        /// It does nothing on a cave setup or when the autonomous headset check is off.
        /// </summary>
        private IEnumerator DoADBStuff()
        {
            if (XREnvironment.isCave || !LauncherOptionsSettings.checkAutonomousHeadset)
            {
                yield break;
            }

            bool waitForADBRequest = true;
            string adbResult = null;
            string adbError = null;
            // The callback keeps results[0] as the output text and results[1] as the error text,
            // then clears the flag the coroutine waits on.
            var adbTask = LauncherStatic.ExecuteTaskAsync("adb.exe", "shell pm list packages com.zalrazo", (string[] results) => {
                waitForADBRequest = false;
                adbResult = results[0];
                adbError = results[1];
            });

            yield return new WaitUntil(() => !waitForADBRequest);
            InvokeStepEvent($"Vérification de la présence d'un casque autonome... OK !");

            // Stops processes named adb once the output has arrived, before the result is
            // examined.
            LauncherStatic.KillProcess("adb");

            if (!string.IsNullOrEmpty(adbError))
            {
                UnityEngine.Debug.LogErrorFormat("Error : {0}", adbError);
                yield break;
            }

            // Line feeds are removed and the text is split on carriage returns, dropping empty
            // pieces, so each element is one package line.
            string[] adbPackagesLines = adbResult.Replace("\n", "").Split('\r', StringSplitOptions.RemoveEmptyEntries);
            Match matchVal;
            for (int i = 0; i < adbPackagesLines.Length; i++)
            {
                // The val group takes everything after the prefix and must equal
                // "ZALRAZO.Unity.{reference}.QUEST". Example:
                // "package:com.ZALRAZO.ZALRAZO.Unity.A.QUEST" gives "ZALRAZO.Unity.A.QUEST", which
                // matches reference "A".
                matchVal = Regex.Match(adbPackagesLines[i], @"package:com\.ZALRAZO\.(?<val>[a-zA-Z0-9].*)");
                if(matchVal.Success)
                {
                    string pValue = matchVal.Groups["val"].Value;
                    foreach (var item in allManifests)
                    {
                        bool foundTarget = false;
                        for (int j = 0; j < item.Value.Count; j++)
                        {
                            ApplicationCustomData.Entry currentEntry = LauncherStatic.GetApplicationCustomEntry(item.Value[j]);
                            if (currentEntry != null && string.Format("ZALRAZO.Unity.{0}.QUEST", currentEntry.reference) == pValue)
                            {
                                foundTarget = true;
                                if (installedManifests.ContainsKey(Target.Quest))
                                {
                                    installedManifests[Target.Quest].Add(item.Value[j]);
                                }
                                else
                                {
                                    installedManifests.Add(Target.Quest, new System.Collections.Generic.List<string>() { item.Value[j] });
                                }
                                break;
                            }
                        }

                        // Each package is recorded once: the search stops at the first target list
                        // holding a match.
                        if (foundTarget)
                        {
                            break;
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Reads one manifest file and settles its target. It then updates or creates the catalog
        /// entry, sets download URLs, records the app in installedManifests and may register a
        /// license product. manifestTarget is a by-value argument, so reassigning it affects only
        /// this call. The return value tells GetInstalledManifests whether to stop trying other
        /// files in the folder.
        /// </summary>
        private bool LoadInstalledManifest(string file, Target manifestTarget, string target)
        {
            bool hasLoaded = false;
            var manifestHeader = new Unity.XR.Manifest.Data();
            try
            {
                if (manifestHeader.Load(file))
                {
                    // Content and Switch manifests are filed under Resources whatever folder they
                    // sit in.
                    if (manifestHeader.type == Unity.XR.Manifest.Data.Type.Content)
                    {
                        hasLoaded = true;
                        manifestTarget = Target.Resources;
                    }
                    else if (manifestHeader.type == Unity.XR.Manifest.Data.Type.Switch)
                    {
                        hasLoaded = true;
                        manifestTarget = Target.Resources; /// Hotfix pour ne pas lister les switch dans les applications disponibles
                    }
                    else if (manifestHeader.type == Unity.XR.Manifest.Data.Type.IBL)
                    {
                        // IBL manifests are neither registered nor counted, so the caller moves on
                        // to the next JSON file.
                        return false; //let all other processes go !
                    }
                    else
                    {
                        // From manifest version 6, the target comes from the manifest's own user
                        // type; older manifests fall back to the folder name. Example: userType
                        // AndroidOpenXR gives Autonomous. A version 5 manifest in a "Quest" folder
                        // also gives Autonomous, through the lower-cased name.
                        if (manifestHeader.manifestVersion > 5)
                        {
                            hasLoaded = true;
                            manifestTarget = manifestHeader.userType switch
                            {
                                (int)XRUser.Classic => Target.Classic,
                                (int)XRUser.OpenXR => Target.OpenXR,
                                (int)XRUser.Cave => Target.Cave,
                                (int)XRUser.AndroidOpenXR => Target.Autonomous,
                                _ => Target.Unknown,
                            };
                        }
                        else if (!string.IsNullOrEmpty(target))
                        {
                            hasLoaded = true;
                            switch (target.ToLower())
                            {
                                case "classic":
                                    manifestTarget = Target.Classic;
                                    break;
                                case "rift":
                                    manifestTarget = Target.Rift;
                                    break;
                                case "vive":
                                    manifestTarget = Target.Vive;
                                    break;
                                case "openxr":
                                    manifestTarget = Target.OpenXR;
                                    break;
                                case "quest":
                                    manifestTarget = Target.Autonomous;
                                    break;
                                case "cave":
                                    manifestTarget = Target.Cave;
                                    break;
                                // An unknown folder name keeps the target from
                                // SystemTargetFromString and still counts as loaded.
                                default:
                                    break;
                            }
                        }
                    }

                    // The registration below runs for every readable non-IBL manifest, even when
                    // hasLoaded stayed false because an old manifest had no folder name.
                    var info = LauncherStatic.GetApplicationCustomEntry(manifestHeader);
                    if(info != null)
                    {
                        info.LoadDataFromManifest(manifestHeader, manifestTarget);
                    }
                    else
                    {
                        info = LauncherStatic.CreateApplicationCustomEntry(manifestHeader, manifestTarget);
                    }
                    info.SetupDownloadURLs(manifestTarget, manifestHeader.applicationVersion);
                    if (!installedManifests.TryGetValue(manifestTarget, out var manifests))
                    {
                        // Stores the license application name derived from the reference, not the
                        // reference itself.
                        installedManifests.Add(manifestTarget, new System.Collections.Generic.List<string>(10) { LauncherStatic.GetLicenseApplicationName(info.reference) });
                    }
                    else
                    {
                        manifests.Add(LauncherStatic.GetLicenseApplicationName(info.reference));
                    }
                    // Only entries with a positive application ID become license products.
                    // Resources qualify only for the two references compared case-insensitively
                    // below.
                    if (info.applicationID > 0)
                    {
                        string prodName = LauncherStatic.GetProductFullName(info.reference, true);
                        if (manifestTarget != Target.Resources)
                        {
                            LicensesActivation.AddProduct(prodName, info.applicationID);
                        }
                        else
                        {
                            if (info.reference.Equals("xr 1-1", StringComparison.OrdinalIgnoreCase) ||
                                info.reference.Equals("apphmgrph", StringComparison.OrdinalIgnoreCase))
                            {
                                LicensesActivation.AddProduct(prodName, info.applicationID);

                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure while loading or registering is logged, and the method returns
                // whatever hasLoaded held at that moment.
                UnityEngine.Debug.LogException(ex);
            }

            return hasLoaded;
        }

        /// <summary>
        /// Returns, per target, the installed apps for which CompareVersions gives -1 between the
        /// installed version and the catalog's latest. Example: an app installed on Vive, with a
        /// catalog that has an OpenXR version, compares its Vive version with the OpenXR latest. A
        /// result of -1 lists it under OpenXR.
        /// </summary>
        internal System.Collections.Generic.Dictionary<Target, System.Collections.Generic.List<string>> CheckForUpdates()
        {
            System.Collections.Generic.Dictionary<Target, System.Collections.Generic.List<string>> toUpdate = new System.Collections.Generic.Dictionary<Target, System.Collections.Generic.List<string>>(allManifests.Count);
            foreach (var kvp in installedManifests)
            {
                for (int i = 0; i < kvp.Value.Count; i++)
                {
                    ApplicationCustomData.Entry app = LauncherStatic.GetApplicationCustomEntry(kvp.Value[i]);
                    if(app != null && app.latestVersions != null)
                    {
                        foreach (var item in app.installedVersions)
                        {
                            Target key = item.Key;
                            if (key == Target.Vive || key == Target.Rift)
                            {
                                if (app.latestVersions.ContainsKey(Target.OpenXR))
                                {
                                    key = Target.OpenXR;
                                }
                            }
                            if (app.latestVersions.ContainsKey(key) && LauncherStatic.CompareVersions(item.Value, app.latestVersions[key].version) == -1 && app.latestVersions.ContainsKey(key))
                            {
                                if (toUpdate.ContainsKey(key))
                                {
                                    toUpdate[key].Add(kvp.Value[i]);
                                }
                                else
                                {
                                    toUpdate.Add(key, new System.Collections.Generic.List<string>() { kvp.Value[i] });
                                }
                            }
                        }
                    }
                }
            }
            return toUpdate;
        }

        /// <summary>
        /// Picks the non-Resources target with the most installed apps. On a tie, the target
        /// enumerated first stays, because only a strictly greater count replaces it. With no
        /// installed apps, it counts target names in activated licenses instead, and falls back to
        /// Classic.
        /// </summary>
        internal Target FindTargetWithMostInstalledApps()
        {
            Target vrTarget = Target.Classic;
            int vrMax = 0;

            foreach (var kvp in installedManifests)
            {
                if (kvp.Key == Target.Resources)
                {
                    continue;
                }

                if (kvp.Value.Count > vrMax)
                {
                    vrTarget = kvp.Key;
                    vrMax = kvp.Value.Count;
                }
            }

            if (vrMax == 0)
            {
                try
                {
                    // A license counts as activated when it has at least one serial and none of
                    // its serials is in the noLicense state.
                    var activatedLicenses = LicensesActivation.licenseStates.Where(x => x.serials.Count > 0 && (!x.serials.Any(y => y.licenseState == ApplicationLicenseState.noLicense)))
                        .ToList();
                    System.Collections.Generic.Dictionary<Target, int> lastCount2 = new System.Collections.Generic.Dictionary<Target, int>();
                    for (int i = 0; i < activatedLicenses.Count; i++)
                    {
                        for (int j = 0; j < activatedLicenses[i].serials.Count; j++)
                        {
                            for (int k = 0; k < activatedLicenses[i].serials[j].systems.Count; k++)
                            {
                                // System names are parsed case-insensitively, and names that are
                                // not a Target, as well as Resources, are skipped. Example:
                                // systems "openxr", "OpenXR" and "classic" give OpenXR 2 and
                                // Classic 1.
                                if (System.Enum.TryParse<Target>(activatedLicenses[i].serials[j].systems[k], true, out var target) && target != Target.Resources)
                                {
                                    if (lastCount2.ContainsKey(target))
                                    {
                                        lastCount2[target]++;
                                    }
                                    else
                                    {
                                        lastCount2.Add(target, 1);
                                    }
                                }
                            }
                        }
                    }
                    if (lastCount2.Count > 0)
                    {
                        // Among equal top counts, the last one in dictionary order is taken. Since
                        // vrMax is 0 here, the check below passes whenever any count exists.
                        var foundManifest = lastCount2.LastOrDefault(x => x.Value == lastCount2.Values.Max());
                        if (vrMax < lastCount2[foundManifest.Key])
                        {
                            vrTarget = foundManifest.Key;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure while reading licenses is logged, and the current choice, Classic,
                    // is returned.
                    UnityEngine.Debug.LogException(ex);
                }

            }

            return vrTarget;
        }

        /// <summary>
        /// Shows the tools popup only while it has not yet been shown, passing every target with
        /// installed apps, Resources included if present.
        /// </summary>
        internal void CheckForTools(VRToolsPopup vrToolsPopup, SystemButton[] systemButtons)
        {
            if (!vrToolsPopup.shownOnce)
            {
                vrToolsPopup.TryShow(installedManifests.Keys.ToArray());
            }
        }
    }
}
