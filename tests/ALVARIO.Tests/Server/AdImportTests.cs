using ALVARIO.Server.Utils;
using ALVARIO.Server.Utils.Models;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace ALVARIO.Tests.Server
{
    /// <summary>
    /// The Active Directory import against an LDAP directory: Debian's slapd, started by the test on 127.0.0.1 with data of its own.
    /// </summary>
    public class AdImportTests
    {
        const string Ldif = @"dn: dc=example,dc=org
objectClass: dcObject
objectClass: organization
dc: example
o: Example

dn: uid=anna,dc=example,dc=org
objectClass: inetOrgPerson
uid: anna
cn: Anna Card
sn: A
o: CORP
employeeNumber: 04a1b2c3

dn: uid=bob,dc=example,dc=org
objectClass: inetOrgPerson
uid: bob
cn: Bob Card
sn: B
o: CORP-EU
employeeNumber: 04d5e6f7

dn: uid=nocard,dc=example,dc=org
objectClass: inetOrgPerson
uid: nocard
cn: No Card
sn: N
o: CORP
";

        static void Run(string file, string args)
        {
            using (var p = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true }))
            {
                var err = p.StandardError.ReadToEnd() + p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                Assert.True(p.ExitCode == 0, file + ": " + err);
            }
        }

        [Fact]
        public void ImportsTheEntriesThatHoldEveryConfiguredAttribute()
        {
            var dir = Path.Combine(Path.GetTempPath(), "alvario-ldap-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "db"));
            var port = ServiceHost.FreePort();
            File.WriteAllText(Path.Combine(dir, "slapd.conf"), string.Join("\n",
                "include /etc/ldap/schema/core.schema", "include /etc/ldap/schema/cosine.schema", "include /etc/ldap/schema/inetorgperson.schema",
                "modulepath /usr/lib/ldap", "moduleload back_mdb", $"pidfile {dir}/slapd.pid",
                "database mdb", "suffix \"dc=example,dc=org\"", "rootdn \"cn=admin,dc=example,dc=org\"", "rootpw secret",
                $"directory {dir}/db", "access to * by * read", ""));
            File.WriteAllText(Path.Combine(dir, "data.ldif"), Ldif);
            Run("/usr/sbin/slapadd", $"-f {dir}/slapd.conf -l {dir}/data.ldif");
            var slapd = Process.Start(new ProcessStartInfo("/usr/sbin/slapd", $"-d 0 -f {dir}/slapd.conf -h ldap://127.0.0.1:{port}/") { UseShellExecute = false, RedirectStandardError = true });
            try
            {
                Assert.True(ServiceHost.WaitFor(() => ServiceHost.Accepts(port), 10000), "slapd did not start");

                var config = new ImportConfigAdModel
                {
                    Path = $"LDAP://127.0.0.1:{port}/dc=example,dc=org",
                    IntegratedSecurity = true,
                    Filter = "(objectClass=inetOrgPerson)",
                    PropDomain = "o", PropUsername = "uid", PropId = "employeeNumber", PropName = "cn",
                    RegexDomain = "^[A-Z]+",
                };
                var report = new List<string>();
                var ids = new List<ExternalIdentifierModel>();
                ImportProvider.AdToExternalIdentifiers(config, report, ref ids, id => id);

                Assert.DoesNotContain(report, line => line.StartsWith("Exception"));
                Assert.Equal(new[] { "CORP|anna|04A1B2C3|Anna Card", "CORP|bob|04D5E6F7|Bob Card" },
                    ids.Select(x => $"{x.Domain}|{x.User}|{x.ID}|{x.Name}").OrderBy(x => x));

                // A wrong bind ends in the directory's error in the report.
                config.IntegratedSecurity = false;
                config.Username = "cn=admin,dc=example,dc=org";
                config.Password = "wrong";
                report.Clear();
                ids.Clear();
                ImportProvider.AdToExternalIdentifiers(config, report, ref ids, id => id);
                Assert.Contains(report, line => line.StartsWith("Exception: "));
                Assert.Empty(ids);
            }
            finally
            {
                try { slapd.Kill(); slapd.WaitForExit(5000); } catch { }
                try { Directory.Delete(dir, true); } catch { }
            }
        }
    }
}
