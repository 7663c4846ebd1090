using System.Text.RegularExpressions;
using Jalvalix.Licensing.Util;
using System;

namespace Jalvalix.Licensing.Shared
{
	/// <summary>
	/// Represents a licensed user.
	/// </summary>
    public sealed class LicensedUser
	{
         /// <summary>
         /// This pattern is used only to check e-mail values in setEmail.
         /// </summary>
         private Regex emailExpression = new Regex(@"^([^;]+(;Email=)([^;]+(;Company=)([^;]+))|([^;]+)|([^;]+))$");

        /// <summary>
        /// Each field may be empty ([^;]*) but may not contain ";". A match needs all three
        /// labelled fields.
        /// </summary>
        private static Regex nameEmailCompanyExpression = new Regex(@"^(?<Name>[^;]*);Email=(?<Email>[^;]*);Company=(?<Company>[^;]*)$");
        /// <summary>
        /// This pattern matches only when there are exactly two fields. Because no field may
        /// contain ";", it and the three-field pattern can never both match the same string.
        /// </summary>
        private static Regex nameEmailExpression = new Regex(@"^(?<Name>[^;]*);Email=(?<Email>[^;]*)$");

		private string mName;
		private string mEmail;
    private string mCompany;

        /// <summary>
        /// Constructs an empty Licensed User object.
        /// </summary>
        public LicensedUser()
        {
        }

        /// <summary>
        /// Constructs a Licensed User object with the specified name and no email.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static LicensedUser CreateForName(string name)
        {
            return LicensedUser.Create(name, null, null);
        }

        /// <summary>
        /// Constructs a Licensed User object with the specified name and no email.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static LicensedUser CreateForName(string name, string company)
        {
            return LicensedUser.Create(name, null, company);
        }

        /// <summary>
        /// Constructs a Licensed User object with the specified email and no name.
        /// </summary>
        /// <param name="email"></param>
        /// <returns></returns>
        public static LicensedUser CreateForEmail(string email)
        {
            return LicensedUser.Create(null, email, null);
        }

        /// <summary>
        /// Constructs a Licensed User object with the specified email and no name.
        /// </summary>
        /// <param name="email"></param>
        /// <returns></returns>
        public static LicensedUser CreateForEmail(string email, string company)
        {
            return LicensedUser.Create(null, email, company);
        }

		/// <summary>
        /// Constructs a Licensed User object with the specified name and email address
		/// </summary>
        public static LicensedUser Create(string name, string email, string company)
		{
            // A company alone is not enough; either a name or an e-mail must contain something
            // other than whitespace.
            if (StringHelper.IsNullOrWhiteSpace(name) && StringHelper.IsNullOrWhiteSpace(email))
            {
                throw new ArgumentException("You need to provide either a name or an email address for the Licensed User.");
            }

            if (name != null)
            {
                // "[", "]" and ";" are stripped from names because they act as delimiters in the
                // stored text. For example, " A;B] " becomes "AB".
                name = name.Replace("[", string.Empty).Replace("]", string.Empty).Replace(";", string.Empty).Trim();
            }

            if (company != null)
            {
                company = company.Replace("[", string.Empty).Replace("]", string.Empty).Replace(";", string.Empty).Trim();
            }

            if (email != null)
            {
                // E-mail addresses are only trimmed. Any characters they contain are then checked
                // by setEmail.
                email = email.Trim();
            }

            LicensedUser user = new LicensedUser();

            // Values that are whitespace-only after cleaning are never stored, so the matching
            // property stays null.
            if (!StringHelper.IsNullOrWhiteSpace(email)) user.setEmail(email);
            if (!StringHelper.IsNullOrWhiteSpace(name)) user.setName(name);
            if (!StringHelper.IsNullOrWhiteSpace(company)) user.setCompany(company);

            return user;
		}

	    /// <summary>
		/// The name of the user, or null if there is no name specified
		/// </summary>
		public string Name
		{
			get { return mName; }
		}

		private void setName(string value)
		{
			if (!StringHelper.IsNullOrWhiteSpace(mName) && mName.Contains(";")) 
			{
				throw new System.ArgumentException("The Name cannot contain a ;");
			}
			mName = value;
		}

		/// <summary>
		/// The email address of the user, or null if there is no email address specified
		/// </summary>
		public string Email
		{
			get { return mEmail; }
		}

		private void setEmail(string value) 
		{
            if (value == null)
            {
                throw new System.ArgumentException("You must specify an email address.");
            }
            if (!emailExpression.IsMatch(value))
            { 
                throw new System.ArgumentException("The email address " + value + " is not a valid email address.");
            }
			mEmail = value;
		}

        /// <summary>
        /// Gets the company
        /// </summary>
        public string Company
        {
            get { return mCompany; }
        }

        private void setCompany(string value)
        {
            mCompany = value;
        }

        /// <summary>
        /// Overrides the ToString() method
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return Name + ((!StringHelper.IsNullOrWhiteSpace(Name) && !StringHelper.IsNullOrWhiteSpace(Email)) ? ";" : string.Empty) + Email + ((Company == null) ? null : ";" + Company);
        }

        /// <summary>
        /// Indicates whether the string is able to be parsed into the appropriate object type.
        /// If this returns true, then the Parse method called on this string will succeed.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool CanParse(string value)
        {
            // Null returns false so that the regex calls below never see a null string.
            if (value == null) return false;
            if (nameEmailCompanyExpression.IsMatch(value)) return true;
            if (nameEmailExpression.IsMatch(value)) return true;
            return false;
        }

        /// <summary>
        /// Parses a string into the designated object type.
        /// Throws an exception if the item cannot be parsed.
        /// Use CanParse to find out before calling this method.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static LicensedUser Parse(string value)
        {
            if (!CanParse(value)) throw new ArgumentException("The item was in an invalid format");
            
            string email = null;
            string name =  null;
            string company = null;

            Match matches = null;
            // At most one of the two patterns matches, so the order of these two checks does not
            // change the result.
            if (nameEmailExpression.IsMatch(value)) matches = nameEmailExpression.Match(value);
            if (nameEmailCompanyExpression.IsMatch(value)) matches = nameEmailCompanyExpression.Match(value);

            if (matches == null) throw new ArgumentException("The format is incorrect");
            
            name = matches.Groups["Name"].Value;
            email = matches.Groups["Email"].Value;
            // When the two-field pattern matched, the Company group is unmatched and its Value is
            // an empty string. Create treats that empty string as no company.
            company = matches.Groups["Company"].Value;
            
            // Create cleans the values again and throws when both name and e-mail are blank. For
            // example, ";Email=" passes CanParse but throws here.
            return LicensedUser.Create(name, email, company);
        }

        /// <summary>
        /// Overrides the Equals() method
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            if (obj is LicensedUser)
            {
                LicensedUser user = (LicensedUser)obj;
                // The strings are compared exactly, so case and inner spacing matter.
                return (user.Email == Email && user.Name == Name && user.Company == Company);
            }
            return false;
        }

        /// <summary>
        /// Overrides the GetHashCode() method
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // The hash is taken from the ToString text, which is built from all three fields.
            return this.ToString().GetHashCode();
        }

        /// <summary>
        /// Overloads the == operator
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static bool operator ==(LicensedUser a, LicensedUser b)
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

            return (a.Name == b.Name && a.Email == b.Email && a.Company == b.Company);
        }

        /// <summary>
        /// Overloads the != operator
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static bool operator !=(LicensedUser a, LicensedUser b)
        {
            return !(a == b);
        }
    }
}
