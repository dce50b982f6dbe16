// Stand-in for netExtensionLib.Plugin of the maker's general library: finds the plugins in the
// assemblies of the program's folder, written from its callers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace netExtensionLib.Plugin
{
    public class PluginLoader
    {
        public static PluginLoader Current { get; } = new PluginLoader();

        /// <summary>
        /// One instance of every public concrete T with a parameterless constructor in the .dll
        /// files of the program's folder; files that are no .NET assembly are skipped.
        /// </summary>
        public IEnumerable<T> ActivateAll<T>(SearchOption searchOption)
        {
            var result = new List<T>();
            foreach (var file in Directory.GetFiles(AppContext.BaseDirectory, "*.dll", searchOption))
            {
                Type[] types;
                try
                {
                    types = Assembly.LoadFrom(file).GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }
                catch
                {
                    continue;
                }
                foreach (var type in types.Where(t => t.IsPublic && !t.IsAbstract && typeof(T).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null))
                    result.Add((T)Activator.CreateInstance(type));
            }
            return result;
        }
    }
}
