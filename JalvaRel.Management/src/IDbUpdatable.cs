/*
 * Change-tracking contract with property notifications, a HasChanges flag, asynchronous
 * RollbackAsync, and Save reporting success.
 */
using System.ComponentModel;
using System.Threading.Tasks;

namespace JalvaRel.Management
{
     public interface IDbUpdatable : INotifyPropertyChanged
     {
          bool HasChanges
          {
               get;
               set;
          }
          Task RollbackAsync();
          Task<bool> Save();
     }
}
