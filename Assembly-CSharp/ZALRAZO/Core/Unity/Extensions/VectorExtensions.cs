using UnityEngine;

namespace ZALRAZO.Core.Unity.Extensions
{
    public static class VectorExtensions
    {
        /// <summary>
        /// Equal when every component differs by at most tolerance.
        /// </summary>
        public static bool EqualsTo(this Vector3 a, Vector3 b, float tolerance = 0.00001f)
        {
            return Mathf.Abs(a.x - b.x) <= tolerance && Mathf.Abs(a.y - b.y) <= tolerance && Mathf.Abs(a.z - b.z) <= tolerance;
        }

        public static bool EqualsTo(this Quaternion a, Quaternion b, float tolerance = 0.00001f)
        {
            return Mathf.Abs(a.x - b.x) <= tolerance && Mathf.Abs(a.y - b.y) <= tolerance && Mathf.Abs(a.z - b.z) <= tolerance && Mathf.Abs(a.w - b.w) <= tolerance;
        }

        /// <summary>
        /// Each component rounded to the given number of decimals.
        /// </summary>
        public static Vector3 Round(this Vector3 v, int digits)
        {
            return new Vector3(Round(v.x, digits), Round(v.y, digits), Round(v.z, digits));
        }

        public static Quaternion Round(this Quaternion q, int digits)
        {
            return new Quaternion(Round(q.x, digits), Round(q.y, digits), Round(q.z, digits), Round(q.w, digits));
        }

        private static float Round(float value, int digits) => (float)System.Math.Round(value, digits);

        /// <summary>
        /// The same vector with one component replaced.
        /// </summary>
        public static Vector3 X(this Vector3 v, float x) { v.x = x; return v; }

        public static Vector3 Y(this Vector3 v, float y) { v.y = y; return v; }

        public static Vector3 Z(this Vector3 v, float z) { v.z = z; return v; }

        public static Vector2 Abs(this Vector2 v) => new Vector2(Mathf.Abs(v.x), Mathf.Abs(v.y));

        /// <summary>
        /// Index (0 x, 1 y, 2 z) of the largest component, compared by magnitude when absolute; the first wins a tie.
        /// </summary>
        public static int GetMaxAxis(this Vector3 v, bool absolute)
        {
            if (absolute)
                v = new Vector3(Mathf.Abs(v.x), Mathf.Abs(v.y), Mathf.Abs(v.z));
            return v.x >= v.y ? (v.x >= v.z ? 0 : 2) : (v.y >= v.z ? 1 : 2);
        }
    }
}
