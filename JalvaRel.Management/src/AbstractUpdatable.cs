using System.ComponentModel;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace JalvaRel.Management
{
    /// <summary>
    /// Base of the objects stored in the database: edits raise change notifications and mark
    /// HasChanges until the object is saved or rolled back.
    /// </summary>
    public abstract class AbstractUpdatable : IDbUpdatable
    {
        private bool _isExpanded;

        [XmlIgnore]
        public bool HasChanges { get; set; }

        [XmlIgnore]
        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                _isExpanded = value;
                OnPropertyChangedBase(nameof(IsExpanded));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notifies and marks the object as changed.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            HasChanges = true;
            OnPropertyChangedBase(propertyName);
            OnPropertyChangedBase(nameof(HasChanges));
        }

        /// <summary>
        /// Notifies only; for view state and derived properties.
        /// </summary>
        protected void OnPropertyChangedBase(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void UpdateHasChanges() => OnPropertyChangedBase(nameof(HasChanges));

        public virtual Task RollbackAsync() => Task.CompletedTask;

        public virtual Task<bool> Save() => Task.FromResult(true);

        public virtual Task Remove() => Task.CompletedTask;

        public virtual Task Insert() => Task.CompletedTask;
    }
}
