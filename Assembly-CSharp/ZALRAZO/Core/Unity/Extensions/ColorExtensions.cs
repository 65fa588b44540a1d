using UnityEngine;

namespace ZALRAZO.Core.Unity.Extensions
{
    public static class ColorExtensions
    {
        /// <summary>
        /// The same colour with another alpha.
        /// </summary>
        public static Color Alpha(this Color color, float alpha)
        {
            color.a = alpha;
            return color;
        }
    }
}
