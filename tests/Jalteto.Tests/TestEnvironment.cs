using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Jalteto.Tests
{
    /// <summary>
    /// Gives the test run its own isolated storage folder, deleted when the run ends, and runs it
    /// from the program folder, where the app's resources are.
    /// </summary>
    internal static class TestEnvironment
    {
        public static readonly string StorageRoot = Path.Combine(Path.GetTempPath(), "jalteto-tests-" + Guid.NewGuid().ToString("N"));

        [ModuleInitializer]
        internal static void Initialize()
        {
            Environment.SetEnvironmentVariable("PHONE_ISOLATED_STORAGE", StorageRoot);
            Environment.CurrentDirectory = AppContext.BaseDirectory;
            AppDomain.CurrentDomain.ProcessExit += (sender, e) =>
            {
                if (Directory.Exists(StorageRoot))
                {
                    Directory.Delete(StorageRoot, true);
                }
            };
        }
    }
}
