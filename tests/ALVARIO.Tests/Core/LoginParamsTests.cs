using ALVARIO.Reader.Shared;
using Xunit;

namespace ALVARIO.Tests.Core
{
    /// <summary>The sign-in and sign-out device choices kept under the suite's registry key (the test registry).</summary>
    public class LoginParamsTests
    {
        [Fact]
        public void DeviceChoicesAreStoredReadByAnotherInstanceAndCleared()
        {
            var writer = new LoginParams();
            try
            {
                Assert.True(writer.SetSignInDevice("USB\\VID_0483&PID_A33C\\rd5serial1"));
                Assert.True(writer.SetSignOutDevice("TCP\\0001\\127.0.0.1:9000"));
                Assert.True(writer.SetPostSignOutInfo("locked"));

                var reader = new LoginParams();
                Assert.Equal("USB\\VID_0483&PID_A33C\\rd5serial1", reader.GetSignInDevice());
                Assert.Equal("TCP\\0001\\127.0.0.1:9000", reader.GetSignOutDevice());
                Assert.Equal("", reader.GetPostSignOutDevice());
                Assert.Equal("locked", reader.GetPostSignOutInfo());

                Assert.True(writer.ClearSignInDevice());
                Assert.Equal("", new LoginParams().GetSignInDevice());
            }
            finally
            {
                using (var key = TestRegistry.Open())
                    foreach (var name in new[] { "SignInDevice", "SignOutDevice", "PostSignOutInfo" })
                        key.DeleteValue(name, false);
            }
        }
    }
}
