/*
 * Runs the cave-specific part of the launcher for its LauncherRoot. Init migrates the multifacer
 * data file and builds one overlay screen per display. AsyncInit caches the homography and
 * projectors popups. Update then runs every frame and performs at most one automatic warp
 * calibration per session. The calibration runs only when the machine has booted since the last
 * recorded warp. Shared state lives in launchData.json in the working directory, whose tick values
 * lastBootTime, lastWarpDateTime and lastAppDateTime decide both the warp and, through
 * CheckLastStartup, whether a restart is requested.
 */
using ZALRAZO.Core;
using ZALRAZO.Core.Encryption;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.Events;
using ZALRAZO.Core.Unity.UI;
using ZALRAZO.Core.Utils.IO;
using ZALRAZO.Launcher.Cave.UI;
using ZALRAZO.Launcher.Download;
using ZALRAZO.Odoo;
using ZALRAZO.Unity;
using ZALRAZO.Unity.UI;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.Cave;
using ZALRAZO.Unity.XR.UI;
using TMPro;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using UnityEngine;

namespace ZALRAZO.Launcher.UI
{
    /// <summary>
    /// Launcher root in the cave environment.
    /// </summary>
    [System.Serializable]
    public class LauncherRootCave
    {
        #region Attributes

        /// <summary>
        /// Instantiated under the launcher root's parent; its root IUIStretch must be a
        /// UIStretchToParent and its children carry the OverlayCaveScreen components.
        /// </summary>
        [SerializeField, Core.Unity.Validator.Required]
        private GameObject _caveScreensPrefab;

        /// <summary>
        /// Indicate if the warp calibration was done after the cave screens load or not.
        /// </summary>
        private bool _warpDone;

        /// <summary>
        /// Parent launcher component.
        /// </summary>
        private LauncherRoot _launcherRoot;

        /// <summary>
        /// Homography editor UI component.
        /// </summary>
        private HomographyPopup _homographyPopup;

        /// <summary>
        /// Projector configuration UI component.
        /// </summary>
        private ProjectorsPopup _projectorsPopup;

        #endregion Attributes

        #region Methods

        /// <summary>
        /// Initialize cave launcher root component.
        /// </summary>
        internal void Init(LauncherRoot launcherRoot)
        {
            // Must be set first, because SetupCaveOverlayCameras walks this root's parent
            // transform.
            _launcherRoot = launcherRoot;

            HomographyPopup.CheckHomographyFile();

            CheckMultifacerFile();

            _ = XREnvironment.IsCAVE();

            SetupCaveOverlayCameras();
        }

        /// <summary>
        /// Async initialize cave launcher root component.
        /// </summary>
        internal void AsyncInit()
        {
            _homographyPopup = LauncherRoot.GetPopupFromType<HomographyPopup>();
            _projectorsPopup = LauncherRoot.GetPopupFromType<ProjectorsPopup>();

            // Gives the download manager the same cave flag that the rest of this class branches
            // on.
            DownloadManager.isCave = XREnvironment.isCave;

            if (NotifyManager.isActiveUserAssigned)
            {
                // A cave user's multifacer is forced out of stereo here.
                if (NotifyManager.instance.activeUser is CaveUser)
                {
                    (NotifyManager.instance.activeUser as CaveUser).multiFacer.stereo = false;
                }
            }
        }

