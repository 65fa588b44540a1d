namespace ZALRAZO.Unity.Types
{
    /// <summary>
    /// Text alignment values as the text wrappers take them (TextMesh Pro's numbers).
    /// </summary>
    public static class TextHorizontalAlignment
    {
        public const int Left = 0x1;
        public const int Center = 0x2;
        public const int Right = 0x4;
    }
}
