/*
 * Names the three operations a license can be asked to perform.
 */
namespace ZALRAZO.License
{
    public enum LicenseCommand
    {
        Activate,
        Deactivate,
        Validate
    }
}
