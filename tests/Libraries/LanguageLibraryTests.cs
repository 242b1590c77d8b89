/*
 * Checks that two account strings are read from LanguageLibrary's embedded resources with their
 * expected English texts.
 */
using Xunit;

namespace WelroMex.Tests.Libraries
{
    public class LanguageLibraryTests
    {
        [Fact]
        public void StringsAreReadFromTheEmbeddedResources()
        {
            Assert.Equal("Please enter your username and password below.", LanguageLibrary.Properties.Resources.Account_Login_Instructions);
            Assert.Equal("Email Address", LanguageLibrary.Properties.Resources.Account_Info_Email);
        }
    }
}
