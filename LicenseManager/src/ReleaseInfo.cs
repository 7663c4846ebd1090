/// <summary>
/// Release details, sortable by version
/// </summary>
internal sealed class ReleaseInfo : System.IComparable<ReleaseInfo>
{
    public string ProductName;
    public string Edition;
    public string VersionText;
    public string ReleaseNotesUrl;
    public string DownloadUrl;
    public string Signature;

    #region Sortable implementation
    /// <summary>
    /// Compares parsed versions, so '1.10' sorts after '1.9', unlike plain string order;
    /// VersionText that System.Version cannot parse throws, as does a null other.
    /// </summary>
    public int CompareTo(ReleaseInfo other)
    {
        var compare = new System.Version(VersionText);
        var otherCompare = new System.Version(other.VersionText);

        return compare.CompareTo(otherCompare);
    }
    #endregion
}
