using torneTec.MSI;
using Xunit;

namespace torneTec.MSI.Tests
{
    /// <summary>
    /// Tests of <see cref="ModuleVersion"/> and <see cref="MSIException"/>, which need no installer.
    /// </summary>
    public class VersionTests
    {
        #region ModuleVersion

        /// <summary>
        /// A version string with a qualifier is parsed into its four parts and the qualifier.
        /// </summary>
        [Fact]
        public void ParsesPartsAndQualifier()
        {
            // The qualifier follows the fourth part directly, with no separator.
            ModuleVersion v = new ModuleVersion("1.2.3.4b1");

            Assert.True(v.IsValid);
            Assert.Equal(new[] { 1, 2, 3, 4 }, new[] { v.Major, v.Minor, v.Maintenance, v.Build });
            Assert.Equal("b1", v.Qualifier);
            Assert.False(new ModuleVersion(string.Empty).IsValid);
        }

        /// <summary>
        /// The first differing part decides the comparison.
        /// </summary>
        [Fact]
        public void ComparesByFirstDifferingPart()
        {
            // The third part decides, 3 < 4, even though the build 9 is greater than 0.
            ModuleVersion low = new ModuleVersion("1.2.3.9");
            ModuleVersion high = new ModuleVersion("1.2.4.0");

            Assert.True(low < high);
            Assert.True(high > low);
            // Each operator is its own overload, so all six are checked.
            Assert.True(low <= high && high >= low && low != high);
            Assert.False(low > high || high < low || low == high);
            Assert.True(low == new ModuleVersion("1.2.3.9"));
            // Equals has to agree with ==.
            Assert.True(low.Equals(new ModuleVersion("1.2.3.9")));
        }

        /// <summary>
        /// Equal parts leave the decision to the qualifier: none ranks above one, and case is ignored.
        /// </summary>
        [Fact]
        public void ComparesByQualifierWhenPartsAreEqual()
        {
            ModuleVersion release = new ModuleVersion("2.0.0.0");
            ModuleVersion beta = new ModuleVersion("2.0.0.0b1");

            // With equal parts, no qualifier ranks above b1.
            Assert.True(release > beta);
            Assert.True(beta < release);
            Assert.False(release == beta);
            // b1 and B1 compare equal.
            Assert.True(beta == new ModuleVersion("2.0.0.0B1"));
        }

        /// <summary>
        /// A null side is less than any version and equal only to another null.
        /// </summary>
        [Fact]
        public void ComparesWithNull()
        {
            ModuleVersion v = new ModuleVersion("1.0.0.0");
            ModuleVersion none = null;

            // Null is accepted on either side without throwing.
            Assert.True(none < v);
            Assert.True(v > none);
            Assert.False(v < none || none > v);
            Assert.False(v == none);
            Assert.True(none == null);
            Assert.False(v.Equals(null));
        }

        #endregion

        #region MSIException

        /// <summary>
        /// Known codes, success and unknown codes have their own text.
        /// </summary>
        [Fact]
        public void TranslatesCodes()
        {
            Assert.Equal("This action is only valid for products that are currently installed.", MSIException.TranslateCode(MSIException.ErrorUnknownProduct));
            // Success has its own text rather than the unknown-code text.
            Assert.Equal("Success running installer", MSIException.TranslateCode(0));
            // A code with no entry of its own gets the generic text.
            Assert.Equal("Unknown error code", MSIException.TranslateCode(42));
        }

        #endregion
    }
}
