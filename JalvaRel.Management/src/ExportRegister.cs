/*
 * Represents one register row of the dat_item table, holding its scaling, limits, trend styling,
 * channel, SCL path, settings and setpoints as change-notifying properties, and writes them to the
 * database through QuickQuery. Insert and Save both first run an address check that throws when
 * another item on the same device already uses Address. They then write the item row, the block
 * flag, the settings row and the setpoint rows; Insert must obtain the new Id before the dependent
 * rows, while Save already has it. Current measured values are read and written with direct MySql
 * commands against dat_measures_online, keyed by Id, and RegisterValue carries one such reading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using JalvaRel.Data;
using MySql.Data.MySqlClient;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using JalvaRel.IO;                   

namespace JalvaRel.Management {
    /// <summary>
    /// Properties marked XmlIgnore are runtime or database-only state; the rest make up the
    /// XML-serialized form of a register.
    /// </summary>
    public sealed class ExportRegister : AbstractUpdatable, IComparable {

        [XmlIgnore]
        public ExportGroup ParentGroup { get; set; }
        /// <summary>
        /// Id and GroupId map to the id_item and id_group columns; Insert replaces Id with the
        /// value its insert returns.
        /// </summary>
        [XmlIgnore]
        public uint Id { get; set; }

        private string _name;
        public string Name {
            get {
                return _name;
            }
            set {
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        private ExportRegisterSettings _settings;
        public ExportRegisterSettings Settings {
            get => _settings;
            set {
                _settings = value;
                OnPropertyChangedBase(nameof(Settings));
            }
        }

        /// <summary>
        /// Reads Variants.Count directly, so a Settings object must carry a non-null Variants list.
        /// </summary>
        [XmlIgnore]
        public bool HasFunctionReplacementOptions => _settings != null && _settings.Variants.Count > 0;

        public void ClearFunctionReplacementOptions() {
            Settings?.Variants?.Clear();
        }

        /// <summary>
        /// Collects clones of the variants whose Variable equals variableName. Grouping by Variable
        /// gives at most one matching group, and the inner break keeps only its first item, so the
        /// result holds zero or one entry: with variants for x at addresses 5 and 7, asking for x
        /// yields one clone with address 5. Because the entries are clones, callers can edit them
        /// without changing Settings.
        /// </summary>
        public ObservableCollection<FunctionVariant> GetFunctionReplacementOptions(IEnumerable<InvaObject> objects, string variableName) {
            var result = new ObservableCollection<FunctionVariant>();
            if (HasFunctionReplacementOptions) {
                var repl = Settings.Variants.GroupBy(j => j.Variable).Where(k => k.Key == variableName);
                foreach (var group in repl) {
                    foreach (var item in group) {
                        result.Add(item.Clone());
                        break;
                    }
                }

            }

            return result;
        }

        private ExportSetpoint _selectedThreshold;
        [XmlIgnore]
        public ExportSetpoint SelectedThreshold {
            get => _selectedThreshold;
            set {
                _selectedThreshold = value;
                OnPropertyChangedBase(nameof(SelectedThreshold));
            }
        }

        [XmlIgnore]
        public SimpleValue Value { get; set; }

        private string _displayValue = "N/A";

        [XmlIgnore]
        public string DisplayValue {
            get {
                return _displayValue;
            }
            set {
                _displayValue = value;
                OnPropertyChangedBase(nameof(DisplayValue));
            }
        }

        private string _additionalName = string.Empty;

        [XmlIgnore]
        public string AdditionalName {
            get {
                return _additionalName;
            }
            set {
                _additionalName = value;
                OnPropertyChanged(nameof(AdditionalName));
            }
        }

        private uint _address;
        public uint Address {
            get {
                return _address;
            }
            set {
                _address = value;
                OnPropertyChanged(nameof(Address));
            }
        }

        /// <summary>
        /// Stored as scale_A and defaults to 1.0, while B (scale_B) defaults to 0.
        /// </summary>
        private double _a = 1.0;
        public double A {
            get {
                return _a;
            }
            set {
                _a = value;
                OnPropertyChanged(nameof(A));
            }
        }

        private double _b;
        public double B {
            get {
                return _b;
            }
            set {
                _b = value;
                OnPropertyChanged(nameof(B));
            }
        }

        private double _min;

        public double Min {
            get {
                return _min;
            }
            set {
                _min = value;
                OnPropertyChanged(nameof(Min));
            }
        }

        private double _max;

        public double Max {
            get {
                return _max;
            }
            set {
                _max = value;
                OnPropertyChanged(nameof(Max));
            }
        }

        /// <summary>
        /// Null means no channel; Insert then leaves the channel column out and Save writes DBNull.
        /// </summary>
        private int? _channel;

        public int? Channel {
            get {
                return _channel;
            }
            set {
                _channel = value;

                OnPropertyChanged(nameof(Channel));
            }
        }

        /// <summary>
        /// Persisted only as the presence of a row in dat_item_block, written by SetBlocked; backed
        /// by _isBlocked, declared at the end of the class.
        /// </summary>
        [XmlIgnore]
        public bool IsBlocked {
            get {
                return _isBlocked;
            }
            set {
                _isBlocked = value;
                OnPropertyChanged(nameof(IsBlocked));
            }
        }

        /// <summary>
        /// A nonzero value makes SetSettings write a dat_item_settings row.
        /// </summary>
        private double _absChange;
        public double AbsChange {
            get {
                return _absChange;
            }
            set {
                _absChange = value;
                OnPropertyChanged(nameof(AbsChange));
            }
        }

        /// <summary>
        /// Shifts Channel up by one so that index 0 can stand for no channel: Channel 3 reads as 4,
        /// setting 4 stores 3, and setting 0 stores null. The setter writes the field directly and
        /// raises notifications for both properties.
        /// </summary>
        [XmlIgnore]
        public int ChannelIndex {
            get {
                if (!_channel.HasValue) {
                    return 0;
                }

                return _channel.Value + 1;
            }
            set {
                if (value == 0) {
                    _channel = null;
                } else {
                    _channel = value - 1;
                }
                OnPropertyChanged(nameof(Channel));
                OnPropertyChanged(nameof(ChannelIndex));
            }
        }

        private bool _createMessage;
        public bool CreateMessage {
            get {
                return _createMessage;
            }
            set {
                _createMessage = value;
                OnPropertyChanged(nameof(CreateMessage));
            }
        }

        private object _tag;
        public object Tag {
            get {
                return _tag;
            }
            set {
                _tag = value;
                OnPropertyChanged(nameof(Tag));
            }
        }

        /// <summary>
        /// Holds one or more SCL paths joined by '+', each split into segments by LN_SEPARATOR; the
        /// setter raises no notification when the value is unchanged.
        /// </summary>
        private string _sclPath;
        public string SclPath {
            get {
                return _sclPath;
            }
            set {
                if (_sclPath == value) {
                    return;
                }

                _sclPath = value;
                OnPropertyChanged(nameof(SclPath));
            }
        }

        public const char LN_SEPARATOR = '$';

        /// <summary>
        /// Returns the first two segments of the first path that has at least two, rejoined with
        /// LN_SEPARATOR; with SclPath "LD0$MMXU1$MX + LD0$GGIO1" it returns "LD0$MMXU1".
        /// Single-segment paths are skipped, and null comes back when SclPath is empty or no path
        /// qualifies.
        /// </summary>
        public string GetLogicalNode() {
            if (!string.IsNullOrEmpty(_sclPath)) {
                foreach (var path in _sclPath.Split(new char[] { '+' })) {
                    var segments = path.Trim().Split(new char[] { LN_SEPARATOR });
                    if (segments.Length > 1) {
                        return segments[0] + LN_SEPARATOR + segments[1];
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Replaces the first two segments of every path whose first two match oldLn with the first
        /// two segments of ln, and returns whether any path actually changed. Example: SclPath
        /// "A$B$X+C$D", oldLn "A$B" and ln "E$F" give "E$F$X+C$D" and true. Both ln and oldLn are
        /// split without a null check, so they must not be null when SclPath is set.
        /// </summary>
        public bool SetLogicalNode(string ln, string oldLn) {
            if (!string.IsNullOrEmpty(_sclPath)) {
                var changed = false;
                var paths = new List<string>();
                foreach (var path in _sclPath.Split(new char[] { '+' })) {
                    var segments = path.Trim().Split(new char[] { LN_SEPARATOR });
                    var newNode = ln.Split(LN_SEPARATOR);
                    var oldNode = oldLn.Split(LN_SEPARATOR);
                    if (segments.Length > 1 && newNode.Length > 1 && oldNode.Length > 1 && segments[0] == oldNode[0] && segments[1] == oldNode[1]) {
                        if (segments[0] != newNode[0] || segments[1] != newNode[1]) {
                            changed = true;
                        }
                        segments[0] = newNode[0];
                        segments[1] = newNode[1];
                    }
                    // Every path is kept, matched or not; since paths are rebuilt from trimmed
                    // segments, spaces around '+' disappear once the string is rewritten.
                    paths.Add(string.Join(LN_SEPARATOR.ToString(), segments));
                }

                // SclPath is reassigned only when a node actually differed, so renaming to the
                // same node leaves the string and its notification untouched.
                if (changed && paths.Count > 0) {
                    if (paths.Count == 1) {
                        SclPath = paths[0];
                    } else {
                        SclPath = string.Join("+", paths);
                    }
                }

                return changed;
            }

            return false;
        }

        private string _units;
        public string Units {
            get {
                return _units;
            }
            set {
                _units = value;
                OnPropertyChanged(nameof(Units));
            }
        }

        private string _dataType = "UINT16";
        public string DataType {
            get {
                return _dataType;
            }
            set {
                _dataType = value;
                OnPropertyChanged(nameof(DataType));
            }
        }

        private string _trendGroup = "All";
        public string TrendGroup {
            get {
                return _trendGroup;
            }
            set {
                _trendGroup = value;
                OnPropertyChanged(nameof(TrendGroup));
            }
        }

        private string _trendColor = "Blue";
        public string TrendColor {
            get {
                return _trendColor;
            }
            set {
                _trendColor = value;
                OnPropertyChanged(nameof(TrendColor));
            }
        }

        private double _trendWidth = 2.0;
        public double TrendWidth {
            get {
                return _trendWidth;
            }
            set {
                _trendWidth = value;
                OnPropertyChanged(nameof(TrendWidth));
            }
        }

        private int _trendFigure = 0;
        public int TrendFigure {
            get {
                return _trendFigure;
            }
            set {
                _trendFigure = value;
                OnPropertyChanged(nameof(TrendFigure));
            }
        }

        /// <summary>
        /// Static, so changing it changes how every ExportRegister compares at once.
        /// </summary>
        public static ExportRegisterSortOrder SortOrder { get; set; } = ExportRegisterSortOrder.Name;

        private ObservableCollection<ExportSetpoint> _setpoints = new ObservableCollection<ExportSetpoint>();
        public ObservableCollection<ExportSetpoint> Setpoints {
            get {
                return _setpoints;
            }
            set {
                _setpoints = value;
                OnPropertyChanged(nameof(Setpoints));
            }
        }

        private ExportFunction _function;

        public ExportFunction Function {
            get => _function;
            set {
                _function = value;
                OnPropertyChangedBase(nameof(Function));
            }
        }

        [XmlIgnore]
        public uint GroupId { get; set; }
        private bool _isWrite;

        public async override Task Remove() {
            var q = new QuickQuery();
            q.AddWhere("id_item", Id);
            await Task.Run(() => {
                q.Delete("dat_item");
            });
        }

        /// <summary>
        /// Counts other items (id_item other than Id) with the same addr whose root group, as
        /// computed by fn_getRootGroup, is linked to a device that also owns the root group of this
        /// item's group. A count above zero throws, which aborts Insert or Save before anything is
        /// written. A failing query or a null result lets the save continue without the check.
        /// </summary>
        private void CheckAddress() {
            object count = null;
            try {
                count = SqlExtensions.ExecuteScalar(@"SELECT COUNT(addr) FROM dat_item INNER JOIN dic_group ON fn_getRootGroup(dat_item.id_group) = dic_group.id_group " +
                                " INNER JOIN dat_device_group ON dat_device_group.id_group = dic_group.id_group " +
                                "WHERE dat_item.addr=@addr and dat_item.id_item <> @id AND dat_device_group.id_device IN " +
                                " (SELECT  dat_device_group.id_device FROM dat_device_group where  dat_device_group.id_group = fn_getRootGroup((select id_group from dat_item where id_item=@id limit 1)))",
                                new SimpleParameter("@addr", Address), new SimpleParameter("@id", Id));
            } catch {
                return;
            }

            if (count == null) {
                return;
            }
            if (Convert.ToInt32(count) > 0) {
                throw new Exception("Illegal register address");
            }
        }

        /// <summary>
        /// The address check runs first, so a duplicate address stops the insert with no rows
        /// written.
        /// </summary>
        public async override Task Insert() {
            await Task.Run(() => CheckAddress());

            var rQuery = new QuickQuery();
            rQuery.AddWhere("id_item", Id);
            rQuery.AddSet("id_group", GroupId);

            rQuery.AddSet("s_name", Name);
            rQuery.AddSet("s_iecname", AdditionalName);
            rQuery.AddSet("addr", Address);
            rQuery.AddSet("s_datatype", DataType);
            rQuery.AddSet("scale_A", A);
            rQuery.AddSet("scale_B", B);
            rQuery.AddSet("s_units", Units);
            rQuery.AddSet("min", Min);
            rQuery.AddSet("max", Max);
            rQuery.AddSet("trend_s_group", TrendGroup);
            rQuery.AddSet("trend_s_color", TrendColor);
            rQuery.AddSet("trend_line_width", TrendWidth);
            rQuery.AddSet("trend_figure_point", TrendFigure);
            // Channel and sclpath are only added when present, so otherwise the insert does not
            // set those columns.
            if (Channel.HasValue) {
                rQuery.AddSet("channel", Channel.Value);
            }

            rQuery.AddSet("create_message", CreateMessage);
            if (!string.IsNullOrEmpty(_sclPath)) {
                rQuery.AddSet("sclpath", _sclPath);
            }

            // Id takes the value returned by the insert. The block flag, settings and setpoints
            // must be saved after this because their rows reference the new Id.
            Id = (uint)await Task.Run(() => rQuery.Insert("dat_item"));

            // The block flag and settings are written by methods that swallow their own errors, so
            // a failure there does not stop the setpoints from being saved.
            await Task.Run(() => SetBlocked());
            await Task.Run(() => SetSettings());
            await ResaveSetpoints();
        }

        /// <summary>
        /// A non-register argument gives -1. With SortOrder Name the names are compared with the
        /// culture-sensitive string comparison and a null _name throws; otherwise the addresses are
        /// compared numerically.
        /// </summary>
        public int CompareTo(object obj) {
            if (!(obj is ExportRegister value)) {
                return -1;
            }

            if (SortOrder == ExportRegisterSortOrder.Name) {
                return _name.CompareTo(value._name);
            }
            return _address.CompareTo(value._address);
        }

        public override string ToString() {
            return Name;
        }

        /// <summary>
        /// A value here, stored as flag1, makes SetSettings write a settings row even when
        /// AbsChange is zero.
        /// </summary>
        private int? _type104;
        public int? Type104 {
            get {
                return _type104;
            }
            set {
                _type104 = value;
                OnPropertyChanged(nameof(Type104));
            }
        }

        [XmlIgnore]
        public bool IsWrite {
            get {
                return _isWrite;
            }
            set {
                _isWrite = value;
                OnPropertyChanged(nameof(IsWrite));
            }
        }

        /// <summary>
        /// These icon flags are computed, so RefreshIcons must raise their notifications when
        /// Setpoints or Function change.
        /// </summary>
        [XmlIgnore]
        public bool SetpointIconVisibility => Setpoints != null && Setpoints.Any();

        [XmlIgnore]
        public bool FuncIconVisibility => Function != null;

        /// <summary>
        /// True exactly when no Function is set.
        /// </summary>
        [XmlIgnore]
        public bool IconVisibility => !FuncIconVisibility;

        /// <summary>
        /// Deletes all online measurement rows for Id. Errors from the delete are swallowed, but
        /// the connection is opened outside the try, so a failed open reaches the caller.
        /// </summary>
        public void RemoveValues() {
            using (var conn = new MySqlConnection(ConnectionManager.ConnectionString)) {
                conn.Open();
                try {
                    using (var com = new MySqlCommand("delete from dat_measures_online where id_item=@id", conn)) {
                        com.Parameters.AddWithValue("@id", Id);
                        com.ExecuteNonQuery();
                    }
                } catch {
                    return;
                }
            }
        }

        /// <summary>
        /// Replaces the online measurement for this item with a single row: it finds the device
        /// that owns the item's root group, deletes the existing rows and inserts the value with
        /// state -1 and both timestamps set to time.
        /// </summary>
        public void SetValue(DateTime time, double value) {
            using (var conn = new MySqlConnection(ConnectionManager.ConnectionString)) {
                conn.Open();
                try {
                    uint deviceId = 0;
                    using (var com = new MySqlCommand("SELECT  dat_device_group.id_device  FROM dat_device_group  INNER JOIN dic_group    ON dat_device_group.id_group = dic_group.id_group  INNER JOIN dat_item    ON fn_getRootGroup(dat_item.id_group) = dic_group.id_group  WHERE dat_item.id_item=@id LIMIT 1", conn)) {
                        com.Parameters.AddWithValue("@id", Id);
                        // When no row matches, ExecuteScalar returns null, which Convert.ToUInt32
                        // turns into 0, so nothing is written for an item without a device.
                        deviceId = Convert.ToUInt32(com.ExecuteScalar());
                    }
                    if (deviceId > 0) {
                        using (var com = new MySqlCommand("delete from dat_measures_online where id_item=@id", conn)) {
                            com.Parameters.AddWithValue("@id", Id);
                            com.ExecuteNonQuery();
                        }
                        using (var com = new MySqlCommand("insert into dat_measures_online (id_item, id_device,value,state,savetime,updatetime) values (@id, @id_device, @value, -1, @time,@time) ", conn)) {
                            com.Parameters.AddWithValue("@id", Id);
                            com.Parameters.AddWithValue("@id_device", deviceId);
                            com.Parameters.AddWithValue("@time", time);
                            // The value is narrowed to float before storing, so any precision
                            // beyond single precision is lost.
                            com.Parameters.AddWithValue("@value", (float)value);
                            com.ExecuteNonQuery();
                        }
                    }
                } catch {
                    // Any database error after the connection opens is swallowed, so callers
                    // cannot tell whether the value was written.
                    return;
                }
            }


        }

        /// <summary>
        /// Reads the newest row by savetime for Id and returns it as a RegisterValue; no row, a
        /// null column or any database error all yield null.
        /// </summary>
        public RegisterValue GetValue() {
            try {
                using (var conn = new MySqlConnection(ConnectionManager.ConnectionString)) {
                    conn.Open();
                    using (var com = new MySqlCommand("select value, state, savetime, updatetime from dat_measures_online where id_item=@id order by savetime desc limit 1", conn)) {
                        com.Parameters.AddWithValue("@id", Id);
                        using (var reader = com.ExecuteReader()) {
                            // The loop returns on its first pass, so at most one row is read.
                            while (reader.Read()) {
                                return new RegisterValue { State = reader.GetInt32("state"), Value = reader.GetDouble("value"), Time = reader.GetDateTime("savetime"), UpdateTime = reader.GetDateTime("updatetime") };
                            }
                        }
                        return null;
                    }
                }
            } catch {
                return null;
            }
        }

        /// <summary>
        /// Unlike Insert, this writes the block flag and settings before the item row, because Id
        /// already exists. id_algo is always cleared, and channel and sclpath are written as null
        /// when absent, so clearing them in memory clears the columns. An exception from the
        /// address check reaches the caller before any write.
        /// </summary>
        public async override Task<bool> Save() {
            await Task.Run(() => CheckAddress());

            await Task.Run(() => SetBlocked());
            await Task.Run(() => SetSettings());

            var rQuery = new QuickQuery();
            rQuery.AddWhere("id_item", Id);

            rQuery.AddSet("s_name", Name);
            rQuery.AddSet("s_iecname", AdditionalName);
            rQuery.AddSet("addr", Address);
            rQuery.AddSet("s_datatype", DataType);
            rQuery.AddSet("scale_A", A);
            rQuery.AddSet("scale_B", B);
            rQuery.AddSet("s_units", Units);
            rQuery.AddSet("min", Min);
            rQuery.AddSet("max", Max);
            rQuery.AddSet("trend_s_group", TrendGroup);
            rQuery.AddSet("trend_s_color", TrendColor);
            rQuery.AddSet("trend_line_width", TrendWidth);
            rQuery.AddSet("trend_figure_point", TrendFigure);
            rQuery.AddSet("id_algo", DBNull.Value);
            if (Channel.HasValue) {
                rQuery.AddSet("channel", Channel.Value);
            } else {
                rQuery.AddSet("channel", DBNull.Value);
            }

            rQuery.AddSet("create_message", CreateMessage);
            if (!string.IsNullOrEmpty(_sclPath)) {
                rQuery.AddSet("sclpath", _sclPath);
            } else {
                rQuery.AddSet("sclpath", null);
            }

            await Task.Run(() => rQuery.UpdateTable("dat_item"));

            // Setpoints are rewritten in full after the item row has been updated.
            await ResaveSetpoints();

            RefreshIcons();

            // Change flags are reset only after every write has completed without throwing.
            HasChanges = false;
            UpdateHasChanges();

            return true;

        }

        /// <summary>
        /// Replaces the dat_item_settings row for Id: the existing row is always deleted, and a new
        /// one is inserted only when AbsChange is nonzero, Type104 has a value or Settings holds
        /// variants. With AbsChange 0, Type104 null and no variants, the item ends up with no
        /// settings row. A non-empty connectionString targets that database instead of the default,
        /// and any error is swallowed.
        /// </summary>
        public void SetSettings(string connectionString = null) {
            try {
                QuickQuery q;
                if (string.IsNullOrEmpty(connectionString)) {
                    q = new QuickQuery();
                } else {
                    q = new QuickQuery(connectionString);
                }

                q.AddWhere("id_item", Id);
                q.Delete("dat_item_settings");

                var customData = Settings != null && !Settings.IsNull();

                if ((_absChange != 0.0) || _type104.HasValue || customData) {
                    q.AddSet("id_item", Id);
                    q.AddSet("abs_change", AbsChange);
                    q.AddSet("flag1", _type104);
                    if (customData) {
                        // customxml is set only when variants exist, matching GetXml, which
                        // returns null otherwise.
                        q.AddSet("customxml", Settings.GetXml());
                    }
                    q.Insert("dat_item_settings");
                }

            } catch {
            }
        }

        /// <summary>
        /// Deletes the block row for Id and inserts it again only when the register is blocked, so
        /// the row's presence is the flag; errors are swallowed.
        /// </summary>
        private void SetBlocked() {
            try {
                var q = new QuickQuery();
                q.AddWhere("id_item", Id);
                q.Delete("dat_item_block");

                if (_isBlocked) {
                    q.AddSet("id_item", Id);
                    q.Insert("dat_item_block");
                }
            } catch {
            }
        }

        public void RefreshIcons() {
            OnPropertyChangedBase(nameof(SetpointIconVisibility));
            OnPropertyChangedBase(nameof(FuncIconVisibility));
            OnPropertyChangedBase(nameof(IconVisibility));
        }

        /// <summary>
        /// Deletes every setpoint row for Id, then inserts one row per entry of Setpoints in order
        /// and clears each setpoint's HasChanges after its insert. Setpoints must not be null here.
        /// If an insert throws, the rows already inserted stay and the remaining setpoints have no
        /// rows.
        /// </summary>
        public async Task ResaveSetpoints() {
            var rem = new QuickQuery();
            rem.AddWhere("id_item", Id);
            await Task.Run(() => {
                rem.Delete("dat_item_setpoint");
            });

            foreach (var s in Setpoints) {
                var add = new QuickQuery();
                add.AddSet("id_item", Id);
                add.AddSet("type", s.Type);
                add.AddSet("mode", s.Mode);
                add.AddSet("is_addr", s.IsAddr);
                add.AddSet("value", s.Value);
                // Nullable fields are added only when they have a value, so the insert does not
                // set the columns of absent ones.
                if (s.Activity.HasValue) {
                    add.AddSet("activity", s.Activity);
                }

                if (s.ActivityAll.HasValue) {
                    add.AddSet("activity_all", s.ActivityAll);
                }

                if (s.ActivityAllBit.HasValue) {
                    add.AddSet("activity_all_bit", s.ActivityAllBit);
                }

                if (s.UseAddress.HasValue) {
                    add.AddSet("use_setpoint_addr", s.UseAddress);
                }

                if (s.UseValue.HasValue) {
                    add.AddSet("use_setpoint_value", s.UseValue);
                }
                await Task.Run(() => add.Insert("dat_item_setpoint"));
                s.HasChanges = false;
            }
        }

        /// <summary>
        /// After RollbackRegister completes, Setpoints is notified again and the change flags of
        /// the register and of each setpoint are cleared before UpdateHasChanges runs. An exception
        /// goes to ExceptionManager.ProcessMessage instead of the caller; if RollbackRegister
        /// throws, the flags stay as they were.
        /// </summary>
        public async override Task RollbackAsync() {
            try {
                await this.RollbackRegister(ConnectionManager.ConnectionString);
                OnPropertyChangedBase(nameof(Setpoints));
                HasChanges = false;
                foreach (var s in Setpoints) {
                    s.HasChanges = false;
                }

                UpdateHasChanges();
            } catch (Exception e) {
                ExceptionManager.ProcessMessage(e);
            }
        }

        /// <summary>
        /// Backing field of IsBlocked.
        /// </summary>
        private bool _isBlocked;
    }

    /// <summary>
    /// One reading from dat_measures_online, as returned by GetValue.
    /// </summary>
    public class RegisterValue {
        public double Value { get; set; }
        public DateTime Time { get; set; }
        public DateTime UpdateTime { get; set; }
        public int State { get; set; }

        /// <summary>
        /// Formats UpdateTime, not Time, with the current culture's default date format.
        /// </summary>
        public string TimeString {
            get {
                return UpdateTime.ToString();
            }
        }
    }


}
