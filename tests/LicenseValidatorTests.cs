/*
 * Drives LicenseValidator with licences signed inside the test by a shared RSA key and random
 * secret, so no outside key is needed. Each test instance gets its own registry identifier under
 * HKCU\Software, which Dispose deletes, so saved licences and trials never carry over between
 * tests. Licence builds the bracketed fields and signs their UTF-8 bytes followed by the secret;
 * the tests then tamper with that text, vary the product and running version, set expiry dates,
 * save to and read from the registry, start trials, and check edition names, the generator's
 * refusal and generated key size.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Jalvalix.Licensing.Generator;
using Jalvalix.Licensing.Shared;
using Jalvalix.Licensing.Validation;
using Microsoft.Win32;
using Xunit;

namespace Jalvalix.Licensing.Tests
{
    public class LicenseValidatorTests : IDisposable
    {
        /// <summary>
        /// Shared by every test; validators get only its public blob, ExportCspBlob(false).
        /// </summary>
        private static readonly RSACryptoServiceProvider Key = new RSACryptoServiceProvider(512);
        private static readonly byte[] Secret = Guid.NewGuid().ToByteArray();
        /// <summary>
        /// xUnit makes a new instance for each test, so each test writes under a fresh key.
        /// </summary>
        private readonly string _identifier = @"JalvalixLicensingTests\" + Guid.NewGuid().ToString("N");

        public void Dispose()
        {
            // The false argument keeps this from throwing when a test never wrote to the registry.
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\" + _identifier, false);
        }

        /// <summary>
        /// Defaults: running version 2.3, compared against MaxVer on its first two parts.
        /// </summary>
        private LicenseValidator Validator(string productName = "TestProduct", string version = "2.3", int versionParts = 2)
        {
            return new LicenseValidator(LicenseLocation.Registry, _identifier, productName, Secret, Key.ExportCspBlob(false), new Version(version), versionParts);
        }

        /// <summary>
        /// A licence text in the licence format, signed here with the test's own key.
        /// </summary>
        private static string Licence(string maxVersion = "2.x", DateTime? validUntil = null)
        {
            // Each field sits in brackets on its own CRLF line; ValidUntil is added only when a
            // date is given.
            string fields = "[Product=TestProduct;Company=Pro;MaxVer=" + maxVersion + "]\r\n"
                + "[Serial=" + Guid.NewGuid() + "]\r\n"
                + "[LicensedTo=Ann;Email=ann@example.com;Company=Acme]\r\n"
                + (validUntil == null ? string.Empty : "[ValidUntil=" + validUntil.Value.ToString("yyyy-MM-dd") + "]\r\n");
            // The secret is part of the signed bytes but not of the text, so only a validator
            // holding the same secret accepts the signature.
            byte[] data = Encoding.UTF8.GetBytes(fields).Concat(Secret).ToArray();
            return fields + "[LicenseCode=" + Convert.ToBase64String(Key.SignData(data, new SHA1CryptoServiceProvider())) + "]";
        }

        [Fact]
        public void SignedLicenceIsValid()
        {
            string licence = Licence();
            LicenseValidationResult result = Validator().CheckLicense(licence);

            Assert.Equal(LicenseState.Valid, result.State);
            Assert.Empty(result.Issues);
            // LicensedTo joins the user's name, email and company with ';', without the field
            // keys.
            Assert.Equal("Ann;ann@example.com;Acme", result.License.LicensedTo);
            Assert.Equal("Pro", result.License.Product.LicenseName);
            Assert.Null(result.ExpirationDate);
            // As copied to the clipboard: wrapped in rows of '=', and with other line breaks.
            Assert.Equal(LicenseState.Valid, Validator().CheckLicense("==========\n" + licence.Replace("\r\n", "\n") + "\n==========").State);
        }

        [Fact]
        public void LicenceIsRefusedWhenItDoesNotMatch()
        {
            string licence = Licence("2.4");
            // Refused: a changed name that breaks the signature, a duplicated Serial field, a
            // corrupted code and unrelated text.
            string[] refused =
            {
                licence.Replace("Ann;", "Anne;"),
                licence.Replace("[Serial", "[Serial=x]\r\n[Serial"),
                licence.Replace("[LicenseCode=", "[LicenseCode=!"),
                "not a licence"
            };
            foreach (string text in refused)
                AssertInvalid(Validator().CheckLicense(text));
            AssertInvalid(Validator("OtherProduct").CheckLicense(licence));
            // With MaxVer 2.4, running 2.5 compared on two parts exceeds it, as does 3.0.
            AssertInvalid(Validator(version: "2.5").CheckLicense(licence));
            AssertInvalid(Validator(version: "3.0").CheckLicense(licence));
            // On one part only the majors are compared, 2 against 2, so 2.5 is accepted.
            Assert.Equal(LicenseState.Valid, Validator(version: "2.5", versionParts: 1).CheckLicense(licence).State);
        }

        private static void AssertInvalid(LicenseValidationResult result)
        {
            Assert.Equal(LicenseState.Invalid, result.State);
            // A refusal reports exactly one issue, Invalid, and no licence object.
            Assert.Equal(new[] { LicenseIssue.Invalid }, result.Issues.ToArray());
            Assert.Null(result.License);
        }

        [Fact]
        public void LicenceExpiresAfterItsLastDay()
        {
            // A licence stays valid through its ValidUntil day and reports that day as its expiry.
            LicenseValidationResult lastDay = Validator().CheckLicense(Licence(validUntil: DateTime.Today));
            Assert.Equal(LicenseState.Valid, lastDay.State);
            Assert.Equal(DateTime.Today, lastDay.ExpirationDate);

            LicenseValidationResult expired = Validator().CheckLicense(Licence(validUntil: DateTime.Today.AddDays(-1)));
            // From the next day it is Expired, still with its date.
            Assert.Equal(LicenseState.Expired, expired.State);
            Assert.Equal(DateTime.Today.AddDays(-1), expired.ExpirationDate);
        }

        [Fact]
        public void EmptyTextIsNoFile()
        {
            // Whitespace-only text counts as no file, not as a bad licence.
            LicenseValidationResult result = Validator().CheckLicense(" ");
            Assert.Equal(LicenseState.Invalid, result.State);
            Assert.Equal(new[] { LicenseIssue.NoFile }, result.Issues.ToArray());
        }

        [Fact]
        public void SavedLicenceIsCheckedFromTheRegistry()
        {
            Assert.Equal(LicenseState.NoLicenseFound, Validator().CheckLicense().State);
            string licence = Licence();
            // Saving goes to the registry under the identifier, so a new validator finds it and
            // returns the exact saved text.
            Validator().SaveLicense(licence);

            LicenseValidationResult result = Validator().CheckLicense();
            Assert.Equal(LicenseState.Valid, result.State);
            Assert.Equal(licence, result.RawLicenseData);
        }

        [Fact]
        public void TrialRunsOnceAndIsNeverExtended()
        {
            LicenseValidationResult started = Validator().ActivateTrial(7);
            Assert.Equal(LicenseState.Valid, started.State);
            // A running trial is Valid yet still reports NoFile, since no licence exists.
            Assert.Equal(new[] { LicenseIssue.NoFile }, started.Issues.ToArray());
            // The trial ends seven days from now in UTC, allowing for time spent in the call.
            Assert.InRange(started.ExpirationDate.Value, DateTime.UtcNow.AddDays(6.9), DateTime.UtcNow.AddDays(7));

            // A second activation, even for 30 days, returns the first trial's end, and
            // CheckLicense reports that same end.
            Assert.Equal(started.ExpirationDate, Validator().ActivateTrial(30).ExpirationDate);
            Assert.Equal(started.ExpirationDate, Validator().CheckLicense().ExpirationDate);
        }

        [Fact]
        public void EndedTrialIsNotRestarted()
        {
            // A trial of zero days ends at once.
            Validator().ActivateTrial(0);

            LicenseValidationResult result = Validator().ActivateTrial(7);
            Assert.Equal(LicenseState.Invalid, result.State);
            // Restarting it is refused with both NoFile and TrialExpired, in that order.
            Assert.Equal(new[] { LicenseIssue.NoFile, LicenseIssue.TrialExpired }, result.Issues.ToArray());
        }

        [Fact]
        public void IsEditionReadsTheLicenceName()
        {
            LicenseValidator validator = Validator();
            validator.CheckLicense(Licence());
            // IsEdition is true when the checked licence's name equals any of the given names.
            Assert.True(validator.IsEdition("Basic", "Pro"));
            Assert.False(validator.IsEdition("Basic"));

            // Changing the name breaks the signature, so after this failed check no edition
            // matches.
            validator.CheckLicense(Licence().Replace("Ann;", "Bob;"));
            Assert.False(validator.IsEdition("Pro"));

            Validator().SaveLicense(Licence());
            // A new validator reads the saved licence from the registry to answer.
            Assert.True(Validator().IsEdition("Pro"));
        }

        [Fact]
        public void GeneratorRefusesWithoutItsOwnLicence()
        {
            // The generator gets the private blob, ExportCspBlob(true), and the same secret.
            var holder = new ByteHolder(Key.ExportCspBlob(true), Secret, false);
            var product = LicensedProductInformation.Parse("TestProduct;Company=Pro;MaxVer=2.x");

            Assert.Throws<LicenseException>(() => LicenseGenerator.CreateLicense(null, holder, Secret, product, Guid.NewGuid()));
            // A licence signed with the test key does not count as the generator's own licence.
            Assert.Throws<LicenseException>(() => LicenseGenerator.CreateLicense(Licence(), holder, Secret, product, Guid.NewGuid()));
        }

        [Fact]
        public void ProgramMakesWeakKeysTooLongToFactor()
        {
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
            {
                // The blob from CreateKeyBlob must import as a key of at least 2048 bits.
                rsa.ImportCspBlob(KeyBlobs.CreateKeyBlob(false));
                Assert.True(rsa.KeySize >= 2048);
            }
        }
    }
}
