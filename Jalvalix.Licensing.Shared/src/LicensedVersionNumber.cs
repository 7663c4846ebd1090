using System.Globalization;
using System.Text.RegularExpressions;
using Jalvalix.Licensing.Util;

namespace Jalvalix.Licensing.Shared
{
    /// <summary>
    /// A version number that can contain wildcard values similarly to
    /// IP address blocks and Regular Express matching characters.
    /// (i.e. 1.x) or (1.0)
    /// </summary>
    public sealed class LicensedVersionNumber
    {
        /// <summary>
        /// A version has exactly two parts, each either "x", "*" or a run of digits. "1.x" and
        /// "2.10" match, while "1", "1.2.3" and "-1.0" do not.
        /// </summary>
        private static Regex regex = new Regex(@"^(?<MajorVersion>x|\*|([0-9]+))\.(?<MinorVersion>x|\*|([0-9]+))$");

        private int? m_MajorVersion;
        /// <summary>
        /// The Major Version
        /// </summary>
        public int? MajorVersion
        {
            get { return m_MajorVersion; }
            protected set { m_MajorVersion = value; }
        }

        private int? m_MinorVersion;
        /// <summary>
        /// The Minor Version
        /// </summary>
        public int? MinorVersion
        {
            get { return m_MinorVersion; }
            protected set { m_MinorVersion = value; }
        }

        /// <summary>
        /// Overrides the ToString() method
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // A part without a value is written as "x". For example, major 2 with no minor gives
            // "2.x".
            return ((MajorVersion.HasValue) ? MajorVersion.Value.ToString(CultureInfo.InvariantCulture) : "x") + "." + (MinorVersion.HasValue ? MinorVersion.Value.ToString(CultureInfo.InvariantCulture) : "x");
        }

        /// <summary>
        /// Parses a string into the designated object type.
        /// Throws an exception if the item cannot be parsed.
        /// Use CanParse to find out before calling this method.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static LicensedVersionNumber Parse(string value)
        {
            if (!CanParse(value)) throw new System.ArgumentException("The format was incorrect");

            LicensedVersionNumber version = new LicensedVersionNumber();
            MatchCollection matches = regex.Matches(value);
            string sMajor = matches[0].Groups["MajorVersion"].Value;
            string sMinor = matches[0].Groups["MinorVersion"].Value;
            // "x" or "*" becomes null, meaning any value for that part. Digit text is read as an
            // unsigned number and then stored as int.
            version.MajorVersion = (sMajor != "x" && sMajor != "*") ? (int)uint.Parse(sMajor) : (int?)null;
            version.MinorVersion = (sMinor != "x" && sMinor != "*") ? (int)uint.Parse(sMinor) : (int?)null;
            return version;
        }

        /// <summary>
        /// Indicates whether the string is able to be parsed into the appropriate object type.
        /// If this returns true, then the Parse method called on this string will succeed.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool CanParse(string value)
        {
            if (!regex.IsMatch(value))
            {
                return false;
            }
            MatchCollection matches = regex.Matches(value);
            // If the value is *
            if (string.IsNullOrEmpty(matches[0].Groups["MinorVersion"].Value))
            {
                return true;
            }
            else
            {
                // Besides the pattern, each number must fit an int: VersionNumber.CanParse checks
                // that on three parts, with any "x" or "*" part read as 0.
                return VersionNumber.CanParse(Regex.Replace(value, @"x|\*", "0") + ".0");
            }
        }

        /// <summary>
        /// Overrides the Equals() method
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            if (obj is LicensedVersionNumber)
            {
                LicensedVersionNumber v = (LicensedVersionNumber)obj;
                // Two null parts compare as equal, so "1.x" equals "1.x". A null part never equals
                // a number.
                return (v.MajorVersion == MajorVersion && v.MinorVersion == MinorVersion);
            }
            return false;
        }

        /// <summary>
        /// Overrides the GetHashCode() method
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Equal versions give the same ToString text and therefore the same hash. For example,
            // "1.x" hashes from the string "1.x".
            return this.ToString().GetHashCode();
        }

        /// <summary>
        /// Overloads the == operator
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static bool operator ==(LicensedVersionNumber a, LicensedVersionNumber b)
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
            return (a.MajorVersion == b.MajorVersion && a.MinorVersion == b.MinorVersion);
        }

        /// <summary>
        /// Overloads the != operator
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static bool operator !=(LicensedVersionNumber a, LicensedVersionNumber b)
        {
            return !(a == b);
        }
    }
}
