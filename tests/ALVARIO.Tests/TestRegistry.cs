using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using Xunit.Abstractions;

// One test at a time: the tests share the test registry, fixed ports (UDP discovery, the reader service's pipe) and the
// X display, and Mono's WinForms does not bear several UI threads at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("ALVARIO.Tests.CollectionOrderer", "ALVARIO.Tests")]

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

    /// <summary>
    /// Runs the collections in a fixed order, ALVARIO Live's last: under Mono the program's UI thread outlives its tests
    /// (a hidden dialog's loop keeps it running) and would take the display events of later UI tests.
    /// </summary>
    public class CollectionOrderer : ITestCollectionOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections)
        {
            return testCollections.OrderBy(c => c.DisplayName == "Live" ? 1 : 0).ThenBy(c => c.DisplayName, StringComparer.Ordinal);
        }
    }
}
