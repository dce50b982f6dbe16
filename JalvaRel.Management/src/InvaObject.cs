/*
 * Holds one node of an object tree read from the dic_object table, with its sub-objects, its
 * devices and its key/value settings, and writes the node back. BuildObjectTree builds the whole
 * tree in one pass, while each node's devices are loaded only on the first read of Devices. That
 * load runs off the main thread, and the static CurrentDispatcher marshals the loading flag and
 * the finished collection back to the main thread. RollbackAsync, Insert, Save and Remove reread,
 * create, update or delete the node's row and its settings rows. Remove works through devices and
 * sub-objects before the node's own row.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Linq;
using System.Data;
using System.Xml.Serialization;
using netExtensionLib.Sql;
using JalvaRel.Data;
using JalvaRel.Utils;

namespace JalvaRel.Management
{
    public class InvaObject : AbstractUpdatable
    {
        private readonly object _lock = new object();
        private string _name;
        private string _type;
        /// <summary>
        /// Null means devices were never requested: the Devices getter starts a load on that state,
        /// and GetAllLoadedDevices treats the node as having none.
        /// </summary>
        private ObservableCollection<ExportDevice> _devices;
        /// <summary>
        /// GetChildren fills this field directly while building the tree, so the Objects setter is
        /// not involved.
        /// </summary>
        private ObservableCollection<InvaObject> _objects = new ObservableCollection<InvaObject>();
        private ObservableCollection<InvaObjectSettings> _settings = new ObservableCollection<InvaObjectSettings>();
        private bool _isLoading;
        
        /// <summary>
        /// Role ids that Save writes through SaveRoles; Insert does not write them.
        /// </summary>
        public List<UInt32> Roles { get; } = new List<UInt32> ();
        
        /// <summary>
        /// When null, every InvokeInMainThread call in InitDevices is skipped, so IsLoading is
        /// never set and loaded devices never replace the empty placeholder collection.
        /// </summary>
        public static ILocalDispatcher CurrentDispatcher { get; set; }
        public static Action RefreshExchangeCallback { get; set; } 
        
        [XmlIgnore]
        public InvaObject Owner { get; set; }

        /// <summary>
        /// Adds this node first and then each ancestor up to the root: for C under B under A the
        /// list gets C, B, A.
        /// </summary>
        public void GetAllParents(List<InvaObject> items)
        {
            items.Add(this);
            Owner?.GetAllParents(items);
        }
        
        public void ExpandUp()
        {
            IsExpanded = true;
            Owner?.ExpandUp();
        }
        
        /// <summary>
        /// Reading Objects here does not load anything, but the Type check limits devices to
        /// AGGREGATE nodes that have no sub-objects.
        /// </summary>
        [XmlIgnore]
        public bool CanAddDevice => Type == "AGGREGATE" && Objects.Count == 0;
        
        /// <summary>
        /// Reading Devices starts the lazy load on first use; until it finishes the count is 0, so
        /// this is true.
        /// </summary>
        [XmlIgnore]
        public bool CanAddObject => Devices.Count == 0;
        
        public void ResetCanAddChild()
        {
            OnPropertyChangedBase("CanAddDevice");
            OnPropertyChangedBase("CanAddObject");
        }
        
        /// <summary>
        /// BuildObjectTree sets this only on the top-level nodes, to the array of all top-level
        /// nodes.
        /// </summary>
        public InvaObject[] AllRoot { get; set; }
        
        public UInt32 Id { get; set; }
        
        public String Name
        {
            get { return _name; }
            set
            {
                // Equal values return early so no change notification is raised.
                if (_name == value)
                {
                    return;
                }
                _name = value;
                OnPropertyChanged("Name");
            }
        }

        public String Type
        {
            get { return _type; }
            set
            {
                if (_type == value)
                {
                    return;
                }
                _type = value;
                OnPropertyChanged("Type");
                // Image and both add permissions depend on Type, so they are refreshed with it.
                OnPropertyChanged("Image");
                ResetCanAddChild();
            }
        }

        [XmlIgnore]
        public IEnumerable AllTypes => new[] {"COMPANY", "SUBDIVISION", "AGGREGATE", "BLANK"};

        public ObservableCollection<InvaObjectSettings> Settings
        {
            get { return _settings; }
            set
            {
                _settings = value;
                OnPropertyChanged("Settings");
            }
        }

        [XmlIgnore]
        public Array EquipmentTypes => Enum.GetValues(typeof(GeneralEquipmentType));

        [XmlIgnore]
        public GeneralEquipmentType EquipmentType
        {
            get
            {
                // Keys match case-insensitively and the first match wins if several exist.
                var type = _settings.FirstOrDefault(s => s.Key.Equals("EQUIPMENT_TYPE", StringComparison.InvariantCultureIgnoreCase));
                if (type == null)
                {
                    return GeneralEquipmentType.NetworkUnknown;
                }
                
                // The stored text is parsed as an int, so "3" gives (GeneralEquipmentType)3;
                // non-numeric text throws, and a null Value gives 0.
                return (GeneralEquipmentType)Convert.ToInt32(type.Value);
            }
            set
            {
                var type = _settings.FirstOrDefault(s => s.Key.Equals("EQUIPMENT_TYPE", StringComparison.InvariantCultureIgnoreCase));
                if (type == null)
                {
                    // The setting is created on the first assignment, so an object without one
                    // reads as NetworkUnknown until then.
                    type = new InvaObjectSettings {Key = "EQUIPMENT_TYPE"};
                    _settings.Add(type);
                }

                // Stores the enum's number as decimal text, which the getter parses back.
                type.Value = ((int) value).ToString();
                OnPropertyChanged("EquipmentType");
            }
        }

        /// <summary>
        /// Goes through GetAllDevices, so unloaded nodes only start their load here and add nothing
        /// to this answer.
        /// </summary>
        public bool GotDevice(UInt32 deviceId)
        {
            return GetAllDevices().Any(d => d.Id == deviceId);
        }
        
        /// <summary>
        /// Depth-first and lazy: this node's devices come first, then each sub-object's devices in
        /// collection order. Reading Devices on every node starts any load not yet begun.
        /// </summary>
        public IEnumerable<ExportDevice> GetAllDevices()
        {
            foreach (ExportDevice device in Devices)
            {
                yield return device;
            }
            foreach (ExportDevice device in Objects.SelectMany(o => o.GetAllDevices()))
            {
                yield return device;
            }
        }
        
        /// <summary>
        /// Pre-order: the selector is tested on this node before its sub-objects, and the
        /// sub-objects are visited whether or not this node matched.
        /// </summary>
        public void ForAllInternals(Func<InvaObject, bool> selector, Action<InvaObject> action)
        {
            if (selector(this))
            {
                action(this);
            }
            foreach (var invaObject in Objects)
            {
                invaObject.ForAllInternals(selector, action);
            }
        }

        /// <summary>
        /// Pre-order walk that yields this node first and then every descendant.
        /// </summary>
        public IEnumerable<InvaObject> GetAllObjects()
        {
            yield return this;
            foreach (var invaObject in Objects.SelectMany(i => i.GetAllObjects()))
            {
                yield return invaObject;
            }
        }

        public String Image
        {
            get
            {
                switch (Type)
                {
                    case "COMPANY":
                        return "Images/company_x32.png";
                    case "SUBDIVISION":
                        return "Images/subdivision_x32.png";
                    default:
                        return "Images/aggregate_x32.png";
                }
            }
        }

        /// <summary>
        /// Follows Owner links until a node with no owner, returning this when the node is itself a
        /// root.
        /// </summary>
        public InvaObject GetRoot()
        {
            if (Owner == null)
            {
                return this;
            }
            else
            {
                return Owner.GetRoot();
            }
        }

        /// <summary>
        /// Makes up to three attempts 500 ms apart. Each attempt starts by clearing the list, so a
        /// failed attempt's partial devices are dropped. After three failures the method returns
        /// what the last attempt had added, which may be nothing.
        /// </summary>
        private async Task<List<ExportDevice>> InitDevicesAsync()
        {
            var result = new List<ExportDevice>();

            try
            {
                for (int i = 0; i < 3; i++)
                {
                    try
                    {
                        result.Clear();
                        // Devices come in unique_number order, and each one is prepared on a
                        // background thread before the next row is read.
                        using (DataTable table = await Task.Run(() => SqlExtensions.ExecuteTableTimeout("select id_device from dat_device where id_object=@id_object order by unique_number", 60, new SimpleParameter("@id_object", Id))))
                        {
                            foreach (DataRow row in table.Rows)
                            {
                                ExportDevice device = await Task.Run(() => DataModelExtensions.PrepareDevice(null, row.GetCellAs<uint>("id_device"), ConnectionManager.ConnectionString, false));
                                result.Add(device);
                            }
                        }

                        // Virtual devices are appended after the real ones. LoadVirtualDevices
                        // catches its own errors, so a failure there never causes a retry.
                        await LoadVirtualDevices(result);
                        return result;
                    }
                    catch
                    {
                        // The delay also runs after the third failure, before the loop ends.
                        await Task.Delay(500);
                    }
                }

                return result;
            }
            catch
            {
                return result;
            }
        }

        /// <summary>
        /// The first read returns a new empty collection and starts InitDevices without waiting.
        /// The loaded devices later arrive as a different collection, announced through Devices and
        /// Children, so a caller holding the first reference never sees them.
        /// </summary>
        public ObservableCollection<ExportDevice> Devices
        {
            get
            {
                if (_devices == null)
                {
                    _devices = new ObservableCollection<ExportDevice>();
                    
                    InitDevices();
                }
                return _devices;
            }
            set
            {
                // Assigning raises no notification and starts no load; assigning null makes the
                // next read start a new load.
                _devices = value;
            }
        }

        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                _isLoading = value;
                OnPropertyChangedBase("IsLoading");
            }
        }
        
        /// <summary>
        /// Sets IsLoading on the main thread, loads in the background, swaps the collection in on
        /// the main thread and invokes RefreshExchangeCallback. The finally block then clears
        /// IsLoading even if the load throws.
        /// </summary>
        private async void InitDevices()
        {
            try
            {
                CurrentDispatcher?.InvokeInMainThread(() =>
                {
                    IsLoading = true;
                });
                
                List<ExportDevice> loaded = await InitDevicesAsync();
                CurrentDispatcher?.InvokeInMainThread(() =>
                {
                    try
                    {
                        foreach (ExportDevice device in loaded)
                        {
                            // Owner is set before the devices become visible; virtual devices
                            // already had it set in LoadVirtualDevices.
                            device.Owner = this;
                        }
                        
                        // Replaces the placeholder rather than filling it, so listeners learn of
                        // the new devices only through the Devices and Children notifications.
                        _devices = new ObservableCollection<ExportDevice>(loaded);

                        OnPropertyChangedBase("Devices");
                        OnPropertyChangedBase("Children");
                    }
                    catch
                    {
                    }

                });

                RefreshExchangeCallback?.Invoke();
            }
            finally
            {
                // Loading is not a user edit, so it leaves the change flag as it is.
                CurrentDispatcher?.InvokeInMainThread(() =>
                {
                    IsLoading = false;
                    UpdateHasChanges();
                });
            }
        }

        /// <summary>
        /// Reads the field instead of the property, so no load is started. Nodes never loaded
        /// contribute no devices, but their sub-objects are still walked.
        /// </summary>
        public IEnumerable<ExportDevice> GetAllLoadedDevices()
        {
            if (_devices != null)
            {
                foreach (ExportDevice device in _devices)
                {
                    yield return device;
                }
            }
            
            foreach (ExportDevice device in Objects.SelectMany(o => o.GetAllLoadedDevices()))
            {
                yield return device;
            }
        }
        
        /// <summary>
        /// Each dat_device_virtual row links another device id to this object. That device is
        /// prepared, marked virtual and given the link row's id. An error stops further rows but
        /// keeps the devices already added.
        /// </summary>
        private async Task LoadVirtualDevices(List<ExportDevice> result)
        {
            try
            {
                using (DataTable vTable = await Task.Run(() => SqlExtensions.ExecuteTable("select * from dat_device_virtual where id_object=@id_object", new SimpleParameter("@id_object", Id))))
                {
                    foreach (DataRow row in vTable.Rows)
                    {
                        UInt32 deviceId = row.GetCellAs<UInt32>("id_device");
                        ExportDevice device = await Task.Run(() => DataModelExtensions.PrepareDevice(DataModelExtensions.RegisterCache, deviceId, ConnectionManager.ConnectionString, false));
                        device.Owner = this;
                        device.IsVirtual = true;
                        device.VirtualDeviceId = row.GetCellAs<UInt32>("id_device_virtual");
                        
                        result.Add(device);
                    }
                }
            }
            catch
            {
            }
        }

        public ObservableCollection<InvaObject> Objects
        {
            get
            {
                return _objects;
            }
            set
            {
                _objects = value;
            }
        }

        /// <summary>
        /// Sub-objects take precedence, and devices are shown only when there are none. Falling
        /// through to Devices starts its load.
        /// </summary>
        public IEnumerable Children
        {
            get
            {
                if (Objects.Count > 0)
                {
                    return Objects;
                }
                else
                {
                    return Devices;
                }
            }
        }

        /// <summary>
        /// The device cache is cleared before the build and again in finally, so it is cleared even
        /// when the build throws.
        /// </summary>
        public static ObservableCollection<InvaObject> BuildObjectTree()
        {
            DataModelExtensions.ClearCache();
            try
            {
                var result = new ObservableCollection<InvaObject>(GetChildren(null));

                InvaObject[] all = result.ToArray();
                foreach (InvaObject invaObject in result)
                {
                    invaObject.AllRoot = all;
                }

                return result;
            }
            finally
            {
                DataModelExtensions.ClearCache();
            }
        }

        /// <summary>
        /// A null ownerId selects the roots with "is null", since comparing parent_id with a null
        /// parameter would match no rows. The method runs one query per node and recurses
        /// depth-first, so parent_id links are expected to form a tree.
        /// </summary>
        private static List<InvaObject> GetChildren(UInt32? ownerId)
        {
            var result = new List<InvaObject>();
            
            SimpleParameter[] pars = new SimpleParameter[1];
            string command = "select * from dic_object where parent_id=@parent_id";
            if (!ownerId.HasValue)
            {
                command = "select * from dic_object where parent_id is null";
                pars = new SimpleParameter[0];
            }
            else
            {
                pars[0] = new SimpleParameter("@parent_id", ownerId.Value);
            }

            using (DataTable table = SqlExtensions.ExecuteTable(command, pars))
            {
                foreach (DataRow row in table.Rows)
                {
                    // The initializer assigns in the order shown, so HasChanges is set after Name
                    // and Type have gone through their setters.
                    result.Add(new InvaObject
                    {
                        Id = row.GetCellAs<UInt32>("id_object"),
                        Name = row.GetCellAs<String>("s_name"),
                        Type = row.GetCellAs<String>("s_type"),
                        HasChanges = false,
                    });
                }
            }
            
            foreach (InvaObject invaObject in result)
            {
                // Sub-objects are added to the field and their Owner is set here, which is what
                // GetRoot and ExpandUp follow.
                foreach (var child in GetChildren(invaObject.Id))
                {
                    child.Owner = invaObject;
                    invaObject._objects.Add(child);
                }
            }

            return result;
        }

        public override async Task RollbackAsync()
        {
            try
            {
                string command = "select * from dic_object where id_object=@id_object limit 1";

                // FirstOrDefault gives null when no row has this id; SyncRollback then fails
                // inside its own catch, which reports the error.
                DataRow row = await Task.Run(() => SqlExtensions.ExecuteTable(command, new SimpleParameter("@id_object", Id)).Rows.OfType<DataRow>().FirstOrDefault());
                // Only EQUIPMENT_TYPE rows are reread, and SyncRollback clears all settings first,
                // so other keys held in memory are gone after a rollback.
                DataTable table = await Task.Run(() => SqlExtensions.ExecuteTable("select * from dic_object_settings where s_key in ('EQUIPMENT_TYPE') AND id_object=@id_object", new SimpleParameter("@id_object", Id)));
                
                SyncRollback(row, table);
            }
            catch (Exception exc)
            {
                ExceptionManager.ProcessMessage(exc);
            }
        }

        private void SyncRollback(DataRow row, DataTable table)
        {
            try
            {
                Name = row.GetCellAs<String>("s_name");
                Type = row.GetCellAs<String>("s_type");
            
                _settings.Clear();
                foreach (DataRow row1 in table.Rows)
                {
                    Settings.Add(new InvaObjectSettings
                    {
                        Key = row1.GetCellAs<String>("s_key"),
                        Value = row1.GetCellAs<String>("s_value")
                    });
                }

                // Settings were replaced without using the EquipmentType setter, so its
                // notification is raised here.
                OnPropertyChanged("EquipmentType");
                HasChanges = false;
                UpdateHasChanges();
            }
            catch (Exception exc)
            {
                ExceptionManager.ProcessMessage(exc);
            }
        }

        /// <summary>
        /// Devices and sub-objects are removed before this node's row. Devices that are not loaded
        /// yet are read from the database, so that they are removed as well.
        /// </summary>
        public override async Task Remove()
        {
            // A virtual device is another object's device: only its link goes, with this row.
            foreach (ExportDevice device in (_devices == null || IsLoading ? await InitDevicesAsync() : Devices.ToList()).Where(d => !d.IsVirtual))
            {
                // Devices are removed one at a time, each awaited before the next.
                await device.Remove();
            }

            // Sub-objects are removed recursively, so a whole subtree goes before this node's row.
            foreach (InvaObject invaObject in Objects)
            {
                await invaObject.Remove();
            }

            QuickQuery query = new QuickQuery();
            query.AddWhere("id_object", Id);
            query.Delete("dic_object");
        }

        /// <summary>
        /// Adds parent_id only when there is an Owner, so a node without one is inserted as a root.
        /// </summary>
        public override async Task Insert()
        {
            QuickQuery query = new QuickQuery();
            query.AddSet("s_name", Name);
            query.AddSet("s_type", Type);
            if (Owner != null)
            {
                query.AddSet("parent_id", Owner.Id);
            }

            long id = await Task.Run(() => query.Insert("dic_object"));
            // The new key is stored before SaveSettings runs, because settings rows are written
            // under Id.
            Id = (uint) id;

            await Task.Run(() =>
            {
                SaveSettings();
            });
            
            HasChanges = false;
            UpdateHasChanges();
        }

        /// <summary>
        /// Raises the Children notification and sets HasChanges to false before calling
        /// UpdateHasChanges.
        /// </summary>
        public void UpdateChildren()
        {
            OnPropertyChanged("Children");
            HasChanges = false;
            UpdateHasChanges();
        }

        public override async Task<bool> Save()
        {
            QuickQuery query = new QuickQuery();
            query.AddSet("s_name", Name);
            query.AddSet("s_type", Type);
            query.AddWhere("id_object", Id);
            // Updates name and type by Id and leaves parent_id as it is, so this does not move the
            // node.
            await Task.Run(() => query.UpdateTable("dic_object"));
            await Task.Run(() =>
            {
                SaveSettings();
            });
            
            HasChanges = false;
            UpdateHasChanges();

            // Roles are written after the change flag is cleared. A failure of SaveRoles is passed
            // on to the caller.
            await SaveRoles();
            return true;
        }

        private async Task SaveRoles()
        {
            try
            {
                await LocalRoleManager.SetRolesForObject(Id, Roles);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Replaces all settings rows for this Id: it deletes them all, then inserts one row per
        /// in-memory entry. Duplicate keys in memory therefore become duplicate rows.
        /// </summary>
        private void SaveSettings()
        {
            SqlExtensions.ExecuteScalar("DELETE from dic_object_settings where id_object=@id_object", new SimpleParameter("@id_object", Id));
            foreach (InvaObjectSettings setting in _settings)
            {
                QuickQuery query = new QuickQuery();
                query.AddSet("s_key", setting.Key);
                query.AddSet("s_value", setting.Value);
                query.AddSet("id_object", Id);
                query.Insert("dic_object_settings");
            }
        }

        public override string ToString()
        {
            // Returns null when no name has been set.
            return Name;
        }
    }
}
