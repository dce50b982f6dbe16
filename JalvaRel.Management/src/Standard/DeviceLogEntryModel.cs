/*
 * Wraps a DeviceLogEntry for display, parsing its two time strings once in the constructor and
 * passing the other fields straight through.
 */
using JalvaRel.Data;
using System;
using System.Globalization;

namespace JalvaRel.Management.Standard
{
    public class DeviceLogEntryModel
    {
        public const string TIMEFORMAT = "yyyy-MM-dd HH:mm:ss";
        public DeviceLogEntryModel(DeviceLogEntry source)
        {
            this.Source = source;
            this.LastTime = ParseTime(this.Source.LastTime);
            this.Time = ParseTime(this.Source.Time);
        }
        public DeviceLogEntry Source { get; }
        static DateTime ParseTime(string text)
        {
            try
            {
                // Only the exact "yyyy-MM-dd HH:mm:ss" form is accepted, with invariant culture.
                return DateTime.ParseExact(text, TIMEFORMAT, CultureInfo.InvariantCulture);
            }
            catch { }
            // Null or malformed text gives DateTime.MinValue instead of throwing.
            return DateTime.MinValue;
        }
        public int Id { get => this.Source.Id; }
        public int Code { get => this.Source.Code; }
        public string Desc { get => this.Source.Desc; }
        public int Repeat { get => this.Source.Repeat; }
        public DateTime Time { get; }
        public DateTime LastTime { get; }
        /// <summary>
        /// The later of the two times. For Time 10:00 and LastTime 12:30, it gives 12:30, and an
        /// unparsed LastTime (MinValue) falls back to Time.
        /// </summary>
        public DateTime MaxTime { get => Time > LastTime ? Time : LastTime; }

    }
}
