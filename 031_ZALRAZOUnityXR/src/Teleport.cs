using System;

namespace ZALRAZO.Unity.XR
{
    public static class Teleport
    {
        public enum Type
        {
            LookAt,
            Rotate,
            LocalRotation,
            WorldRotation,
        }

        public enum Target
        {
            None,
            Floor,
        }

        /// <summary>
        /// Init is zero, so an unset State reads as Init rather than a later phase.
        /// </summary>
        public enum State
        {
            Init,
            Pre,
            Peri,
            Post
        }

        public delegate void OnTeleportDelegate(State state);
    }
}
