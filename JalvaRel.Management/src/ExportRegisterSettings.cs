/*
 * Holds the XML-serialized settings of an export register: a list of function variants, each
 * naming a variable, an address and a device type code. ExportRegister stores the XML from GetXml
 * in its settings row, and FromString turns that XML back into an object. Both classes raise
 * PropertyChanged so that bound views follow edits.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using netExtensionLib.Xml;
using System.Runtime.CompilerServices;

namespace JalvaRel.Management {
    /// <summary>
    /// Serialized under the root element ers, with each variant written as the attributes addr, dt
    /// and var.
    /// </summary>
    [XmlRoot("ers")]
    public class ExportRegisterSettings : INotifyPropertyChanged {
        private ObservableCollection<FunctionVariant> _variants = new ObservableCollection<FunctionVariant>();
        public ObservableCollection<FunctionVariant> Variants {
            get => _variants;
            set {
                _variants = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName]string propertyName = "") {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// True for a null or empty list; GetXml then returns null, so settings without variants
        /// are never stored.
        /// </summary>
        public bool IsNull() {
            return Variants == null || Variants.Count == 0;
        }

        public string GetXml() {
            if(!IsNull()) {
                return this.StringSerializeAs<ExportRegisterSettings>();
            }

            return null;
        }

        /// <summary>
        /// Returns null for null or empty input and for any XML that fails to deserialize, so
        /// callers cannot tell bad data from absent data.
        /// </summary>
        public static ExportRegisterSettings FromString(string xml) {
            try {
                if (string.IsNullOrEmpty(xml)) {
                    return null;
                }

                return xml.StringDeserializeAs<ExportRegisterSettings>();
            } catch {
                return null;
            }
        }
    }

    public class FunctionVariant : INotifyPropertyChanged {
        private int _address = 0;
        [XmlAttribute("addr")]
        public int Address {
            get => _address;
            set {
                _address = value;
                OnPropertyChanged();
            }
        }

        private string _deviceType;
        [XmlAttribute("dt")]
        public string DeviceType {
            get => _deviceType;
            set {
                // An unchanged code returns early, so no notifications fire.
                if(_deviceType == value) {
                    return;
                }

                _deviceType = value;
                OnPropertyChanged();
                // SelectedType is derived from DeviceType, so it is notified as well.
                OnPropertyChanged("SelectedType");
            }
        }

        /// <summary>
        /// Device types of the current collection sorted by Title, or null when there is no
        /// collection or no type list.
        /// </summary>
        [XmlIgnore]
        public IEnumerable<DeviceType> AllTypes => DeviceTypeCollection.Current?.Types?.OrderBy(i => i.Title);

        /// <summary>
        /// Looks up the type code in the current collection. It returns null when there is no
        /// collection or no match. The setter writes the field directly and notifies SelectedType
        /// and DeviceType.
        /// </summary>
        [XmlIgnore]
        public DeviceType SelectedType {
            get {
                return DeviceTypeCollection.Current?.Types?.FirstOrDefault(t => t.Type == _deviceType);
            }
            set {
                _deviceType = value?.Type;
                OnPropertyChanged();
                OnPropertyChanged(nameof(DeviceType));
            }
        }

        private string _variable;

        [XmlAttribute("var")]
        public string Variable {
            get {
                return _variable;
            }

            set {
                _variable = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copies the three serialized values into a new instance; subscribers to PropertyChanged
        /// are not carried over.
        /// </summary>
        public FunctionVariant Clone() {
            return new FunctionVariant {
                Address = Address,
                DeviceType = DeviceType,
                Variable = Variable
            };
        }

        protected virtual void OnPropertyChanged([CallerMemberName]string propertyName = "") {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
