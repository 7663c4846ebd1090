namespace Jalvalix.Licensing.Validation
{
    /// <summary>
    /// Why a licence check did not end as a plain valid licence.
    /// </summary>
    public enum LicenseIssue
    {
        Blacklisted,
        Compromised,
        Stolen,
        InvalidPC,
        Invalid,
        NoFile,
        TrialExpired
    }
}
