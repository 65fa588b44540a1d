/*
 * Names why a license check failed, one value per failing check, with None as the zero default.
 */
namespace ZALRAZO.License
{
    public enum LicenseInvalidReason
    {
        None,
        MissingFields,
        InvalidSerial,
        InvalidApplicationIdentifier,
        InvalidHardwareIdentifier,
        InvalidSystemDate,
        InvalidLicenseFileDate,
        InvalidLicenseFile,
        InvalidRSAPrivateKey,
        RevalidationNeeded,
        LicenseExpired
    }
}
