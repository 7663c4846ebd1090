namespace LicenseManager
{
    /// <summary>
    /// Which tip, if any, MainScreen shows after its licence check.
    /// </summary>
    internal enum DisplayState
    {
        None,
        Expired,
        ShowInstallNote,
        ApplicationKey,
        TipsWindow
    }
}
