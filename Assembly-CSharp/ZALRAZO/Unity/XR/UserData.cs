namespace ZALRAZO.Unity.XR
{
    public static class UserData
    {
        /// <summary>
        /// Values of IUser.userType; a plain desktop user is the classic user.
        /// </summary>
        public static class UserLevel
        {
            public const int User = 0;
        }
    }
}
