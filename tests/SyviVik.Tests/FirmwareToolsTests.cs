/*
 * These tests check the firmware tools against the factory API fixture. They cover the remote
 * package index and its local cache, downloads of packages and logs, the serial number picker with
 * its user check, and the password-protected keystore. ApiManager.Current is static, so each test
 * sets the address and user it reads itself.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading.Tasks;
using FirmwareTools.Classes;
using FirmwareTools.Core;
using Xunit;

namespace SyviVik.Tests
{
    [Collection("FactoryApi")]
    public class FirmwareToolsTests
    {
        private readonly FactoryApiFixture _api;

        public FirmwareToolsTests(FactoryApiFixture api)
        {
            _api = api;
            // The address is set again for each test instance, because ApiManager.Current is
            // shared by all tests.
            ApiManager.Current.Address = api.Address;
        }

        private RemotePackageViewModel Packages() => new RemotePackageViewModel { Address = _api.Address + "files/fwinfo.xml" };

        [Fact]
        public async Task PackageTree_IsGroupedNewestFirst_AndCachedForLocalReload()
        {
            var packages = Packages();
            // With the cached index removed, a local reload has nothing to read and throws. The
            // remote reload after it writes the cache again.
            File.Delete(Path.Combine(packages.Storage, "fwinfo.xml"));
            await Assert.ThrowsAsync<Exception>(() => packages.Reload(false));

            await packages.Reload(true);
            Assert.Equal(new[] { "Hubs", "Sensors" }, packages.Groups.Select(g => g.Name));
            var hubs = packages.Groups[0];
            // The single device of the Hubs group lists versions 1.3 and 1.2, newest first.
            Assert.Equal(new[] { "1.3", "1.2" }, hubs.Items.Single().Items.Select(p => p.ToString()));
            // The one log of the group's devices moves up to the group.
            Assert.Equal(_api.Address + "files/notes/hubs.txt", hubs.Log);
            Assert.Null(hubs.Items[0].Log);
            Assert.Null(packages.Groups[1].Log);

            // A second model reloads locally from the index that the remote reload above cached.
            var local = Packages();
            await local.Reload(false);
            Assert.Equal(new[] { "Hubs", "Sensors" }, local.Groups.Select(g => g.Name));
            Assert.False(local.IsBusy);
        }

        [Fact]
        public async Task Get_DownloadsOnce_ThenReusesTheFile_AndLogGoesToTemp()
        {
            var packages = Packages();
            await packages.Reload(true);
            var package = packages.Groups[0].Items[0].Items[0];
            var path = package.Version.GetPackagePath(packages.Storage, "WDM");
            // The first Get downloads the package to its storage path. After "cached" is written
            // over the file, a second Get returns the same path and leaves the file unchanged, so
            // an existing file is not fetched again.
            Assert.False(File.Exists(path));
            Assert.Equal(path, await packages.Get(package));
            Assert.StartsWith("WDM firmware 1.3", File.ReadAllText(path));
            File.WriteAllText(path, "cached");
            Assert.Equal(path, await packages.Get(package));
            Assert.Equal("cached", File.ReadAllText(path));

            // The log goes to the Temp folder under its own file name, and a file missing on the
            // server throws HttpRequestException.
            var log = await packages.Log(packages.Groups[0].Log);
            Assert.Equal(Path.Combine(packages.Temp, "hubs.txt"), log);
            Assert.StartsWith("Release notes", File.ReadAllText(log));
            await Assert.ThrowsAsync<HttpRequestException>(() => packages.Log(_api.Address + "files/none.txt"));
        }

        [Theory]
        [InlineData("1003", true)]
        [InlineData("1002", false)]
        [InlineData("1999", false)]
        public async Task SerialPicker_AcceptsOnlyReservedSerials(string typed, bool accepted)
        {
            ApiManager.Current.CurrentUser = null;
            var serial = new SerialWindowViewModel("WDM");
            await serial.Load();
            // A second Load must not add entries, and the lists below are checked after it.
            await serial.Load();
            Assert.Equal(new[] { "assembler", "tester" }, serial.Users.Select(u => u.name));
            Assert.Equal(new long[] { 1001, 1003 }, serial.Info.Select(d => d.Serial));
            // The first serial in the list becomes the default.
            Assert.Equal("1001", serial.SerialNumber);
            // Tests of the main window that run beside this one may set the current user.
            serial.SelectedUser = null;
            Assert.Equal("No user selected!", Assert.Throws<Exception>(() => serial.Verify()).Message);

            serial.SelectedUser = serial.Users[1];
            // 1003 appears in the listed serials and is accepted, while 1002 and 1999 do not
            // appear and are refused.
            serial.SerialNumber = typed;
            if (accepted)
            {
                serial.Verify();
                // Accepting a serial also makes the selected user the current user.
                Assert.Equal("tester", ApiManager.Current.CurrentUser);
            }
            else
                Assert.Equal("Invalid S/N!", Assert.Throws<Exception>(() => serial.Verify()).Message);
        }

        [Fact]
        public async Task Keystore_WrongPasswordRefused_OwnKeyPreferred_AndSetVerOfAnotherTypeRefused()
        {
            var path = Path.GetTempFileName();
            try
            {
                var keystore = new DeviceEncryptionInfo();
                // Two keys share type WS-T, one without a device id and one for device 7. Asking
                // for device 7 returns the key bound to it.
                keystore.Devices.Add(new DeciceTypeInfo { DeviceType = "WS-T", Key = new byte[] { 1 } });
                keystore.Devices.Add(new DeciceTypeInfo { DeviceId = 7, DeviceType = "WS-T", Key = new byte[] { 2 } });
                keystore.SaveFile(path, "pass");
                Assert.Equal(new byte[] { 2 }, DeviceEncryptionInfo.FromFile(path, "pass").GetKey(7, "WS-T").Key);
                // Passwords are case-sensitive, so "Pass" fails decryption.
                Assert.ThrowsAny<CryptographicException>(() => DeviceEncryptionInfo.FromFile(path, "Pass"));
            }
            finally
            {
                File.Delete(path);
            }
            // The server refuses setting a version for serial 2001 as WDM with an HTTP error.
            await Assert.ThrowsAsync<HttpRequestException>(() => ApiManager.Current.SetVer(2001, "WDM", "1.0"));
        }
    }
}
