/*
 * Holds download locations for a Python installer, archive and Windows 7 build, and reports
 * whether Python is present by checking the executable path in the loaded XR settings.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Object = System.Object;
using System.IO;
using ZALRAZO.Core.Utils;
using ZALRAZO.Core.Unity;
using Random = UnityEngine.Random;

namespace ZALRAZO.Unity.XR
{
    public static class PythonInstall
    {
        public const string PYTHON_URL = "https://public-support.example/internal_tools/python.exe";
        public const string PYTHON_ZIP_URL = "https://public-support.example/internal_tools/python.zip";
        public const string PYTHON_W7_URL = "https://public-support.example/internal_tools/python_w7.exe";

        /// <summary>
        /// Checks only that the configured executable file exists, not that it can run.
        /// </summary>
        public static bool IsPythonInstalled()
        {
            // File.Exists returns false instead of throwing when the configured path is null,
            // empty or invalid, so an unset pythonExe reads as not installed.
            return File.Exists(XREnvironment.loadedSettings.pythonExe);
        }
    }
}
