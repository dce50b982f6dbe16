using System.Collections.ObjectModel;

namespace JalvaRel.Management
{
    /// <summary>
    /// The registers of one group with the path of group names down to it.
    /// </summary>
    public class RegisterContainer
    {
        public ObservableCollection<ExportRegister> Registers { get; set; }
        public bool IsDiagnostic { get; set; }
        public string[] Name { get; set; }
    }
}
