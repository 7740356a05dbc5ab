// Stand-in for the licence-server client library (LCS), which cannot be had: the hardware stamp of
// this machine (a hash of its name), which only means something next to a licence.
namespace LCS.Utils
{
    using System;
    using System.Security.Cryptography;
    using System.Text;

    public static class HwUtils
    {
        public static string HardwareStamp
        {
            get
            {
                using (SHA256 sha = SHA256.Create())
                {
                    return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName))).Replace("-", "");
                }
            }
        }
    }
}
