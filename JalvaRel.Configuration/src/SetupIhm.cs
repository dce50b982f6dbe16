using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace JalvaRel.Configuration.Plugins
{
    /// <summary>
    /// A native setup module of one language.
    /// </summary>
    public interface IIhmSetupModule
    {
        /// <summary>
        /// Used for any culture without a module of its own.
        /// </summary>
        bool IsInvariant { get; }

        string Culture { get; }
    }

    /// <summary>
    /// Called by the native dialog for each FIR filter tap.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void FirFilterTapCallback(int index, double value);

    /// <summary>
    /// Calls an export of the setup module for a culture.
    /// </summary>
    public static class SetupIhm
    {
        private static readonly IIhmSetupModule[] Modules = typeof(SetupIhm).Assembly.GetTypes()
            .Where(t => typeof(IIhmSetupModule).IsAssignableFrom(t) && !t.IsInterface && !t.IsAbstract)
            .Select(t => (IIhmSetupModule)Activator.CreateInstance(t, true)).ToArray();

        /// <summary>
        /// The module of the culture's language (the invariant one otherwise) runs its static
        /// export of that name with the argument; its result is returned.
        /// </summary>
        public static object Invoke(string method, CultureInfo culture, object argument)
        {
            var module = Modules.FirstOrDefault(m => m.Culture == culture?.TwoLetterISOLanguageName) ?? Modules.First(m => m.IsInvariant);
            var export = module.GetType().GetMethod(method, BindingFlags.Public | BindingFlags.Static)
                ?? throw new MissingMethodException(module.GetType().Name, method);
            return export.Invoke(null, new[] { argument });
        }
    }
}
