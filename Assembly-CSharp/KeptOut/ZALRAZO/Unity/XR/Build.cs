/*
 * Holds build settings as a component and turns them into output folder paths. The serialized
 * fields (scene list, output choice, Options) are plain data. GetOutputPath is static and reads
 * only its arguments and XREnvironment, so it works without an instance, and GetOutputDisplayNames
 * calls it once for each Output value. Logging goes through a lazily fetched shared logger, and
 * the Log helpers exist only in builds that define DEBUG_BUILD. BuildVersion is an empty
 * component.
 */
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;

using UnityEngine;

using ZALRAZO.Version;
using ZALRAZO.Utils.IO;
using ZALRAZO.Utils;

namespace ZALRAZO.Unity.XR
{
	[AddComponentMenu("ZALRAZO/XR/Build")]
	public class Build : MonoBehaviour
	{
		/// <summary>
		/// Marker entry for the scenes list, stored in place of an asset path; the default list
		/// holds one fixed scene path followed by this marker.
		/// </summary>
		public const string UNITY_ACTIVE_SCENE = "$UNITY_ACTIVE_SCENE";

		public List<string> scenes = new List<string>
		{
			"Assets/Plugins/ZALRAZO/Assets/_Corporate/Scenes/Intro.unity",
			UNITY_ACTIVE_SCENE
		};

		public enum Architecture
		{
			x86,
			x64,
			Android
		}

		public enum Output
		{
			BuildDirectory,
			ApplicationDirectory
		}

		[System.Serializable]
		public class Options
		{
			[SerializeField]
			public Architecture Architecture = Architecture.x64;

			[Tooltip( "A development build includes debug symbols and enables the Profiler" )]
			[SerializeField]
			public bool Development;

			[Tooltip( "Allow script debuggers to attach to the player remotely" )]
			[SerializeField]
			public bool AllowDebugging;

			[Tooltip( "Show a dialog where you can attach a managed debugger before any script execution" )]
			[SerializeField]
			public bool WaitForManagedDebugger;

			[Tooltip( "Start the player with a connection to the profiler in the editor" )]
			[SerializeField]
			public bool ConnectWithProfiler;

			[Tooltip( "Enables Deep Profiling support in the player" )]
			[SerializeField]
			public bool EnableDeepProfilingSupport;

			[Tooltip( "Sets the Player to connect to the Editor and it requires BuildOptions.Development to be set" )]
			[SerializeField]
			public bool ConnectToHost;

			[Tooltip( "Before you can use BuildScriptsOnly, you need to build the whole Project. Then you can run builds that only have script changes." )]
			[SerializeField]
			public bool BuildScriptsOnly;

			// Unity Editor options
			[Tooltip( "Copy native Windows .pdb files (containing debugging symbols) for native DLLs to final destination. These PDBs are different than the PDBs for C# code" )]
			public bool CopyPDBFiles; /// EditorUserBuildSettings.copyPDBFiles

			[Tooltip( "Create a C++ Visual Studio solution to debug the Standalone Player" )]
			public bool CreateSolution; /// EditorUserBuildSettings.createSolution
		}

		public Output output;

		public Options options;

		/// <summary>
		/// Builds the output folder for target. BuildDirectory gives buildPath/target, with
		/// applicationReference appended as a third segment only when it is non-empty.
		/// ApplicationDirectory gives appRootPath/target plus a per-day folder. An Output value
		/// outside the enum returns an empty string, and manifestData is read only in the
		/// ApplicationDirectory case.
		/// </summary>
		public static string GetOutputPath( Output output , string target, Manifest.Data manifestData )
		{
			string outputPath = string.Empty;

			switch( output )
			{
				case Output.BuildDirectory:
					if( string.IsNullOrEmpty( XREnvironment.applicationReference ) == false )
					{
						outputPath = PathEx.CombinePaths( XREnvironment.buildPath, target, XREnvironment.applicationReference );
					}
					else
					{
                       
						outputPath = PathEx.CombinePaths( XREnvironment.buildPath, target );
					}
					break;

				case Output.ApplicationDirectory:
					outputPath = Path.Combine( XREnvironment.appRootPath, target );

					// Uses local DateTime.Now, so builds made on the same day share one folder and
					// a new folder starts at local midnight; an applicationName of "Demo" yields
					// "Demo " followed by the year, month and day joined by dots.
					string dayDirectoryPath = string.Format( "{0} {1:yyyy.MM.dd}", manifestData.applicationName, System.DateTime.Now );

					outputPath = Path.Combine( outputPath, dayDirectoryPath );
					break;
			}

			return outputPath;
		}

		/// <summary>
		/// Returns one path for each Output value in declaration order, so index 0 is
		/// BuildDirectory, index 1 is ApplicationDirectory, and an index matches the enum value
		/// cast to int.
		/// </summary>
		public string[] GetOutputDisplayNames(string target, Manifest.Data manifestData )
		{
			string[] outputDisplayNames = new string[]
			{
				Build.GetOutputPath( Build.Output.BuildDirectory, target, manifestData ),
				Build.GetOutputPath( Build.Output.ApplicationDirectory, target, manifestData ),
			};

			return outputDisplayNames;
		}
	
		static private ZALRAZO.Utils.Log.ILogger _logger;
		/// <summary>
		/// Resolved on first read through Implementator. If no ILogging implementation is found it
		/// stays null, and the lookup is repeated on the next read.
		/// </summary>
		static public ZALRAZO.Utils.Log.ILogger logger
		{
			get
			{
				if( _logger == null )
				{
					ZALRAZO.Utils.Log.ILogging logging = ZALRAZO.Utils.Implementator.Get<Utils.Log.ILogging>();

					if( logging != null )
					{
						_logger = logging.Get( "UnityLogger", "BUILD" );
					}
				}

				return _logger;
			}
		}

		/// <summary>
		/// Conditional on DEBUG_BUILD: without that symbol, calls to these three methods, including
		/// the evaluation of their arguments, are removed at compile time.
		/// </summary>
		[Conditional( "DEBUG_BUILD" )]
		public static void Log( string format, params object[] paramList )
		{
			logger.Info( format, paramList );
		}

		[Conditional( "DEBUG_BUILD" )]
		public static void LogWarning( string format, params object[] paramList )
		{
			logger.Warn( format, paramList );
		}

		[Conditional( "DEBUG_BUILD" )]
		public static void LogError( string format, params object[] paramList )
		{
			logger.Error( format, paramList );
		}
	}

	public class BuildVersion : MonoBehaviour
	{
	}
}
