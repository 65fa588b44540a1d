/*
 * Outcome codes numbered from 0. NOTHING_DONE is an alias of None, so both equal 0.
 */
namespace ZALRAZO.Unity.XR.Swapping
{
    public enum Result
    {
        None,
        Inertia,
        Crank,
        Precision,
        Aborting,
        Ongoing,
        Horizontal,
        Invalidated,
        QUICK_CLICK,
        VALUE_CHANGED,
        PRECISION_CHANGED,
        NOTHING_DONE = None,
    }
}
