using UnityEngine;
using ZALRAZO.Core.Utils.JSON;

namespace ZALRAZO.Core.Unity.Extensions
{
    /// <summary>
    /// Unity values as JSON objects of their components: {"x","y","z"(,"w")} and {"r","g","b","a"}; a missing component reads as 0 (alpha as 1).
    /// </summary>
    public static class JSONExtensions
    {
        /// <summary>
        /// Fills the given node in place instead of returning a new one, so a caller can write
        /// straight into a child such as node["pos"].
        /// </summary>
        public static void WriteVector2(this JSONNode node, Vector2 v) { node["x"].AsFloat = v.x; node["y"].AsFloat = v.y; }

        /// <summary>
        /// The Int variants go through AsInt, so coordinates are stored as integers rather than
        /// floats.
        /// </summary>
        public static void WriteVector2Int(this JSONNode node, Vector2Int v) { node["x"].AsInt = v.x; node["y"].AsInt = v.y; }

        public static void WriteVector3(this JSONNode node, Vector3 v) { node["x"].AsFloat = v.x; node["y"].AsFloat = v.y; node["z"].AsFloat = v.z; }

        public static void WriteVector3Int(this JSONNode node, Vector3Int v) { node["x"].AsInt = v.x; node["y"].AsInt = v.y; node["z"].AsInt = v.z; }

        /// <summary>
        /// Components are stored as they are, in x, y, z, w order, with no normalization, and
        /// ReadQuaternion restores them unchanged.
        /// </summary>
        public static void WriteQuaternion(this JSONNode node, Quaternion q) { node["x"].AsFloat = q.x; node["y"].AsFloat = q.y; node["z"].AsFloat = q.z; node["w"].AsFloat = q.w; }

        public static void WriteColor(this JSONNode node, Color c) { node["r"].AsFloat = c.r; node["g"].AsFloat = c.g; node["b"].AsFloat = c.b; node["a"].AsFloat = c.a; }

        public static Vector3 ReadVector3(this JSONNode node) => new Vector3(node["x"].AsFloat, node["y"].AsFloat, node["z"].AsFloat);

        public static Quaternion ReadQuaternion(this JSONNode node) => new Quaternion(node["x"].AsFloat, node["y"].AsFloat, node["z"].AsFloat, node["w"].AsFloat);

        /// <summary>
        /// Only alpha has a fallback, so a node with just r, g and b reads as an opaque color.
        /// </summary>
        public static Color ReadColor(this JSONNode node) => new Color(node["r"].AsFloat, node["g"].AsFloat, node["b"].AsFloat, node["a"].GetFloat(1f));
    }
}
