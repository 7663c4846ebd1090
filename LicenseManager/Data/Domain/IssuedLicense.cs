using System;

namespace Jalvalix.Licensing.Domain
{
    /// <summary>
    /// A licence issued for a product's edition and version, with the licence text it was given.
    /// </summary>
    public class IssuedLicense
    {
        public string Name { get; set; }
        public string Email { get; set; }
        public string Company { get; set; }
        public string Serial { get; set; }
        public DateTime? ValidUntil { get; set; }
        public string LicenseString { get; set; }
        public string LicenseKey { get; set; }
        public bool Deleted { get; set; }
        public DateTime CreationDate { get; set; }
        public DateTime ModifiedDate { get; set; }
        public LicensableEdition LicensedEdition { get; set; }
        public LicensableVersion LicensedVersion { get; set; }
    }
}
