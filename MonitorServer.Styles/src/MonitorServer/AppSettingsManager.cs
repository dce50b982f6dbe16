/*
 * Keeps one settings object of type T in a file under the user's application-data folder, at
 * ApplicationData/ConfigDirRoot/ConfigDir/FileName. Create fills in the path parts and then loads
 * the file into Default. Save writes Default back, and Load reads it. Both take the same lock, so
 * a background SaveAsync never overlaps another Save or Load. Read and write failures are
 * swallowed: a missing or unreadable file gives a fresh T, and a failed write leaves the old file.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using netExtensionLib.Xml;

namespace MonitorServer
{
    public class AppSettingsManager<T> where T : class
    {
        /// <summary>
        /// Shared by Save and Load, so only one of them touches the file at a time.
        /// </summary>
        private object IOLock { get; set; } = new object();

        public T Default { get; set; }

        public string FileName { get; protected set; }

        public string ConfigDir { get; protected set; }
        public string ConfigDirRoot { get; protected set; }
        /// <summary>
        /// Builds the folder from ApplicationData, ConfigDirRoot and ConfigDir, creating it if it
        /// is absent. For example, root "A" and dir "B" give AppData/A/B, so Save and Load never
        /// fail for want of a folder.
        /// </summary>
        public  string GetSettingsDir()
        {
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ConfigDirRoot,
                ConfigDir);
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            return path;
        }

        public string BaseDirectory { get; protected set; }

        public static string GetBaseDir()
        {
            // Null or empty location falls back to AppContext.BaseDirectory; otherwise the folder
            // holding the entry assembly is returned.
            var pathDll = Assembly.GetEntryAssembly()?.Location;
            if (string.IsNullOrEmpty(pathDll))
                return AppContext.BaseDirectory;

            FileInfo fi = new FileInfo(pathDll);
            return fi.Directory.FullName;
        }

        public static AppSettingsManager<T> Create(string configDirRoot, string configDir, string fileName)
        {

            try
            {
                // The path properties must be set before Load runs, because Load builds the file
                // path from FileName, ConfigDir and ConfigDirRoot.
                var m = new AppSettingsManager<T>
                {
                    FileName = fileName,
                    ConfigDir = configDir,
                    ConfigDirRoot= configDirRoot,
                    BaseDirectory = GetBaseDir(),
                };

                m.Default = m.Load();

                return m;

            }
#pragma warning disable CS0618 // 类型或成员已过时
            catch (Exception ex)
            {
                // The exception is written to the console and then rethrown, so the caller still
                // sees it.
                Console.WriteLine(ex.ToString());
                throw ex;
            }
#pragma warning restore CS0618 // 类型或成员已过时
        }

        /// <summary>
        /// Runs the blocking Save on a thread-pool thread; the lock inside Save still orders it
        /// against other saves and loads.
        /// </summary>
        public async Task SaveAsync() => await Task.Run(() => Save());

        public void Save()
        {
            lock (IOLock)
            {
                
                try
                {
                    var filePath = Path.Combine(GetSettingsDir(), FileName);
                    // Writes the current Default; any failure here is ignored, so callers get no
                    // signal that the save did not happen.
                    Default.FileSerializeAs<T>(filePath);
                }
                catch
                {
                    //ignored
                }
            }
        }

        public T Load()
        {
            lock (IOLock)
            {
                try
                {
                    var filePath = Path.Combine(GetSettingsDir(), FileName);
                    if (File.Exists(filePath))
                    {
                        return filePath.FileDeserializeAs<T>();
                    }
                    else
                    {
                        // No saved file yet, so a new T from its public parameterless constructor
                        // stands in.
                        return Activator.CreateInstance(typeof(T)) as T;
                    }
                }
#pragma warning disable CS0618 // 类型或成员已过时
                catch (Exception e)
#pragma warning restore CS0618 // 类型或成员已过时
                {
                    // Any read or deserialize error also yields a new T, which is why a corrupt
                    // file behaves like a missing one.
                    return Activator.CreateInstance(typeof(T)) as T;
                }
            }
        }
    }
}
