using System;
using System.Collections.Generic;

namespace Jalvalix.Licensing.Domain
{
    /// <summary>
    /// A product that licences are issued for, with its keys, editions and versions. The keys and
    /// the application secret are Base64 text; the private keys are ByteHolder contents.
    /// </summary>
    public class Product
    {
        private readonly List<LicensableEdition> _licensableEditions = new List<LicensableEdition>();
        private readonly List<LicensableVersion> _licensableVersions = new List<LicensableVersion>();
        private readonly List<IssuedLicense> _issuedLicenses = new List<IssuedLicense>();

        public string Name { get; set; }
        public bool Deleted { get; set; }
        public DateTime CreationDate { get; set; }
        public DateTime ModifiedDate { get; set; }
        public bool StrongAlgorithm { get; set; }
        public string ApplicationSecret { get; set; }
        public string StrongPrivateKey { get; set; }
        public string StrongPublicKey { get; set; }
        public string WeakPrivateKey { get; set; }
        public string WeakPublicKey { get; set; }

        public IEnumerable<LicensableEdition> LicensableEditions
        {
            get { return _licensableEditions; }
        }

        public IEnumerable<LicensableVersion> LicensableVersions
        {
            get { return _licensableVersions; }
        }

        public IEnumerable<IssuedLicense> IssuedLicenses
        {
            get { return _issuedLicenses; }
        }

        public void AddLicensableEdition(LicensableEdition edition)
        {
            _licensableEditions.Add(edition);
        }

        public void AddLicensableVersion(LicensableVersion version)
        {
            _licensableVersions.Add(version);
        }

        /// <summary>
        /// A licence that the product already has (one issued again) is not added twice.
        /// </summary>
        public void AddIssuedLicense(IssuedLicense license)
        {
            if (!_issuedLicenses.Contains(license)) _issuedLicenses.Add(license);
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
