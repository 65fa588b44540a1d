/*
 * Gathers machine details for the license server: a hardware identifier read from SystemInfo, and
 * a JSON telemetry tree of system, environment and network facts. The async variant runs the same
 * synchronous lookup on a thread-pool task through Task.Run, so callers can await it off their own
 * thread.
 */
using ZALRAZO.Core.Utils.JSON;
using ZALRAZO.Unity.ThreadSafe;
using System;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace ZALRAZO.Odoo.License
{
    public static class HardwareInformation
    {
        public static async Task<string> GetHardwareIdentifierAsync()
        {
            return await Task.Run(() => GetHardwareIdentifier());
        }

        /// <summary>
        /// Return the fingerprint computed from Unity system informations (not case sensitive).
        /// </summary>
        public static string GetHardwareIdentifier()
        {
            // The identifier is returned as is, and the same value is also reported as
            // deviceUniqueIdentifier in the telemetry tree.
            return SystemInfo.deviceUniqueIdentifier;
        }

        public static JSONNode GetSystemInformationsAsJson()
        {
            JSONClass allSystemTelemetry = new JSONClass();

            // Everything is nested under a single "telemetry" key, split into SystemInfo,
            // Environment and NetworkInformation objects.
            JSONClass telemetry = allSystemTelemetry["telemetry"].AsObject;

            JSONClass systemInfo = telemetry["SystemInfo"].AsObject;
            systemInfo["operatingSystem"].AsString = SystemInfo.operatingSystem;
            systemInfo["processorType"].AsString = SystemInfo.processorType;
            systemInfo["systemMemorySize"].AsInt = SystemInfo.systemMemorySize;
            systemInfo["graphicsDeviceName"].AsString = SystemInfo.graphicsDeviceName;
            systemInfo["graphicsDeviceVendor"].AsString = SystemInfo.graphicsDeviceVendor;
            systemInfo["graphicsDeviceVendorID"].AsInt = SystemInfo.graphicsDeviceVendorID;
            systemInfo["graphicsDeviceVersion"].AsString = SystemInfo.graphicsDeviceVersion;
            // The device type goes out as an integer, not as a name.
            systemInfo["deviceType"].AsInt = SystemInfo.deviceTypeInt;
            systemInfo["deviceModel"].AsString = SystemInfo.deviceModel;
            systemInfo["deviceName"].AsString = SystemInfo.deviceName;
            systemInfo["deviceUniqueIdentifier"].AsString = SystemInfo.deviceUniqueIdentifier;

            JSONClass environmentVars = telemetry["Environment"].AsObject;
            // Machine and user names come from the .NET Environment class, separate from the
            // SystemInfo values above.
            environmentVars["MachineName"].AsString = Environment.MachineName;
            environmentVars["UserName"].AsString = Environment.UserName;

            JSONClass networkInformation = telemetry["NetworkInformation"].AsObject;

            IPGlobalProperties properties = IPGlobalProperties.GetIPGlobalProperties();
            // Null characters at either end of the host and domain names are stripped before they
            // are stored.
            networkInformation["HostName"].AsString = properties.HostName.Trim('\0');
            networkInformation["DomainName"].AsString = properties.DomainName.Trim('\0');

            return allSystemTelemetry;
        }
    }
}
