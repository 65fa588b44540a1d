namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// The values IUser.userType reports; the kinds no user of this build reports get their own numbers.
    /// </summary>
    public static class UserType
    {
        public const int Observer = -1;
        public const int Classic = 0;
        public const int CLASSIC = Classic;
        public const int VR = 1;
        public const int CAVE = 2;
        public const int VRStaff = 5;
        public const int Remote = 6;
        public const int Host = 7;
        public const int Attendee = 8;
        public const int FP = 9;
        public const int Model = 10;
        public const int VR360Animator = 11;
        public const int ViveUser = 12;
        public const int ClassicUser = Classic;
        public const int RiftUser = VR;
        public const int Cave5WallUser = CAVE;
        public const int QuestUser = 3;
    }
}
