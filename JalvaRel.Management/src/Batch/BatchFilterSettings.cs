/*
 * Holds the two batch filter parameters, a cable length threshold and a high-pass frequency, and
 * raises PropertyChanged after each assignment so that bound views refresh.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace JalvaRel.Management.Batch
{
    public class BatchFilterSettings : INotifyPropertyChanged
    {
        private double _cableLengthThreshold = 200;
        private double _highPassFilterFrequency = 1.5;

        public double CableLengthThreshold { get => _cableLengthThreshold; set
            {
                _cableLengthThreshold = value;
                OnPropertyChanged();
            }
        }

        public double HighPassFilterFrequency { get => _highPassFilterFrequency; set
            {
                // The value is clamped into 0.1–19.9 before it is stored, so 25 becomes 19.9 and
                // 0.05 becomes 0.1; the event fires even when the stored value is unchanged.
                if(value < 0.1)
                {
                    _highPassFilterFrequency = 0.1;
                }
                else if(value > 19.9)
                {
                    _highPassFilterFrequency = 19.9;
                }
                else
                {
                    _highPassFilterFrequency = value;
                }
                

                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
