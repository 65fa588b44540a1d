namespace ZALRAZO.License
{
    /// <summary>
    /// Outcome of a license check, kept separate from the reason a license is invalid.
    /// </summary>
    public enum LicenseCheck
    {
        Accepted,
        Rejected,
        Failed,
        Valid = Accepted, GenericLicenseFailed = Failed // names the XR player (029) uses
    }
}
