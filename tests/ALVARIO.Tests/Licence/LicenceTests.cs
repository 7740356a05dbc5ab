using ALVARIO.License;
using System;
using System.IO;
using Xunit;

namespace ALVARIO.Tests.Licence
{
    /// <summary>
    /// A licence file beside the programs makes no licence: the licence code reads it through the refusing licence client.
    /// (Without a file, the programs' own tests see the refusal: the server service's licence error, ALVARIO Live's
    /// "not activated" and its refused activation.)
    /// </summary>
    public class LicenceTests
    {
        [Fact]
        public void ALicenceFileIsNotActive()
        {
            // The path the licence code itself builds (under MONO_IOMAP=all the file beside ALVARIO.dll).
            var file = string.Format(@"{0}\ALVARIO.lic", Path.GetDirectoryName(new Uri(typeof(LicenseInfo).Assembly.CodeBase).LocalPath));
            File.WriteAllText(file, "licence data");
            try
            {
                using (var info = new LicenseInfo())
                {
                    Assert.False(info.IsLicenseActive());
                    Assert.Empty(info.GetModules());
                }
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
