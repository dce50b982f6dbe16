/*
 * Describes an export function as a code string plus an observable list of variables, serialized
 * with XmlSerializer while members marked XmlIgnore (id, variants, hint, actual value) are left
 * out. Each Variable raises PropertyChanged for Hint and ActualValue, so bound views refresh on
 * assignment. The variant count text is refreshed only when a caller invokes OnVariantTextChanged,
 * because Variants has a plain setter and edits to the collection are not observed here.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace JalvaRel.Management
{
    public class ExportFunction
    {
        public class Variable: INotifyPropertyChanged
        {
            /// <summary>
            /// Holds "~" until an actual value is assigned.
            /// </summary>
            string _actualValue = "~";

            public uint? DeviceKey { get; set; }

            [XmlIgnore]
            public bool CanHaveReplacementOptions { get { return DeviceKey.HasValue; } }

            [XmlIgnore]
            public ObservableCollection<FunctionVariant> Variants { get; set; }

            [XmlIgnore]
            public string VariantText { get {
                    // A null or empty variant list gives null, which also hides the text;
                    // otherwise the count is shown, so three variants give "3".
                    if (Variants == null || Variants.Count <= 0) return null;
                    return $"{Variants.Count}";
                } }

            [XmlIgnore]
            public bool IsVariantTextVisible { get { return !string.IsNullOrEmpty(VariantText); } }

            public void OnVariantTextChanged()
            {
                OnPropertyChanged(nameof(VariantText));
                OnPropertyChanged(nameof(IsVariantTextVisible));
            }

            public uint? Address { get; set; }

            public string Value { get; set; }

            string _hint;

            [XmlIgnore]
            public string Hint { get => _hint; set {
                    _hint = value;
                    OnPropertyChanged(nameof(Hint));
                } }

            [XmlIgnore]
            public string ActualValue { get => _actualValue; set
                {
                    _actualValue = value;
                    OnPropertyChanged(nameof(ActualValue));
                } }

            /// <summary>
            /// Copies the scalar members but not Variants, so a clone starts with no variant list
            /// and no PropertyChanged subscribers.
            /// </summary>
            public Variable Clone()
            {
                return new Variable() { ActualValue = ActualValue, Hint = Hint, DeviceKey = DeviceKey, Address = Address, Value = Value };
            }

            public event PropertyChangedEventHandler PropertyChanged;
            protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = "")
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        [XmlIgnore]
        public uint Id { get; set; }

        public string Code { get; set; }

		ObservableCollection<Variable> _variables = new ObservableCollection<Variable>();
		public ObservableCollection<Variable> Variables { get => _variables; set => _variables = value; }
    }

}
