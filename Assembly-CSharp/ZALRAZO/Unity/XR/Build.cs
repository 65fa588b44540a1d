/*
 * Holds build settings as a scene component: an ordered scene list, the output destination, and an
 * Options block with a target architecture and debug or profiling flags. Static helpers send
 * messages to a logger tagged "BUILD". The shown code only stores these values and performs no
 * build steps itself.
 */
using System;
using ZALRAZO.Core.Utils.Log;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Utils;
using System.Collections.Generic;
using UnityEngine;
using ZALRAZO.Core.Unity.Extensions;

namespace ZALRAZO.Unity.XR
{
    [AddComponentMenu("ZALRAZO/XR/Build")]
    public class Build : CoreMonoBehaviour
    {
        /// <summary>
        /// Two destinations to choose from. The default is BuildDirectory.
        /// </summary>
        public enum Output
        {
            BuildDirectory,
            ApplicationDirectory,
        }

        /// <summary>
        /// Android sits beside the two desktop bitnesses, and Options defaults to x64.
        /// </summary>
        public enum Architecture
        {

            x86,
            x64,
            Android
        }

        [Serializable]
        public class Options
        {

            [SerializeField]
            public Architecture Architecture = Architecture.x64;


            [Tooltip("A development build includes debug symbols and enables the Profiler")]
            [SerializeField]
            public bool Development;


            [Tooltip("Allow script debuggers to attach to the player remotely")]
            [SerializeField]
            public bool AllowDebugging;


            [Tooltip("Show a dialog where you can attach a managed debugger before any script execution")]
            [SerializeField]
            public bool WaitForManagedDebugger = false;


            [Tooltip("Start the player with a connection to the profiler in the editor")]
            [SerializeField]
            public bool ConnectWithProfiler;


            [Tooltip("Enables Deep Profiling support in the player")]
            [SerializeField]
            public bool EnableDeepProfilingSupport;


            [Tooltip("Sets the Player to connect to the Editor and it requires BuildOptions.Development to be set")]
            [SerializeField]
            public bool ConnectToHost;


            [Tooltip("Before you can use BuildScriptsOnly, you need to build the whole Project. Then you can run builds that only have script changes.")]
            [SerializeField]
            public bool BuildScriptsOnly;


            [Tooltip("Copy native Windows .pdb files (containing debugging symbols) for native DLLs to final destination. These PDBs are different than the PDBs for C# code")]
            public bool CopyPDBFiles;

            [Tooltip("Create a C++ Visual Studio solution to debug the Standalone Player")]
            public bool CreateSolution;


        }

        //  Unity Active Scene
        public const string UNITY_ACTIVE_SCENE = "$UNITY_ACTIVE_SCENE";

        /// <summary>
        /// Entries keep their list order. The default puts a fixed Intro scene asset path ahead of
        /// the UNITY_ACTIVE_SCENE token.
        /// </summary>
        public List<string> scenes = new List<string>() { @"Assets/Plugins/ZALRAZO/Assets/_Corporate/Scenes/Intro.unity", UNITY_ACTIVE_SCENE };

        [Tooltip("Specify the output destination of build")]
        public Output output = Output.BuildDirectory;

        /// <summary>
        /// Logger
        /// </summary>
        static Core.Utils.Log.ILogger _logger;
        /// <summary>
        /// Created lazily on first read, by asking the registered ILogging implementation for a
        /// "UnityLogger" logger tagged "BUILD". If no implementation is registered yet, it returns
        /// null and tries again on the next read.
        /// </summary>
        public static Core.Utils.Log.ILogger logger
        {
            get
            {
                if (_logger == null)
                {
                    var impl = Implementator.Get<Core.Utils.Log.ILogging>();

                    if (impl != null)
                    {
                        _logger = impl.Get("UnityLogger", "BUILD");
                    }
                }


                return _logger;
            }
        }

        /// <summary>
        /// With [Conditional], call sites compiled without DEBUG_BUILD drop these calls, argument
        /// evaluation included. When the symbol is defined, the logger is used without a null
        /// check, so an ILogging implementation must be registered first.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG_BUILD")]
        public static void Log(string format, params object[] paramList)
        {
            logger.Info(format, paramList);
        }

        [System.Diagnostics.Conditional("DEBUG_BUILD")]
        public static void LogWarning(string format, params object[] paramList)
        {
            logger.Warn(format, paramList);
        }

        [System.Diagnostics.Conditional("DEBUG_BUILD")]
        public static void LogError(string format, params object[] paramList)
        {
            logger.Error(format, paramList);
        }


        public Options options;
    }
}
