/*
 * Keeps the launcher's options in static fields, fills them from the registry in Load, and writes
 * each change back as soon as a property is set. Launcher options use LauncherStatic's registry
 * helpers under the key-name constants. Proxy settings use Registry under a "Network" section, and
 * the login and password pass through Encrypter on the way in and out. Every setter persists its
 * value and then calls OptionsChanged, and all but lastLicenseCheck also cache it in a field.
 * OptionsChanged reads every public static property by reflection and broadcasts the values as
 * "options_changed".
 */
using System;
using UnityEngine;
using ZALRAZO.Unity.XR;
using ZALRAZO.Encryption;
using System.Collections.Generic;
using System.Reflection;
using ZALRAZO.Utils;

namespace ZALRAZO.Launcher
{
  public static class LauncherOptionsSettings
  {
#region launcher local options keys

    /// <summary>
    /// Registry value names shared by Load and the setters; a value only round-trips if both sides
    /// use the same constant.
    /// </summary>
    const string __PARTNER_NAME_KEY = "partnerName";
    const string __CHECK_FOR_UPDATES = "CheckForUpdates";
    const string __CHECK_AUTONOMOUS_HEADSET = "checkAutonomousHeadset";
    const string __USE_VULCAN = "UseVulcan";
    const string __LAUNCH_ON_START = "LaunchOnWindowsStartup";
    const string __HTTP_TIMEOUT = "HttpTimeout";
    const string __INSTALL_DIR = "InstallDir";
    const string __AUTO_CLOSE = "AutoCloseLauncher";
    const string __USE_LAST_LICENSE_CHECK = "UseLastLicenseCheck";
    /// <summary>
    /// LastLicenseCheck has no backing field, so its value exists only in the registry as a
    /// tick-count string.
    /// </summary>
    const string __LAST_LICENSE_CHECK = "LastLicenseCheck";

#endregion
#region local options values

    /// <summary>
    /// Cached values that the getters return without touching the registry. Until Load runs they
    /// hold type defaults such as null and false, not the registry defaults.
    /// </summary>
    static string _partner;
    static int _httpTimeout;
    static bool _launchOnStart;
    static bool _checkForUpdates;
    static bool _useVulcan;
    static bool _checkAutonomousHeadset;
    static string _installLocation;
    static bool _autoCloseLauncher;
    static bool _useLastLicenseCheck;

    // advanced options values: located in the old SRDebug panel
    static string _proxy;
    /// <summary>
    /// These fields hold the decrypted text; only Encrypter's output is written to the registry.
    /// </summary>
    static string _proxyLogin;
    static string _proxyPassword;
    static bool _useDefaultNetworkCredentials;
    static bool _bypassOnLocal;
    static bool _defaultCredentials;

#endregion
#region Public properties

    public static string partner
    {
      set
      {
        _partner = value;
        LauncherStatic.WriteToRegistry(__PARTNER_NAME_KEY, value);
        OptionsChanged();
      }
      get { return _partner; }
    }

    public static int httpTimeout
    {
      set
      {
        _httpTimeout = value;
        LauncherStatic.WriteToRegistry(__HTTP_TIMEOUT, value);
        OptionsChanged();
      }
      get { return _httpTimeout; }
    }

    public static bool launchOnStart
    {
      set
      {
        _launchOnStart = value;
        LauncherStatic.WriteToRegistry(__LAUNCH_ON_START, value);
        OptionsChanged();
      }
      get { return _launchOnStart; }
    }

    public static bool checkForUpdates
    {
      set
      {
        _checkForUpdates = value;
        LauncherStatic.WriteToRegistry(__CHECK_FOR_UPDATES, value);
        OptionsChanged();
      }
      get { return _checkForUpdates; }
    }

    public static bool useVulcan
    {
      set
      {
        _useVulcan = value;
        LauncherStatic.WriteToRegistry(__USE_VULCAN, value);
        OptionsChanged();
      }
      get { return _useVulcan; }
    }

    public static bool checkAutonomousHeadset
    {
      set
      {
        _checkAutonomousHeadset = value;
        LauncherStatic.WriteToRegistry(__CHECK_AUTONOMOUS_HEADSET, value);
        OptionsChanged();
      }
      get { return _checkAutonomousHeadset; }
    }

