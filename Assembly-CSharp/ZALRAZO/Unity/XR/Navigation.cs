/*
 * Groups two navigation enums in a static class. Every lower- or upper-case name is an alias of an
 * existing member, except Type.normal, which has its own value, 4.
 */
namespace ZALRAZO.Unity.XR
{
    public static class Navigation
    {
        public enum ForwardDirection
        {
            Head,
            HandLeft,
            HandRight,
            BothHands,
            head = Head,
            rightHand = HandRight,
            leftHand = HandLeft,
            bothHands = BothHands,
        }

        public enum Type
        {
            Classic,
            Teleportation,
            Flying,
            Free,
            /// <summary>
            /// normal is a separate value and not an alias of Classic, so the two names never
            /// compare equal.
            /// </summary>
            normal,
            Wand,
            CLASSIC = Classic,
            TELEPORTATION = Teleportation,
            FLYING = Flying,
        }
    }
}
