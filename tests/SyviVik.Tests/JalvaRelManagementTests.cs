/*
 * These tests check the object and device data model on the shared database, using devices
 * imported from the WDM template. They cover loading the object tree and saving, rolling back and
 * removing objects and registers. They also cover register addresses, export and re-import, live
 * values and the datasets saved from them, error statistics, the device event log, function
 * rebinding and the distributed measurement model. Each test imports its own object, so tests do
 * not share rows, and rollback is how a test reads back what the database holds.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using JalvaRel.Data;
using JalvaRel.Management;
using JalvaRel.Management.Standard;
using netExtensionLib.Dataset;
using netExtensionLib.Xml;
using Xunit;

namespace SyviVik.Tests
{
    [Collection("Database")]
    public class JalvaRelManagementTests
    {
        private readonly DatabaseFixture _db;

        public JalvaRelManagementTests(DatabaseFixture db)
        {
            _db = db;
        }

        /// <summary>
        /// Searches the registers of each group and subgroup; Single throws when no register, or
        /// more than one, has the name.
        /// </summary>
        private static ExportRegister Register(ExportDevice device, string name) =>
            device.GetAllGroups().SelectMany(g => g.Children).Single(r => r.Name == name);

        [Fact]
        public async Task ObjectTree_ImportedDeviceLoadsUnderItsObject_AndObjectsSaveRollBackAndRemove()
        {
            var root = new InvaObject { Name = "Company", Type = "COMPANY" };
            await root.Insert();
            // The object is imported under root so that owner and root links can be checked.
            var (obj, device) = await _db.ImportAsync("Substation", root);

            Assert.Equal(root.Id, obj.Owner.Id);
            Assert.Equal(root.Id, obj.GetRoot().Id);
            Assert.Same(obj, device.Owner);
            // These are the template's values: name, type, Modbus address 1 and query interval 5.
            Assert.Equal(("WDM hub", "WDM", 1, 5u), (device.Name, device.Type, device.ModbusAddress, device.QuerySecondInterval));
            // GetAllGroups flattens the tree, so the subgroup Sensor 1 follows its parent Sensors.
            Assert.Equal(new[] { "Data", "Sensors", "Sensor 1" }, device.GetAllGroups().Select(g => g.Name));
            Assert.Equal(new[] { "Errors", "Power", "Status", "Temperature", "Voltage" }, device.Children[0].Children.Select(r => r.Name));
            // Sensors holds no registers itself; its registers sit in Sensor 1, listed in stored
            // order with 201 before 200.
            Assert.Empty(device.Children[1].Children);
            Assert.Equal(new uint[] { 201, 200 }, device.Children[1].Subgroups[0].Children.Select(r => r.Address));
            Assert.Equal("201;1;==", device.Children[1].Subgroups[0].Settings.Single().Value);
            Assert.Equal(250, Register(device, "Voltage").Setpoints.Single().Value);
            // GotRegister finds Power in the Data group by its id.
            Assert.True(device.Children[0].GotRegister(Register(device, "Power").Id));
            Assert.Same(device, new[] { obj }.FindDevice(device.UniqueDeviceNumber));
            Assert.Equal("Sensor 1", new[] { obj }.FindGroupByRegister(Register(device, "Battery").Id).Name);

            // A freshly loaded object has no changes. Renaming it sets HasChanges, and a rollback
            // before Save restores the stored name.
            Assert.False(obj.HasChanges);
            obj.Name = "Renamed";
            Assert.True(obj.HasChanges);
            await obj.RollbackAsync();
            Assert.Equal("Substation", obj.Name);
            Assert.False(obj.HasChanges);
            obj.Name = "Renamed";
            obj.EquipmentType = JalvaRel.Utils.GeneralEquipmentType.NetworkUnknown;
            // After Save, the rollback reads back the saved name, and the equipment type is kept
            // as a single setting with value "0".
            await obj.Save();
            await obj.RollbackAsync();
            Assert.Equal("Renamed", obj.Name);
            Assert.Equal("0", obj.Settings.Single().Value);

            // Removing the root drops it from the tree and deletes the device's registers from
            // dat_item.
            await obj.Owner.Remove();
            Assert.DoesNotContain(InvaObject.BuildObjectTree(), o => o.Id == root.Id);
            Assert.Equal(0L, Convert.ToInt64(SqlExtensions.ExecuteScalar("select count(*) from dat_item where id_item=@id", new SimpleParameter("@id", Register(device, "Battery").Id))));

            // An edit while the devices load stays; a node whose devices were never loaded removes them too.
            var (other, otherDevice) = await _db.ImportAsync("Unloaded");
            var edited = InvaObject.BuildObjectTree().Single(o => o.Id == other.Id);
            // Reading Devices starts loading them, and the rename happens during that load. The
            // loop waits up to 100 × 50 ms for the load to end.
            _ = edited.Devices;
            edited.Name = "Edited";
            for (int i = 0; i < 100 && edited.IsLoading; i++)
                await Task.Delay(50);
            Assert.True(edited.HasChanges);
            // The device of another object that it links to stays.
            var (_, linked) = await _db.ImportAsync("Linked");
            // The linked device belongs to another object and is tied to this one only through
            // dat_device_virtual.
            SqlExtensions.ExecuteNonQuery("insert into dat_device_virtual (id_object, id_device) values (@o, @d)", new SimpleParameter("@o", other.Id), new SimpleParameter("@d", linked.Id));
            // The tree is built again, so the node removed here is a new instance with no devices
            // loaded.
            await InvaObject.BuildObjectTree().Single(o => o.Id == other.Id).Remove();
            Assert.Equal(0L, Convert.ToInt64(SqlExtensions.ExecuteScalar("select count(*) from dat_item where id_item=@id", new SimpleParameter("@id", Register(otherDevice, "Battery").Id))));
            Assert.Equal(1L, Convert.ToInt64(SqlExtensions.ExecuteScalar("select count(*) from dat_device where id_device=@id", new SimpleParameter("@id", linked.Id))));
        }

        [Fact]
        public async Task Registers_RollbackRestores_TakenAddressRefused_NextFreeAddress_InsertAndRemove()
        {
            var (obj, device) = await _db.ImportAsync("Registers");
            var temperature = Register(device, "Temperature");
            temperature.Name = "Changed";
            // The edits are not saved, so the rollback restores the name Temperature and address
            // 102.
            temperature.Address = 150;
            temperature.Setpoints.Clear();
            await temperature.RollbackAsync();
            Assert.Equal(("Temperature", 102u), (temperature.Name, temperature.Address));
            Assert.False(temperature.HasChanges);

            temperature.Address = 104;
            temperature.IsBlocked = true;
            temperature.Type104 = 7;
            // Save returns true, and the rollback then reads back the saved address, block flag
            // and Type104.
            Assert.True(await temperature.Save());
            await temperature.RollbackAsync();
            Assert.Equal((104u, true, 7), (temperature.Address, temperature.IsBlocked, temperature.Type104));

            var data = device.Children[0];
            // The next free address in Data is 107, counted from the register Power. In Sensor 1
            // it is 202, one above the highest address, 201.
            Assert.Equal(107u, data.GetAddress(new[] { obj }, out var last));
            Assert.Equal("Power", last.Name);
            Assert.Equal(202u, device.Children[1].Subgroups[0].GetAddress(new[] { obj }, out _));

            // The new register takes address 107, the free address found above.
            var added = new ExportRegister { Name = "Current", Address = 107, DataType = "FLOAT32", Units = "A", GroupId = data.Id, IsBlocked = true, Type104 = 3, SclPath = "LD0$MMXU1$MX" };
            await added.Insert();
            Assert.NotEqual(0u, added.Id);
            // A new register with only its Id set is filled entirely by the rollback, which shows
            // that the block flag, Type104 and SCL path were stored.
            var stored = new ExportRegister { Id = added.Id };
            await stored.RollbackAsync();
            Assert.Equal((true, 3, "LD0$MMXU1$MX"), (stored.IsBlocked, stored.Type104, stored.SclPath));
            added.Address = 103;
            // Address 103 already belongs to another register, so Save throws.
            await Assert.ThrowsAsync<Exception>(() => added.Save());
            await added.Remove();
            // After Remove, the rollback finds no row and leaves the unsaved name as it is.
            added.Name = "Gone";
            await added.RollbackAsync();
            Assert.Equal("Gone", added.Name);
        }

        [Fact]
        public async Task ExportThenImport_GivesTheSameTree()
        {
            var (obj, device) = await _db.ImportAsync("Export");
            var file = Path.Combine(Path.GetTempPath(), $"export-{device.Id}.set");
            // Export with culture "ru" and a vendor writes both into the exported device, as the
            // deserialized file shows.
            DataModelExtensions.Export(device.Id, file, _db.ConnectionString, true, "ru", "Vendor");
            var exported = file.FileDeserializeAs<ExportDevice>();
            Assert.Equal(("ru", "Vendor"), (exported.Culture, exported.Vendor));

            // The exported file is imported back under the same object. PrepareDevice then loads
            // both copies, and their serialized forms and exports must match, so export and import
            // keep the whole tree, including Power's function code "u*i".
            var copy = DataModelExtensions.InsertDevice(file, obj.Id, _db.ConnectionString, true);
            File.Delete(file);
            var first = DataModelExtensions.PrepareDevice(null, device.Id, _db.ConnectionString, true);
            var second = DataModelExtensions.PrepareDevice(null, copy.Id, _db.ConnectionString, true);
            Assert.Equal(first.StringSerializeAs(), second.StringSerializeAs());
            Assert.Equal("u*i", Register(second, "Power").Function.Code);
            Assert.Equal(DataModelExtensions.Export(device.Id, _db.ConnectionString), DataModelExtensions.Export(copy.Id, _db.ConnectionString));
        }

        [Fact]
        public async Task LiveValues_AreWrittenReadRemovedAndSavedToAFile()
        {
            var (_, device) = await _db.ImportAsync("Values");
            var humidity = Register(device, "Humidity");
            var time = new DateTime(2026, 12, 1, 10, 0, 0);
            // Two values are written, and GetValue returns the later one with state -1.
            humidity.SetValue(time, 40);
            humidity.SetValue(time.AddMinutes(1), 45.5);
            var value = humidity.GetValue();
            Assert.Equal((45.5, time.AddMinutes(1), -1), (value.Value, value.Time, value.State));
            Register(device, "Status").SetValue(time, 2);

            var file = Path.GetTempFileName();
            // The saved dataset holds channels 100 and 200 plus the COMMON channel. Humidity's
            // value reaches channel 200 as a float under "V", and the device type sits in COMMON
            // under "Type".
            await device.SaveDeviceDataAsync(file, "Values", "Tests");
            var ds = MultipurposeDataset.Parse(File.ReadAllBytes(file));
            File.Delete(file);
            Assert.Equal(new ushort[] { 100, 200, DeviceValueList.COMMON }, ds.Channels.Keys);
            Assert.Equal(45.5f, BitConverter.ToSingle(ds.Channels[200].Parameters["V"].Data));
            Assert.Equal("WDM", Encoding.UTF8.GetString(ds.Channels[DeviceValueList.COMMON].Parameters["Type"].Data));

            // After RemoveValues the register has no value, so GetValue returns null.
            humidity.RemoveValues();
            Assert.Null(humidity.GetValue());
        }

        [Fact]
        public async Task Statistics_NameTheActiveErrors_AndTheArchiveTimes()
        {
            var (_, device) = await _db.ImportAsync("Statistics");
            var time = new DateTime(2026, 12, 5, 12, 0, 0);
            // The error register is written first, and the status has no value yet.
            Register(device, "Errors").SetValue(time, 1);
            var statistics = new StatisticsWindowViewModel(device);
            await statistics.Load();
            Assert.Equal(new[] { "Memory error" }, statistics.Errors);
            // Once the status is set, the list grows to two entries, with power supply failure
            // first.
            Register(device, "Status").SetValue(time, 2);
            // There are two rows of type 1 and one of type 65536. The type 1 rows give the
            // earliest and latest dataset times, and the type 65536 row gives the last poll time.
            foreach (var (type, at) in new[] { (1, time.AddDays(-2)), (1, time.AddDays(-1)), (65536, time) })
                SqlExtensions.ExecuteNonQuery("insert into dat_signals (id_device, type, savetime) values (@id, @type, @time)",
                    new SimpleParameter("@id", device.Id), new SimpleParameter("@type", type), new SimpleParameter("@time", at));

            await statistics.Load();
            Assert.Equal(new[] { "Power supply failure", "Memory error" }, statistics.Errors);
            Assert.Equal((time.AddDays(-2), time.AddDays(-1), time), (statistics.MinDatasetTime, statistics.MaxDatasetTime, statistics.MaxPoll));
        }

        [Fact]
        public async Task DeviceLog_LoadsNewestFirst_AndRoundTripsThroughXml()
        {
            var (_, device) = await _db.ImportAsync("Log");
            // The header is built from these fields: version "ver 1.2a" is shown as 1.2A, and the
            // second field of the serial, 123, is shown as the S/N. LastTime "bad" is not a valid
            // time.
            var log = new InternalDeviceLog { Version = "ver 1.2a", Serial = "serial;123;" };
            log.Entries.Add(new DeviceLogEntry { Id = 1, Code = 5, Desc = "Start", Repeat = 1, Time = "2026-01-01 00:00:00", LastTime = "bad" });
            log.Entries.Add(new DeviceLogEntry { Id = 2, Code = 6, Desc = "Alarm", Repeat = 2, Time = "2026-01-02 00:00:00", LastTime = "2026-02-01 00:00:00" });
            SqlExtensions.ExecuteNonQuery("insert into dat_device_log (id_device, data) values (@id, @data)",
                new SimpleParameter("@id", device.Id), new SimpleParameter("@data", Encoding.UTF8.GetBytes(log.StringSerializeAs())));

            var model = new DeviceLogViewModel(device.Id, "Hub");
            await model.LoadAsync();
            Assert.Equal("Hub (1.2A), S/N: 123", model.Header);
            // Entries are listed newest first, so Alarm comes before Start.
            Assert.Equal(new[] { "Alarm", "Start" }, model.Entries.Select(e => e.Desc));

            var file = Path.Combine(Path.GetTempPath(), model.FileName);
            await model.SaveXml(file);
            // Saving to a path that runs through a file fails with an IOException.
            await Assert.ThrowsAnyAsync<IOException>(() => model.SaveXml(Path.Combine(file, "missing", "log.xml")));
            var reread = new DeviceLogViewModel(device.Id, "Hub");
            await reread.FromFile(file);
            File.Delete(file);
            // The reread log keeps each entry's code and MaxTime, and its file name is built from
            // the serial 123.
            Assert.Equal(model.Entries.Select(e => (e.Code, e.MaxTime)), reread.Entries.Select(e => (e.Code, e.MaxTime)));
            Assert.Equal("event-log-SN-123.xml", reread.FileName);
        }

        [Fact]
        public async Task FunctionReplacement_RebindsToADeviceOfTheParent()
        {
            var parent = new InvaObject { Name = "Plant", Type = "SUBDIVISION" };
            await parent.Insert();
            var (_, device) = await _db.ImportAsync("Rebind");
            var (_, other) = await _db.ImportAsync("Other", parent);
            var power = Register(device, "Power");
            // Power gets one variant for variable u: a WDM device at address 103.
            power.Settings = new ExportRegisterSettings();
            power.Settings.Variants.Add(new FunctionVariant { Variable = "u", DeviceType = "WDM", Address = 103 });
            power.SetSettings();
            await power.ClearRegisterFunc(_db.ConnectionString);
            // The function is saved bound to the unknown device key 999999, so the model has to
            // offer a new binding.
            power.Function.Variables[0].DeviceKey = 999999;
            await power.SaveRegisterFunc(_db.ConnectionString);

            var tree = InvaObject.BuildObjectTree();
            var fresh = (await DataUtility.GetDeviceOrWait(tree, device.UniqueDeviceNumber, 10000));
            var plant = tree.Single(o => o.Id == parent.Id);
            await DataUtility.GetDeviceOrWait(tree, other.UniqueDeviceNumber, 10000);
            // The model is opened with Plant as parent, and Plant holds only the object Other. Its
            // device becomes both the single candidate and the preselected device.
            var model = new FunctionReplacementWindowViewModel(fresh, tree, plant);
            await model.Init();
            var item = model.Groups.Single().Items.Single();
            Assert.Equal(("Data/Power", "u"), (model.Groups[0].Name, item.Key));
            Assert.Equal(other.Id, item.Devices.Single().Id);
            Assert.Same(item.Devices[0], item.Device);
            // Save rebinds u to Other's unique number and takes the variant's address 103, as the
            // rollback below shows.
            await model.Save();

            await power.RollbackAsync();
            Assert.Equal((other.UniqueDeviceNumber, 103u), (power.Function.Variables[0].DeviceKey, power.Function.Variables[0].Address));

            var variants = new VariableVariantWindowViewModel(tree, power, power.Function.Variables[0]);
            Assert.True(variants.IsEnabled);
            Assert.Single(variants.Items);
            power.Function.Variables[0].Address = 104;
            // Changing the variable's address to 104 and calling TryAddExisting adds a second item
            // in the background, and the loop waits up to 5 s for it.
            variants.TryAddExisting();
            for (int i = 0; i < 100 && variants.Items.Count == 1; i++)
                await Task.Delay(50);
            Assert.Equal(104, variants.Items[1].Address);
        }

        [Fact]
        public async Task DistributionModel_ReadsObjectsSegmentsAndJoints()
        {
            // A fresh name for each run keeps the Single lookup below unique in a database that is
            // reused across runs.
            var name = "Line " + Guid.NewGuid();
            SqlExtensions.ExecuteNonQuery("insert into distributed_measure_object (phase, s_name) values (2, @name)", new SimpleParameter("@name", name));
            var id = SqlExtensions.ExecuteScalar("select id from distributed_measure_object where s_name=@name", new SimpleParameter("@name", name));
            // Segments are inserted with order 2 first, and reading them back sorts them by order,
            // giving first, then second.
            foreach (var (segment, order) in new[] { ("second", 2), ("first", 1) })
                SqlExtensions.ExecuteNonQuery("insert into distributed_segment (id_distributed_object, id_device, device_channel, s_name, segment_start, segment_end, `order`, `offset`) values (@id, 1, 0, @name, 0, 10, @order, 0)",
                    new SimpleParameter("@id", id), new SimpleParameter("@name", segment), new SimpleParameter("@order", order));
            // The joint is attached to segment first, and joint_type 3 reads back as CableToAir.
            SqlExtensions.ExecuteNonQuery("insert into distributed_segment_joint (id_segment, distance, s_name, joint_type, width) select id, 5, 'joint', 3, 1 from distributed_segment where s_name='first' and id_distributed_object=@id",
                new SimpleParameter("@id", id));

            var line = DistMeasureObject.GetAll().Single(o => o.Name == name);
            // Phase value 2 maps to DistMeasurePhase.C.
            Assert.Equal(DistMeasurePhase.C, line.Phase);
            Assert.Equal(new[] { "first", "second" }, line.Segments.Select(s => s.Name));
            Assert.Equal(DistJointType.CableToAir, line.Segments[0].Joints.Single().Type);
            // SwitchOrder swaps the two order values, 1 and 2.
            line.Segments[0].SwitchOrder(line.Segments[1]);
            Assert.Equal((2, 1), (line.Segments[0].Order, line.Segments[1].Order));

            // After the XML round trip, CheckOwners sets the owner links again, so the joint
            // points at its own segment.
            var collection = new DistMeasureObjectCollection { Items = { line } }.StringSerializeAs().StringDeserializeAs<DistMeasureObjectCollection>();
            collection.CheckOwners();
            Assert.Same(collection.Items[0].Segments[0], collection.Items[0].Segments[0].Joints[0].Owner);
        }

        [Fact]
        public void Templates_AndDeviceTypes_AreReadFromTheProgramFolder()
        {
            // Refresh rescans the template folder. Exactly one template, the WDM file, is
            // expected, with its path as Tag.
            TemplateManager.Refresh();
            var template = TemplateManager.Templates.Single();
            Assert.Equal(("WDM hub", DatabaseFixture.Template), (template.Name, template.Tag));
            Assert.Equal("WDM hub", DeviceTypeCollection.Current.GetNameOrDefault("WDM"));
            // An unknown type name comes back unchanged.
            Assert.Equal("OTHER", DeviceTypeCollection.Current.GetNameOrDefault("OTHER"));
        }
    }
}
