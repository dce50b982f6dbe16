/*
 * Packs a device number and three identifier strings into the byte layout of stDeviceIDSetup for
 * the native SetDeviceId export. Each string becomes a fixed 20-byte field.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace JalvaRel.Configuration
{
    public class DeviceIdInfo
    {
        /// <summary>
        /// Code page 1251 (from the code pages provider, which .NET does not register by itself);
        /// characters outside it cannot be encoded faithfully.
        /// </summary>
        public static Encoding Encoding = CodePagesEncodingProvider.Instance.GetEncoding(1251);

        public uint DeviceNumber { get; set; }

        public string CustomerID { get; set; }

        public string PlantID { get; set; }

        public string ObjectID { get; set; }

        public byte[] Cast()
        {
            // Starts from a zero-filled buffer, so any field not set below stays zero.
            var resultData = new byte[Marshal.SizeOf(typeof(stDeviceIDSetup))].Deserialize<stDeviceIDSetup>();
            resultData.DeviceNumber = DeviceNumber;
            resultData.CustomerID = GetString(CustomerID);
            resultData.PlantID = GetString(PlantID);
            resultData.ObjectID = GetString(ObjectID);
            return resultData.Serialize();
        }

        private static byte[] GetString(string text, int max = 20)
        {
            // Text is cut or zero-padded to max bytes. For example, "ABC" gives 3 bytes and 17
            // zeros, a 25-byte encoding keeps its first 20 bytes, and null or empty text gives all
            // zeros.
            var result = new byte[max];
            if (!string.IsNullOrEmpty(text))
            {
                var bytes = Encoding.GetBytes(text);
                if (bytes.Length > result.Length)
                    Buffer.BlockCopy(bytes, 0, result, 0, result.Length);
                else
                    Buffer.BlockCopy(bytes, 0, result, 0, bytes.Length);
            }

            return result;
        }
    }
}
