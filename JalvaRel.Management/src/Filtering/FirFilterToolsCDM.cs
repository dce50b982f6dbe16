using System;
using System.Linq;
using System.Threading.Tasks;

namespace JalvaRel.IO.F73
{
    public enum FirFilterType
    {
        Lowpass,
        Hipass,
        Bandpass
    }
}

namespace JalvaRel.Filtering
{
    public class FirFilterSettings
    {
        public JalvaRel.IO.F73.FirFilterType Type { get; set; }
        public double CutoffLowMhz { get; set; }
        public double CutoffHighMhz { get; set; }
    }

    /// <summary>
    /// FIR filters of the CDM channels: 27 symmetric taps at the channel's 100 MHz sampling rate.
    /// </summary>
    public static class FirFilterToolsCDM
    {
        public const int TAPS = 27;
        public const double SAMPLINGMHZ = 100;

        /// <summary>
        /// A Hamming-windowed sinc design quantised to integers: the first 14 taps (centre last)
        /// and the power of two they are scaled by, the largest of 2^15..2^18 that keeps every tap
        /// within a short.
        /// </summary>
        public static Task<(short[], int)> ComputeIntegerAsync(FirFilterSettings settings) => Task.Run(() =>
        {
            double Sinc(double fc, int n) => n == 0 ? 2 * fc : Math.Sin(2 * Math.PI * fc * n) / (Math.PI * n);
            const int middle = TAPS / 2;
            double low = settings.CutoffLowMhz / SAMPLINGMHZ, high = settings.CutoffHighMhz / SAMPLINGMHZ;
            var taps = Enumerable.Range(0, TAPS).Select(i =>
            {
                var n = i - middle;
                double ideal;
                switch (settings.Type)
                {
                    case JalvaRel.IO.F73.FirFilterType.Hipass:
                        ideal = (n == 0 ? 1 : 0) - Sinc(low, n);
                        break;
                    case JalvaRel.IO.F73.FirFilterType.Bandpass:
                        ideal = Sinc(high, n) - Sinc(low, n);
                        break;
                    default:
                        ideal = Sinc(high, n);
                        break;
                }
                return ideal * (0.54 - 0.46 * Math.Cos(2 * Math.PI * i / (TAPS - 1)));
            }).ToArray();
            if (settings.Type == JalvaRel.IO.F73.FirFilterType.Hipass)
            {
                // No DC at all: the centre tap takes up what the window left over.
                taps[middle] -= taps.Sum();
            }
            var shift = Enumerable.Range(15, 4).Reverse().FirstOrDefault(s => taps.Max(Math.Abs) * (1 << s) <= short.MaxValue);
            if (shift == 0)
                shift = 15;
            return (taps.Take(middle + 1).Select(t => (short)Math.Round(t * (1 << shift))).ToArray(), shift);
        });
    }
}
