namespace LicenseManager
{
    internal static class Constants
    {
        /// <summary>
        /// The edition of this program whose users may copy a product's private key.
        /// </summary>
        internal const string HasPrivateKeyAccess = "Database Edition";
    }
}
