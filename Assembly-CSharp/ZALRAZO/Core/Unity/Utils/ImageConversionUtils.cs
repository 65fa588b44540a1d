using UnityEngine;

namespace ZALRAZO.Core.Unity.Utils
{
    public static class ImageConversionUtils
    {
        /// <summary>
        /// LoadImage resizes the texture to the image and returns false for unreadable data.
        /// </summary>
        public static bool LoadImage(Texture2D texture, byte[] data)
        {
            return texture.LoadImage(data);
        }

        public static byte[] EncodeToPNG(Texture2D texture)
        {
            return texture.EncodeToPNG();
        }
    }
}