    public static string installLocation
    {
      set
      {
        // The field is set first, so installLocation already returns the new path when
        // AddInstallPath is called.
        _installLocation = value;
        LauncherStatic.AddInstallPath();
        LauncherStatic.WriteToRegistry(__INSTALL_DIR, value);
        OptionsChanged();
      }
      get { return _installLocation; }
    }

    public static bool autoCloseLauncher
    {
      set
      {
        _autoCloseLauncher = value;
        LauncherStatic.WriteToRegistry(__AUTO_CLOSE, value);
        OptionsChanged();
      }
      get { return _autoCloseLauncher; }
    }

    public static bool useLastLicenseCheck
    {
      set
      {
        _useLastLicenseCheck = value;
        LauncherStatic.WriteToRegistry(__USE_LAST_LICENSE_CHECK, value);
        OptionsChanged();
      }
      get { return _useLastLicenseCheck; }
    }

    /// <summary>
    /// The getter reads the registry on every access instead of caching. It returns new
    /// DateTime(0), equal to DateTime.MinValue, when the option is off, when nothing was stored
    /// (the "0" fallback parses to 0), or when parsing fails. For example, "abc" logs an error and
    /// gives MinValue.
    /// </summary>
    public static DateTime lastLicenseCheck
    {
      get
      {
        if (useLastLicenseCheck)
        {
          var lastCheckTicksString = LauncherStatic.ReadStringFromRegistry(__LAST_LICENSE_CHECK, "0");

          long ticksParsed;

          if (long.TryParse(lastCheckTicksString, out ticksParsed))
            return new DateTime(ticksParsed);

          Debug.LogErrorFormat("Unable to parse the ticksString to long : {0}", lastCheckTicksString);
          return new DateTime(0);
        }
        return new DateTime(0);
      }
      set
      {
        // The value is stored as decimal ticks whatever useLastLicenseCheck says, so it survives
        // while the getter ignores it.
        LauncherStatic.WriteToRegistry(__LAST_LICENSE_CHECK, value.Ticks + "");
        OptionsChanged();
      }
    }

    public static string proxy
    {
      set
      {
        _proxy = value;
        Registry.WriteToRegistry("Network", "Proxy", value);
        OptionsChanged();
      }
      get
      {
        return _proxy;
      }
    }

    public static string proxyLogin
    {
      set
      {
        _proxyLogin = value;
        // The second argument to Encrypt must match the one Load passes to Decrypt for the same
        // value, here "ProxyLogin".
        var cryptedString = Encrypter.Encrypt(value, "ProxyLogin");
        Registry.WriteToRegistry("Network", "ProxyLogin", cryptedString);
        OptionsChanged();
      }
      get
      {
        return _proxyLogin;
      }
    }

    public static string proxyPassword
    {
      set
      {
        _proxyPassword = value;
        // The password uses "ProxyPsswd" both as its registry name and as the Encrypter argument,
        // and Load repeats both.
        var cryptedString = Encrypter.Encrypt(value, "ProxyPsswd");
        Registry.WriteToRegistry("Network", "ProxyPsswd", cryptedString);
        OptionsChanged();
      }
      get
      {
        return _proxyPassword;
      }
    }

    public static bool useDefaultNetworkCredentials
    {
      set
      {
        _useDefaultNetworkCredentials = value;
        Registry.WriteToRegistry("Network", "ProxyUseDefaultNetworkCredentials", value);
        OptionsChanged();
      }
      get
      {
        return _useDefaultNetworkCredentials;
      }
    }

    public static bool bypassOnLocal
    {
      set
      {
        _bypassOnLocal = value;
        Registry.WriteToRegistry("Network", "ProxyBypassOnLocal", value);
        OptionsChanged();
      }
      get
      {
        return _bypassOnLocal;
      }
    }

    public static bool defaultCredentials
    {
      set
      {
        _defaultCredentials = value;
        Registry.WriteToRegistry("Network", "ProxyUseSystemDefault", value);
        OptionsChanged();
      }
      get
      {
        return _defaultCredentials;
      }
    }

#endregion

#region Public methods

