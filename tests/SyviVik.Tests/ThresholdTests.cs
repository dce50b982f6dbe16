/*
 * Checks how a downloaded hub's threshold settings become ThresholdControl items, how templates
 * assign slaves to groups and registers, and how the template editor imports and saves templates.
 * Each test starts from a restarted hub of the shared "Device" fixture, downloaded through a main
 * view model whose error callback ignores errors. Edits to items are expected to reach
 * CurrentSettings at once, and an Upload followed by a Download must bring them back unchanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using JalvaRel.Wdm.Plugins;
using netExtensionLib.Xml;
using SyviVik.DataModel;
using SyviVik.ViewModels;
using Xunit;

namespace SyviVik.Tests
{
    [Collection("Device")]
    public class ThresholdTests
    {
        private readonly DeviceFixture _device;

        public ThresholdTests(DeviceFixture device)
        {
            _device = device;
            _device.Restart();
        }

        /// <summary>
        /// Downloads a new TCP hub so that its settings, slaves and threshold list are filled
        /// before a test uses them.
        /// </summary>
        private async Task<HostDevice> Downloaded()
        {
            var hub = _device.TcpDevice();
            await new MainWindowViewModel(e => Task.CompletedTask).Download(hub);
            return hub;
        }

        [Fact]
        public async Task ThresholdList_IsBuiltFromTheSettings_AndWrittenBackOnEachChange()
        {
            var hub = await Downloaded();
            var control = hub.ThresholdControl;
            var first = Assert.Single(control.Items);
            // The single threshold read from the hub warns when the value rises above 30.
            Assert.Equal((ThresholdViewModelType.Value, 30f, ThresholdViewModelLevel.Warning, ThresholdViewModelSign.More), (first.Type, first.Value, first.Level, first.Sign));
            // Groups are offered per slave type, in the order shown.
            Assert.Equal(new[] { "WS-T", "WS-H" }, first.Groups.Select(g => g.SlaveType));
            Assert.Equal("Temperature", first.SelectedGroup.SelectedRegister.ToString());

            // The first item switches to an address source, and an added second item to group 2 at
            // alarm level. Together they must mark the hub as having setting changes.
            first.Type = ThresholdViewModelType.Address;
            first.Address = 10101;
            control.AddNew();
            control.Items[1].Type = ThresholdViewModelType.Group;
            control.Items[1].Group = 2;
            control.Items[1].Level = ThresholdViewModelLevel.Alarm;
            Assert.True(hub.HasSettingsChanges);
            // Upload then Download checks that the edits survive a round trip through the hub.
            await MainWindowViewModel.Upload(hub);
            await new MainWindowViewModel(e => Task.CompletedTask).Download(hub);

            var kept = hub.ThresholdControl.Items;
            Assert.Equal((ThresholdViewModelType.Address, (ushort)10101), (kept[0].Type, kept[0].Address));
            Assert.Equal((ThresholdViewModelType.Group, (ushort)2, ThresholdViewModelLevel.Alarm), (kept[1].Type, kept[1].Group, kept[1].Level));
            // Removing an item writes the list back at once, leaving one threshold in the common
            // settings with no further upload.
            hub.ThresholdControl.Remove(kept[0]);
            Assert.Single(hub.CurrentSettings.GetThresholds(HostDevice.COMMON).Thresholds);
        }

        [Fact]
        public async Task Template_AppliedToSlaves_GivesTheGroupsAndRegisters()
        {
            var hub = await Downloaded();
            // With an empty user list, the plugin's own template is selected, and it has two
            // sensors.
            var template = new ThresholdTemplateWindowViewModel(hub, new List<SlaveThresholdTemplate>());
            Assert.Equal("Transformer windings", template.SelectedTemplate.Name);
            Assert.Equal(new[] { "Windings/Phase A", "Windings/Phase B" }, template.Sensors.Select(s => s.Name));
            // Only the slave with serial 1 is offered for the first sensor.
            Assert.Equal(new uint[] { 1 }, template.Sensors[0].Slaves.Select(s => s.Serial));
            template.Sensors[0].SelectedSlave = hub.Slaves[0];
            template.Sensors[1].SelectedSlave = hub.Slaves[0];
            // Setup replaces the items with one group threshold: alarm above 90, with slaves
            // placed in groups 1 and 2.
            hub.ThresholdControl.Setup(template);

            var threshold = Assert.Single(hub.ThresholdControl.Items);
            Assert.Equal((true, (ushort)1, 90f, ThresholdViewModelLevel.Alarm, ThresholdViewModelSign.More), (threshold.IsGroup, threshold.Source.Group, threshold.Source.Reference, threshold.Level, threshold.Sign));
            Assert.Equal(((ushort)1, (ushort)2), (hub.Slaves[0].Group, hub.Slaves[1].Group));
            Assert.Equal(new[] { ("WS-T", (ushort)1), ("WS-H", (ushort)2) }, threshold.Groups.Select(g => (g.SlaveType, g.Group)));
            // The group's registers are the first slave's, ending with the timeout register.
            Assert.Equal(new[] { "Temperature", "Battery", "RSSI", JalvaRel.Wdm.DataModel.ModbusRegisterModel.TimeoutRegister }, threshold.SelectedGroup.Registers.Select(r => r.Modbus.Name));

            // A second template puts the humidity sensor into group 1: its threshold takes the
            // humidity register, not that of the temperature sensor the first one put there.
            var room = new SlaveThresholdTemplate { Type = "WDM", Name = "Humidity room" };
            room.Groups.Add(new SlaveThresholdGroup { Name = "Room", Threshold = 80, More = true });
            room.Groups[0].Items.Add(new SlaveThresholdGroupItem { Name = "Humidity", Types = "WS-H" });
            template = new ThresholdTemplateWindowViewModel(hub, new List<SlaveThresholdTemplate> { room });
            // The user template sits at index 1, after the plugin's own template.
            template.SelectedTemplate = template.Templates[1];
            template.Sensors[0].SelectedSlave = hub.Slaves[1];
            hub.ThresholdControl.Setup(template);
            threshold = Assert.Single(hub.ThresholdControl.Items);
            // The threshold takes its scale 0.1 and unsigned flag from the chosen humidity
            // register.
            Assert.Equal(("WS-H", "Humidity", 0.1, false), (threshold.SelectedGroup.SlaveType, threshold.SelectedGroup.SelectedRegister.Modbus.Name, threshold.Source.A, threshold.Source.IsSigned));
        }

        [Fact]
        public async Task Editor_SavesTheChosenSignal_AndRefusesAnItemWithoutOne()
        {
            var hub = await Downloaded();
            // The file is written from the plugin's first template so that Import has a known
            // template to read.
            var file = Path.Combine(Directory.CreateTempSubdirectory("templates").FullName, "t.xml");
            HostDevicePluginManager.Get("WDM", out var info);
            new List<SlaveThresholdTemplate> { info.ThresholdTemplates[0] }.FileSerializeAs(file);
            var editor = new ThresholdTemplateEditorViewModel(new List<SlaveThresholdTemplate>(), hub);
            editor.Import(file);
            var item = editor.Templates.Single().Groups[0].Items[0];
            // The imported item gets a SensorOption that resolves the WS-T type to Temperature.
            var option = Assert.IsType<SensorOption>(item.SelectedOption);
            Assert.Equal(("WS-T", "Temperature"), (option.Source.TemplateKey, option.SelectedSignal.Name));
            // Options are listed in name order.
            Assert.Equal(new[] { "Humidity sensor", "Temperature sensor" }, item.Options.Select(o => o.ToString()));

            option.SelectedSignal = option.Signals.Single(s => s.Name == "Battery");
            ((SensorOption)editor.Templates[0].Groups[0].Items[1].SelectedOption).SelectedSignal = null;
            // Save refuses while the second item has no signal. The first item keeps the address
            // and types it was imported with.
            Assert.Equal("No parameter selected", Assert.Throws<Exception>(() => editor.Save()).Message);
            Assert.Equal((1, "WS-T"), (item.Address, item.Types));

            // A hub type without thresholds opens the user's templates with no sensors to choose.
            var logger = new ThresholdTemplateEditorViewModel(SerializationExtension.FileDeserializeAs<List<SlaveThresholdTemplate>>(file), new HostDevice { Type = "WDM-L" });
            Assert.Empty(logger.Templates.Single().Groups[0].Items[0].Options);
        }
    }
}
