namespace ZALRAZO.Unity
{
    public static class MathFuncs
    {
        /// <summary>
        /// The y on the line through (x0, y0) and (x1, y1) at x, not clamped.
        /// </summary>
        public static float Linearize(float x0, float y0, float x1, float y1, float x)
        {
            return x1 == x0 ? y0 : y0 + (x - x0) * (y1 - y0) / (x1 - x0);
        }
    }
}
