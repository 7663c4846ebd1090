namespace Jalvalix.Licensing.Validation
{
    /// <summary>
    /// Where a validator keeps the licence it checks.
    /// </summary>
    public enum LicenseLocation
    {
        /// <summary>HKEY_CURRENT_USER\Software\&lt;identifier&gt;</summary>
        Registry,
        /// <summary>A manifest resource of the entry assembly named after the identifier.</summary>
        EmbeddedInAssembly
    }
}