        /// <summary>
        /// Update cave launcher root component.
        /// </summary>
        internal void Update()
        {
            if (XREnvironment.isCave)
            {
                // A destroyed popup is looked up again, so the checks below see the current
                // instance.
                if (_homographyPopup.IsDestroyed())
                {
                    _homographyPopup = LauncherRoot.GetPopupFromType<HomographyPopup>();
                }

                if (_projectorsPopup.IsDestroyed())
                {
                    _projectorsPopup = LauncherRoot.GetPopupFromType<ProjectorsPopup>();
                }

                // The warp is tried only once the level has been loaded for more than half a
                // second. It stops being tried once _warpDone is set, which happens on success, on
                // failure or on a modifier-key skip.
                if (_warpDone == false && Time.timeSinceLevelLoad > 0.5f)
                {
                    // Holding left Shift, Alt or Ctrl at this point skips automatic calibration
                    // for the whole session.
                    if (UnityEngine.InputSystem.Keyboard.current.leftShiftKey.isPressed ||
                        UnityEngine.InputSystem.Keyboard.current.leftAltKey.isPressed ||
                        UnityEngine.InputSystem.Keyboard.current.leftCtrlKey.isPressed)
                    {
                        _warpDone = true; //skip
                        return;
                    }

                    bool homographyPopupAvailable = _homographyPopup.IsDestroyed() == false && _homographyPopup.asyncInitDone;
                    bool projectorsPopupAvailable = _projectorsPopup.IsDestroyed() == false && _projectorsPopup.asyncInitDone;
                    LauncherMessageBox launcherMessageBox = LauncherRoot.GetPopupFromType<LauncherMessageBox>();
                    bool launcherMessageBoxAvailable = launcherMessageBox.IsDestroyed() == false && launcherMessageBox.asyncInitDone;

                    // If any condition fails, _warpDone stays false and the whole check is
                    // repeated on the next frame.
                    if (homographyPopupAvailable &&
                        _homographyPopup.autoWarpCheckbox.isOn &&
                        projectorsPopupAvailable &&
                        launcherMessageBoxAvailable &&
                        _projectorsPopup.projectors.IsAllProjectorsOn() &&
                        File.Exists("launchData.json"))
                    {
                        ZALRAZO.Core.Utils.JSON.JSONNode launchData = ZALRAZO.Core.Utils.JSON.JSONNode.Parse(File.ReadAllText("launchData.json"));

                        // A missing key reads as 0 ticks, which is DateTime.MinValue. With no
                        // lastWarpDateTime recorded, any real boot time compares later, so the
                        // warp runs.
                        long lastWarpDateTimeTicks = launchData["lastWarpDateTime"].GetLong(0);
                        long lastBootTimeTicks = launchData["lastBootTime"].GetLong(0);

                        System.DateTime lastWarpDateTime = new DateTime(lastWarpDateTimeTicks);
                        System.DateTime lastBootTime = new DateTime(lastBootTimeTicks);

                        // Warps only when the last boot is later than the last successful warp; a
                        // restart of the app without a reboot therefore skips the calibration.
                        if (lastBootTime.CompareTo(lastWarpDateTime) > 0)
                        {
                            // When the popup has no warp object, _warpDone stays false and this
                            // branch is re-entered every frame.
                            ZALRAZO.Launcher.Cave.Warping.Warping warping = _homographyPopup.warp;

                            if (warping != null)
                            {
                                string message = "Starting warping...";

                                int warpingResult = warping.Warp();

                                // A non-negative result counts as success; negative results are
                                // converted to an error code below.
                                if (warpingResult >= 0)
                                {
                                    message += string.Format("warp done with result={0}", warpingResult);

                                    // A successful warp triggers the startup check, which may
                                    // schedule a restart.
                                    CheckLastStartup();

                                    _warpDone = true;

                                    // Recording the current time makes the warp date later than
                                    // the boot time, so later launches before the next reboot skip
                                    // the warp.
                                    lastWarpDateTime = System.DateTime.Now;

                                    launchData["lastWarpDateTime"].AsLong = lastWarpDateTime.Ticks;

                                    File.WriteAllText("launchData.json", launchData.ToString(ZALRAZO.Core.Utils.JSON.JSONFormat.prettyPrint));
                                }
                                else
                                {
                                    // The error code and its explanation are shown to the user in
                                    // French; access denied gets an extra hint to reboot.
                                    ZALRAZO.Launcher.Cave.Warping.Warper.ErrorCode errorCode = ZALRAZO.Launcher.Cave.Warping.Warping.GetErrorCode(warpingResult);
                                    string errorMessage = string.Format("Code d'erreur : <b>{0}</b>\n", errorCode.ToString());

                                    if (errorCode == ZALRAZO.Launcher.Cave.Warping.Warper.ErrorCode.NVAPI_ACCESS_DENIED)
                                    {
                                        errorMessage += "Le pilote NVidia n'est pas accessible, il s'agit d'un problème lié à Windows. Veuillez redémarrer ou éteindre puis rallumer l'ordinateur.";
                                    }

                                    _ = LauncherMessageBox.ShowMessageBox("Calibration des écrans", 
                                        "La calibration des écrans (<i>warp</i>) ne s'est pas effectué correctement, pour des raisons de sécurité, la calibration automatique a été désactivé pour cette session. Si vous souhaitez lancer le processus de calibration, vous pouvez le faire depuis les options , puis dans le menu homographie.",
                                        errorMessage,
                                        null,
                                        null,
                                        null,
                                        "Fermer");

                                    // Failure also ends the attempt, so a failing warp is not
                                    // retried every frame for the rest of the session.
                                    _warpDone = true;

                                    message += string.Format("warping failed with error code {0} ({1})", warpingResult, ZALRAZO.Launcher.Cave.Warping.Warping.GetErrorCode(warpingResult).ToString());
                                }

                                // Logged for both success and failure.
                                UnityEngine.Debug.Log(message);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Called from Init before SetupCaveOverlayCameras loads the multifacer settings.
        /// </summary>
        private static void CheckMultifacerFile()
        {
            // If no multifacer file exists yet, the homography.json under the ZALRAZO folder is
            // copied into its place. An existing file is never overwritten.
            string multifacerPath = MultiFacer.GetDataFilePath();

            if (File.Exists(multifacerPath) == false)
            {
                string oldMultifacerPath = PathEx.CombineAndNormalize(XREnvironment.appExePath, "ZALRAZO", "homography.json");

                if (File.Exists(oldMultifacerPath))
                {
                    File.Copy(oldMultifacerPath, multifacerPath);
                }
            }
        }

        /// <summary>
        /// Splits the screen width evenly across the configured displays; for example, a width of
        /// 5760 with 3 displays gives 1920 per display.
        /// </summary>
        internal void SetupCaveOverlayCameras()
        {
            if (XREnvironment.isCave)
            {
                // The load result is discarded; missing settings fall back to the NATIF_P3x1
                // defaults.
                _ = MultiFacer.LoadType(out MultiFacerType multiFacerType, out MultiFacer.CaveSettings loadedCaveSettings);

                // Proceed to configuration.
                if (loadedCaveSettings == null)
                {
                    loadedCaveSettings = new MultiFacer.CaveSettings();
                    loadedCaveSettings.Sync(MultiFacerType.NATIF_P3x1, null);
                }

                float width = Screen.width / loadedCaveSettings.displayCount;

                // Every sibling with an IUIStretch gets the per-display width as its fixed width
                // before anything is stretched.
                for (int i = 0; i < _launcherRoot.transform.parent.childCount; i++)
                {
                    if (_launcherRoot.transform.parent.GetChild(i).TryGetComponent(out IUIStretch iUIStretchToParent))
                    {
                        iUIStretchToParent.fixedWidth = width;
                    }
                }

                // The screens prefab is shifted right by one display width through its left
                // margin.
                GameObject camera = UnityEngine.Object.Instantiate(_caveScreensPrefab, _launcherRoot.transform.parent);

                IUIStretch iUIStretch = camera.GetComponent<IUIStretch>();
                (iUIStretch as UIStretchToParent).leftMargin = width;

                // The registry is replaced before the screens register themselves in Init, so
                // screens from an earlier call are dropped.
                OverlayCaveScreen.instances = new List<OverlayCaveScreen>(6);

                OverlayCaveScreen[] overlayCaveScreens = camera.GetComponentsInChildren<OverlayCaveScreen>();
                for (int i = 0; i < overlayCaveScreens.Length; i++)
                {
                    // Screens whose ID is at least the display count are hidden and never
                    // registered; with 3 displays only IDs 0, 1 and 2 stay active.
                    if (overlayCaveScreens[i].ID >= loadedCaveSettings.displayCount)
                    {
                        overlayCaveScreens[i].SetActive(false);
                    }
                    else
                    {
                        overlayCaveScreens[i].Init(loadedCaveSettings);
                    }
                }

                // Stretching happens only after all fixed widths and margins are set, and the new
                // prefab is stretched last.
                for (int i = 0; i < _launcherRoot.transform.parent.childCount; i++)
                {
                    if (_launcherRoot.transform.parent.GetChild(i).TryGetComponent(out IUIStretch iUIStretchToParent))
                    {
                        iUIStretchToParent.Stretch();
                    }
                }

                iUIStretch.Stretch();
            }
        }

        /// <summary>
        /// Run the last launch process and request a restart if the computer booted since the last application start.
        /// </summary>
        internal void CheckLastStartup(bool doRestart = true)
        {
            // Runs the last-launch process synchronously, logs its output, and then compares
            // lastBootTime with lastAppDateTime.
            if (XREnvironment.isCave)
            {
                string file = PathEx.CombineAndNormalize(XREnvironment.appExePath, LauncherStatic.lastLaunchProcessPath); 
                // The process is started with both output streams redirected, so both must be
                // drained before WaitForExit.
                Process process = Process.Start(new ProcessStartInfo
                {
                    FileName = file,
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    UseShellExecute = false,
                    ErrorDialog = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                });

                try
                {
                    // Standard error is read asynchronously while standard output is read to the
                    // end. This avoids the pipe deadlock that reading both streams one after the
                    // other can cause when the other buffer fills.
                    System.Threading.Tasks.Task<string> errorOutputTask = process.StandardError.ReadToEndAsync();
                    string output = process.StandardOutput.ReadToEnd();
                    string errorOutput = errorOutputTask.Result;

                    process.WaitForExit();

                    if (!string.IsNullOrEmpty(output))
                    {
                        UnityEngine.Debug.Log(output);
                    }

                    if (!string.IsNullOrEmpty(errorOutput))
                    {
                        UnityEngine.Debug.LogError(errorOutput);
                    }

                    string launchDataFile = "launchData.json";
                    // A boot later than the last recorded app start means the projectors were
                    // powered up since then, which is the case that asks for a restart.
                    if (File.Exists(launchDataFile))
                    {
                        try
                        {
                            ZALRAZO.Core.Utils.JSON.JSONNode launchData = ZALRAZO.Core.Utils.JSON.JSONNode.Parse(File.ReadAllText(launchDataFile));

                            long lastAppDateTimeTicks = launchData["lastAppDateTime"].GetLong(0);
                            long lastBootTimeTicks = launchData["lastBootTime"].GetLong(0);

                            System.DateTime lastAppDateTime = new DateTime(lastAppDateTimeTicks);
                            System.DateTime lastBootTime = new DateTime(lastBootTimeTicks);

                            if (lastBootTime.CompareTo(lastAppDateTime) > 0)
                            {
                                // When doRestart is false, nothing is written and no restart is
                                // requested, even if a reboot is detected.
                                if (doRestart)
                                {
                                    // The new app time is saved before the restart is requested,
                                    // so the next start does not ask again.
                                    lastAppDateTime = System.DateTime.Now;

                                    launchData["lastAppDateTime"].AsLong = lastAppDateTime.Ticks;

                                    File.WriteAllText("launchData.json", launchData.ToString(ZALRAZO.Core.Utils.JSON.JSONFormat.prettyPrint));

                                    _ = _launcherRoot.StartCoroutine(RequestRestart());
                                }
                            }
                        }
                        catch(System.Exception e)
                        {
                            // A file that cannot be read or parsed is deleted after logging.
                            UnityEngine.Debug.LogException(e);

                            File.Delete(launchDataFile);
                        }
                    }
                    else
                    {
                        UnityEngine.Debug.LogErrorFormat("Cannot find the file {0}", launchDataFile);
                    }
                }
                finally
                {
                    // Runs even if reading the output throws.
                    if (process != null) process.Dispose();
                }
            }
        }

        /// <summary>
        /// Request the user to restart the launcher.
        /// </summary>
        private static IEnumerator RequestRestart()
        {
            // When the box is shown, the restart happens after 20 seconds of real time, which
            // ignores Time.timeScale. The "Redémarrer maintenant" button calls DoRestart right
            // away. If the box cannot be shown, only an error is logged.
            if (LauncherMessageBox.ShowMessageBox("Redémarrage requis",
                "Suite à l'allumage des projecteurs, un redémarrage de l'e-space ZALRAZO est requis.",
                "e-space ZALRAZO doit charger le contexte 3D, l'application va redémarrer dans 20 secondes.",
                DoRestart,
                null,
                "Redémarrer maintenant",
                null))
            {
                // Wait 20 seconds.
                yield return new WaitForSecondsRealtime(20); 

                DoRestart();
            }
            else
            {
                UnityEngine.Debug.LogError("Cannot show the restart message box");
            }
        }

        /// <summary>
        /// Starts the same last-launch process with the RESTART argument without waiting for it,
        /// then quits the application.
        /// </summary>
        private static void DoRestart()
        {
            string file = PathEx.CombineAndNormalize(XREnvironment.appExePath, LauncherStatic.lastLaunchProcessPath);
            Process.Start(new ProcessStartInfo
            {
                Arguments = "RESTART",
                FileName = file,
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden,
                UseShellExecute = false,
                ErrorDialog = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });

            NotifyManager.instance.Quit();
        }

        #endregion Methods
    }
}
