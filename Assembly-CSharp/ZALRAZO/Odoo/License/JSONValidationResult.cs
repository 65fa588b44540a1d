namespace ZALRAZO.Odoo.License
{
    /// <summary>
    /// Outcome of reading a batch licence reply, returned as int: 1 a warning, 2 all fine (0 means nothing was sent).
    /// </summary>
    public enum JSONValidationResult
    {
        Warning = 1,
        Ok = 2,
        CriticalError = 3
    }
}
