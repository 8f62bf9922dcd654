/*
 * Checks that a NumberWizard for country 31 and area 020 brings local, area-coded and 00-prefixed
 * numbers to +31 form and keeps other country codes. Text without digits and empty input both give
 * an empty string.
 */
using BravaLor.GeneralLib;
using Xunit;

namespace BELMEVIO.Tests
{
    public class NumberWizardTests
    {
        [Theory]
        [InlineData("+31 (0)20-123 4567", "+31201234567")]
        [InlineData("0031 20 1234567", "+31201234567")]
        [InlineData("020 1234567", "+31201234567")]
        [InlineData("1234567", "+31201234567")]
        [InlineData("+44 20 7946 0958", "+442079460958")]
        [InlineData("call me", "")]
        [InlineData("", "")]
        public void FormatsLocalNumbersWithCountryAndAreaCode(string aNumber, string aExpected)
        {
            Assert.Equal(aExpected, new NumberWizard("31", "020").InternationalFormat(aNumber));
        }
    }
}
