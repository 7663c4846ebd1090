using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using Jalvalix.Licensing.Shared;
using Microsoft.Win32;

namespace Jalvalix.Licensing.Validation
{
    /// <summary>
    /// Checks licences for one product against its public key and application secret, and keeps
    /// the product's licence and trial at a <see cref="LicenseLocation"/>.
    /// </summary>
    public sealed class LicenseValidator
    {
        private const string LicenseValueName = "License";
        private const string TrialValueName = "TrialEnd";

        private readonly LicenseLocation _location;
        private readonly string _identifier;
        private readonly string _productName;
        private readonly byte[] _applicationSecret;
        private readonly byte[] _publicKey;
        private readonly Version _version;
        private readonly int _versionParts;
        private readonly bool _useStrongCheck;
        private LicenseValidationResult _lastResult;

        /// <summary>
        /// Compares the first two parts of <paramref name="version"/> with a licence's MaxVersion.
        /// </summary>
        public LicenseValidator(LicenseLocation location, string identifier, string productName, byte[] applicationSecret, byte[] publicKey, Version version)
            : this(location, identifier, productName, applicationSecret, publicKey, version, 2)
        {
        }

        /// <param name="versionParts">How many leading parts of <paramref name="version"/> are compared with a licence's MaxVersion.</param>
        public LicenseValidator(LicenseLocation location, string identifier, string productName, byte[] applicationSecret, byte[] publicKey, Version version, int versionParts)
        {
            _location = location;
            _identifier = identifier;
            _productName = productName;
            _applicationSecret = applicationSecret;
            _publicKey = publicKey;
            _version = version;
            _versionParts = versionParts;
        }

        /// <summary>
        /// The validator a product's code sample shows: the public key as the Base64 text the
        /// product window stores, and the entry assembly's version.
        /// </summary>
        public LicenseValidator(string productName, string publicKey, byte[] applicationSecret, bool useStrongCheck)
            : this(LicenseLocation.EmbeddedInAssembly, productName, productName, applicationSecret, Convert.FromBase64String(publicKey), GetEntryAssemblyVersion())
        {
            _useStrongCheck = useStrongCheck;
        }

        private string RegistryKeyPath
        {
            get { return @"Software\" + _identifier; }
        }

        /// <summary>
        /// Checks a licence text: Valid when it is signed for this product with the public key and
        /// the secret and covers this version, Expired when its ValidUntil has passed.
        /// </summary>
        public LicenseValidationResult CheckLicense(string text)
        {
            LicenseValidationResult result = new LicenseValidationResult { RawLicenseData = text, State = LicenseState.Invalid };
            _lastResult = result;
            if (string.IsNullOrWhiteSpace(text))
            {
                result.Issues.Add(LicenseIssue.NoFile);
                return result;
            }

            LicenseContainer license;
            string signedText;
            byte[] signature;
            try
            {
                license = LicenseContainer.Parse(text, out signedText);
                signature = Convert.FromBase64String(license.LicenseCode);
            }
            catch (Exception ex) when (ex is FormatException || ex is ArgumentException)
            {
                result.Issues.Add(LicenseIssue.Invalid);
                return result;
            }

            if (!VerifySignature(LicenseContainer.GetSignedData(signedText, _applicationSecret), signature)
                || license.Product.ProductName != _productName || !IsVersionLicensed(license.Product.MaxVersion))
            {
                result.Issues.Add(LicenseIssue.Invalid);
                return result;
            }

            result.License = new LicenseInformation
            {
                Product = license.Product,
                LicensedTo = license.LicensedTo == null ? null : license.LicensedTo.ToString(),
                ValidUntil = license.ValidUntil,
                Serial = license.Serial,
                LicenseKey = license.LicenseCode
            };
            result.ExpirationDate = license.ValidUntil;
            // A licence is good through the whole of its ValidUntil day.
            result.State = license.ValidUntil != null && license.ValidUntil.Value.Date < DateTime.Today ? LicenseState.Expired : LicenseState.Valid;
            return result;
        }

        /// <summary>
        /// Checks the licence stored at the location; with none stored, the trial, if one was
        /// started.
        /// </summary>
        public LicenseValidationResult CheckLicense()
        {
            string stored = ReadStoredLicense();
            if (!string.IsNullOrWhiteSpace(stored)) return CheckLicense(stored);

            LicenseValidationResult result = new LicenseValidationResult { State = LicenseState.NoLicenseFound };
            result.Issues.Add(LicenseIssue.NoFile);
            DateTime? trialEnd = ReadTrialEnd();
            if (trialEnd != null && DateTime.UtcNow < trialEnd.Value)
            {
                result.State = LicenseState.Valid;
                result.ExpirationDate = trialEnd;
            }
            else if (trialEnd != null)
            {
                result.State = LicenseState.Invalid;
                result.Issues.Add(LicenseIssue.TrialExpired);
            }
            _lastResult = result;
            return result;
        }

        /// <summary>
        /// Stores the licence text at the location. A licence embedded in an assembly is fixed
        /// when the assembly is built.
        /// </summary>
        public void SaveLicense(string text)
        {
            if (_location != LicenseLocation.Registry)
                throw new NotSupportedException("A licence embedded in an assembly cannot be replaced.");
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RegistryKeyPath))
            {
                key.SetValue(LicenseValueName, text);
            }
        }

