/*
 * Holds one named setting of an object as a key and a text value. It raises PropertyChanged on
 * every assignment of Key or Value, even when the value is unchanged.
 */
using System;
using System.ComponentModel;

namespace JalvaRel.Management
{
    public class InvaObjectSettings : INotifyPropertyChanged
    {
        private String _key;
        public String Key
        {
            get { return _key; }
            set { _key = value; OnPropertyChanged("Key"); }
        }
        private String _value;
        public String Value
        {
            get { return _value; }
            set { _value = value; OnPropertyChanged("Value"); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
