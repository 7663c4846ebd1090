/*
 * Tests for UpdateState and LicenseVerifier that use files in a temporary folder created for each
 * test. UpdateState reads an XML manifest giving the product, version and download URL, and keeps
 * skipped versions under the current user's registry. For that reason Dispose removes the registry
 * key as well as the folder. The product name carries a fresh GUID, so each test instance gets a
 * registry key of its own.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using Microsoft.Win32;
using Xunit;

namespace Jalvalix.Licensing.Tests
{
    public class UpdateTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "updates-" + Guid.NewGuid().ToString("N"));
        private readonly string _product = "UpdateTests" + Guid.NewGuid().ToString("N");

        public UpdateTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            // With the hidden separators empty, UpdateState keeps its values in a key named after
            // the product, its version and the sub-path.
            Registry.CurrentUser.DeleteSubKeyTree(_product + "2.1.0.0" + "Updates", false);
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void SkippedVersionStaysSkipped()
        {
            string manifest = Path.Combine(_folder, "manifest.xml");
            File.WriteAllText(manifest, "<manifest><product>" + _product + "</product><version>2.1.0.0</version><url>http://127.0.0.1/Setup.msi</url></manifest>");

            var state = new UpdateState(manifest, "Updates");
            Assert.Equal("2.1.0.0", state.GetLatestVersion());
            Assert.Equal("http://127.0.0.1/Setup.msi", state.GetDownloadUrl());
            // Before any version is skipped, the pending version is an empty string.
            Assert.Equal(string.Empty, state.GetPendingVersion());

            state.SkipVersion("2.1.0.0");
            // A new UpdateState on the same manifest reports the skipped version, showing that
            // SkipVersion stored it beyond the instance.
            Assert.Equal("2.1.0.0", new UpdateState(manifest, "Updates").GetPendingVersion());
        }

        [Fact]
        public void SignatureIsCheckedAgainstTheKeyFile()
        {
            // The key file path is relative, so the file is written to and deleted from the
            // current directory rather than the temp folder.
            string keyName = "UpdateTests" + Guid.NewGuid().ToString("N") + ".Public.xml";
            string setup = Path.Combine(_folder, "Setup.msi");
            File.WriteAllText(setup, "setup contents");
            string signature;
            using (var dsa = new DSACryptoServiceProvider())
            {
                // ToXmlString(false) writes only the public parameters, so the verifier can check
                // signatures but not create them.
                File.WriteAllText(keyName, dsa.ToXmlString(false));
                signature = Convert.ToBase64String(dsa.SignData(File.ReadAllBytes(setup)));
            }
            try
            {
                Assert.True(LicenseVerifier.HasKey(keyName));
                var verifier = new LicenseVerifier(keyName);
                Assert.True(verifier.VerifySignature(signature, setup));

                // Appending one byte changes the signed data, so the same signature must now fail.
                File.AppendAllText(setup, ".");
                Assert.False(verifier.VerifySignature(signature, setup));
            }
            finally
            {
                File.Delete(keyName);
            }
            // Once the file is deleted, HasKey reports false for the same name.
            Assert.False(LicenseVerifier.HasKey(keyName));
        }
    }
}