    /// <summary>
    /// Load only assigns fields and never calls OptionsChanged, so listeners learn of the loaded
    /// values only on the next setter call.
    /// </summary>
    public static void Load()
    {
      // load launcher local simple options
      _partner = LauncherStatic.ReadStringFromRegistry(__PARTNER_NAME_KEY, "");
      // Each read falls back to the given default when the value is absent. For example,
      // httpTimeout becomes 5 and launchOnStart becomes true on a fresh registry.
      _httpTimeout = LauncherStatic.ReadIntFromRegistry(__HTTP_TIMEOUT, 5);
      _launchOnStart = LauncherStatic.ReadBoolFromRegistry(__LAUNCH_ON_START, true);
      _checkForUpdates = LauncherStatic.ReadBoolFromRegistry(__CHECK_FOR_UPDATES, true);
      _useVulcan = LauncherStatic.ReadBoolFromRegistry(__USE_VULCAN, false);
      _checkAutonomousHeadset = LauncherStatic.ReadBoolFromRegistry(__CHECK_AUTONOMOUS_HEADSET, false);
      // The default install directory is XREnvironment.appRootPath, so installLocation is never
      // left unset by a missing value.
      _installLocation = LauncherStatic.ReadStringFromRegistry(__INSTALL_DIR, XREnvironment.appRootPath);
      _autoCloseLauncher = LauncherStatic.ReadBoolFromRegistry(__AUTO_CLOSE, false);
      _useLastLicenseCheck = LauncherStatic.ReadBoolFromRegistry(__USE_LAST_LICENSE_CHECK, true);

      // load old SRDebugger settings saved
      _proxy = string.Empty;
      // Each Network read is guarded by HasValue, so a missing proxy leaves an empty string rather
      // than null.
      if (Registry.HasValue("Network", "Proxy"))
      {
        _proxy = Registry.ReadFromRegistry("Network", "Proxy").ToString();
      }

      string decryptedValue = string.Empty;
      _proxyLogin = string.Empty;
      if (Registry.HasValue("Network", "ProxyLogin"))
      {
        decryptedValue = Registry.ReadFromRegistry("Network", "ProxyLogin").ToString();
      }
      // An empty stored value is skipped, so Decrypt is only called on non-empty text and the
      // login stays empty.
      if (!string.IsNullOrEmpty(decryptedValue))
      {
        decryptedValue = Encrypter.Decrypt(decryptedValue, "ProxyLogin");
        _proxyLogin = decryptedValue;
      }

      // decryptedValue is reset here. Without this, a stored login would be decrypted again as the
      // password whenever ProxyPsswd is absent.
      decryptedValue = string.Empty;
      _proxyPassword = string.Empty;
      if (Registry.HasValue("Network", "ProxyPsswd"))
      {
        decryptedValue = Registry.ReadFromRegistry("Network", "ProxyPsswd").ToString();
      }
      if (!string.IsNullOrEmpty(decryptedValue))
      {
        decryptedValue = Encrypter.Decrypt(decryptedValue, "ProxyPsswd");
        _proxyPassword = decryptedValue;
      }

      // These flags end up false both when the value is missing and through the read's own false
      // fallback.
      _defaultCredentials = false;
      if (Registry.HasValue("Network", "ProxyUseSystemDefault"))
      {
        _defaultCredentials = Registry.ReadBoolFromRegistry("Network", "ProxyUseSystemDefault", false);
      }

      _bypassOnLocal = false;
      if (Registry.HasValue("Network", "ProxyBypassOnLocal"))
      {
        _bypassOnLocal = Registry.ReadBoolFromRegistry("Network", "ProxyBypassOnLocal", false);
      }

      _useDefaultNetworkCredentials = false;
      if (Registry.HasValue("Network", "ProxyUseDefaultNetworkCredentials"))
      {
        _useDefaultNetworkCredentials = Registry.ReadBoolFromRegistry("Network", "ProxyUseDefaultNetworkCredentials", false);
      }
    }

    /// <summary>
    /// Builds a map from property name to current value by calling each public static getter. Every
    /// broadcast therefore reads lastLicenseCheck from the registry, which can log a parse error.
    /// The decrypted login and password also go into the map.
    /// </summary>
    public static void OptionsChanged()
    {
      Dictionary<string, object> optionsValues = new Dictionary<string, object>();
      var publicProperties = typeof(LauncherOptionsSettings).GetProperties(BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy);
      foreach (var pub in publicProperties)
      {
        optionsValues.Add(pub.Name, pub.GetGetMethod().Invoke(null, null));
      }

      // Listeners get the whole option set, not just the changed one. For example, after a fresh
      // Load and one setter call, "httpTimeout" maps to 5.
      NotifyManager.SendMessage(null, "options_changed", optionsValues);
    }
#endregion
  }
}
