/*
 * Before the first scene loads, disables every non-prefab Light whose bake type is Baked and whose
 * baking output reports it as baked. The logging helpers write through a lazily fetched logger,
 * and their calls compile away unless DEBUG_BAKED_LIGHTS_DISABLER is defined.
 */
using ZALRAZO.Core.Utils;
using ZALRAZO.Core.Utils.Log;
using ZALRAZO.Core.Unity.Extensions;
using UnityEngine;
using ILogger = ZALRAZO.Core.Utils.Log.ILogger;

namespace ZALRAZO.Unity
{
	public class BakedLightsDisabler
	{
		[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
		static void BeforeSceneLoad()
		{
			DisableBakedLights();
		}

		[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
		static void AfterGameLoad()
		{
		}
		
		#region Logger

		private static	ILogger		_logger;

		public static ILogger logger
		{
			get 
			{
				if (_logger == null)
				{
					ILogging	logging = Implementator.Get<ILogging>();

					if (logging != null)
						_logger		= logging.Get("UnityLogger", "BAKED_LIGHTS_DISABLER");
				}
				return _logger; 
			}
		}

		[System.Diagnostics.Conditional("DEBUG_BAKED_LIGHTS_DISABLER")]
		public static void Log(string format, params object[] paramList)
		{
			logger.Info(format, paramList);
		}

		[System.Diagnostics.Conditional("DEBUG_BAKED_LIGHTS_DISABLER")]
		public static void LogWarning(string format, params object[] paramList)
		{
			logger.Warn(format, paramList);
		}

		[System.Diagnostics.Conditional("DEBUG_BAKED_LIGHTS_DISABLER")]
		public static void LogError(string format, params object[] paramList)
		{
			logger.Error(format, paramList);
		}
		#endregion
		
		public static void DisableBakedLights()
		{
			// FindObjectsOfTypeAll also returns loaded assets and prefabs, so prefab lights are
			// filtered out below.
			Light[]	myLights = Resources.FindObjectsOfTypeAll<Light>();
			foreach (Light light in myLights)
			{
				if (!light.gameObject.IsPrefab())
				{
					// Mixed and realtime lights, and baked lights not marked as baked, stay
					// enabled.
					if (light.bakingOutput.lightmapBakeType == LightmapBakeType.Baked && light.bakingOutput.isBaked)
					{
						light.enabled	= false;	
					}
				}
			}
		}
	}
}
