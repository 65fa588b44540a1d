/*
 * A static holder for teleport option enums and a callback type that receives the current State.
 */
using System;

namespace ZALRAZO.Unity.XR
{
    public static class Teleport
    {
        /// <summary>
        /// Only the first seven names are distinct values, 0 to 6. YAxis, LocalEulerAngles and
        /// EulerAngles reuse Rotate, LocalRotation and WorldRotation.
        /// </summary>
        public enum Type
        {
            LookAt,
            Rotate,
            LocalRotation,
            WorldRotation,
            straight,
            ActiveBack,
            animated,
            YAxis = Rotate,
            LocalEulerAngles = LocalRotation,
            EulerAngles = WorldRotation,
        }

        public enum Target
        {
            None,
            Floor,
            Anywhere,
            FloorOrWall,
            none = None,
            floor = Floor,
        }

        /// <summary>
        /// There are four distinct states, 0 to 3, and every other name is an alias of one of them.
        /// For example, Done and Stop both equal Peri, and Stop2 and moveEnd equal Post, so code
        /// testing for Done also matches Stop.
        /// </summary>
        public enum State
        {
            Init,
            Pre,
            Peri,
            Post,
            Done = Peri,
            enter = Init,
            moveStart = Pre,
            moveEnd = Post,
            Start = Init,
            Middle = Pre,
            Stop = Peri,
            Stop2 = Post,
        }

        public delegate void OnTeleportDelegate(State state);
    }
}
