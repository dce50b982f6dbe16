/*
 * Loads a device's internal event log, either from the database row for a device id or from an XML
 * file, and exposes its entries newest first. Both loaders set IsBusy, assign Source, and then
 * call Update. Update refills Entries and derives Version and Serial. Setting Version or Serial
 * also refreshes Header, and FileName is built from Serial. SaveXml writes the current Source back
 * to XML.
 */
using JalvaRel.Data;
using MySql.Data.MySqlClient;
using netExtensionLib.Sql;
using netExtensionLib.Xml;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace JalvaRel.Management.Standard
{
    public class DeviceLogViewModel : BaseViewModel
    {
        private string _version;
        private string _serial;

        public ObservableCollection<DeviceLogEntryModel> Entries { get; } = new ObservableCollection<DeviceLogEntryModel>();

        public DeviceLogViewModel(uint deviceId, string deviceName)
        {
            this.DeviceId = deviceId;
            this.DeviceName = deviceName;
        }


        public string DeviceName { get; }
        public uint DeviceId { get; }
        public InternalDeviceLog Source { get; private set; }

        public string Version { get => _version; 
            // Header is built from Version and Serial, so both setters also raise a change for it.
            set { _version = value; OnPropertyChanged("Version"); OnPropertyChanged("Header"); } }

        public string Serial { get => _serial; 
            set { _serial = value; OnPropertyChanged("Serial"); OnPropertyChanged("Header"); } }

        public string Header
        {
            get
            {
                // Serial is shown only when Version is also present. Only a Serial gives just
                // DeviceName.
                if (!string.IsNullOrEmpty(this.Version) && !string.IsNullOrEmpty(this.Serial))
                    return this.DeviceName + " (" + this.Version + "), S/N: " + this.Serial;
                if (!string.IsNullOrEmpty(this.Version))
                    return this.DeviceName + " (" + this.Version + ")";
                return this.DeviceName;
            }
        }
        static string MakeValidFileName(string name)
        {
            string invalidChars = Regex.Escape(new string(Path.GetInvalidFileNameChars()));
            // The first alternative matches a trailing run of dots, together with any invalid
            // characters before them. The second matches each run of invalid characters. Each
            // match becomes a single "_", so Serial "A/B" gives "event-log-SN-A_B.xml".
            string invalidRegStr = string.Format(@"([{0}]*\.+$)|([{0}]+)", invalidChars);

            return Regex.Replace(name, invalidRegStr, "_");
        }
        /// <summary>
        /// A null Serial gives "event-log-SN-.xml".
        /// </summary>
        public string FileName { get => MakeValidFileName("event-log-SN-" + Serial + ".xml"); }

        public async Task LoadAsync()
        {
            try
            {
                this.IsBusy = true;
                // The database read runs on a worker thread. Exceptions reach the caller, while
                // finally still clears IsBusy.
                this.Source = await Task.Run(() => ReadDeviceLog(this.DeviceId));
                await this.Update();
            }
            catch
            {
                throw;
            }
            finally
            {
                this.IsBusy = false;
            }
        }
        public async Task FromFile(string fileName)
        {
            try
            {
                this.IsBusy = true;
                // Deserialization runs on the calling thread, and only the ordering in Update is
                // moved off it.
                this.Source = fileName.FileDeserializeAs<InternalDeviceLog>();
                await this.Update();
            }
            catch
            {
                throw;
            }
            finally
            {
                this.IsBusy = false;
            }
        }
        private async Task Update()
        {
            // Entries are cleared first, so a null Source leaves the list empty, and Version and
            // Serial keep their previous values.
            this.Entries.Clear();
            if (this.Source != null)
            {
                foreach (var item in await Task.Run(() => GetOrdered()))
                {
                    this.Entries.Add(item);
                }
                // Both values are upper-cased and their prefix word is removed. For example, "ver
                // 1.2" becomes "1.2", and "serial 123;" becomes "123" after trimming the
                // semicolons and spaces.
                this.Version = this.Source.Version?.ToUpperInvariant()?.Replace("VER", string.Empty)?.Trim();
                this.Serial = this.Source.Serial?.ToUpperInvariant()?.Replace("SERIAL", string.Empty)?.Trim(';')?.Trim();
            }
        }
        /// <summary>
        /// Сохраняет журнал в формате xml
        /// </summary>
        public async Task SaveXml(string path)
        {
            try
            {
                this.IsBusy = true;
                // Returning here still runs finally, so IsBusy is reset.
                if (this.Source == null)
                    return;

                await Task.Run(() => this.Source.FileSerializeAs(path));
            }
            catch
            {
                throw;
            }
            finally
            {
                this.IsBusy = false;
            }
        }

        private List<DeviceLogEntryModel> GetOrdered()
        {
            var data = new List<DeviceLogEntryModel>();
            if (this.Source != null)
            {
                // Entries are sorted by MaxTime, newest first, so entries with unparseable times
                // (MinValue) end up last.
                foreach (var item in this.Source.Entries.Select(e => new DeviceLogEntryModel(e)).OrderByDescending(e => e.MaxTime))
                {
                    data.Add(item);
                }
            }
            return data;
        }

        public static InternalDeviceLog ReadDeviceLog(uint deviceId)
        {
            using (var conn = new MySqlConnection(ConnectionManager.ConnectionString))
            {
                conn.Open();
                // The device id is passed as a parameter instead of being put into the query text.
                using (var cmd = new MySqlCommand("select id_log, dat_device_log.data from dat_device_log where id_device=@id_device", conn))
                {
                    cmd.Parameters.AddWithValue("@id_device", deviceId);
                    using (var table = cmd.ExecuteTable())
                    {
                        foreach (DataRow row in table.Rows)
                        {
                            var data = InternalDeviceLog.FromByteArray(row["data"] as byte[]);
                            data.Id = row.GetCellAs<long>("id_log");
                            // Only the first row found is used, and its id_log is copied into the
                            // result.
                            return data;
                        }
                    }
                }
            }
            // When the device has no log row, an empty log is returned instead of null.
            return new InternalDeviceLog();
        }
    }
}
