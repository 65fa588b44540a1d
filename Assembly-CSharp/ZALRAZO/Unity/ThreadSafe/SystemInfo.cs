/*
 * Takes one snapshot of Unity's system and device properties before the first scene loads and
 * serves it through matching static getters. Each getter throws InitException until
 * GetDataFromUnity has run. After that it returns the value saved at that moment, so later changes
 * on the device are not seen.
 */
using UnityEngine;

namespace ZALRAZO.Unity.ThreadSafe
{
    public static class SystemInfo
    {
        /// <summary>
        /// Set by GetDataFromUnity; every getter below checks it before returning its field.
        /// </summary>
        static bool _initialized = false;

        static string _operatingSystem;

        static string _processorType;

        static int _systemMemorySize;

        static string _graphicsDeviceName;

        static string _graphicsDeviceVendor;

        static int _graphicsDeviceVendorID;

        static string _graphicsDeviceVersion;

        static DeviceType _deviceType;

        static string _deviceModel;

        static string _deviceName;

        static string _deviceUniqueIdentifier;

        public static string operatingSystem
        { get { if (_initialized) return _operatingSystem; else throw new InitException(); } }

        public static string processorType
        { get { if (_initialized) return _processorType; else throw new InitException(); } }

        public static int systemMemorySize
        { get { if (_initialized) return _systemMemorySize; else throw new InitException(); } }

        public static string graphicsDeviceName
        { get { if (_initialized) return _graphicsDeviceName; else throw new InitException(); } }

        public static string graphicsDeviceVendor
        { get { if (_initialized) return _graphicsDeviceVendor; else throw new InitException(); } }

        public static int graphicsDeviceVendorID
        { get { if (_initialized) return _graphicsDeviceVendorID; else throw new InitException(); } }

        public static string graphicsDeviceVersion
        { get { if (_initialized) return _graphicsDeviceVersion; else throw new InitException(); } }

        public static DeviceType deviceType
        { get { if (_initialized) return _deviceType; else throw new InitException(); } }

        /// <summary>
        /// Reads through the deviceType getter, so the flag is checked twice. The result is the
        /// enum's underlying integer value.
        /// </summary>
        public static int deviceTypeInt
        { get { if (_initialized) return (int)deviceType; else throw new InitException(); } }

        public static string deviceModel
        { get { if (_initialized) return _deviceModel; else throw new InitException(); } }

        public static string deviceName
        { get { if (_initialized) return _deviceName; else throw new InitException(); } }

        public static string deviceUniqueIdentifier
        { get { if (_initialized) return _deviceUniqueIdentifier; else throw new InitException(); } }


        /// <summary>
        /// Unity calls this automatically before the first scene loads. Calling it again overwrites
        /// every field with fresh values.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        public static void GetDataFromUnity()
        {
            _initialized = true;

            // Fully qualified because the name SystemInfo inside this class means this class, not
            // Unity's.
            _operatingSystem = UnityEngine.SystemInfo.operatingSystem;

            _processorType = UnityEngine.SystemInfo.processorType;

            // Unity reports this size in megabytes.
            _systemMemorySize = UnityEngine.SystemInfo.systemMemorySize;

            _graphicsDeviceName = UnityEngine.SystemInfo.graphicsDeviceName;

            _graphicsDeviceVendor = UnityEngine.SystemInfo.graphicsDeviceVendor;

            _graphicsDeviceVendorID = UnityEngine.SystemInfo.graphicsDeviceVendorID;

            _graphicsDeviceVersion = UnityEngine.SystemInfo.graphicsDeviceVersion;

            _deviceType = UnityEngine.SystemInfo.deviceType;

            _deviceModel = UnityEngine.SystemInfo.deviceModel;

            _deviceName = UnityEngine.SystemInfo.deviceName;

            _deviceUniqueIdentifier = UnityEngine.SystemInfo.deviceUniqueIdentifier;
        }
    }
}
