/*
 * Checks UnlockPinService and EncryptionService. A null, five- or eight-character PIN is
 * WrongFormat. Six or seven zeros have a valid format but are WrongPin for these arguments. The
 * MD5 of "hello" must be the standard lowercase hex digest.
 */
using MELTAZA.LANLEBEX.Security;
using Security.Data;
using Xunit;

namespace Tests.Security
{
    public class SecurityTests
    {
        [Theory]
        [InlineData(null)]
        [InlineData("12345")]
        [InlineData("12345678")]
        public void CheckUnlockPin_RejectsWrongFormat(string pin)
        {
            Assert.Equal(UnlockPinResult.WrongFormat, new UnlockPinService().CheckUnlockPin("AOSA", "fitter", pin));
        }

        [Theory]
        [InlineData("000000")]
        [InlineData("0000000")]
        public void CheckUnlockPin_RejectsWrongPin(string pin)
        {
            Assert.Equal(UnlockPinResult.WrongPin, new UnlockPinService().CheckUnlockPin("AOSA", "fitter", pin));
        }

        [Fact]
        public void GetMd5Hash_GivesLowerCaseHexOfUtf8()
        {
            Assert.Equal("5d41402abc4b2a76b9719d911017c592", new EncryptionService().GetMd5Hash("hello"));
        }
    }
}
