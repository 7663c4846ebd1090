/*
 * Creates signing key pairs and derives public-key blobs from private ones, either as ECDSA P-256
 * through CNG or as RSA through the CSP provider. The cng flag must match between the two calls,
 * because each branch reads and writes only its own blob format.
 */
using System.Security.Cryptography;

internal static class KeyBlobs
{
    public static byte[] CreateKeyBlob(bool cng)
    {
        if (cng)
        {
            CngAlgorithm algorithm = CngAlgorithm.ECDsaP256;

            // Plaintext export is required for Export to return the private blob below.
            CngKeyCreationParameters cngKeyCreationParameters = new CngKeyCreationParameters
                                                                    {
                                                                        ExportPolicy = CngExportPolicies.AllowPlaintextExport,
                                                                        KeyUsage = CngKeyUsages.AllUsages
                                                                    };

            using (CngKey key = CngKey.Create(algorithm, null, cngKeyCreationParameters))
            {
                return key.Export(CngKeyBlobFormat.EccPrivateBlob);
            }
        }
        using (RSACryptoServiceProvider serviceProvider = new RSACryptoServiceProvider(2048))
        {
            // true includes the private parameters, producing a 2048-bit private blob.
            return serviceProvider.ExportCspBlob(true);
        }
    }


    public static byte[] ConvertKeyBlob(byte[] privateBlob, bool cng)
    {
        if (cng)
        {
            using (CngKey key = CngKey.Import(privateBlob, CngKeyBlobFormat.EccPrivateBlob))
            {
                return key.Export(CngKeyBlobFormat.EccPublicBlob);
            }
        }
        using (RSACryptoServiceProvider serviceProvider = new RSACryptoServiceProvider(512))
        {
            // The imported blob supplies the key, so the 512 passed to the constructor does not
            // limit its size.
            serviceProvider.ImportCspBlob(privateBlob);
            // false exports only the public part, e.g. for shipping as a verification key.
            return serviceProvider.ExportCspBlob(false);
        }
    }
}
