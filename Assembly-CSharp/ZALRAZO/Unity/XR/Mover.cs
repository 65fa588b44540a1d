namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// Unknown is zero, so an unset state reads as Unknown.
    /// </summary>
    public enum MoverState
    {
        Unknown,
        Opened,
        Opening,
        Closed,
        Closing,
        Moving,
    }

    public enum MoverSpring
    {
        /// <summary>
        /// None is zero: no spring back by default.
        /// </summary>
        None,
        Open,
        Close,
    }

    public delegate void MoverStateEvent(MoverState state);
}
