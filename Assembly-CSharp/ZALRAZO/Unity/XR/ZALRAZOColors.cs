using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// The brand palette; the soft tones are the plain ones at half alpha.
    /// </summary>
    public static class ZALRAZOColors
    {
        public static readonly Color white = Color.white;
        public static readonly Color orange = new Color32(255, 165, 0, 255);
        public static readonly Color pink = new Color32(189, 74, 81, 255);
        public static readonly Color purple = new Color32(129, 74, 189, 255);
        public static readonly Color interactBlue = new Color32(85, 153, 255, 255);
        public static readonly Color guidance = new Color32(255, 239, 118, 255);
        /// <summary>
        /// Color takes 0 to 1 floats where Color32 takes 0 to 255 bytes, so softPink is pink (189,
        /// 74, 81) over 255, about 0.74, 0.29, 0.32, at alpha 0.5. softRed, softGreen and softBlue
        /// have no plain counterpart here.
        /// </summary>
        public static readonly Color softRed = new Color(1f, 0.25f, 0.25f, 0.5f);
        public static readonly Color softOrange = new Color(1f, 0.65f, 0f, 0.5f);
        public static readonly Color softYellow = new Color(1f, 0.94f, 0.46f, 0.5f);
        public static readonly Color softGreen = new Color(0.36f, 0.69f, 0.29f, 0.5f);
        public static readonly Color softCyan = new Color(0.33f, 0.6f, 1f, 0.5f);
        public static readonly Color softBlue = new Color(0.31f, 0.29f, 1f, 0.5f);
        public static readonly Color softPink = new Color(0.74f, 0.29f, 0.32f, 0.5f);
        public static readonly Color softPurple = new Color(0.51f, 0.29f, 0.74f, 0.5f);
    }
}
