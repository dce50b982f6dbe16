/*
 * Holds a three-level model of measure objects, their segments and each segment's joints, whose
 * setters raise PropertyChanged so bound views follow edits. GetAll builds the whole tree from
 * three MySQL tables, linking children to parents by id columns and setting each child's Owner
 * through its constructor. The same classes are XML-serializable, but Owner and Id are excluded,
 * so after deserialization CheckOwners must run to restore the back-references, and restored items
 * carry no database ids.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using MySql.Data.MySqlClient;
using netExtensionLib.Sql;
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace JalvaRel.Management
{
    /// <summary>
    /// UI state shared by all three levels; it is not written to XML, and every assignment raises
    /// PropertyChanged, even when the value does not change.
    /// </summary>
    public class BaseDistObject : INotifyPropertyChanged
    {
        private bool _isSelected;
        private bool _isExpanded;

        [XmlIgnore]
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        [XmlIgnore]
        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                _isExpanded = value;
                OnPropertyChanged(nameof(IsExpanded));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Derived classes call this from each setter with nameof of the property; it does nothing
        /// while no handler is attached.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Serializable root for a list of measure objects. Because Owner is ignored by XmlSerializer,
    /// segments and joints read from XML have a null Owner until CheckOwners is called.
    /// </summary>
    public class DistMeasureObjectCollection
    {
        private List<DistMeasureObject> _items = new List<DistMeasureObject>();

        public List<DistMeasureObject> Items { get => _items; set => _items = value; }

        /// <summary>
        /// Walks every object, segment and joint and points each child at its parent; a second call
        /// only reassigns the same references.
        /// </summary>
        public void CheckOwners()
        {
            foreach(DistMeasureObject o in _items)
            {
                foreach(DistMeasureSegment s in o.Segments)
                {
                    s.Owner = o;
                    foreach(DistMeasureJoint j in s.Joints)
                    {
                        j.Owner = s;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Top level of the tree; Segments exposes a fixed collection instance, so XmlSerializer adds
    /// items to it instead of replacing it.
    /// </summary>
    public class DistMeasureObject : BaseDistObject
    {
        private uint? _id;
        private string _name;
        private string _description;
        private DistMeasurePhase _phase;
        private readonly ObservableCollection<DistMeasureSegment> _segments = new ObservableCollection<DistMeasureSegment>();

        /// <summary>
        /// Database key, not serialized; it stays null for objects created in code or read from
        /// XML.
        /// </summary>
        [XmlIgnore]
        public uint? Id
        {
            get => _id;
            set
            {
                _id = value;
                OnPropertyChanged(nameof(Id));
            }
        }

        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        public string Description
        {
            get => _description;
            set
            {
                _description = value;
                OnPropertyChanged(nameof(Description));
            }
        }

        public ObservableCollection<DistMeasureSegment> Segments => _segments;

        public DistMeasurePhase Phase
        {
            get => _phase;
            set
            {
                _phase = value;
                OnPropertyChanged(nameof(Phase));
            }
        }

        /// <summary>
        /// Every DistMeasurePhase value, for a selection list; computed on each read and not
        /// serialized.
        /// </summary>
        [XmlIgnore]
        public Array Phases => Enum.GetValues(typeof(DistMeasurePhase));

        /// <summary>
        /// Opens one connection, reads both child tables fully into DataTables, then streams the
        /// object rows and attaches matching segments and joints from memory. The child tables are
        /// loaded first because the object reader stays open during the loop and a MySqlConnection
        /// permits only one open reader at a time. Returns an empty collection when the object
        /// table has no rows; database errors propagate to the caller.
        /// </summary>
        public static ObservableCollection<DistMeasureObject> GetAll()
        {
            ObservableCollection<DistMeasureObject> objects = new ObservableCollection<DistMeasureObject>();

            using(MySqlConnection connection = new MySqlConnection(ConnectionManager.ConnectionString))
            {
                connection.Open();

                using (DataTable segmentsTable = new DataTable())
                using (DataTable jointsTable = new DataTable())
                {
                    using (MySqlCommand command = new MySqlCommand("select * from distributed_segment", connection))
                    {
                        segmentsTable.Load(command.ExecuteReader());
                    }
                    using (MySqlCommand command = new MySqlCommand("select * from distributed_segment_joint", connection))
                    {
                        jointsTable.Load(command.ExecuteReader());
                    }

                    using(MySqlCommand command = new MySqlCommand("select * from distributed_measure_object", connection))
                    {
                        using(MySqlDataReader _reader = command.ExecuteReader())
                        {
                            while (_reader.Read())
                            {
                                DistMeasureObject platform = new DistMeasureObject()
                                {
                                    Id = _reader.GetUInt32("id"),
                                    Phase = (DistMeasurePhase)_reader.GetUInt32("phase"),
                                    Name = _reader.GetString("s_name")
                                };
                                // Description is nullable in the table and stays null here when
                                // the column is NULL.
                                if (!_reader.IsNull("s_description"))
                                    platform.Description = _reader.GetString("s_description");
                                objects.Add(platform);

                                // Segments are matched by id_distributed_object and sorted by
                                // their order column, so Segments comes out in ascending Order;
                                // each object rescans the whole table. The uint cell is compared
                                // with the nullable Id through lifted equality.
                                var segmentRows = from r in segmentsTable.Rows.OfType<DataRow>()
                                                  where r.GetCellAs<uint>("id_distributed_object") == platform.Id
                                                  orderby r.GetCellAs<int>("order")
                                                  select r;
                                foreach(var sr in segmentRows)
                                {
                                    // Passing platform sets the segment's Owner, so data from
                                    // GetAll needs no CheckOwners pass.
                                    DistMeasureSegment segment = new DistMeasureSegment(platform)
                                    {
                                        Id = sr.GetCellAs<uint>("id"),
                                        DeviceId = sr.GetCellAs<uint>("id_device"),
                                        Channel = sr.GetCellAs<uint>("device_channel"),
                                        Name = sr.GetCellAs<string>("s_name"),
                                        From = sr.GetCellAs<double>("segment_start"),
                                        To = sr.GetCellAs<double>("segment_end"),
                                        Order = sr.GetCellAs<int>("order"),
                                        Offset = sr.GetCellAs<int>("offset"),
                                    };
                                    // settings may be NULL; the property then stays null.
                                    if (!sr.IsNull("settings"))
                                        segment.Settings = sr.GetCellAs<string>("settings");

                                    // Joints are matched by id_segment with no sort, so they keep
                                    // the table's row order.
                                    var jointRows = from jr in jointsTable.Rows.OfType<DataRow>()
                                                    where jr.GetCellAs<uint>("id_segment") == segment.Id
                                                    select jr;
                                    foreach (var jr in jointRows)
                                    {
                                        // joint_type is cast straight to DistJointType, so a
                                        // number with no named member still becomes an enum value.
                                        DistMeasureJoint joint = new DistMeasureJoint(segment)
                                        {
                                            Id = jr.GetCellAs<uint>("id"),
                                            Distance = jr.GetCellAs<double>("distance"),
                                            Name = jr.GetCellAs<string>("s_name"),
                                            Type = (DistJointType)jr.GetCellAs<uint>("joint_type"),
                                            Width = jr.GetCellAs<double>("width")
                                        };
                                        segment.Joints.Add(joint);
                                    }

                                    platform.Segments.Add(segment);
                                }
                            }
                        }
                    }
                }
            }

            return objects;
        }
    }

    /// <summary>
    /// Middle level: a span from From to To on one device channel, with its joints; segments
    /// compare by Order.
    /// </summary>
    public class DistMeasureSegment : BaseDistObject, IComparable
    {
        private uint? _id;
        private uint _deviceId;
        private string _name;
        private uint _channel;
        private double _from;
        private double _to;
        private string _settings;
        private readonly ObservableCollection<DistMeasureJoint> _joints = new ObservableCollection<DistMeasureJoint>();
        private int _order;
        private int _offset;

        /// <summary>
        /// Parameterless constructor for XmlSerializer. Owner stays null until CheckOwners runs.
        /// </summary>
        public DistMeasureSegment()
        {
        }

        /// <summary>
        /// Used by GetAll to link the segment to its object at creation.
        /// </summary>
        public DistMeasureSegment(DistMeasureObject owner)
        {
            Owner = owner;
        }

        /// <summary>
        /// Exchanges the two Order values, so orders 1 and 3 become 3 and 1, raising
        /// PropertyChanged on both; a null argument does nothing. The position of items inside
        /// Segments is not changed by this call.
        /// </summary>
        public void SwitchOrder(DistMeasureSegment other)
        {
            if (other == null) return;

            var st = Order;
            Order = other.Order;
            other.Order = st;
        }

        /// <summary>
        /// Set only by the owning constructor or CheckOwners within this assembly.
        /// </summary>
        [XmlIgnore]
        public DistMeasureObject Owner { get; internal set; }

        [XmlIgnore]
        public uint? Id
        {
            get => _id;
            set
            {
                _id = value;
                OnPropertyChanged(nameof(Id));
            }
        }

        public uint DeviceId
        {
            get => _deviceId;
            set
            {
                _deviceId = value;
                OnPropertyChanged(nameof(DeviceId));
            }
        }

        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        public uint Channel
        {
            get => _channel;
            set
            {
                _channel = value;
                OnPropertyChanged(nameof(Channel));
            }
        }

        public double From
        {
            get => _from;
            set
            {
                _from = value;
                OnPropertyChanged(nameof(From));
            }
        }

        public double To
        {
            get => _to;
            set
            {
                _to = value;
                OnPropertyChanged(nameof(To));
            }
        }

        public string Settings
        {
            get => _settings;
            set
            {
                _settings = value;
                OnPropertyChanged(nameof(Settings));
            }
        }

        public int Order
        {
            get => _order;
            set
            {
                _order = value;
                OnPropertyChanged(nameof(Order));
            }
        }

        public int Offset
        {
            get => _offset;
            set
            {
                _offset = value;
                OnPropertyChanged(nameof(Offset));
            }
        }

        public ObservableCollection<DistMeasureJoint> Joints => _joints;
        /// <summary>
        /// Orders by the Order property: a segment with Order 2 compared to one with Order 5 gives
        /// a negative result. Anything that is not a DistMeasureSegment, null included, yields -1,
        /// placing this segment before it.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (!(obj is DistMeasureSegment measure)) return -1;

            return Order.CompareTo(measure.Order);
        }
    }

    /// <summary>
    /// Leaf level of the tree, attached to one segment through Owner.
    /// </summary>
    public class DistMeasureJoint : BaseDistObject
    {
        private uint? _id;
        private DistJointType _type;
        private string _name;

        private double _distance;
        /// <summary>
        /// New joints and XML data lacking a Width element keep 2.0; GetAll overwrites it from the
        /// width column.
        /// </summary>
        private double _width = 2.0;

        /// <summary>
        /// Needed by XmlSerializer; Owner remains null until CheckOwners assigns it.
        /// </summary>
        public DistMeasureJoint()
        {
        }

        public DistMeasureJoint(DistMeasureSegment owner)
        {
            Owner = owner;
        }

        /// <summary>
        /// Parent segment, set by the constructor or CheckOwners; not serialized, which keeps the
        /// child-to-parent cycle out of the XML.
        /// </summary>
        [XmlIgnore]
        public DistMeasureSegment Owner { get; internal set; }

        [XmlIgnore]
        public uint? Id
        {
            get => _id;
            set
            {
                _id = value;
                OnPropertyChanged(nameof(Id));
            }
        }

        public DistJointType Type
        {
            get => _type;
            set
            {
                _type = value;
                OnPropertyChanged(nameof(Type));
            }
        }

        /// <summary>
        /// Every DistJointType value for a selection list, excluded from XML.
        /// </summary>
        [XmlIgnore]
        public Array Types => Enum.GetValues(typeof(DistJointType));

        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        public double Distance
        {
            get => _distance;
            set
            {
                _distance = value;
                OnPropertyChanged(nameof(Distance));
            }
        }

        public double Width
        {
            get => _width;
            set
            {
                _width = value;
                OnPropertyChanged(nameof(Width));
            }
        }
    }

}
