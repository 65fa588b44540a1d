/*
 * Sets the enabled flag of a fixed set of named loggers once, before the first scene loads. Each
 * statement asks the ILogging implementation returned by Implementator.Get for the logger of one
 * filter name, backed by the UnityLogger type, and assigns its flag. XR is switched on and every
 * other listed name is switched off. The flag only stops output at run time; calls to Info, Warn
 * and Error are still kept or removed by the compile-time LOG_ symbols.
 */
using UnityEngine;
using System.Linq;
using System.Diagnostics;
using ZALRAZO.Unity.Log;
using Debug = UnityEngine.Debug;

using ZALRAZO.Utils;
using ZALRAZO.Utils.Log;

namespace ZALRAZO.Unity.Log
{
  public class UnityLoggerControl
  {
    /// <summary>
    /// BeforeSceneLoad makes Unity run this once at startup before scene objects receive Awake, so
    /// loggers they request already carry these flags when the service returns the same instance
    /// for a filter name.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void RuntimeInitialize()
    {
      // These two lines go straight to Debug.LogFormat, so they appear whatever the logger flags
      // are.
      Debug.LogFormat("★ Initializing UnityLogger using DEBUG defines from Runtime...");
      UnityLoggerControl.Initialize();
      Debug.LogFormat("★ Initializing UnityLogger using DEBUG defines from Runtime... done!");
    }

