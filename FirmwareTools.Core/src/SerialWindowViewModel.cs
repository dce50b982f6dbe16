/*
 * Lets a user pick a reserved serial number for a device type from the service API. Load fills
 * Users and the reserved entries of the device list, then preselects the user matching
 * ApiManager.Current.CurrentUser and the lowest reserved serial. Verify then checks the chosen
 * user and SerialNumber against the Devices list that Load stored, throwing on failure. When the
 * API is disabled both methods return at once and nothing is loaded or checked.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace FirmwareTools.Core
{
    public class SerialWindowViewModel:BaseViewModel
    {
        public ObservableCollection<DeviceInfoJson> Info { get; } = new ObservableCollection<DeviceInfoJson>();

        private DeviceInfoJson _selected = new DeviceInfoJson();
        private UserInfo _selectedUser;
        /// <summary>
        /// Default text until a device is selected; Verify parses it with Convert.ToInt64, so
        /// non-numeric text throws there.
        /// </summary>
        private string _serialNumber="1";

        public ObservableCollection<UserInfo> Users { get; } = new ObservableCollection<UserInfo>();

        public SerialWindowViewModel(string deviceType)
        {
            DeviceType = deviceType;
        }

        public string DeviceType { get; }

        public string SerialNumber
        {
            get => _serialNumber;
            set
            {
                _serialNumber = value;
                OnPropertyChanged("SerialNumber");
            }
        }

        public bool HasAvailable => ApiManager.Current.IsEnabled;

        public DeviceInfoJson Selected
        {
            get => _selected;
            set
            {
                _selected = value;
                if (value != null)
                {
                    // Choosing a device copies its serial into the editable SerialNumber; setting
                    // null keeps the current text.
                    SerialNumber = _selected.Serial.ToString();
                }
                OnPropertyChanged("Selected");
            }
        }

        public void Verify()
        {
            if (!ApiManager.Current.IsEnabled)
            {
                return;
            }

            if (SelectedUser == null)
            {
                throw new Exception("No user selected!");
            }
            // The user is recorded as the API's current user before the serial checks, so it stays
            // set even if those checks throw.
            ApiManager.Current.CurrentUser = SelectedUser.name;
            var sn = Convert.ToInt64(SerialNumber);
            // Needs Devices filled by Load. With serial 42, this fails if any non-reserved device
            // already has 42, and the next check fails unless some reserved device has 42.
            if (Devices.Items.Where(i=>i.Status!=(int)ApiDeviceStatus.Reserved).Any(i => i.Serial == sn))
            {
                throw new Exception("Invalid S/N!");
            }

            if (!Devices.Items.Where(i => i.Status == (int)ApiDeviceStatus.Reserved).Any(i => i.Serial == sn))
            {
                throw new Exception("Invalid S/N!");
            }
        }

        public DeviceListJson Devices { get; private set; }

        public UserInfo SelectedUser
        {
            get => _selectedUser;
            set
            {
                _selectedUser = value;
                OnPropertyChanged("SelectedUser");
            }
        }

        /// <summary>
        /// Fills users and reserved devices from the service, replacing what an earlier call
        /// loaded.
        /// </summary>
        public async Task Load()
        {
            try
            {
                if (!ApiManager.Current.IsEnabled)
                {
                    return;
                }
                IsBusy = true;
                Users.Clear();
                Info.Clear();

                foreach (var info in await ApiManager.Current.GetUsers())
                {
                    Users.Add(info);
                }

                // Null when no loaded user matches the stored name, which makes a later Verify
                // throw.
                SelectedUser = Users.FirstOrDefault(u => u.name == ApiManager.Current.CurrentUser);
                Devices = await ApiManager.Current.GetDeviceListByType(DeviceType);
                foreach (var info in Devices.Items)
                {
                    if (info.Status == (int)ApiDeviceStatus.Reserved)
                    {
                        Info.Add(info);
                    }
                }
                // The lowest serial among reserved devices is preselected; with none, Selected
                // keeps its previous value.
                if(Info.Count>0)
                Selected = Info.OrderBy(i => i.Serial).FirstOrDefault();
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
