namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// Shares its name with UnityEngine.UI.Navigation; files importing both must qualify it.
    /// </summary>
    public static class Navigation
    {
        public enum ForwardDirection
        {
            Head,
            HandLeft,
            HandRight,
            BothHands
        }

        public enum Type
        {
            Classic,
            Teleportation,
            Flying,
        }
    }
}
