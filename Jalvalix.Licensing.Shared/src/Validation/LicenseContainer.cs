using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Jalvalix.Licensing.Shared;

namespace Jalvalix.Licensing.Validation
{
    /// <summary>
    /// A signed licence. ToString gives the licence text: one bracketed field a line, ending with
    /// the LicenseCode, the signature over the lines before it and the application secret.
    /// </summary>
    public sealed class LicenseContainer
    {
        private static readonly Regex fieldExpression = new Regex(@"^\[(?<Name>[A-Za-z]+)=(?<Value>.*)\]$");

        public LicensedProductInformation Product { get; internal set; }
        public Guid Serial { get; internal set; }
        /// <summary>
        /// The licensed user, or null when the licence names none.
        /// </summary>
        public LicensedUser LicensedTo { get; internal set; }
        /// <summary>
        /// Null for a perpetual licence.
        /// </summary>
        public DateTime? ValidUntil { get; internal set; }
        public string LicenseCode { get; internal set; }

        public override string ToString()
        {
            return GetSignedText() + "[LicenseCode=" + LicenseCode + "]";
        }

        /// <summary>
        /// The field lines that the licence code signs.
        /// </summary>
        internal string GetSignedText()
        {
            StringBuilder text = new StringBuilder();
            text.Append("[Product=").Append(Product).Append("]\r\n");
            text.Append("[Serial=").Append(Serial).Append("]\r\n");
            if (LicensedTo != null)
            {
                text.Append("[LicensedTo=").Append(LicensedTo.Name).Append(";Email=").Append(LicensedTo.Email)
                    .Append(";Company=").Append(LicensedTo.Company).Append("]\r\n");
            }
            if (ValidUntil != null)
            {
                text.Append("[ValidUntil=").Append(ValidUntil.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)).Append("]\r\n");
            }
            return text.ToString();
        }

        /// <summary>
        /// The bytes a signature covers: the signed text in UTF-8, then the application secret.
        /// </summary>
        internal static byte[] GetSignedData(string signedText, byte[] applicationSecret)
        {
            byte[] text = Encoding.UTF8.GetBytes(signedText);
            byte[] data = new byte[text.Length + applicationSecret.Length];
            text.CopyTo(data, 0);
            applicationSecret.CopyTo(data, text.Length);
            return data;
        }

        /// <summary>
        /// Reads a licence text back. Blank lines and lines that are not fields (such as the rows
        /// of '=' that a copied licence is wrapped in) are passed over; signedText gets the field
        /// lines before the LicenseCode, as GetSignedText wrote them.
        /// </summary>
        /// <exception cref="FormatException">A field is missing or cannot be read.</exception>
        internal static LicenseContainer Parse(string text, out string signedText)
        {
            LicenseContainer license = new LicenseContainer();
            StringBuilder signed = new StringBuilder();
            foreach (string line in text.Split('\n'))
            {
                Match field = fieldExpression.Match(line.Trim());
                if (!field.Success) continue;
                string value = field.Groups["Value"].Value;
                switch (field.Groups["Name"].Value)
                {
                    case "Product":
                        if (!LicensedProductInformation.CanParse(value)) throw new FormatException("The product field cannot be read.");
                        license.Product = LicensedProductInformation.Parse(value);
                        break;
                    case "Serial":
                        license.Serial = new Guid(value);
                        break;
                    case "LicensedTo":
                        if (!LicensedUser.CanParse(value)) throw new FormatException("The licensed user cannot be read.");
                        license.LicensedTo = LicensedUser.Parse(value);
                        break;
                    case "ValidUntil":
                        license.ValidUntil = DateTime.ParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                        break;
                    case "LicenseCode":
                        license.LicenseCode = value;
                        break;
                }
                if (license.LicenseCode != null) break;
                signed.Append(line.Trim()).Append("\r\n");
            }
            if (license.Product == null || license.LicenseCode == null) throw new FormatException("The licence has no product or no licence code.");
            signedText = signed.ToString();
            return license;
        }
    }
}