        /// <summary>
        /// Starts a trial of that many days, unless one was ever started for this identifier: a
        /// trial is never restarted or extended. Returns the check that follows.
        /// </summary>
        public LicenseValidationResult ActivateTrial(int days)
        {
            if (ReadTrialEnd() == null)
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RegistryKeyPath))
                {
                    key.SetValue(TrialValueName, DateTime.UtcNow.AddDays(days).ToString("o", CultureInfo.InvariantCulture));
                }
            }
            return CheckLicense();
        }

        /// <summary>
        /// True when the licence last checked by this validator (the stored one, if none was
        /// checked yet) is valid and its licence name is one of the editions.
        /// </summary>
        public bool IsEdition(params string[] editions)
        {
            LicenseValidationResult result = _lastResult ?? CheckLicense();
            return result.State == LicenseState.Valid && result.License != null
                && Array.IndexOf(editions, result.License.Product.LicenseName) >= 0;
        }

        private bool IsVersionLicensed(LicensedVersionNumber maxVersion)
        {
            if (_version == null) return true;
            int?[] licensed = { maxVersion.MajorVersion, maxVersion.MinorVersion };
            int[] actual = { _version.Major, _version.Minor };
            for (int i = 0; i < Math.Min(_versionParts, licensed.Length); i++)
            {
                // "x" (null) allows any value from this part on.
                if (licensed[i] == null || actual[i] < licensed[i].Value) return true;
                if (actual[i] > licensed[i].Value) return false;
            }
            return true;
        }

        private bool VerifySignature(byte[] data, byte[] signature)
        {
            if (_publicKey == null || _publicKey.Length == 0) return false;
            try
            {
                if (_useStrongCheck)
                {
                    using (CngKey key = CngKey.Import(_publicKey, CngKeyBlobFormat.EccPublicBlob))
                    using (ECDsaCng ecdsa = new ECDsaCng(key))
                    {
                        return ecdsa.VerifyData(data, signature);
                    }
                }
                using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
                {
                    rsa.ImportCspBlob(_publicKey);
                    return rsa.VerifyData(data, new SHA1CryptoServiceProvider(), signature);
                }
            }
            catch (Exception)
            {
                // An unreadable key, or an algorithm this platform lacks, verifies nothing.
                return false;
            }
        }

        private string ReadStoredLicense()
        {
            if (_location == LicenseLocation.Registry)
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryKeyPath))
                {
                    return key == null ? null : key.GetValue(LicenseValueName) as string;
                }
            }
            Assembly entryAssembly = Assembly.GetEntryAssembly();
            Stream stream = entryAssembly == null ? null : entryAssembly.GetManifestResourceStream(_identifier);
            if (stream == null) return null;
            using (StreamReader reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        private DateTime? ReadTrialEnd()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryKeyPath))
            {
                string value = key == null ? null : key.GetValue(TrialValueName) as string;
                if (value == null) return null;
                return DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            }
        }

        private static Version GetEntryAssemblyVersion()
        {
            Assembly entryAssembly = Assembly.GetEntryAssembly();
            return entryAssembly == null ? null : entryAssembly.GetName().Version;
        }
    }
}
