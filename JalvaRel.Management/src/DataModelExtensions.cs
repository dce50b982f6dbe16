/*
 * Moves device trees between a MySQL database and an in-memory model of devices, groups and
 * registers, and searches that model. Reading starts at PrepareDevice. It loads the dat_device
 * row, then PrepareGroup walks dic_group through parent_id links and calls LoadRegisters on each
 * leaf group to attach registers, setpoints, functions and, optionally, settings. The Export
 * overloads wrap this load and serialize the result. Writing goes the other way: InsertDevice adds
 * the device row, and InsertGroup recurses through the group tree, calling InsertRegister for each
 * register. RegisterCache, a static per-group register store, is replaced by ClearCache both
 * before and after each Export call.
 */
using MySql.Data.MySqlClient;
using netExtensionLib.Sql;
using netExtensionLib.Xml;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace JalvaRel.Management
{   
    /// <summary>
    /// All state lives in the two static fields below, which are shared by every caller in the
    /// process.
    /// </summary>
    public static class DataModelExtensions
    {
        public static object locker = new object();
        /// <summary>
        /// Maps a group id to the registers loaded for it. LoadRegisters fills an entry on a miss
        /// and reads from it on a hit, so within one export a group id met twice yields the same
        /// register instances. The setter is private, and ClearCache swaps in a new dictionary
        /// rather than emptying this one.
        /// </summary>
        public static ConcurrentDictionary<uint, ConcurrentBag<ExportRegister>> RegisterCache { get; private set; } = new ConcurrentDictionary<uint, ConcurrentBag<ExportRegister>>();
        /// <summary>
        /// Loads the device with PrepareDevice, stamps culture and vendor on it and writes it to
        /// filename through FileSerializeAs. allFunctions is passed down to LoadRegisters, where it
        /// decides whether register settings and functions whose variables point at other devices
        /// are loaded too.
        /// </summary>
        public static void Export(uint deviceId, string filename, string connectionString,bool allFunctions, string culture,string vendor)
        {
            // Starting from an empty cache keeps registers from an earlier export from being
            // reused for this device.
            ClearCache();
            try
            {
                var device = PrepareDevice(RegisterCache, deviceId, connectionString, allFunctions);
                device.Culture = culture;
                device.Vendor = vendor;
                device.FileSerializeAs(filename);
            }
            finally
            {
                // The finally block clears the cache even when loading or writing throws, so the
                // loaded registers are not kept reachable from the static field.
                ClearCache();
            }
        }

        /// <summary>
        /// Performs the same load with allFunctions left false and no culture or vendor set, and
        /// returns the serialized text instead of writing a file.
        /// </summary>
        public static string Export(uint deviceId, string connectionString)
        {
            ClearCache();
            try
            {
                return PrepareDevice(RegisterCache, deviceId, connectionString).StringSerializeAs();
            }
            finally
            {
                ClearCache();
            }
        }
        /// <summary>
        /// Searches every device from GetAllDevices of each object and the direct Children of each
        /// of its groups. Returns the first register whose Id equals itemId, or null when none
        /// matches. The search goes by object order, then device order, then group order, so when
        /// Ids repeat the earliest one found wins.
        /// </summary>
        public static ExportRegister FindItem(this IEnumerable<InvaObject> allObjects, uint itemId)
        {
            foreach (var device in allObjects.SelectMany(o => o.GetAllDevices()))
            {
                foreach (var item in device.GetAllGroups().SelectMany(g => g.Children).Where(c => c.Id == itemId))
                {
                    return item;
                }
            }
            return null;
        }
        /// <summary>
        /// Uses the same traversal as FindItem but returns the first group, in GetAllGroups order,
        /// whose own Children hold a register with Id signalId. Returns null when no group does.
        /// </summary>
        public static ExportGroup FindGroupByRegister(this IEnumerable<InvaObject> allObjects, uint signalId)
        {
            foreach (var device in allObjects.SelectMany(o => o.GetAllDevices()))
            {
                foreach (var group in device.GetAllGroups().Where(g => g.Children.Any(c => c.Id == signalId)))
                {
                    return group;
                }
            }
            return null;
        }
        /// <summary>
        /// Returns the first device that has any group directly holding a register with Id
        /// registerId, or null. The match uses Id, not object identity.
        /// </summary>
        public static ExportDevice FindDeviceByRegister(this IEnumerable<InvaObject> allObjects, uint registerId)
        {
            foreach (var device in allObjects.SelectMany(o => o.GetAllDevices()))
            {
                if (device.GetAllGroups().SelectMany(g => g.Children).Any(c => c.Id == registerId))
                {
                    return device;
                }
            }
            return null;
        }
        /// <summary>
        /// Looks a device up by UniqueDeviceNumber, not by Id, scanning the Devices list of each
        /// object that GetAllObjects yields. The first match wins, and the result is null when key
        /// is absent.
        /// </summary>
        public static ExportDevice FindDevice(this IEnumerable<InvaObject> obj, uint key)
        {
            foreach (var objx in obj.SelectMany(o => o.GetAllObjects()))
            {
                var result = objx.Devices.FirstOrDefault(d => d.UniqueDeviceNumber == key);
                if (result != null)
                {
                    return result;
                }
            }
            return null;
        }
        /// <summary>
        /// Returns the group's ParentDevice when it is set. PrepareDevice sets it only on root
        /// groups, and PrepareGroup passes null for every subgroup, so subgroups always take the
        /// scan below. The scan looks for a device whose groups include one with the same Id.
        /// </summary>
        public static ExportDevice FindDevice(this IEnumerable<InvaObject> obj, ExportGroup group)
        {
            if (group.ParentDevice != null)
            {
                return group.ParentDevice;
            }
            // Each device is paired with its group list so that the match can return the device.
            // FirstOrDefault yields null when no pair matches.
            var result = obj
                .SelectMany(o => o.GetAllDevices())
                .Select(d => new { D = d, G = d.GetAllGroups() })
                .FirstOrDefault(p => p.G.Any(g => g.Id == group.Id));

            if (result != null)
            {
                return result.D;
            }
            return null;
        }
        /// <summary>
        /// Finds the group that contains group. PrepareGroup sets ParentGroup on every subgroup and
        /// leaves it null on roots. When it is null, this scans for a group whose Subgroups hold
        /// this exact instance. The scan compares references, not Ids, so a separate copy with an
        /// equal Id is not found, and a root group yields null.
        /// </summary>
        public static ExportGroup FindGroup(this IEnumerable<InvaObject> obj, ExportGroup group)
        {
            if (group.ParentGroup != null)
            {
                return group.ParentGroup;
            }
            foreach (var device in obj.SelectMany(o => o.GetAllDevices()))
            {
                foreach (var g in device.GetAllGroups().Where(g => g.Subgroups.Any(c => c == group)))
                {
                    return g;
                }
            }
            return null;
        }
        /// <summary>
        /// Returns the first group that directly holds a register with register's Id. Because the
        /// match uses Id, a register instance from a different load still finds its group.
        /// </summary>
        public static ExportGroup FindGroup(this IEnumerable<InvaObject> obj, ExportRegister register)
        {
            foreach (var device in obj.SelectMany(o => o.GetAllDevices()))
            {
                foreach (var group in device.GetAllGroups().Where(g => g.Children.Any(c => c.Id == register.Id)))
                {
                    return group;
                }
            }
            return null;
        }
        /// <summary>
        /// Returns device.Owner when it is set. Otherwise returns the first object from
        /// GetAllObjects whose Devices contain one with both the same Id and the same IsVirtual
        /// flag. Both values must match, so a virtual device and a real one that share an Id are
        /// kept apart.
        /// </summary>
        public static InvaObject FindObject(this IEnumerable<InvaObject> obj, ExportDevice device)
        {
            if (device.Owner != null)
            {
                return device.Owner;
            }
            foreach (var objx in obj.SelectMany(o => o.GetAllObjects()))
            {
                if (objx.Devices.Any(d => d.Id == device.Id && d.IsVirtual == device.IsVirtual))
                {
                    return objx;
                }
            }
            return null;
        }
        /// <summary>
        /// True when any group of device directly holds a register with register's Id. The match is
        /// by Id, not by reference.
        /// </summary>
        public static bool HasRegister(this ExportDevice device, ExportRegister register)
        {
            return device.GetAllGroups().SelectMany(g => g.Children).Any(c => c.Id == register.Id);
        }
        /// <summary>
        /// Copies the dat_item row at the reader's current position into register and returns the
        /// same instance. Optional columns are probed with HasColumn, so one method serves both the
        /// plain dat_item query in RollbackRegister and the joined query in LoadRegisters, which
        /// adds the block column.
        /// </summary>
        public static ExportRegister InitRegister(MySqlDataReader reader,ExportRegister register)
        {
            register.Id = reader.GetUInt32("id_item");
            register.Name = reader.GetString("s_name");
            register.AdditionalName = reader.GetString("s_iecname");
            register.Address = reader.GetUInt32("addr");
            register.A = reader.GetFloat("scale_A");
            register.B = reader.GetFloat("scale_B");
            register.Min = reader.GetFloat("min");
            register.Max = reader.GetFloat("max");
            register.DataType = reader.GetString("s_datatype");
            register.Units = reader.GetString("s_units");
            register.TrendColor = reader.GetString("trend_s_color");
            register.TrendGroup = reader.GetString("trend_s_group");
            register.TrendWidth = reader.GetDouble("trend_line_width");
            register.TrendFigure = reader.GetInt32("trend_figure_point");
            if (reader.HasColumn("create_message"))
            {
                // Any positive value counts as true; 0 and negative values give false.
                register.CreateMessage = reader.GetInt16("create_message") > 0;
            }
            // Channel is set only for a non-null value. Otherwise the register keeps whatever
            // Channel it already had, which matters when RollbackRegister reloads an existing
            // instance.
            if (reader.HasColumn("channel") && !reader.IsNull("channel"))
            {
                register.Channel = reader.GetInt32("channel");
            }
            // The block column exists only in the LoadRegisters join, where it is non-null when a
            // dat_item_block row exists. IsBlocked is never set back to false here;
            // RollbackRegister sets it separately.
            if (reader.HasColumn("block") && !reader.IsNull("block"))
            {
                register.IsBlocked = true;
            }
            // Unlike Channel, SclPath is reset to null when the column is absent or null, so a
            // reload does not keep a stale path.
            if (reader.HasColumn("sclpath") && !reader.IsNull("sclpath"))
            {
                register.SclPath = reader.GetString("sclpath");
            }
            else
            {
                register.SclPath = null;
            }
            return register;
        }
        /// <summary>
        /// Parameterized insert for one register row. InsertRegister must bind every parameter
        /// named here.
        /// </summary>
        const string REGISTERINSERT = "INSERT INTO dat_item (id_group, s_name, s_iecname, addr, s_datatype, scale_A, scale_B, s_units, min, max, trend_s_group,trend_s_color, trend_line_width, trend_figure_point, id_algo, channel,create_message,sclpath) VALUES (@id_group, @s_name, @s_iecname, @addr, @s_datatype, @scale_A, @scale_B, @s_units, @min, @max, @trend_s_group, @trend_s_color, @trend_line_width, @trend_figure_point, @id_algo,@channel,@create_message,@sclpath)";
        /// <summary>
        /// Deserializes a device template from templatePath and inserts it under object idObject,
        /// letting InsertDevice choose the unique number. The returned device carries the database
        /// Ids assigned during the insert.
        /// </summary>
        public static ExportDevice InsertDevice(string templatePath, uint idObject, string connectionString, bool checkName)
        {
            var result = templatePath.FileDeserializeAs<ExportDevice>();
            InsertDevice(result, idObject, connectionString);
            return result;
        }
        /// <summary>
        /// Writes device as a new dat_device row under idObject and then inserts its group tree.
        /// The new auto-increment Ids are written back into the device, its groups, registers,
        /// functions and setpoints, so afterwards the model matches the inserted rows. Each
        /// InsertGroup and InsertRegister call opens its own connection and no transaction spans
        /// them, so a failure partway leaves the rows already written.
        /// </summary>
        public static void InsertDevice(ExportDevice device, uint idObject, string connectionString,uint ?desiredUniqueKey=null)
        {
            // Decimation algorithm names keyed by id are read once and passed down to every
            // InsertGroup and InsertRegister call.
            var algos = new Dictionary<uint, string>();
            using (var connection = new MySqlConnection(connectionString))
            {
                connection.Open();
                using (var commandAlgos = new MySqlCommand("SELECT  * from dic_decimation_algo", connection))
                using (var readerAlgos = commandAlgos.ExecuteReader())
                {
                    while (readerAlgos.Read())
                    {
                        algos.Add(readerAlgos.GetUInt32("id_decimation_algo"), readerAlgos.GetString("e_value"));
                    }
                }
                //we will find unique key;
                uint uniqueKey = 1;
                // Picks unique_number as follows: desiredUniqueKey if no device already has it,
                // otherwise max(unique_number)+1, otherwise 1 when the table is empty. For
                // example, if desired key 7 is taken and the maximum is 12, the result is 13. With
                // no desired key and an empty dat_device, the result is 1.
                bool hasDesiredKey=false;
                if (desiredUniqueKey.HasValue)
                {
                    using (var command = new MySqlCommand("select count(unique_number) from dat_device where unique_number=@unique_number", connection))
                    {
                        command.Parameters.AddWithValue("@unique_number", desiredUniqueKey.Value);
                        var result=command.ExecuteScalar();
                        // The count is 0 only when the key is free. Any other count falls through
                        // to the max-based choice.
                        if (result != null && result!=DBNull.Value && Convert.ToUInt32(result)==0)
                        {
                            uniqueKey = desiredUniqueKey.Value;
                            hasDesiredKey = true;
                        }
                    }
                }
                if (!hasDesiredKey)
                {
                    using (var command = new MySqlCommand("select max(unique_number) from dat_device", connection))
                    {
                        var maxObj = command.ExecuteScalar();
                        // max over an empty table returns DBNull, which leaves uniqueKey at its
                        // initial 1.
                        if (maxObj != null && maxObj!=DBNull.Value)
                        {
                            var maxUniqueKey = Convert.ToUInt32(maxObj);
                            // If the maximum were uint.MaxValue, this unchecked addition would
                            // wrap to 0.
                            uniqueKey = maxUniqueKey + 1;
                        }
                    }
                }
                
                using (var command = new MySqlCommand("insert into dat_device (id_object,s_name,s_type,addr,rate,online,time_offset,unique_number)  values (@id_object,@s_name,@s_type,@addr,@rate,@online,@time_offset,@unique_number);", connection))
                {
                    // The stored s_name falls back to Type when Name is null or empty.
                    var deviceName = device.Type;
                    if (!string.IsNullOrEmpty(device.Name))
                    {
                        deviceName = device.Name;
                    }
                    command.Parameters.AddWithValue("@id_object", idObject);
                    command.Parameters.AddWithValue("@s_name", deviceName);
                    command.Parameters.AddWithValue("@s_type", device.Type);
                    command.Parameters.AddWithValue("@addr", device.ModbusAddress);
                    command.Parameters.AddWithValue("@rate", device.QuerySecondInterval);
                    // A new device is always stored with online 0, whatever its IsEnabled says.
                    // PrepareDevice reads IsEnabled back from this column.
                    command.Parameters.AddWithValue("@online", 0);
                    command.Parameters.AddWithValue("@time_offset", device.ManualOffset);
                    command.Parameters.AddWithValue("@unique_number", uniqueKey);
                    command.ExecuteNonQuery();
                    // The new auto-increment id is written back to device.Id so that the attribute
                    // row below and the dat_device_group rows inserted by InsertGroup refer to it.
                    device.Id = (uint)command.LastInsertedId;
                }
                // Every inserted device gets exactly one attribute row, with id_attribute 11 and
                // value USB_CHILD.
                using (var command = new MySqlCommand("insert into dat_device_attribute (id_device,id_attribute,s_value) values (@id_device,@id_attribute,@s_value)", connection))
                {
                    command.Parameters.AddWithValue("@id_device", device.Id);
                    command.Parameters.AddWithValue("@id_attribute", 11);
                    command.Parameters.AddWithValue("@s_value", "USB_CHILD");
                    command.ExecuteNonQuery();

                }
            }
            // Groups are inserted after this connection is disposed. Root groups get a null
            // parent, which makes InsertGroup link them to the device through dat_device_group.
            foreach (var child in device.Children)
            {
                InsertGroup(device, child, null, connectionString, algos);
            }
        }
        /// <summary>
        /// Returns true when XElement.Load succeeds on path. Any exception, such as a missing file
        /// or a parse error, gives false. The whole document is parsed just for this test.
        /// </summary>
        public static bool IsXml(this string path)
        {
            try
            {
                XElement.Load(path);
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Builds an ExportDevice from the dat_device row with id deviceId plus its group tree,
        /// using one open connection for every query. When no row matches, the device keeps its
        /// default property values, and root groups are still looked up by deviceId. Each root
        /// group id from dat_device_group is built by PrepareGroup with this device as ParentDevice
        /// and no ParentGroup.
        /// </summary>
        public static ExportDevice PrepareDevice(ConcurrentDictionary<uint, ConcurrentBag<ExportRegister>> registerCache,uint deviceId, string connectionString,bool allFunctions=false)
        {
            var result = new ExportDevice();
            using (var connection = new MySqlConnection(connectionString))
            {
                connection.Open();
                var algos = new Dictionary<uint, string>();
                using (var commandAlgos = new MySqlCommand("SELECT  * from dic_decimation_algo", connection))
                using (var readerAlgos = commandAlgos.ExecuteReader())
                {
                    while (readerAlgos.Read())
                    {
                        algos.Add(readerAlgos.GetUInt32("id_decimation_algo"), readerAlgos.GetString("e_value"));
                    }
                }
                using (var command = new MySqlCommand("select * from dat_device where id_device=@id_device", connection))
                {
                    command.Parameters.AddWithValue("@id_device", deviceId);
                    using (var reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            result.Id = reader.GetUInt32("id_device");
                            result.ManualOffset = reader.GetDouble("time_offset");
                            // Any positive online value maps to IsEnabled being true.
                            result.IsEnabled = reader.GetInt32("online") > 0;
                            result.Name = reader.GetString("s_name");
                            result.Type = reader.GetString("s_type");
                            result.UniqueDeviceNumber = reader.GetUInt32("unique_number");
                            result.ModbusAddress = reader.GetUInt16("addr");
                            result.QuerySecondInterval = reader.GetUInt32("rate");
                        }
                    }
                }
                // Root ids are collected, and the reader closed, before recursing. PrepareGroup
                // runs further commands on the same connection, and a MySqlConnection allows only
                // one open reader at a time.
                var rootIds = new List<uint>();
                using (var command = new MySqlCommand("select id_group from dat_device_group where id_device=@id_device", connection))
                {
                    command.Parameters.AddWithValue("@id_device", deviceId);
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            rootIds.Add(reader.GetUInt32("id_group"));
                        }
                    }
                }
                foreach (var gid in rootIds)
                {
                    result.Children.Add(PrepareGroup(registerCache, gid, connection, allFunctions,result,null));
                }
            }
            return result;
        }
        /// <summary>
        /// Removes device from obj's own Devices when an entry there has the same Id. Otherwise it
        /// removes it from the first nested object from GetAllObjects that has one. It stops after
        /// the first matching list and does nothing when no list matches.
        /// </summary>
        public static void RemoveDevice(this InvaObject obj, ExportDevice device)
        {
            if (obj.Devices.Any(c => c.Id == device.Id))
            {
                obj.Devices.Remove(device);
                return;
            }
            foreach (var objx in obj.GetAllObjects())
            {
                if (objx.Devices.Any(d => d.Id == device.Id))
                {
                    objx.Devices.Remove(device);
                    return;
                }
            }
        }
        /// <summary>
        /// Follows the same pattern for groups. It removes group from device.Children when a root
        /// group shares its Id, otherwise from the Subgroups of the first group that contains a
        /// matching Id. It does nothing when none does.
        /// </summary>
        public static void RemoveGroup(this ExportDevice device, ExportGroup group)
        {
            if (device.Children.Any(c => c.Id == group.Id))
            {
                device.Children.Remove(group);
                return;
            }
            foreach (var g in device.GetAllGroups())
            {
                if (g.Subgroups.Any(s => s.Id == group.Id))
                {
                    g.Subgroups.Remove(group);
                    return;
                }
            }
        }
        /// <summary>
        /// Reloads register from the database by register.Id, overwriting in-memory edits. It
        /// reloads the row fields, setpoints, function, blocked flag and settings, in that order,
        /// on one connection. Synchronous connector calls run on the thread pool through Task.Run.
        /// </summary>
        public static async Task RollbackRegister(this ExportRegister register, string connectionString)
        {
            using (var connection = new MySqlConnection(connectionString))
            {
                await Task.Run(() => { connection.Open(); });
                //rows
                using (var command = new MySqlCommand("select * from dat_item where (id_item=@id_item)", connection))
                {
                    command.Parameters.AddWithValue("@id_item", register.Id);
                    using (var reader = await Task.Run(() => { return command.ExecuteReader(); }))
                    {
                        // If the row no longer exists, the loop body never runs and the register
                        // keeps its current field values.
                        while (await reader.ReadAsync())
                        {
                            InitRegister(reader, register);
                        }
                    }
                }
                //setpoints
                register.Setpoints.Clear();
                // Setpoints were cleared just before this, so the list ends up holding exactly the
                // stored rows, or nothing when there are none.
                using (var command = new MySqlCommand("SELECT  dat_item_setpoint.* FROM dat_item_setpoint where (id_item=@id_item)", connection))
                {
                    command.Parameters.AddWithValue("@id_item", register.Id);
                    using (var reader = await Task.Run(() => { return command.ExecuteReader(); }))
                    {
                        while (await reader.ReadAsync())
                        {
                            AddSetpoint(reader, register);
                        }
                    }
                }
                //function
                using (var command = new MySqlCommand("SELECT complex_signal.function,  complex_signal_item.id_item, complex_signal_item.related_item_device_key,  complex_signal_item.related_item_address,  complex_signal_item.variable  FROM complex_signal_item  INNER JOIN complex_signal  ON complex_signal_item.id_complex_signal = complex_signal.id_complex_signal where complex_signal_item.id_item=@id_item", connection))
                {
                    command.Parameters.AddWithValue("@id_item", register.Id);
                    using (DataTable table = await command.ExecuteTableAsync())
                    {
                        // The where clause fixes id_item to a single value, so at most one group
                        // runs. When no rows exist, register.Function is left as it was instead of
                        // being set to null.
                        foreach (var group in table.Rows.OfType<DataRow>().GroupBy(r => Convert.ToUInt32(r["id_item"])))
                        {
                            // A fresh ExportFunction gets one Variable per joined row. Code is
                            // overwritten by each row that has non-null function text, so the last
                            // such row decides.
                            register.Function = new ExportFunction();
                            foreach (var row in group)
                            {
                                //function
                                if (row["function"] != DBNull.Value)
                                {
                                    register.Function.Code = (row["function"] as string);
                                }
                                //inner function
                                var variable = new ExportFunction.Variable();
                                // A null column leaves that Variable property at its default
                                // value.
                                if (row["related_item_device_key"] != DBNull.Value)
                                {
                                    variable.DeviceKey = Convert.ToUInt32(row["related_item_device_key"]);
                                }
                                if (row["related_item_address"] != DBNull.Value)
                                {
                                    variable.Address = Convert.ToUInt32(row["related_item_address"]);
                                }
                                if (row["variable"] != DBNull.Value)
                                {
                                    variable.Value = (row["variable"] as string);
                                }
                                register.Function.Variables.Add(variable);
                            }
                        }
                    }
                }
                //blocking
                try
                {
                    // limit 1 turns this into an existence check: any row sets IsBlocked, and no
                    // row clears it.
                    using (var command = new MySqlCommand("select id from dat_item_block where (id_item=@id_item) limit 1;", connection))
                    {
                        command.Parameters.AddWithValue("@id_item", register.Id);
                        var result = await Task.Run(() => { return command.ExecuteScalar(); });
                        if (result != null && result != DBNull.Value)
                        {
                            register.IsBlocked = true;
                        }
                        else
                        {
                            register.IsBlocked = false;
                        }
                    }
                }
                catch
                {
                    throw;
                }
                //settings
                await LoadRegisterSettings(connection, register);
            }
        }
        /// <summary>
        /// Reads the first dat_item_settings row for register on a connection the caller has
        /// already opened. It sets AbsChange, sets Type104 from flag1 when that is non-null, and
        /// parses Settings from customxml when that is non-null. Any exception from the query or
        /// the parse is caught and discarded, so the register can be left partly or wholly
        /// unchanged. RollbackRegister awaits this, and LoadRegisters blocks on it.
        /// </summary>
        public static async Task LoadRegisterSettings(MySqlConnection connection,ExportRegister register)
        {
            try
            {
                using (var command = new MySqlCommand("select * from dat_item_settings where (id_item=@id_item) limit 1;", connection))
                {
                    command.Parameters.AddWithValue("@id_item", register.Id);
                    using (var reader = await Task.Run(() => { return command.ExecuteReader(); }))
                    {
                        while (await reader.ReadAsync())
                        {
                            register.AbsChange = reader.GetDouble("abs_change");
                            if (!reader.IsNull("flag1"))
                            {
                                register.Type104 = reader.GetInt32("flag1");
                            }
                            if (reader.IsNull("customxml"))
                            {
                                // A null customxml leaves Settings as it was. Both exits stop
                                // after the first row.
                                break;
                            }
                            register.Settings = ExportRegisterSettings.FromString(reader.GetString("customxml"));
                            break;
                        }
                    }
                }
            }
            catch
            {

            }
        }
        /// <summary>
        /// The delete of complex_signal_item runs synchronously, that of complex_signal on the
        /// thread pool, both on the given connection string.
        /// </summary>
        public static async Task ClearRegisterFunc(this ExportRegister register, string connectionString)
        {
            // Does nothing when no function is attached, and never sets register.Function to null
            // itself.
            if (register.Function != null)
            {
                var query = new QuickQuery(connectionString);
                query.AddWhere("id_item", register.Id);
                // Item rows are removed by register Id before the complex_signal row is removed by
                // Function.Id.
                query.Delete("complex_signal_item");

                query = new QuickQuery(connectionString);
                query.AddWhere("id_complex_signal", register.Function.Id);

                await Task.Run(() => { query.Delete("complex_signal"); });
            }
        }
        /// <summary>
        /// Returns at once when there is no function. Otherwise it opens its own connection and
        /// hands off to the overload that takes a connection.
        /// </summary>
        public static async Task SaveRegisterFunc(this ExportRegister register, string connectionString)
        {
            if (register.Function == null)
            {
                return;
            }
            using (var connection = new MySqlConnection(connectionString))
            {
                await Task.Run(() => { connection.Open(); });
                await SaveRegisterFunc(register, connection);
            }
        }
        /// <summary>
        /// Always inserts and never updates. It adds a complex_signal row, stores the new id in
        /// Function.Id, then adds one complex_signal_item row per Variable linking that id to
        /// register.Id. Existing rows for the register are not touched. register.Id must already
        /// hold the database id; InsertRegister sets it before calling this.
        /// </summary>
        public static async Task SaveRegisterFunc(ExportRegister register, MySqlConnection connection)
        {
            if (register.Function != null)
            {
                using (var command = new MySqlCommand("insert into complex_signal (function) values (@function)", connection))
                {
                    command.Parameters.AddWithValue("@function", register.Function.Code);
                    await command.ExecuteNonQueryAsync();
                    register.Function.Id = (uint)command.LastInsertedId;
                }
                foreach (var variable in register.Function.Variables)
                {
                    using (var command = new MySqlCommand("insert into complex_signal_item (id_complex_signal,id_item,related_item_device_key,related_item_address,variable) values (@id_complex_signal,@id_item,@related_item_device_key,@related_item_address,@variable)", connection))
                    {
                        command.Parameters.AddWithValue("@id_complex_signal", register.Function.Id);
                        command.Parameters.AddWithValue("@id_item", register.Id);
                        command.Parameters.AddWithValue("@related_item_device_key", variable.DeviceKey);
                        command.Parameters.AddWithValue("@related_item_address", variable.Address);
                        command.Parameters.AddWithValue("@variable", variable.Value);
                        await command.ExecuteNonQueryAsync();
                    }
                }
            }
        }
        /// <summary>
        /// Builds one ExportSetpoint from the current row and appends it to item. Nullable columns
        /// map to null instead of being read, and is_addr is true for any positive value.
        /// </summary>
        private static void AddSetpoint(MySqlDataReader reader, ExportRegister item)
        {
            var setpoint = new ExportSetpoint
            {
                Type = reader.GetString("type"),
                Mode = reader.GetString("mode"),
                IsAddr = reader.GetInt16("is_addr") > 0,
                Activity = reader.IsNull("activity") ? (ushort?)null : reader.GetUInt16("activity"),
                Value = reader.GetDouble("value"),
                ActivityAll = reader.IsNull("activity_all") ? (ushort?)null : reader.GetUInt16("activity_all"),
                ActivityAllBit = reader.IsNull("activity_all_bit") ? (ushort?)null : reader.GetUInt16("activity_all_bit"),
                UseAddress = reader.IsNull("use_setpoint_addr") ? (ushort?)null : reader.GetUInt16("use_setpoint_addr"),
                UseValue = reader.IsNull("use_setpoint_value") ? (double?)null : reader.GetDouble("use_setpoint_value")
            };
            item.Setpoints.Add(setpoint);
        }
        /// <summary>
        /// Appends each dat_group_settings key/value row for groupId to group.Settings. Exceptions
        /// are handed to OutDebugMessage and not rethrown, so settings already added stay and the
        /// group load goes on.
        /// </summary>
        private static void GetGroupSettings(uint groupId, ExportGroup group, MySqlConnection connection)
        {
            try
            {
                using (var command = new MySqlCommand("select * from dat_group_settings where id_group=@id_group", connection))
                {
                    command.Parameters.AddWithValue("@id_group", groupId);
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            group.Settings.Add(new ExportGroup.GroupSettings
                            {
                                Key = reader.GetString("s_key"),
                                Value = reader.GetString("s_value")
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                OutDebugMessage(ex);
            }
        }
        /// <summary>
        /// Inserts group as a dic_group row under parent, stores its new Id, and links it to device
        /// through dat_device_group when device is given. It then stores the group's settings and
        /// registers, and recurses into each subgroup with device set to null. As a result only
        /// root groups get a dat_device_group row, which matches how PrepareDevice finds roots and
        /// how PrepareGroup finds children by parent_id.
        /// </summary>
        private static void InsertGroup(ExportDevice device, ExportGroup group, ExportGroup parent, string connectionString, Dictionary<uint, string> algos)
        {
            using (var connection = new MySqlConnection(connectionString))
            {
                connection.Open();
                using (var command = new MySqlCommand("insert into dic_group (parent_id,s_name,level,type,channel) values (@parent_id,@s_name,@level,@type,@channel)", connection))
                {
                    // parent?.Id is null for root groups. A parent's Id is valid here because each
                    // group is inserted before its subgroups are visited.
                    command.Parameters.AddWithValue("@parent_id", parent?.Id);
                    command.Parameters.AddWithValue("@s_name", group.Name);
                    // level is always written as 0.
                    command.Parameters.AddWithValue("@level", 0);
                    command.Parameters.AddWithValue("@type", group.GroupType);
                    command.Parameters.AddWithValue("@channel", group.GroupChannel);
                    command.ExecuteNonQuery();
                    group.Id = (uint)command.LastInsertedId;

                }
                if (device != null)
                {
                    using (var command = new MySqlCommand("insert into dat_device_group (id_device,id_group) values (@id_device,@id_group)", connection))
                    {
                        command.Parameters.AddWithValue("@id_device", device.Id);
                        command.Parameters.AddWithValue("@id_group", group.Id);
                        command.ExecuteNonQuery();
                    }
                }
                foreach (var setting in group.Settings)
                {
                    using (var command = new MySqlCommand("insert into dat_group_settings (id_group,s_key,s_value) values (@id_group,@s_key,@s_value)", connection))
                    {
                        command.Parameters.AddWithValue("@id_group", group.Id);
                        command.Parameters.AddWithValue("@s_key", setting.Key);
                        command.Parameters.AddWithValue("@s_value", setting.Value);
                        command.ExecuteNonQuery();
                    }
                }
            }
            // Registers are inserted after the connection above is disposed, and each
            // InsertRegister call opens its own.
            foreach (var register in group.Children)
            {
                InsertRegister(group, register, connectionString, algos);
            }
            foreach (var item in group.Subgroups)
            {
                InsertGroup(null, item, group, connectionString, algos);
            }
       
        }
        /// <summary>
        /// Inserts register into group, whose Id must already be set. It then saves the function
        /// and setpoints on the same connection, writing each new auto-increment id back into the
        /// model. Function replacement settings are saved last through SetSettings, which takes the
        /// connection string.
        /// </summary>
        private static void InsertRegister(ExportGroup group, ExportRegister register, string connectionString, Dictionary<uint, string> algos)
        {
            using (var connection = new MySqlConnection(connectionString))
            {
                connection.Open();
                using (var command = new MySqlCommand(REGISTERINSERT, connection))
                {
                    uint? algoKey = null;                   
                    command.Parameters.AddWithValue("@id_group", group.Id);
                    command.Parameters.AddWithValue("@s_name", register.Name);
                    command.Parameters.AddWithValue("@s_iecname", register.AdditionalName);
                    command.Parameters.AddWithValue("@addr", register.Address);
                    command.Parameters.AddWithValue("@s_datatype", register.DataType);
                    command.Parameters.AddWithValue("@scale_A", register.A);
                    command.Parameters.AddWithValue("@scale_B", register.B);
                    command.Parameters.AddWithValue("@s_units", register.Units);

                    command.Parameters.AddWithValue("@min", register.Min);
                    command.Parameters.AddWithValue("@max", register.Max);
                    command.Parameters.AddWithValue("@trend_s_group", register.TrendGroup);

                    command.Parameters.AddWithValue("@trend_s_color", register.TrendColor);
                    command.Parameters.AddWithValue("@trend_line_width", register.TrendWidth);
                    command.Parameters.AddWithValue("@trend_figure_point", register.TrendFigure);
                    // algoKey is never assigned here, so id_algo is stored as NULL.
                    command.Parameters.AddWithValue("@id_algo", algoKey);
                    command.Parameters.AddWithValue("@channel", register.Channel);
                    command.Parameters.AddWithValue("@create_message", register.CreateMessage);
                    command.Parameters.AddWithValue("@sclpath", register.SclPath);
                    command.ExecuteScalar();
                    // LastInsertedId is read from the command after the insert runs through
                    // ExecuteScalar.
                    register.Id = (uint)command.LastInsertedId;
                }
                // This blocks on the async save, so the function rows exist before the setpoints
                // are written. It relies on register.Id having just been set above.
                SaveRegisterFunc(register, connection).Wait();
                if (register.Setpoints.Count > 0)
                {
                    foreach (var setpoint in register.Setpoints)
                    {
                        using (var command = new MySqlCommand("insert into dat_item_setpoint (id_item,type,mode,is_addr,activity,value,activity_all,activity_all_bit,use_setpoint_addr,use_setpoint_value) values (@id_item,@type,@mode,@is_addr,@activity,@value,@activity_all,@activity_all_bit,@use_setpoint_addr,@use_setpoint_value)", connection))
                        {
                            command.Parameters.AddWithValue("@id_item", register.Id);
                            command.Parameters.AddWithValue("@type", setpoint.Type);
                            command.Parameters.AddWithValue("@mode", setpoint.Mode);
                            command.Parameters.AddWithValue("@value", setpoint.Value);
                            command.Parameters.AddWithValue("@is_addr", setpoint.IsAddr);
                            command.Parameters.AddWithValue("@activity", setpoint.Activity);
                            command.Parameters.AddWithValue("@activity_all", setpoint.ActivityAll);
                            command.Parameters.AddWithValue("@activity_all_bit", setpoint.ActivityAllBit);
                            command.Parameters.AddWithValue("@use_setpoint_addr", setpoint.UseAddress);
                            command.Parameters.AddWithValue("@use_setpoint_value", setpoint.UseValue);
                            command.ExecuteNonQuery();
                            setpoint.Id = (uint)command.LastInsertedId;
                        }
                    }
                }
            }
            // Settings are written only when HasFunctionReplacementOptions is true.
            if(register.HasFunctionReplacementOptions)
            {
                register.SetSettings(connectionString);
            }
        }
        /// <summary>
        /// Replaces the dictionary instead of clearing it, so a caller still holding the old
        /// instance keeps its contents.
        /// </summary>
        public static void ClearCache()
        {
            RegisterCache = new ConcurrentDictionary<uint, ConcurrentBag<ExportRegister>>();
        }
        /// <summary>
        /// Fills group.Children with the registers of groupId, ordered as ExportRegister.SortOrder
        /// selects. On a cache hit the cached instances are added and no query runs, so their
        /// setpoints, functions and settings are whatever the first load gave them. On a miss it
        /// loads rows, then settings (only with allFunctions), then setpoints, then functions. A
        /// null registerCache turns caching off.
        /// </summary>
        private static void LoadRegisters(ConcurrentDictionary<uint,ConcurrentBag<ExportRegister>> registerCache, uint groupId, ExportGroup group, MySqlConnection connection, bool allFunctions)
        {
            string orderBy;
            // The sort column is one of two fixed literals, chosen before being placed into the
            // interpolated SQL.
            if (ExportRegister.SortOrder == ExportRegisterSortOrder.Address)
            {
                orderBy = "dat_item.addr";
            }
            else
            {
                orderBy = "dat_item.s_name";
            }
            // The left join gives a non-null block column whenever a dat_item_block row exists,
            // and InitRegister turns that into IsBlocked.
            var commandString = $" select dat_item.*,dat_item_block.id_item as block from dat_item  left  join dat_item_block on dat_item.id_item=dat_item_block.id_item where (id_group=@id_group) order by {orderBy}";
            ConcurrentBag<ExportRegister> groupCache = null;
            if (registerCache != null && registerCache.TryGetValue(groupId,out groupCache))
            {
                // Cached bags have no order, so they are sorted again in memory on the same key
                // the SQL query uses.
                if (ExportRegister.SortOrder == ExportRegisterSortOrder.Address)
                {
                    foreach (var c in groupCache.OrderBy(i => i.Address))
                    {
                        group.Children.Add(c);
                    }
                }
                else
                {
                    foreach (var c in groupCache.OrderBy(i => i.Name))
                    {
                        group.Children.Add(c);
                    }
                }
            }
            else{
                if (registerCache != null)
                {
                    groupCache = new ConcurrentBag<ExportRegister>();
                    // The empty bag is registered before the query runs, and registers are added
                    // to it as they are read.
                    registerCache.TryAdd(groupId, groupCache);
                }
                using (var command1 = new MySqlCommand(commandString, connection))
                {
                    command1.Parameters.AddWithValue("@id_group", groupId);
                    using (var reader1 = command1.ExecuteReader())
                    {
                        while (reader1.Read())
                        {
                            var rg = new ExportRegister();
                            // The register is added to the bag before InitRegister fills it. The
                            // bag holds the same instance, so later cache hits see the filled
                            // values and the setpoints and functions attached below.
                            groupCache?.Add(rg);
                            InitRegister(reader1, rg);
                            group.Children.Add(rg);
                        }
                    }
                }

                // Settings are loaded only with allFunctions, one query per register, blocking on
                // each one.
                if (allFunctions)
                {
                    foreach(var register in group.Children)
                    {
                        LoadRegisterSettings(connection, register).Wait();
                    }
                }

                //setpoints
                using (var command1 = new MySqlCommand("SELECT  dat_item_setpoint.* FROM dat_item_setpoint  INNER JOIN dat_item ON dat_item_setpoint.id_item = dat_item.id_item  WHERE dat_item.id_group = @id_group", connection))
                {
                    // One query fetches every setpoint of the group. Rows are matched to registers
                    // by id_item, with a linear search of Children per row, and a row with no
                    // matching register is skipped.
                    command1.Parameters.AddWithValue("@id_group", groupId);
                    using (var reader1 = command1.ExecuteReader())
                    {
                        while (reader1.Read())
                        {
                            var register = group.Children.FirstOrDefault(c => c.Id == reader1.GetUInt32("id_item"));
                            if (register != null)
                            {
                                AddSetpoint(reader1, register);
                            }
                        }
                    }
                }
                var functionCommandString = "SELECT complex_signal.function,  complex_signal_item.id_item, complex_signal_item.related_item_device_key,  complex_signal_item.related_item_address,  complex_signal_item.variable  FROM complex_signal_item  INNER JOIN complex_signal  ON complex_signal_item.id_complex_signal = complex_signal.id_complex_signal   INNER JOIN dat_item ON complex_signal_item.id_item = dat_item.id_item  WHERE (dat_item.id_group = @id_group)";
                // Without allFunctions, only variables with a null related_item_device_key are
                // loaded. A function whose variables all reference another device is therefore not
                // attached at all.
                if (!allFunctions)
                {
                    //в идеале это дивайс соответствует самому себе
                    functionCommandString = $"{functionCommandString} and (complex_signal_item.related_item_device_key is null)";
                }
                using (var command1 = new MySqlCommand(functionCommandString, connection))
                {
                    command1.Parameters.AddWithValue("@id_group", groupId);
                    using (var table = command1.ExecuteTable())
                    {
                        // Creates one ExportFunction per id_item. Code comes from the last row
                        // with non-null function text, and every row adds one Variable.
                        foreach (var fr in table.Rows.OfType<DataRow>().GroupBy(r => Convert.ToUInt32(r["id_item"])))
                        {
                            var register = group.Children.FirstOrDefault(c => c.Id == fr.Key);
                            if (register != null)
                            {
                                register.Function = new ExportFunction();
                                foreach (var row in fr)
                                {
                                    //function
                                    if (row["function"] != DBNull.Value)
                                    {
                                        register.Function.Code = (row["function"] as string);
                                    }
                                    //inner function
                                    var variable = new ExportFunction.Variable();
                                    if (row["related_item_device_key"] != DBNull.Value)
                                    {
                                        variable.DeviceKey = Convert.ToUInt32(row["related_item_device_key"]);
                                    }
                                    if (row["related_item_address"] != DBNull.Value)
                                    {
                                        variable.Address = Convert.ToUInt32(row["related_item_address"]);
                                    }
                                    if (row["variable"] != DBNull.Value)
                                    {
                                        variable.Value = (row["variable"] as string);
                                    }
                                    register.Function.Variables.Add(variable);
                                }
                            }
                        }
                    }
                }
            }
        }
        private static void OutDebugMessage(Exception exc)
        {
          
        }
        /// <summary>
        /// Builds one group. It reads the settings first, then the dic_group row, then the child
        /// ids by parent_id, recursing into each with this group as ParentGroup and a null
        /// ParentDevice. Registers are loaded only for a group that has no child groups, so
        /// dat_item rows of a group that has subgroups are not read.
        /// </summary>
        private static ExportGroup PrepareGroup(ConcurrentDictionary<uint, ConcurrentBag<ExportRegister>> registerCache ,uint groupId, MySqlConnection connection, bool allFunctions, ExportDevice parentDevice,ExportGroup parentGroup)
        {
            var group = new ExportGroup() { ParentDevice=parentDevice,ParentGroup=parentGroup };
            
            GetGroupSettings(groupId, group, connection);
            using (var command = new MySqlCommand("select * from dic_group where id_group=@id_group", connection))
            {
                command.Parameters.AddWithValue("@id_group", groupId);
                using (var reader = command.ExecuteReader())
                {

                    while (reader.Read())
                    {
                        // channel is optional; GroupChannel keeps its default when the column is
                        // missing or null.
                        if (reader.HasColumn("channel") && !reader.IsNull("channel"))
                        {
                            group.GroupChannel = reader.GetUInt32("channel");
                        }
                        group.GroupType = reader.GetString("type");
                        group.Name = reader.GetString("s_name");
                        group.Id = reader.GetUInt32("id_group");
                    }
                }
                using (var command1 = new MySqlCommand("select id_group from dic_group where parent_id=@id_group", connection))
                {
                    // Children are found through group.Id as read from the row, while
                    // LoadRegisters below uses the groupId argument.
                    command1.Parameters.AddWithValue("@id_group", group.Id);
                    var isLeaf = true;
                    var idList = new List<uint>();
                    // Child ids are buffered and the reader is closed before recursing, because
                    // the shared connection allows only one open reader at a time.
                    using (var reader = command1.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            isLeaf = false;
                            idList.Add(reader.GetUInt32("id_group"));
                        }
                    }
                    foreach (var id in idList)
                    {
                        group.Subgroups.Add(PrepareGroup(registerCache, id, connection, allFunctions,null, group));
                    }
                    if (isLeaf)
                    {
                        LoadRegisters(registerCache, groupId, group, connection, allFunctions);
                    }
                }
            }
            return group;
        }
    }
}
