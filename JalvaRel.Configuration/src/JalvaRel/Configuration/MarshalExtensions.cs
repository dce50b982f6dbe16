/*
 * Converts between byte arrays and marshaled structure layouts through pinned or unmanaged memory,
 * so serializing a value and then deserializing it round-trips its fields.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace JalvaRel.Configuration
{
    public static class MarshalExtensions
    {
        public static T Deserialize<T>(this IEnumerable<byte> data) => Deserialize<T>(data.ToArray());

        /// <summary>
        /// The array must hold at least the structure's marshaled size; any conversion error is
        /// swallowed and default(T) is returned.
        /// </summary>
        public static T Deserialize<T>(this byte[] data)
        {
            var gch = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                return (T) Marshal.PtrToStructure(gch.AddrOfPinnedObject(), typeof(T));
            }
            catch
            {
            }
            finally
            {
                gch.Free();
            }

            return default;
        }

        public static byte[] Serialize<T>(this T str)
        {
            // The size comes from the value's marshaled layout, so the result has exactly that
            // many bytes.
            var size = Marshal.SizeOf(str);
            var result = new byte[size];
            var ptr = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.StructureToPtr(str, ptr, true);
                Marshal.Copy(ptr, result, 0, size);
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }

            return result;
        }

        public static T CopyObject<T>(this T source)
        {
            return Deserialize<T>(Serialize(source));
        }
    }
}
