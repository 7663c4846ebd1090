using System;
using System.Security.Cryptography;
using Jalvalix.Licensing.Shared;

namespace Jalvalix.Licensing.Validation
{
    /// <summary>
    /// Signs licences. Only the generator reaches it, behind its own licence check.
    /// </summary>
    internal sealed class LicenseCreator
    {
        /// <summary>
        /// Signs with the held key: ECDSA P-256 through CNG for a strong key, RSA with SHA1 for a
        /// weak one. With no key (the obsolete generator call) the code is a keyed hash
        /// (HMAC-SHA256) with the secret, which no validator accepts.
        /// </summary>
        internal LicenseContainer CreateLicense(ByteHolder key, byte[] applicationSecret, LicensedProductInformation product, Guid serial, LicensedUser user, DateTime? validUntil)
        {
            LicenseContainer license = new LicenseContainer { Product = product, Serial = serial, LicensedTo = user, ValidUntil = validUntil };
            byte[] data = LicenseContainer.GetSignedData(license.GetSignedText(), applicationSecret);
            byte[] code;
            if (key == null)
            {
                using (HMACSHA256 hmac = new HMACSHA256(applicationSecret))
                {
                    code = hmac.ComputeHash(data);
                }
            }
            else if (key.Cng)
            {
                using (CngKey cngKey = CngKey.Import(key.GetKey(applicationSecret), CngKeyBlobFormat.EccPrivateBlob))
                using (ECDsaCng ecdsa = new ECDsaCng(cngKey))
                {
                    code = ecdsa.SignData(data);
                }
            }
            else
            {
                using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
                {
                    rsa.ImportCspBlob(key.GetKey(applicationSecret));
                    code = rsa.SignData(data, new SHA1CryptoServiceProvider());
                }
            }
            license.LicenseCode = Convert.ToBase64String(code);
            return license;
        }
    }
}
