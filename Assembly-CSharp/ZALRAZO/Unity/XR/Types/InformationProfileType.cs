namespace ZALRAZO.Unity.XR.Types
{
    /// <summary>
    /// The user types the information HUD tells apart.
    /// </summary>
    public static class InformationProfileType
    {
        public const int Classic = UserType.Classic;
    }
}
