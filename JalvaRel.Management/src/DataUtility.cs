using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace JalvaRel.Management
{
    public static class DataUtility
    {
        /// <summary>
        /// The device with this unique number, waiting while the objects load their devices; null
        /// when it has not appeared within timeoutMs.
        /// </summary>
        public static async Task<ExportDevice> GetDeviceOrWait(IEnumerable<InvaObject> objects, uint key, int timeoutMs)
        {
            var end = DateTime.Now.AddMilliseconds(timeoutMs);
            while (true)
            {
                var device = objects.FindDevice(key);
                if (device != null || DateTime.Now >= end)
                    return device;
                await Task.Delay(100);
            }
        }
    }
}
