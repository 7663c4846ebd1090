using System;
using System.IO;
using Jalvalix.Licensing.Validation;

namespace CheckLicense
{
    /// <summary>
    /// Checks a licence text file for a product with the validator that the License Manager's
    /// Code Sample window shows, and prints what it found.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 4)
            {
                Console.Error.WriteLine("usage: CheckLicense.exe <licence file> <product name> <Base64 public key> <Base64 application secret> [strong: true|false]");
                return 2;
            }
            bool useStrongCheck = args.Length > 4 && bool.Parse(args[4]);
            LicenseValidator validator = new LicenseValidator(args[1], args[2], Convert.FromBase64String(args[3]), useStrongCheck);
            LicenseValidationResult result = validator.CheckLicense(File.ReadAllText(args[0]));

            Console.WriteLine("State: " + result.State);
            Console.WriteLine("Issues: " + string.Join(", ", result.Issues));
            Console.WriteLine("Licensed to: " + (result.License == null ? string.Empty : result.License.LicensedTo));
            Console.WriteLine("Valid until: " + (result.ExpirationDate == null ? "no expiry" : result.ExpirationDate.Value.ToString("yyyy-MM-dd")));
            return result.State == LicenseState.Valid ? 0 : 1;
        }
    }
}
