/*
 * Holds the editable settings of one device channel for binding. Every property except Channel
 * raises PropertyChanged with its own name when set.
 */
using JalvaRel.Management.Standard.Resx;
using System.ComponentModel;

namespace JalvaRel.Management.Plugins
{
    public class DeviceConfigChannelInfo : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public uint Channel { get; set; }
        /// <summary>
        /// Channel is zero-based, but the displayed name is one-based: Channel 0 gives the Channel
        /// resource text followed by " 1". Channel raises no change notification, so a bound
        /// ChannelName does not refresh when Channel changes.
        /// </summary>
        public string ChannelName { get => Resources.Channel + " " + (Channel+1); }

        private string _name;
        public string Name { get => _name; set { _name = value; OnPropertyChanged("Name"); } }

        private string _objectName;
        public string ObjectName { get => _objectName; set { _objectName = value; OnPropertyChanged("ObjectName"); } }

        private bool _createVirtualDevice;
        public bool CreateVirtualDevice { get => _createVirtualDevice; set { _createVirtualDevice = value; OnPropertyChanged("CreateVirtualDevice"); } }

        private bool _createCableSettings;
        public bool CreateCableSettings { get => _createCableSettings; set { _createCableSettings = value; OnPropertyChanged("CreateCableSettings"); } }

        private bool _is3Phase;
        public bool Is3Phase { get => _is3Phase; set { _is3Phase = value; OnPropertyChanged("Is3Phase"); } }

        /// <summary>
        /// Len and Vop start as NaN until a value is assigned.
        /// </summary>
        private double _len = double.NaN;
        public double Len { get => _len; set { _len = value; OnPropertyChanged("Len"); } }

        private double _vop = double.NaN;
        public double Vop { get => _vop; set { _vop = value; OnPropertyChanged("Vop"); } }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public override string ToString()
        {
            // Returns Name, which is null until it is set.
            return this._name;
        }
    }
}
