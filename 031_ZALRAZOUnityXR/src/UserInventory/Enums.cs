namespace ZALRAZO.Unity.XR.UserInventory
{
    public enum SlotType
    {
        classic,
        vr
    }

    /// <summary>
    /// Exclusive states, not flags; disabled stands apart from notGrabbed.
    /// </summary>
    public enum SelectionState
    {
        grabbed,
        notGrabbed,
        disabled
    }
}
