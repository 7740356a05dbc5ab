using ALVARIO.License;
using LCS.Enums;
using LCS.Models;
using LCS.Server.LicenseProvider.SQL.Utils;
using System;
using System.IO;
using Xunit;

namespace ALVARIO.Tests.Licence
{
    /// <summary>The licence client stand-in refuses: no licence file makes a licence, and every server call ends in the refusal.</summary>
    public class LicenceTests
    {
        // The path the licence code itself builds (under MONO_IOMAP=all the file beside ALVARIO.dll).
        static string LicenceFile => string.Format(@"{0}\ALVARIO.lic", Path.GetDirectoryName(new Uri(typeof(LicenseInfo).Assembly.CodeBase).LocalPath));

        static void AssertNotActive(LicenseInfo info)
        {
            Assert.Null(info.License);
            Assert.False(info.IsLicenseActive());
            Assert.False(info.IsLicenseExists());
            Assert.Null(info.GetLicenseCode());
            Assert.Empty(info.GetModules());
            Assert.Null(info.CanUseVersion("9.9.9"));
        }

        [Fact]
        public void NoLicenceFileAndALicenceFileAreBothNotActive()
        {
            File.Delete(LicenceFile);
            using (var info = new LicenseInfo())
            {
                AssertNotActive(info);

                File.WriteAllText(LicenceFile, "licence data");
                try
                {
                    AssertNotActive(info);
                }
                finally
                {
                    File.Delete(LicenceFile);
                }
            }
        }

        [Fact]
        public void ServerCallsEndInTheRefusal()
        {
            // The program creates a LicenseInfo before it calls the server, as here.
            using (new LicenseInfo())
            {
                string request = new CustomRequestData("Anna", "anna@example.com", "1.0.0").SerializeAsJSON();
                foreach (IServiceResponse response in new[]
                {
                    LicenseInfo.ActivateAsync("CODE-1234", request).Result,
                    LicenseInfo.RefreshAsync("CODE-1234").Result,
                    LicenseInfo.DeactivateAsync("CODE-1234").Result,
                    LicenseInfo.InfoAsync("CODE-1234").Result,
                })
                {
                    Assert.Equal(ResponseStatus.Error, response.Status);
                    Assert.Null(response.LicenseData);
                    Assert.NotEmpty(response.Message);
                }

                // The forms the services call answer the message instead of null (success).
                Assert.NotEmpty(LicenseInfo.ActivateAsync("CODE-1234", "stamp", "host", true).Result);
                Assert.NotEmpty(LicenseInfo.DeactivateAsync("CODE-1234", "stamp", "host", true).Result);
                Assert.False(File.Exists(LicenceFile));
            }
        }
    }
}
