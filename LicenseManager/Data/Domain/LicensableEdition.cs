using System;

namespace Jalvalix.Licensing.Domain
{
    /// <summary>
    /// An edition of a product; its name is the licence name of the licences issued for it.
    /// </summary>
    public class LicensableEdition
    {
        public string Name { get; set; }
        public DateTime CreationDate { get; set; }
        public DateTime ModifiedDate { get; set; }

        public void AddIssuedLicense(IssuedLicense license)
        {
            license.LicensedEdition = this;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
