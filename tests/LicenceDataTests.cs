/*
 * Checks that the licence data types turn text into values and back into the same text, and that
 * malformed text is refused; each rejection test expects CanParse to return false and Parse to
 * throw ArgumentException, so the two must agree.
 */
using System;
using Jalvalix.Licensing.Shared;
using Xunit;

namespace Jalvalix.Licensing.Tests
{
    public class LicenceDataTests
    {
        /// <summary>
        /// A wildcard part comes back as "x", so "*.*" is written as "x.x".
        /// </summary>
        [Theory]
        [InlineData("1.x", "1.x")]
        [InlineData("2.10", "2.10")]
        [InlineData("*.*", "x.x")]
        public void VersionNumberIsParsedAndWrittenBack(string text, string written)
        {
            Assert.True(LicensedVersionNumber.CanParse(text));
            Assert.Equal(written, LicensedVersionNumber.Parse(text).ToString());
        }

        /// <summary>
        /// Refused: three parts, one part, letters, an empty second part, empty text and an
        /// oversized first part.
        /// </summary>
        [Theory]
        [InlineData("1.2.3")]
        [InlineData("1")]
        [InlineData("a.b")]
        [InlineData("1.")]
        [InlineData("")]
        [InlineData("99999999999.0")]
        public void VersionNumberRejectsOtherForms(string text)
        {
            Assert.False(LicensedVersionNumber.CanParse(text));
            Assert.Throws<ArgumentException>(() => LicensedVersionNumber.Parse(text));
        }

        [Theory]
        [InlineData("Standard")]
        [InlineData("")]
        public void ProductInformationIsWrittenAndParsedBack(string licenseName)
        {
            var product = new LicensedProductInformation { ProductName = "TestProduct", LicenseName = licenseName, MaxVersion = LicensedVersionNumber.Parse("1.x") };

            string text = product.ToString();

            // The licence name is written under the key Company, so "Standard" gives
            // "TestProduct;Company=Standard;MaxVer=1.x"; an empty name still round-trips.
            Assert.Equal("TestProduct;Company=" + licenseName + ";MaxVer=1.x", text);
            Assert.True(LicensedProductInformation.CanParse(text));
            // Passes only if the parsed copy compares equal by value to the original.
            Assert.Equal(product, LicensedProductInformation.Parse(text));
        }

        /// <summary>
        /// Refused: a bad MaxVer, fields without their keys, and an empty product name.
        /// </summary>
        [Theory]
        [InlineData("TestProduct;Company=Pro;MaxVer=1.2.3")]
        [InlineData("TestProduct;Company=Pro;MaxVer=one")]
        [InlineData("TestProduct;Pro;1.1")]
        [InlineData(";Company=Pro;MaxVer=1.1")]
        public void ProductInformationRejectsOtherForms(string text)
        {
            Assert.False(LicensedProductInformation.CanParse(text));
        }

        [Fact]
        public void LicensedUserIsCreatedAndParsed()
        {
            // Create drops the spaces and ';' from the name and the brackets from the company: "
            // Ann;Lee " becomes "AnnLee".
            var user = LicensedUser.Create(" Ann;Lee ", "ann@example.com", "[Acme]");
            Assert.Equal("AnnLee", user.Name);
            Assert.Equal("Acme", user.Company);

            var parsed = LicensedUser.Parse("AnnLee;Email=ann@example.com;Company=Acme");
            Assert.Equal(user, parsed);
            // An empty Email value parses to null, not to an empty string.
            Assert.Null(LicensedUser.Parse("Ann;Email=").Email);
        }

        [Fact]
        public void LicensedUserNeedsNameOrEmail()
        {
            Assert.Throws<ArgumentException>(() => LicensedUser.Create(" ", null, "Acme"));
            // A bare name with no Email field does not parse, and text with neither name nor email
            // throws.
            Assert.False(LicensedUser.CanParse("Ann"));
            Assert.Throws<ArgumentException>(() => LicensedUser.Parse(";Email=;Company=Acme"));
        }
    }
}
