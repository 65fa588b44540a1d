using ZALRAZO.Core.Unity.Extensions;

namespace ZALRAZO.Unity.XR
{
    public static class IReplayableExtensions
    {
        /// <summary>
        /// Gets a formatted name of the Component plus the replayable id
        /// </summary>
        /// <param name="replayable"></param>
        /// <returns>a string representation of the component</returns>
        public static string GetName(this IReplayable replayable)
        {
            // Unity renders a component as "Name (Type)", so the two replacements turn that into
            // "Name<Type>"; any other parentheses in the name are rewritten the same way.
            string toString = replayable.ToString();
            toString = toString.Replace(" (", "<");
            toString = toString.Replace(")", ">");

            // A null replay id becomes empty, so the result still ends with a trailing space
            // rather than the text "null".
            var id = replayable.replayId ?? string.Empty;
            return $"{toString} {id}";
        }

        /// <summary>
        /// Same as the GetName() but include the gameObject name and path
        /// </summary>
        /// <param name="replayable"></param>
        /// <returns>A string representation of the component with more data</returns>
        public static string GetFullName(this IReplayable replayable)
        {
            string toString = replayable.GetName();
            // Without a game object only the short name is returned, so callers get a usable
            // string either way.
            if (replayable.gameObject != null)
                toString = $"{replayable.gameObject.name} {toString} ({replayable.gameObject.Path(" ▶ ")})";

            return toString;
        }
    }
}
