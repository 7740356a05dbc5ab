using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace ALVARIO.Tests
{
    /// <summary>
    /// What the credential and password managers' windows need from the test process: the native stand-ins (dllmap in
    /// ALVARIO.dll.config) beside the shadow-copied library, and an entry assembly, after which its status bar
    /// names its licence module (the test host has none; a program that does nothing, run once, becomes it).
    /// </summary>
    internal static class TestHost
    {
        static TestHost()
        {
            var library = Path.GetDirectoryName(typeof(ALVARIO.Forms.ALVARIOStatusBar).Assembly.Location);
            foreach (var native in Directory.GetFiles(ProgramRunner.BinDirectory, "*.so"))
                if (!File.Exists(Path.Combine(library, Path.GetFileName(native))))
                    File.Copy(native, Path.Combine(library, Path.GetFileName(native)));

            if (Assembly.GetEntryAssembly() != null)
                return;
            var exe = Path.Combine(Path.GetTempPath(), "alvario-host-" + Guid.NewGuid().ToString("N") + ".exe");
            ProgramRunner.Compile(exe, "static class Program { static void Main() { } }");
            AppDomain.CurrentDomain.ExecuteAssembly(exe);
        }

        public static void Ready() { }
    }
}
