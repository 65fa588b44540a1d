/*
 * Declares a three-valued option, with All as value 0 and the default.
 */
using UnityEngine.Serialization;

namespace UnityEngine.AI
{
    public enum CollectObjects { All, Volume, Children }
}
