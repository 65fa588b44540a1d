// Stand-in for the NVIDIA warping library (warp and blend on the GPU): records the homography it is given instead of warping the displays.
using System.IO;

namespace ZALRAZO.Launcher.Cave.Warping
{
	public static class Warper
	{
		public enum ErrorCode { OK = 0, UNKNOWN = -1, WARP_CONFIG_FILE_NOT_FOUND = -2, NVAPI_ACCESS_DENIED = -3 }

		/// <summary>Text of the homography file applied; empty after a default-size warp, null when unwarped.</summary>
		public static string homography { get; private set; }

		public static int Warp(string filename, bool forceDefaultSize)
		{
			if (!File.Exists(filename)) return (int)ErrorCode.WARP_CONFIG_FILE_NOT_FOUND;
			homography = forceDefaultSize ? string.Empty : File.ReadAllText(filename);
			return (int)ErrorCode.OK;
		}

		public static int Unwarp()
		{
			homography = null;
			return (int)ErrorCode.OK;
		}
	}
}
