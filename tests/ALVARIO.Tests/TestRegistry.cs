using Microsoft.Win32;
using System;
using System.IO;

// One test at a time: the tests share the test registry, fixed ports (UDP discovery, the reader service's pipe) and the
// X display, and Mono's WinForms does not bear several UI threads at once.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class ModuleInitializerAttribute : Attribute { }
}

namespace ALVARIO.Tests
{
    /// <summary>
    /// Before any test runs: Mono keeps HKLM in files, so the tests get a registry of their own in a temporary
    /// folder (MONO_REGISTRY_PATH), holding the suite's key that the installer creates.
    /// </summary>
    internal static class TestRegistry
    {
        public const string Key = @"SOFTWARE\Braribex\ALVARIO";
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "alvario-registry-" + Guid.NewGuid().ToString("N"));

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Init()
        {
            Directory.CreateDirectory(Folder);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Folder);
            Registry.LocalMachine.CreateSubKey(Key).Dispose();
        }

        public static RegistryKey Open() => Registry.LocalMachine.OpenSubKey(Key, true);
    }
}
