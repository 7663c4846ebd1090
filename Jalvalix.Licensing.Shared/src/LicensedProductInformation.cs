using System.Globalization;
using System.Text.RegularExpressions;
using Jalvalix.Licensing.Util;

namespace Jalvalix.Licensing.Shared
{
    /// <summary>
    /// Represents the licensed product and license name combination.
    /// </summary>
    public sealed class LicensedProductInformation
    {
        // An example product info: [Product=TestProduct;Company=ExampleCompany;MaxVer=1.1]
        // It does not include the initial [Product=
        private static Regex regularExpression =
           new Regex(@"^(?<Product>[^;]+);Company=(?<Company>[^;]*);MaxVer=(?<MaxVer>(\d+\.\d+)|(.+))$");

        /// <summary>
        /// Fields are stored with ";" removed because ToString joins them with ";" and the Parse
        /// pattern splits on it.
        /// </summary>
        private static string[] suffixes = { "[L]" };

        private string m_ProductName;
        private string m_LicenseName;
        private LicensedVersionNumber m_MaxVersion;
        private bool m_UseStrongAlgorithm = false;

        /// <summary>
        /// The License Name
        /// </summary>
        public string LicenseName
        {
            get { return m_LicenseName; }
            set
            {
                // Null or whitespace-only names are kept exactly as given. Any other name has
                // every ";" removed, so "A;B" is stored as "AB".
                if (StringHelper.IsNullOrWhiteSpace(value)) m_LicenseName = value;
                else m_LicenseName = value.Replace(";", string.Empty);
            }
        }

        /// <summary>
        /// The Product Name
        /// </summary>
        public string ProductName
        {
            get { return m_ProductName; }
            set
            {
                if (StringHelper.IsNullOrWhiteSpace(value)) m_ProductName = value;
                else m_ProductName = value.Replace(";", string.Empty);
            }
        }

        /// <summary>
        /// The Maximum Permitted Version of the product
        /// </summary>
        public LicensedVersionNumber MaxVersion
        {
            get { return m_MaxVersion; }
            set { m_MaxVersion = value; }
        }

        /// <summary>
        /// Indicates whether the strong algorithm is used
        /// </summary>
        public bool UseStrongAlgorithm
        {
            get { return m_UseStrongAlgorithm; }
            set { m_UseStrongAlgorithm = value; }
        }

        /// <summary>
        /// Overrides the ToString() method
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Output looks like "TestProduct;Company=ExampleCompany;MaxVer=1.1", the form Parse
            // reads. A null LicenseName leaves the Company field empty. When ProductName is set,
            // MaxVersion must be non-null, or the MaxVersion.ToString call throws.
            if (ProductName != null)
                return ProductName + ";Company=" + LicenseName + ";MaxVer=" + MaxVersion.ToString();
            else return string.Empty;
        }

        /// <summary>
        /// Parses a string into a LicensedProductInformation object.
        /// Throws an exception if the string is unable to be parsed properly.
        /// Use CanParse first.
        /// </summary>
        /// <param name="s">The string to parse</param>
        /// <returns></returns>
        public static LicensedProductInformation Parse(string s)
        {
            // CanParse has already checked both the pattern and the version text, so the steps
            // below can read the groups without further checks.
            if (!CanParse(s))
            {
                throw new System.ArgumentException("The string was in an invalid format");
            }
            LicensedProductInformation information = new LicensedProductInformation();
            // The pattern is anchored with ^ and $, so a string that passes CanParse yields a
            // single match.
            MatchCollection matches = regularExpression.Matches(s);
            if (matches.Count == 1)
            {
                if (matches[0].Groups.Count == 6)
                {
                    information.ProductName = matches[0].Groups["Product"].Value;
                    // The Company group of the parsed text is what gets stored as LicenseName.
                    information.LicenseName = matches[0].Groups["Company"].Value;
                    // The version text goes through LicensedVersionNumber.Parse, which throws on
                    // anything its own CanParse rejects.
                    information.MaxVersion = LicensedVersionNumber.Parse(matches[0].Groups["MaxVer"].Value);
                }
            }
            return information;
        }

        /// <summary>
        /// Indicates whether the string provided is capable of being parsed into a
        /// license product information record.
        /// If this returns true, a call to Parse will succeed.
        /// </summary>
        /// <param name="product"></param>
        /// <returns></returns>
        public static bool CanParse(string product)
        {
            // Regex.IsMatch throws ArgumentNullException for a null string, so null input throws
            // here rather than returning false.
            if (regularExpression.IsMatch(product))
            {
                MatchCollection matches = regularExpression.Matches(product);
                if (matches.Count == 1)
                {
                    if (matches[0].Groups.Count == 6)
                    {
                        // The MaxVer group also accepts any text through its (.+) branch. Whether
                        // the text is really a version is therefore decided only by
                        // LicensedVersionNumber.CanParse.
                        string maxver = matches[0].Groups["MaxVer"].Value;
                        return LicensedVersionNumber.CanParse(maxver);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Overrides the Equals() method
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            if (obj is LicensedProductInformation)
            {
                LicensedProductInformation info = (LicensedProductInformation)obj;
                // Equality ignores UseStrongAlgorithm. MaxVersion is compared through its
                // overloaded ==, so two separately parsed versions with the same parts count as
                // equal.
                return (info.LicenseName == LicenseName && info.ProductName == ProductName && info.MaxVersion == MaxVersion);
            }
            return false;
        }

        /// <summary>
        /// Overrides the GetHashCode() method
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // The hash is built from the ToString text, so it depends on ProductName, LicenseName
            // and MaxVersion, and, like Equals, not on UseStrongAlgorithm.
            return ToString().GetHashCode();
        }

        /// <summary>
        /// Overloads the == operator
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static bool operator ==(LicensedProductInformation a, LicensedProductInformation b)
        {
            // If both are null, or both are same instance, return true.
            if (System.Object.ReferenceEquals(a, b))
            {
                return true;
            }

            // If one is null, but not both, return false.
            if (((object)a == null) || ((object)b == null))
            {
                return false;
            }

            // This must stay in step with Equals so that == and Equals agree.
            return (a.LicenseName == b.LicenseName && a.ProductName == b.ProductName && a.MaxVersion == b.MaxVersion);
        }

        /// <summary>
        /// Overloads the != operator
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static bool operator !=(LicensedProductInformation a, LicensedProductInformation b)
        {
            return !(a == b);
        }
    }
}
