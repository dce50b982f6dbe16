using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace JalvaRel.Wdm.Plugins
{
    /// <summary>
    /// Whether a template group's threshold raises an alarm at its reference value or a warning.
    /// </summary>
    public enum TypeNotificationState
    {
        Warning,
        RefValue
    }

    /// <summary>
    /// A threshold template of a hub type: groups of sensor positions sharing one threshold.
    /// </summary>
    public class SlaveThresholdTemplate
    {
        public string Type { get; set; }
        public string Name { get; set; }
        public string Culture { get; set; }
        public List<SlaveThresholdGroup> Groups { get; set; } = new List<SlaveThresholdGroup>();

        public override string ToString() => Name;
    }

    public class SlaveThresholdGroup
    {
        public string Name { get; set; }
        public float Threshold { get; set; }
        public bool Delta { get; set; }
        public bool More { get; set; }
        public bool Less { get; set; }
        public TypeNotificationState State { get; set; }
        public List<SlaveThresholdGroupItem> Items { get; set; } = new List<SlaveThresholdGroupItem>();
    }

    /// <summary>
    /// A sensor position: the slave types that fit it (separated by ';') and the register offset
    /// its threshold watches.
    /// </summary>
    public class SlaveThresholdGroupItem : INotifyPropertyChanged
    {
        public string Name { get; set; }
        public string Types { get; set; }
        public int Address { get; set; }
        public int Index { get; set; }

        [XmlIgnore]
        public IList<object> Options { get; } = new List<object>();

        object _selectedOption;
        [XmlIgnore]
        public object SelectedOption
        {
            get => _selectedOption;
            set
            {
                _selectedOption = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedOption)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public IEnumerable<string> EnumerateTypes() => (Types ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries);
    }
}
