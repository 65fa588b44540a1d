using System.IO;
using UnityEngine;

namespace ZALRAZO.Unity.Utils
{
	/// <summary>
	/// Player housekeeping done before the first scene loads.
	/// </summary>
	public static class Misc
	{
		/// <summary>
		/// Deletes the player's compiled shader cache (the "Unity/ShaderCache" folder under the persistent data path) so shaders are rebuilt;
		/// false when there was none.
		/// </summary>
		public static bool ClearUnityShaderCache()
		{
			string cache = Path.Combine(Application.persistentDataPath, "Unity", "ShaderCache");
			if (!Directory.Exists(cache))
				return false;
			Directory.Delete(cache, true);
			return true;
		}
	}
}
