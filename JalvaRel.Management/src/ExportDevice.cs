/*
 * Holds one device row of the monitoring database with its tree of groups, and removes or reloads
 * that row through MySQL. XmlIgnore properties stay out of a .set template. A template therefore
 * carries name, type, culture, vendor, Modbus address, poll interval, offset and groups, but no
 * id, unique number, enable flag or owner. Remove works through the root groups before the row,
 * and RollbackAsync rereads the row off the calling thread before clearing HasChanges.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using MySql.Data.MySqlClient;

namespace JalvaRel.Management
{
    /// <summary>
    /// A device of the monitoring database (dat_device) with its group tree; also the root of a
    /// .set template.
    /// </summary>
    public class ExportDevice : AbstractUpdatable
    {
        [XmlIgnore]
        public uint Id { get; set; }

        public string Name { get; set; }
        public string Type { get; set; }
        public string Culture { get; set; }
        public string Vendor { get; set; }

        [XmlIgnore]
        public uint UniqueDeviceNumber { get; set; }

        public int ModbusAddress { get; set; }

        /// <summary>
        /// Poll interval, in seconds.
        /// </summary>
        public uint QuerySecondInterval { get; set; }

        /// <summary>
        /// Time offset of the device's clock (time_offset).
        /// </summary>
        public double ManualOffset { get; set; }

        [XmlIgnore]
        public bool IsEnabled { get; set; }

        [XmlIgnore]
        public bool IsVirtual { get; set; }

        [XmlIgnore]
        public uint VirtualDeviceId { get; set; }

        [XmlIgnore]
        public InvaObject Owner { get; set; }

        [XmlIgnore]
        public object Tag { get; set; }

        [XmlIgnore]
        public object ConfigParameters { get; set; }

        public ObservableCollection<ExportGroup> Children { get; set; } = new ObservableCollection<ExportGroup>();

        /// <summary>
        /// The root groups and everything under them.
        /// </summary>
        public IEnumerable<ExportGroup> GetAllGroups() => Children.SelectMany(g => new[] { g }.Concat(g.GetAllGroups()));

        /// <summary>
        /// Deletes the groups (with their registers), then the device row.
        /// </summary>
        public override async Task Remove()
        {
            // Groups are awaited one at a time; if one throws, the device row is not deleted.
            foreach (var group in Children)
            {
                await group.Remove();
            }
            var query = new QuickQuery();
            query.AddWhere("id_device", Id);
            // The delete runs inside Task.Run, off the calling thread.
            await Task.Run(() => query.Delete("dat_device"));
        }

        /// <summary>
        /// Reloads the device row.
        /// </summary>
        public override async Task RollbackAsync()
        {
            try
            {
                await Task.Run(() =>
                {
                    using (var connection = new MySqlConnection(ConnectionManager.ConnectionString))
                    {
                        connection.Open();
                        using (var command = new MySqlCommand("select * from dat_device where id_device=@id_device", connection))
                        {
                            command.Parameters.AddWithValue("@id_device", Id);
                            using (var reader = command.ExecuteReader())
                            {
                                // When no row has this Id, the properties keep their values, yet
                                // HasChanges is still cleared below.
                                if (reader.Read())
                                {
                                    Name = reader.GetString("s_name");
                                    Type = reader.GetString("s_type");
                                    // addr is read as an unsigned 16-bit value and widened into
                                    // the int property.
                                    ModbusAddress = reader.GetUInt16("addr");
                                    QuerySecondInterval = reader.GetUInt32("rate");
                                    // Any positive online value counts as enabled.
                                    IsEnabled = reader.GetInt32("online") > 0;
                                    ManualOffset = reader.GetDouble("time_offset");
                                    UniqueDeviceNumber = reader.GetUInt32("unique_number");
                                }
                            }
                        }
                    }
                });
                // Cleared only after a successful read. UpdateHasChanges raises the notification
                // that setting HasChanges does not.
                HasChanges = false;
                UpdateHasChanges();
            }
            catch (System.Exception e)
            {
                // Errors are reported and swallowed, so the awaiting caller never sees them.
                JalvaRel.Data.ExceptionManager.ProcessMessage(e);
            }
        }

        public override string ToString() => Name;
    }
}
