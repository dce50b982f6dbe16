using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace SyviVik.Tests
{
    internal static class TestConfig
    {
        /// <summary>
        /// The settings and caches the tests write go to a folder of their own, not the user's.
        /// </summary>
        [ModuleInitializer]
        internal static void UseOwnConfigFolder() =>
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateTempSubdirectory("syvivik-tests").FullName);
    }
}
