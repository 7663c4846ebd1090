using System.Xml.Linq;

/// <summary>
/// Reads the update manifest, a small XML file naming the latest release:
/// <code>
/// &lt;manifest&gt;
///   &lt;product&gt;License Manager&lt;/product&gt;
///   &lt;version&gt;2.1.0.0&lt;/version&gt;
///   &lt;url&gt;http://host/LicenseManagerSetup.msi&lt;/url&gt;
///   &lt;signature&gt;Base64 DSA signature of the setup file (optional)&lt;/signature&gt;
///   &lt;releaseNotes&gt;http://host/ReleaseNotes.html (optional)&lt;/releaseNotes&gt;
/// &lt;/manifest&gt;
/// </code>
/// </summary>
internal sealed class ManifestReader
{
    private readonly XElement _manifest;

    /// <param name="location">A file path or a URL.</param>
    public ManifestReader(string location)
    {
        _manifest = XDocument.Load(location).Root;
    }

    public string GetProductName()
    {
        return GetValue("product");
    }

    public string GetVersion()
    {
        return GetValue("version");
    }

    public string GetDownloadUrl()
    {
        return GetValue("url");
    }

    public string GetSignature()
    {
        return GetValue("signature");
    }

    public string GetReleaseNotesUrl()
    {
        return GetValue("releaseNotes");
    }

    private string GetValue(string name)
    {
        XElement element = _manifest.Element(name);
        return element == null ? null : element.Value.Trim();
    }
}
