namespace ZALRAZO.Odoo.License
{
    /// <summary>
    /// Member order fixes the underlying values, starting at None = 0; reordering changes any
    /// stored or compared integers.
    /// </summary>
    public enum HttpMessageID
    {
        None,
        LICENSE_NOT_FOUND,
        HARDWARE_NOT_FOUND,

        SERIAL_ALREADY_ACTIVATED_ON_HARDWARE, // Already used on this machine
        SERIAL_EXPIRED, // Expired
        SERIAL_TOO_MANY_ACTIVATION, // Used on too many machines
        SERIAL_NOT_ACTIVATED_ON_HARDWARE, // Not activated on this machine

        /// <summary>
        /// Batch result for deactivating every serial on one machine.
        /// </summary>
        ALL_SERIALS_DEACTIVATED_ON_HARDWARE,

        /// <summary>
        /// The last three are success outcomes; the ones above report refusals or missing records.
        /// </summary>
        SERIAL_ACTIVATED_ON_HARDWARE,
        SERIAL_DEACTIVATED_ON_HARDWARE,
        SERIAL_UPDATED_ON_HARDWARE
    }

	/// <summary>
	/// noLicense is 0 and the default value.
	/// </summary>
	public enum ApplicationLicenseState
	{
		noLicense,
		exists,
		activated
	}

	public static class Const
	{
		public const uint DEFAULT_PRODUCT_ID = 1;
	}
}
