using UnityEngine;

namespace ZALRAZO.Core.Unity.Extensions
{
    public static class RenderExtensions
    {
        /// <summary>
        /// Makes every pixel opaque.
        /// </summary>
        public static void RemoveAlphaFromTexture2D(this Texture2D texture)
        {
            Color32[] pixels = texture.GetPixels32();
            for (int i = 0; i < pixels.Length; i++)
                pixels[i].a = 255;
            texture.SetPixels32(pixels);
            texture.Apply();
        }

        /// <summary>
        /// Adds the named layer to what the camera draws.
        /// </summary>
        public static void LayerCullingShow(this Camera camera, string layerName)
        {
            int layer = LayerMask.NameToLayer(layerName);
            if (layer >= 0)
                camera.cullingMask |= 1 << layer;
        }

        /// <summary>
        /// Removes the named layer from what the camera draws.
        /// </summary>
        public static void LayerCullingHide(this Camera camera, string layerName)
        {
            int layer = LayerMask.NameToLayer(layerName);
            if (layer >= 0)
                camera.cullingMask &= ~(1 << layer);
        }
    }
}
