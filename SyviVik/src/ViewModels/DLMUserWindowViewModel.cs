/*
 * Backs the window that picks the factory user and the slave types of one hub to report. The
 * constructor fills Types from the hub's slave types. Load must then be awaited to fill Users from
 * the web service. Save writes both choices to the stored settings and then sets Success.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using FirmwareTools.Core;
using SyviVik.DataModel;

namespace SyviVik.ViewModels
{
    /// <summary>
    /// Picks the factory user and the slave types of a hub to report to the factory database.
    /// </summary>
    public class DLMUserWindowViewModel : BaseViewModel
    {
        private UserInfo _selectedUser;

        public DLMUserWindowViewModel(HostDevice device)
        {
            Device = device;
            var filter = Settings.Manager.Default.DlmTypeFilter;
            // Types are distinct, non-null and sorted; one is pre-checked when the saved filter is
            // null or empty (meaning all) or lists it.
            foreach (var type in device.Slaves.Select(s => s.Type).Where(t => t != null).Distinct().OrderBy(t => t))
                Types.Add(new SlaveTypeOption { Type = type, IsChecked = filter == null || filter.Count == 0 || filter.Contains(type) });
        }

        public HostDevice Device { get; }
        public bool Success { get; set; }
        public ObservableCollection<UserInfo> Users { get; } = new ObservableCollection<UserInfo>();
        public ObservableCollection<SlaveTypeOption> Types { get; } = new ObservableCollection<SlaveTypeOption>();

        public UserInfo SelectedUser
        {
            get => _selectedUser;
            set
            {
                _selectedUser = value;
                OnPropertyChanged(nameof(SelectedUser));
            }
        }

        public async Task Load()
        {
            try
            {
                IsBusy = true;
                // Cleared first so that repeated Load calls do not duplicate users.
                Users.Clear();
                foreach (var user in await ApiManager.Current.GetUsers())
                    Users.Add(user);
                // Picks the previously saved user by name, else the first; null when the service
                // returned no users.
                SelectedUser = Users.FirstOrDefault(u => u.name == Settings.Manager.Default.DlmUser) ?? Users.FirstOrDefault();
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Keeps the user (also as the service's current user) and the checked types.
        /// </summary>
        public async Task Save()
        {
            Settings.Manager.Default.DlmUser = SelectedUser?.name;
            ApiManager.Current.CurrentUser = SelectedUser?.name;
            // If no box is checked, the empty list is read back later as "all types".
            Settings.Manager.Default.DlmTypeFilter = Types.Where(t => t.IsChecked).Select(t => t.Type).ToList();
            await Settings.Manager.SaveAsync();
            // Set only once the save completes, so a failing save leaves it unchanged.
            Success = true;
        }

        public class SlaveTypeOption
        {
            public string Type { get; set; }
            public bool IsChecked { get; set; }
        }
    }
}
