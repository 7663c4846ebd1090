using System;
using Jalvalix.Licensing.Domain;

namespace LicenseManager
{
    /// <summary>
    /// Raised by LicenseCreate when it has saved a licence.
    /// </summary>
    public delegate void LicenseChangedHandler(object sender, EventArgs e);

    /// <summary>
    /// Raised by LicenseListing when a listed licence is chosen.
    /// </summary>
    public delegate void SaveEventHandler(object sender, LicenseIssuedEventArgs e);

    public class LicenseIssuedEventArgs : EventArgs
    {
        public LicenseIssuedEventArgs(IssuedLicense license)
        {
            License = license;
        }

        public IssuedLicense License { get; private set; }
    }
}
