using UnityEngine;

namespace ZALRAZO.Unity
{
	/// <summary>
	/// Switches a Standard-shader material between its blend modes: the "_Mode", blend and depth-write properties and the render queue.
	/// </summary>
	public static class SetupMaterial
	{
		public enum BlendMode { Opaque, Cutout, Fade, Transparent }

		public static void SetBlendMode(Material material, BlendMode blendMode)
		{
			bool blended = blendMode == BlendMode.Fade || blendMode == BlendMode.Transparent;
			material.SetFloat("_Mode", (float)blendMode);
			// Unity's BlendMode values: Zero 0, One 1, SrcAlpha 5, OneMinusSrcAlpha 10.
			material.SetInt("_SrcBlend", blendMode == BlendMode.Fade ? 5 : 1);
			material.SetInt("_DstBlend", blended ? 10 : 0);
			material.SetInt("_ZWrite", blended ? 0 : 1);
			material.renderQueue = blended ? 3000 : blendMode == BlendMode.Cutout ? 2450 : -1;
		}
	}
}
