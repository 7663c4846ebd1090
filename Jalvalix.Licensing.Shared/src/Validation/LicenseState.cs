namespace Jalvalix.Licensing.Validation
{
    /// <summary>
    /// The outcome of a licence check. None, the default, means no check has been made yet.
    /// </summary>
    public enum LicenseState
    {
        None,
        Valid,
        Invalid,
        Expired,
        NoLicenseFound
    }
}
