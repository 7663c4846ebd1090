using System;
using System.Globalization;

namespace Jalvalix.Licensing.Domain
{
    /// <summary>
    /// A version of a product that licences can be issued up to. A null part means any.
    /// </summary>
    public class LicensableVersion
    {
        public int? Major { get; set; }
        public int? Minor { get; set; }
        public DateTime CreationDate { get; set; }
        public DateTime ModifiedDate { get; set; }

        /// <summary>
        /// The version as LicensedVersionNumber reads it, such as "1.2" or "1.x".
        /// </summary>
        public string VersionString
        {
            get { return Part(Major) + "." + Part(Minor); }
        }

        private static string Part(int? part)
        {
            return part.HasValue ? part.Value.ToString(CultureInfo.InvariantCulture) : "x";
        }

        public void AddIssuedLicense(IssuedLicense license)
        {
            license.LicensedVersion = this;
        }

        public override string ToString()
        {
            return VersionString;
        }
    }
}
