/*
 * Runs the factory API server in-process for the FactoryApi collection. It works on a temporary
 * copy of the server's data, so tests may change those files, and it deletes the copy when
 * disposed.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using FirmwareTools.Core;
using Xunit;

namespace SyviVik.Tests
{
    /// <summary>
    /// The factory API stand-in on a free loopback port, with a copy of its data and a package
    /// index that points at that port; ApiManager.Current is pointed at it.
    /// </summary>
    public sealed class FactoryApiFixture : IDisposable
    {
        public FactoryApiFixture()
        {
            // Binding to port 0 lets the system pick a free port, and the listener is stopped at
            // once so the server can bind that port itself.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Address = $"http://127.0.0.1:{Port}/";
            Folder = Directory.CreateTempSubdirectory("factoryapi").FullName;
            // The data are read from the repository's stubs folder, five levels up from the test
            // binaries.
            var data = Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/FactoryApi/data");
            DataFile = Path.Combine(Folder, "factory.json");
            File.Copy(Path.Combine(data, "factory.json"), DataFile);
            CopyFolder(Path.Combine(data, "files"), Path.Combine(Folder, "files"));
            var index = Path.Combine(Folder, "files", "fwinfo.xml");
            // The package index holds absolute links to a fixed address. Rewriting them to this
            // fixture's address sends package and log downloads to the server started here.
            File.WriteAllText(index, File.ReadAllText(index).Replace("http://127.0.0.1:5080/", Address));
            Server = new FactoryApi.Server(Port, DataFile, Path.Combine(Folder, "files"));
            Server.Start();
            // Clients that use ApiManager.Current now reach this server.
            ApiManager.Current.Address = Address;
        }

        /// <summary>
        /// Copies the whole tree, creating each subfolder and keeping paths relative to the source
        /// root; File.Copy throws if a target file already exists.
        /// </summary>
        private static void CopyFolder(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (var file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(to, Path.GetRelativePath(from, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
        }

        public int Port { get; }
        public string Address { get; }
        public string Folder { get; }
        public string DataFile { get; }
        public FactoryApi.Server Server { get; }

        /// <summary>
        /// The server is stopped before the folder it serves from is deleted.
        /// </summary>
        public void Dispose()
        {
            Server.Dispose();
            Directory.Delete(Folder, true);
        }
    }

    [CollectionDefinition("FactoryApi")]
    public class FactoryApiCollection : ICollectionFixture<FactoryApiFixture>
    {
    }
}
