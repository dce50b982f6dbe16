/*
 * These tests use the shared database fixture to check three ways a whole device setup moves as
 * bytes. First, a batch snapshot of CDM setups is saved to a file and later imported back as cable
 * settings. Second, a FIR high-pass filter is computed and written into a CDM setup. Third, a
 * GIS-DM setup is read from the database and copied to another device of the same object. Each
 * test builds its setups from zeroed structs, changes only the fields under test, and checks the
 * two trailing CRC bytes of each block it gets back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using JalvaRel.Configuration;
using JalvaRel.Data.CDMv2;
using JalvaRel.Filtering;
using JalvaRel.Management;
using JalvaRel.Management.Batch;
using JalvaRel.Management.ConfigParser;
using JalvaRel.Management.MultipleConfig;
using JalvaRel.Management.Standard.MultipleConfig;
using Modbus.Utility;
using Xunit;
using TdmSetup = JalvaRel.Data.TDM.Config.stSetup;

namespace SyviVik.Tests
{
    [Collection("Database")]
    public class BatchTests
    {
        private readonly DatabaseFixture _db;

        public BatchTests(DatabaseFixture db)
        {
            _db = db;
        }

        private static byte[] Cdm(float ku, ushort length, byte on = 1)
        {
            // The setup starts as all zeros because a zero byte array of the struct's marshalled
            // size is deserialized, so only the fields set below differ from zero.
            var setup = new byte[System.Runtime.InteropServices.Marshal.SizeOf<stSetup>()].Deserialize<stSetup>();
            // Each channel gets its own scheme element and cable values that grow with the channel
            // index: with Cdm(1, 50), channel 0 has Ku 1 and length 50, and channel 5 has Ku 6 and
            // length 550.
            for (int i = 0; i < stSetup.CHANNELS; i++)
            {
                setup.PDSetupInfo.ChannelSetup[i].On = on;
                setup.PDSetupInfo.ChannelSetup[i].SchemeElement = (byte)(i + 1);
                setup.PDSetupInfo.ChannelSetup[i].CableParameters = new stCableParameters { Ku = ku + i, CableLength = (ushort)(length + i * 100) };
            }
            return setup.Serialize();
        }

        /// <summary>
        /// The last two bytes must equal the Modbus CRC of everything before them, so a block
        /// changed without recomputing its CRC fails this check.
        /// </summary>
        private static bool CrcHolds(byte[] data) => ModbusUtility.CalculateCrc(data[..^2]).SequenceEqual(data[^2..]);

        /// <summary>
        /// The same id fills both Id and UniqueDeviceNumber, and the name is the type followed by
        /// the id.
        /// </summary>
        private static ExportDevice Device(uint id, string type) => new ExportDevice { Id = id, UniqueDeviceNumber = id, Type = type, Name = type + id, IsEnabled = true };

        [Fact]
        public async Task Batch_SnapshotThenCableImport_WritesEachDevice_ProgressReachesOne_ErrorsPerDevice()
        {
            var devices = new[] { Device(900001, "CDM-6/15/30/45"), Device(900002, "CDM-6/15/30/45"), Device(900003, "CDM-6/15/30/45") };
            var stored = devices.ToDictionary(d => d, d => Cdm(1, 50));
            var written = new Dictionary<ExportDevice, byte[]>();
            var progress = new List<double>();
            // The reader returns whatever is in stored at call time, and the writer fails only for
            // the second device. So reading both devices for the snapshot succeeds, while writing
            // to that device later produces its error.
            using var manager = new BatchOperationManager(d => stored[d], (d, data) =>
            {
                if (d == devices[1])
                    throw new IOException("no answer");
                written[d] = data;
            }, null) { ProgressCallback = progress.Add };
            var file = Path.GetTempFileName();
            // Only the first two devices go into the snapshot, and an empty result means no read
            // failed.
            Assert.Empty(await manager.SaveToFile(devices.Take(2), file));

            // The first device now holds different values, so the import below has to write the
            // snapshot's values over them rather than keep what it reads.
            stored[devices[0]] = Cdm(9, 700);
            progress.Clear();
            // The import runs over all three devices. The second fails in its writer, and the
            // third, which is absent from the snapshot, leads to neither a write nor an error, as
            // the single error and single write below show.
            var errors = await manager.Operation(file, devices, new CDMCableSettingsImporter());
            File.Delete(file);
            Assert.Equal(devices[1], Assert.Single(errors).Key);
            Assert.Equal(1.0, progress.Last());
            // The written block carries Ku 1 and length 50 from the snapshot, not 9 and 700 from
            // the device.
            var result = Assert.Single(written).Value.Deserialize<stSetup>();
            Assert.Equal((1f, (ushort)50), (result.PDSetupInfo.ChannelSetup[0].CableParameters.Ku, result.PDSetupInfo.ChannelSetup[0].CableParameters.CableLength));
            // 550 is channel 5's cable length in the snapshot (50 + 5 × 100), found here in
            // element 5 of the scheme.
            Assert.Equal((ushort)550, result.Scheme.Elements[5].LLen);
            Assert.True(CrcHolds(written[devices[0]]));
        }

        [Fact]
        public async Task FirHighPass_SumsToZero_AndFiltersOnlyShortActiveCables()
        {
            // A high-pass filter with both cutoffs at 1.5 MHz must come out as 14 integer taps
            // with a shift between 15 and 18.
            var (taps, shift) = await FirFilterToolsCDM.ComputeIntegerAsync(new FirFilterSettings { Type = JalvaRel.IO.F73.FirFilterType.Hipass, CutoffLowMhz = 1.5, CutoffHighMhz = 1.5 });
            Assert.Equal(14, taps.Length);
            Assert.InRange(shift - 15, 0, 3);
            // The taps are summed as half of a symmetric filter: the first 13 count twice and tap
            // 13 counts once, and the total must stay within ±20 of zero.
            Assert.InRange(2 * taps.Take(13).Sum(t => (double)t) + taps[13], -20, 20);

            // With a cable-length threshold of 200 and Cdm(1, 50), channels 0 and 1 (lengths 50
            // and 150) are below it and channel 2 (length 250) is not.
            var operation = new CdmFirBatchOperation { SettingsUiCallback = () => new BatchFilterSettings { CableLengthThreshold = 200, HighPassFilterFrequency = 25 } };
            var device = Device(900004, "CDM-6/15/30/45");
            // The same input with version string 1.90 gives null, while version 2.05 below gives a
            // setup.
            Assert.Null(await operation.ProcessSettings(device, Cdm(1, 50), null, operation.CallSettingsUi(), "VER CDM-15 1.90;"));
            var data = await operation.ProcessSettings(device, Cdm(1, 50), null, operation.CallSettingsUi(), "VER CDM-15 2.05;");
            var channels = data.Deserialize<stSetup>().PDSetupInfo.ChannelSetup;
            Assert.Equal((byte)3, channels[0].FilterSetup.FilterType);
            Assert.Equal((ushort)19900, channels[0].FreqLimits[0]);
            Assert.NotEqual(0, channels[1].FilterSetup.AFilterCoeff[13]);
            // Channel 2 is longer than the threshold, so frequency filtering and filter type stay
            // zero, as in the zeroed setup.
            Assert.Equal((byte)0, channels[2].EnableFreqFiltering);
            Assert.Equal((byte)0, channels[2].FilterSetup.FilterType);
            Assert.True(CrcHolds(data));
        }

        private static TdmSetup Tdm(ushort id, byte master, float sensitivity)
        {
            // As in Cdm, the setup is zeroed and only identity, master flag and channel 1
            // sensitivity are set. The id also fills the last IP byte, so Tdm(11, …) has IP4 11.
            var setup = new byte[System.Runtime.InteropServices.Marshal.SizeOf<TdmSetup>()].Deserialize<TdmSetup>();
            setup.SetupInfo.DeviceID = id;
            setup.SetupInfo.IP4 = (byte)id;
            setup.SetupInfo.ClientServer[0] = master;
            setup.PDSetupInfo.ChannelInfo[1].ChannelSensitivity = sensitivity;
            setup.DeviceIDSetup.DeviceNumber = id;
            return setup;
        }

        private async Task<ExportDevice> Stored(InvaObject obj, TdmSetup setup, bool archived)
        {
            // The device is inserted under the given object and marked online. Its setup goes into
            // dat_signals as a row of type 65536 with a save time one minute back.
            var device = new ExportDevice { Type = "GIS-DM", Name = "GIS-DM " + setup.SetupInfo.DeviceID };
            DataModelExtensions.InsertDevice(device, obj.Id, _db.ConnectionString);
            SqlExtensions.ExecuteNonQuery("update dat_device set online=1 where id_device=@id", new SimpleParameter("@id", device.Id));
            var data = setup.Serialize();
            if (archived)
            {
                using var stream = new MemoryStream();
                // The deflate stream is closed before ToArray so its output is flushed, and
                // leaveOpen keeps the memory stream readable after that.
                using (var deflate = new DeflateStream(stream, CompressionLevel.Optimal, true))
                    deflate.Write(data);
                data = stream.ToArray();
            }
            SqlExtensions.ExecuteNonQuery("insert into dat_signals (id_device, type, savetime, value, archived) values (@id, 65536, @time, @value, @archived)",
                new SimpleParameter("@id", device.Id), new SimpleParameter("@time", DateTime.Now.AddMinutes(-1)), new SimpleParameter("@value", data), new SimpleParameter("@archived", archived ? 1 : 0));
            // The rollback reloads the device's fields from the database rows written above.
            await device.RollbackAsync();
            return device;
        }

        [Fact]
        public async Task ConfigParser_ReadsTheStoredSetup_AndMultiDeviceSyncKeepsEachIdentity()
        {
            var obj = new InvaObject { Name = "Sync", Type = "AGGREGATE" };
            await obj.Insert();
            // The source is stored compressed and as master, and the target uncompressed and as
            // slave. This checks the parser on both storage forms and both modes.
            var source = await Stored(obj, Tdm(11, 1, 2.5f), true);
            var target = await Stored(obj, Tdm(12, 0, 1f), false);
            Assert.Equal(FiberOpticMode.Master, ConfigParserManager.Current.Get(source).FiberOpticMode);
            Assert.Equal(FiberOpticMode.Slave, ConfigParserManager.Current.Get(target).FiberOpticMode);

            var tree = InvaObject.BuildObjectTree();
            // This waits up to 10 000 ms for the target to appear in the tree, because the model
            // below looks devices up there.
            await DataUtility.GetDeviceOrWait(tree, target.UniqueDeviceNumber, 10000);
            var model = new MultipleDeviceSetupWindowViewModel(source, tree, null);
            Assert.IsType<GisDmMultipleConfig>(model.Plugin);
            // The model's device list must contain both stored devices, and it may also hold
            // others.
            Assert.Subset(model.Devices.Select(d => d.Source.Id).ToHashSet(), new HashSet<uint> { source.Id, target.Id });
            Assert.True(await model.LoadConfig());

            // The target's config is taken from the source: its identity fields stay 12, while the
            // master flag 1 and sensitivity 2.5 come from the source.
            var synced = (await model.Plugin.GetConfig(target)).Deserialize<TdmSetup>();
            Assert.Equal(((ushort)12, (byte)12, (uint)12), (synced.SetupInfo.DeviceID, synced.SetupInfo.IP4, synced.DeviceIDSetup.DeviceNumber));
            Assert.Equal((byte)1, synced.SetupInfo.ClientServer[0]);
            Assert.Equal(2.5f, synced.PDSetupInfo.ChannelInfo[1].ChannelSensitivity);
            Assert.True(CrcHolds(synced.Serialize()));
            // A device that is not in the tree, id 999999, makes Configure return false.
            Assert.False(await model.Plugin.Configure(source, new[] { Device(999999, "GIS-DM") }, synced.Serialize(), true));
        }
    }
}
