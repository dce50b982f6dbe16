using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace SyviVik.Tests
{
    internal static class TestConfig
    {
        /// <summary>
        /// The settings and caches the tests write go to a folder of their own, not the user's.
        /// The stand-ins and the program's blocking device and database calls share this process,
        /// so the thread pool starts wide enough for all the test classes running at once.
        /// </summary>
        [ModuleInitializer]
        internal static void UseOwnConfigFolder()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateTempSubdirectory("syvivik-tests").FullName);
            System.Threading.ThreadPool.SetMinThreads(64, 64);
        }
    }
}
