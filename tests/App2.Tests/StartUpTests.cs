/*
 * Checks the first screen from Start(): a reachable server leads to Login with its logo, an
 * unreachable one leaves the MainPage loading text, which back does not leave.
 */
using Xunit;

namespace App2.Tests
{
    public class StartUpTests : AppTest
    {
        [Fact]
        public void CompanyInfoLeadsToLoginWithTheLogo()
        {
            var screen = Start();

            Assert.StartsWith("== Login\nimglogo: " + Server + "/images/logo.png\n", screen);
        }

        [Fact]
        public void ServerDownLeavesTheLoadingPage()
        {
            Set("PAYSITE_URL", "http://127.0.0.1:9");

            var loading = Start();
            Assert.Equal("== MainPage\nmColorLabel: Please wait while loading data ....\n", loading);
            Assert.Equal(loading, Do("back"));
        }
    }
}
