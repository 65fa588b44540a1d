/*
 * Two enums for inventory slot kinds and item selection states. Each member has its own value,
 * numbered from 0 in declaration order.
 */
namespace ZALRAZO.Unity.XR.UserInventory
{
    public enum SlotType
    {
        classic,
        vr,
        Active,
    }

    public enum SelectionState
    {
        grabbed,
        notGrabbed,
        disabled,
        Missing,
        Empty,
        Selected,
        shortcutSelected,
        initialState,
        grabSelected,
    }
}