    /// <summary>
    /// With the Logging class as the service, requesting a name also creates and caches that
    /// logger, so every listed logger exists once this method returns.
    /// </summary>
    private static void Initialize()
    {
      // HACK:
      //   Disable all loggers except ones that are added as required...

      Implementator.Get<ILogging>().Get("UnityLogger", "XR").enabled = true;

      #region SysAC
      // Each line is independent, so removing one leaves that logger at its initial state, which
      // is enabled in UnityLogger.
      Implementator.Get<ILogging>().Get("UnityLogger", "NOTIFYMANAGER").enabled = false;
      Implementator.Get<ILogging>().Get("UnityLogger", "CAVE").enabled = false;
      Implementator.Get<ILogging>().Get("UnityLogger", "USER").enabled = false;
      Implementator.Get<ILogging>().Get("UnityLogger", "USER_INPUT").enabled = false;
      Implementator.Get<ILogging>().Get("UnityLogger", "USER_GROUNDED").enabled = false;
      Implementator.Get<ILogging>().Get("UnityLogger", "USER_TRANSLATE").enabled = false;
      Implementator.Get<ILogging>().Get("UnityLogger", "NAVIGATION").enabled = false;
      Implementator.Get<ILogging>().Get("UnityLogger", "LADDER").enabled = false;
      Implementator.Get<ILogging>().Get("UnityLogger", "REPLAY").enabled = false;
      Implementator.Get<ILogging>().Get("UnityLogger", "REPLAYMANAGER").enabled = false;
      Implementator.Get<ILogging>().Get("UnityLogger", "REPLAYMANAGER_UPDATE").enabled = false;
      Implementator.Get<ILogging>().Get("UnityLogger", "REPLAYMANAGER_DATA").enabled = false;
      Implementator.Get<ILogging>().Get("UnityLogger", "SERIALIZER").enabled = false;
      Implementator.Get<ILogging>().Get("UnityLogger", "SERIALIZATION").enabled = false;
      Implementator.Get<ILogging>().Get("UnityLogger", "DEFAULT_TIME").enabled = false;
      Implementator.Get<ILogging>().Get("UnityLogger", "PLAYMODE").enabled = false;
      Implementator.Get<ILogging>().Get("UnityLogger", "PLAYBACK").enabled = false;
      Implementator.Get<ILogging>().Get("UnityLogger", "POOL").enabled = false;
      Implementator.Get<ILogging>().Get("UnityLogger", "DEVICE").enabled = false;
      Implementator.Get<ILogging>().Get("UnityLogger", "TARGET").enabled = false;
      Implementator.Get<ILogging>().Get("UnityLogger", "SELECT_DEVICE").enabled = false;
      Implementator.Get<ILogging>().Get("UnityLogger", "TOOL").enabled = false;
      Implementator.Get<ILogging>().Get("UnityLogger", "TOOLBOX").enabled = false;
      Implementator.Get<ILogging>().Get("UnityLogger", "MOVER").enabled = false;
      Implementator.Get<ILogging>().Get("UnityLogger", "TELEPORTER").enabled = false;
      Implementator.Get<ILogging>().Get("UnityLogger", "HIGHLIGHT").enabled = false;
      Implementator.Get<ILogging>().Get("UnityLogger", "ACTIVITY").enabled = false;
      Implementator.Get<ILogging>().Get("UnityLogger", "UI").enabled = false;
      Implementator.Get<ILogging>().Get("UnityLogger", "UI_CANVAS").enabled = false;
      Implementator.Get<ILogging>().Get("UnityLogger", "UI_FITTER").enabled = false;
      Implementator.Get<ILogging>().Get("UnityLogger", "UI_DIALOG").enabled = false;
      Implementator.Get<ILogging>().Get("UnityLogger", "UI_MESSAGE").enabled = false;
      Implementator.Get<ILogging>().Get("UnityLogger", "INPUT").enabled = false;
      Implementator.Get<ILogging>().Get("UnityLogger", "WR").enabled = false;
      Implementator.Get<ILogging>().Get("UnityLogger", "DTO").enabled = false;
      Implementator.Get<ILogging>().Get("UnityLogger", "REPORT").enabled = false;
      Implementator.Get<ILogging>().Get("UnityLogger", "RECTEC").enabled = false;
      Implementator.Get<ILogging>().Get("UnityLogger", "CAD").enabled = false;
      Implementator.Get<ILogging>().Get("UnityLogger", "CAD_WINDOW").enabled = false;
      // Turning off THREAD affects only that logger's own lines; thread ids in other loggers'
      // lines are added by UnityLogger itself.
      Implementator.Get<ILogging>().Get("UnityLogger", "THREAD").enabled = false;
      Implementator.Get<ILogging>().Get("UnityLogger", "LICENSE").enabled = false;
      Implementator.Get<ILogging>().Get("UnityLogger", "LICENSE_CORE").enabled = false;
      Implementator.Get<ILogging>().Get("UnityLogger", "LICENSE_LIBUSB_DONGLE").enabled = false;
      Implementator.Get<ILogging>().Get("UnityLogger", "LICENSE_LIBUSB_DONGLE").enabled = false;
      Implementator.Get<ILogging>().Get("UnityLogger", "BUILD").enabled = false;
      Implementator.Get<ILogging>().Get("UnityLogger", "BUILD_POSTPROCESSOR").enabled = false;
      Implementator.Get<ILogging>().Get("UnityLogger", "FQNM").enabled = false;
      Implementator.Get<ILogging>().Get("UnityLogger", "PACKAGE").enabled = false;
      Implementator.Get<ILogging>().Get("UnityLogger", "CLEANER").enabled = false;
      Implementator.Get<ILogging>().Get("UnityLogger", "TREEVIEW").enabled = false;
      Implementator.Get<ILogging>().Get("UnityLogger", "SNAPPING").enabled = false;
      Implementator.Get<ILogging>().Get("UnityLogger", "TABLET").enabled = false;
      Implementator.Get<ILogging>().Get("UnityLogger", "BAKED_LIGHTS_DISABLER").enabled = false;
      Implementator.Get<ILogging>().Get("UnityLogger", "EXTERNAL_PROCESS").enabled = false;
      Implementator.Get<ILogging>().Get("UnityLogger", "AVATAR").enabled = false;
      Implementator.Get<ILogging>().Get("UnityLogger", "AUDIO").enabled = false;
      Implementator.Get<ILogging>().Get("UnityLogger", "CLICKDELAY").enabled = false;
      Implementator.Get<ILogging>().Get("UnityLogger", "ASSEMBLY_MANAGER").enabled = false;
      #endregion

      #region
      // The JSON logger sits in a region of its own and is switched off like the others.
      Implementator.Get<ILogging>().Get("UnityLogger", "JSON").enabled = false;
      #endregion

      #region Rehab
      // EXECUTE_BEHAVIOUR belongs to the Rehab region and is also switched off.
      Implementator.Get<ILogging>().Get("UnityLogger", "EXECUTE_BEHAVIOUR").enabled = false;
      #endregion


      // LOGIC is set last, outside any region. To turn any of these loggers back on, change its
      // assignment to true, as is done for XR.
      Implementator.Get<ILogging>().Get("UnityLogger", "LOGIC").enabled = false;
    }
  }
}
