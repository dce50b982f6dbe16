/*
 * View model for a statistics window about one export device. Load first fetches, one query after
 * another on worker threads, the earliest and latest dat_signals savetime and the latest
 * dat_measures_online savetime, then the list of active error descriptions. The results are
 * published through change-notifying properties and the Errors collection. IsBusy stays true for
 * the whole sequence and is reset in finally even if something throws. The query helpers each open
 * their own connection with a 60-second timeout, and they turn database failures into
 * DateTime.MinValue or an empty list.
 */
using JalvaRel.IO.Core;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace JalvaRel.Management
{
    public class StatisticsWindowViewModel : BaseViewModel
    {
        /// <summary>
        /// The timeout is in seconds and is applied to every query this class runs.
        /// </summary>
        private const int TIMEOUT = 60;

        public ObservableCollection<string> Errors { get; } = new ObservableCollection<string>();

        /// <summary>
        /// The device stays fixed for the view model's lifetime; Load reads Device.Id for the time
        /// queries and the whole device for the error lookup.
        /// </summary>
        public StatisticsWindowViewModel(ExportDevice device)
        {
            Device = device;
        }

        public ExportDevice Device { get; }

        private DateTime _minDatasetTime;

        /// <summary>
        /// Holds DateTime.MinValue when the device has no matching signal rows or when the query
        /// failed.
        /// </summary>
        public DateTime MinDatasetTime
        {
            get { return _minDatasetTime; }
            set { _minDatasetTime = value; OnPropertyChanged("MinDatasetTime"); }
        }

        private DateTime _maxDatasetTime;

        public DateTime MaxDatasetTime
        {
            get { return _maxDatasetTime; }
            set { _maxDatasetTime = value; OnPropertyChanged("MaxDatasetTime"); }
        }

        private DateTime _maxPoll;

        public DateTime MaxPoll
        {
            get { return _maxPoll; }
            set { _maxPoll = value; OnPropertyChanged("MaxPoll"); }
        }

        /// <summary>
        /// The awaits are sequential, not parallel, and each property is assigned after its await
        /// returns to the caller's context; for a UI caller this means the UI thread, which is
        /// where the bound properties and the collection are updated.
        /// </summary>
        public async Task Load()
        {
            try
            {
                IsBusy = true;
                MinDatasetTime = await Task.Run(() =>
                {
                    return LoadMin(Device.Id);
                });
                MaxDatasetTime = await Task.Run(() =>
                {
                    return LoadMax(Device.Id);
                });
                MaxPoll = await Task.Run(() =>
                {
                    return LoadMaxPoll(Device.Id);
                });

                // The collection is cleared before the error fetch starts, so it stays empty while
                // loading instead of showing the previous device state mixed with the new one.
                Errors.Clear();
                var errors = await Task.Run(() => GetErrors(Device));
                foreach (var error in errors)
                    Errors.Add(error);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Builds the address list with the collection's main Register first and then each Extra
        /// address, and that order is also the order of the values handed to GetCondition. Example:
        /// Register 100 with extras 101 and 105 gives numbers [100, 101, 105] and data [0, 0, 0]; a
        /// row with addr 105 and value 3.0 sets data[2] to 3.
        /// </summary>
        private static List<string> GetErrors(ExportDevice device)
        {
            try
            {
                var result = new List<string>();
                // A device type with no error collection produces an empty list without touching
                // the database.
                var collection = DeviceErrorMessageProcessor.Current.GetCollection(device.Type);
                if (collection != null)
                {
                    List<int> numbers = new List<int> { collection.Register };
                    numbers.AddRange(collection.Extra.Select(e => e.Address));
                    // Each value is put at its register's position; an address without a row
                    // reads as 0.
                    List<ushort> data = numbers.Select(n => (ushort)0).ToList();
                    using (var connection = new MySqlConnection(ConnectionManager.ConnectionString))
                    {
                        // The addresses are written into the IN clause joined with commas, for
                        // example "in (100, 101, 105)", while the device id is bound as a
                        // parameter.
                        string commandText = "SELECT dat_item.addr, dat_measures_online.value FROM dat_measures_online INNER JOIN dat_item ON dat_measures_online.id_item = dat_item.id_item where id_device=@id_device and dat_item.addr in (" + string.Join(", ", numbers) + ")";
                        connection.Open();
                        using (var command = new MySqlCommand(commandText, connection))
                        {
                            command.CommandTimeout = TIMEOUT;
                            command.Parameters.AddWithValue("@id_device", device.Id);
                            using (var reader = command.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    // IndexOf returns the first matching position, so an address
                                    // listed twice only fills its first slot, and if two rows
                                    // share an address the last one read wins. Convert.ToUInt16
                                    // rounds the float to the nearest integer and throws when the
                                    // result falls outside 0 to 65535; that exception lands in the
                                    // catch below.
                                    data[numbers.IndexOf(Convert.ToInt32(reader.GetValue(0)))] = Convert.ToUInt16(reader.GetFloat(1));
                                }
                            }
                        }
                    }

                    // Only conditions whose Mode is Enable contribute their descriptions.
                    foreach (var cond in collection.GetCondition(data))
                    {
                        if (cond.Mode == DeviceConditionMode.Enable)
                            result.Add(cond.Description);
                    }
                }

                return result;
            }
            catch
            {
                return new List<string>();
            }
        }

        /// <summary>
        /// Returns the earliest savetime among the device's dat_signals rows whose type is below
        /// 65535.
        /// </summary>
        public static DateTime LoadMin(uint deviceId)
        {

            try
            {
                using (var connection = new MySqlConnection(ConnectionManager.ConnectionString))
                {
                    var commandText = $"SELECT savetime from dat_signals where  dat_signals.type<65535 AND id_device=@id_device  ORDER BY savetime LIMIT 1";
                    connection.Open();
                    using (var command = new MySqlCommand(commandText, connection))
                    {
                        command.CommandTimeout = TIMEOUT;
                        command.Parameters.AddWithValue("@id_device", deviceId);

                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // The loop body returns on the first row, so at most one row is
                                // read, and that is the single row allowed by LIMIT 1.
                                return reader.GetDateTime(0);
                            }
                        }
                    }
                }
                return DateTime.MinValue;
            }
            catch
            {
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Mirrors LoadMin but sorts descending, so the one row returned holds the latest savetime.
        /// </summary>
        public static DateTime LoadMax(uint deviceId)
        {

            try
            {
                using (var connection = new MySqlConnection(ConnectionManager.ConnectionString))
                {
                    var commandText = $"SELECT savetime from dat_signals where  dat_signals.type<65535 AND id_device=@id_device  ORDER BY savetime DESC LIMIT 1";
                    connection.Open();
                    using (var command = new MySqlCommand(commandText, connection))
                    {
                        command.CommandTimeout = TIMEOUT;
                        command.Parameters.AddWithValue("@id_device", deviceId);

                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                return reader.GetDateTime(0);
                            }
                        }
                    }
                }
                return DateTime.MinValue;
            }
            catch
            {
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Returns the latest savetime in dat_measures_online for the device.
        /// </summary>
        public static DateTime LoadMaxPoll(uint deviceId)
        {

            try
            {
                using (var connection = new MySqlConnection(ConnectionManager.ConnectionString))
                {
                    var commandText = "SELECT max(savetime) from dat_measures_online where  id_device=@id_device";
                    connection.Open();
                    using (var command = new MySqlCommand(commandText, connection))
                    {
                        command.CommandTimeout = TIMEOUT;
                        command.Parameters.AddWithValue("@id_device", deviceId);

                        // MAX always returns exactly one row, and that row holds NULL when the
                        // device has no rows, so the no-row fallback below is not what covers an
                        // empty table.
                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                return reader.GetDateTime(0);
                            }
                        }
                    }
                }
                return DateTime.MinValue;
            }
            catch
            {
                return DateTime.MinValue;
            }
        }


    }
}
