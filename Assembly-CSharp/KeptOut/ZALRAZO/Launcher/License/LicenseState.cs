namespace ZALRAZO.Launcher.License
{
    /// <summary>
    /// Members run from no licence to activated, in order of progress.
    /// </summary>
    public enum LicenseState
    {
        noLicense,  // License does not exist
        exists, // License exists, but not activated
        activated // License is activated
    }
}
