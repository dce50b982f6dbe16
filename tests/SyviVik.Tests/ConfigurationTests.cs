/*
 * These tests check the table of device configuration plugins. They confirm that each public
 * plugin type is found by its software type under both global and local search, and how hardware
 * and software type lookups treat case and unknown names. They also check what Show and its
 * preparation data return for a few types, and the byte layout of the device identity block. Most
 * tests use the shared Factory manager.
 */
using System.Globalization;
using System.Linq;
using System.Text;
using JalvaRel.Configuration;
using JalvaRel.Configuration.Plugins;
using Xunit;

namespace SyviVik.Tests
{
    public class ConfigurationTests
    {
        /// <summary>
        /// Each public concrete plugin type in the assembly is created through its parameterless
        /// constructor only to read its software type.
        /// </summary>
        private static readonly string[] Types = typeof(IDeviceConfigurationPlugin).Assembly.GetTypes()
            .Where(t => t.IsPublic && !t.IsAbstract && typeof(IDeviceConfigurationPlugin).IsAssignableFrom(t))
            .Select(t => ((IDeviceConfigurationPlugin)System.Activator.CreateInstance(t)).TypeSoftware).ToArray();

        [Fact]
        public void PluginTable_HoldsEveryType_InBothSearchModes()
        {
            // There must be 43 distinct software types; duplicate types would lower this count.
            Assert.Equal(43, Types.Distinct().Count());
            var global = DeviceConfigurationPluginManager.Factory;
            // The static flag is set to false only while the local manager is built and is set
            // back to true straight after, because the other tests use the global manager.
            DeviceConfigurationPluginManagerSettings.UseGlobalPluginSearch = false;
            var local = new DeviceConfigurationPluginManager();
            DeviceConfigurationPluginManagerSettings.UseGlobalPluginSearch = true;
            foreach (var manager in new[] { global, local })
                Assert.All(Types, t => Assert.Equal(t, manager.ByType(t).TypeSoftware));
        }

        [Fact]
        public void Lookups_HardwareTypeIgnoresCase_SoftwareTypeIsExact()
        {
            var manager = DeviceConfigurationPluginManager.Factory;
            // Hardware type "tim-3" maps to software type "TIM3", and an unknown name gives an
            // empty string, not null.
            Assert.Equal("TIM3", manager.GetSoftwareType("tim-3"));
            Assert.Equal(string.Empty, manager.GetSoftwareType("UNKNOWN"));
            // ByType matches exactly, so lowercase "tim3" finds nothing.
            Assert.Null(manager.ByType("tim3"));
            Assert.True(manager.NeedWindowSetup("TIM3"));
            Assert.False(manager.NeedWindowSetup("UNKNOWN"));
        }

        [Fact]
        public void Show_CallsTheStandInForADialog_AndNothingForATypeOnlyPlugin()
        {
            var manager = DeviceConfigurationPluginManager.Factory;
            Assert.Equal("ShowOVM", manager.ByType("OVM").Method);
            // Show on the OVM plugin returns DialogResult 1 for an eight-byte setup.
            Assert.Equal(1, manager.ByType("OVM").Show(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }, CultureInfo.GetCultureInfo("de"), AccessLevel.Engineer, null, null).DialogResult);
            Assert.Equal("BREAK;", manager.ByType("CDM-15").PreShowCommand);
            // The KIV110/3 plugin returns DialogResult 0 for null data.
            Assert.Equal(0, manager.ByType("KIV110/3").Show(null, CultureInfo.InvariantCulture, AccessLevel.User, null, null).DialogResult);
            // An unknown method name surfaces as a MissingMethodException.
            Assert.Throws<System.MissingMethodException>(() => SetupIhm.Invoke("ShowNothing", CultureInfo.InvariantCulture, new byte[8]));
        }

        [Fact]
        public void DeviceIdentity_IsPackedAsTheNativeBlock()
        {
            // The block is 64 bytes: the number, the customer ID and the plant ID, then 20 bytes
            // of zeros.
            var data = new DeviceIdInfo { DeviceNumber = 0x01020304, CustomerID = "Энерго", PlantID = new string('x', 25) }.Cast();
            Assert.Equal(64, data.Length);
            // The number is stored little-endian, so 0x01020304 becomes 4, 3, 2, 1.
            Assert.Equal(new byte[] { 4, 3, 2, 1 }, data.Take(4));
            // The customer ID is encoded in code page 1251 at one byte per character and
            // zero-padded to 20 bytes, so six characters give six bytes and 14 zeros.
            Assert.Equal(CodePagesEncodingProvider.Instance.GetEncoding(1251).GetBytes("Энерго").Concat(new byte[14]), data.Skip(4).Take(20));
            // The 25-character plant ID is cut to its first 20 bytes.
            Assert.Equal(Enumerable.Repeat((byte)'x', 20), data.Skip(24).Take(20));
            Assert.Equal(new byte[20], data.Skip(44));
            // The TIM3 plugin accepts a device id without throwing.
            Assert.Null(Record.Exception(() => ((IDeviceIdSetter)DeviceConfigurationPluginManager.Factory.ByType("TIM3")).SetDeviceId(new DeviceIdInfo { DeviceNumber = 1 })));
        }
    }
}
