/*
 * Tracks a license's lifecycle: start states, validity outcomes, and in-progress and done pairs
 * for loading, saving and deleting.
 */
namespace ZALRAZO.License
{
    public enum LicenseState
    {
        Init,
        
        Unknown,
        
        Ok,
        Invalid,
        Corrupted,
        NotFound,
        Expired,

        Loading,
        Loaded,
        
        Saving,
        Saved,
        
        Deleting,
        Deleted,
        Granted = Ok, Validated = Ok // names 029 (UserBase, PassLockable) uses
    }
}
