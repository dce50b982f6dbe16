/*
 * Two-valued kind of a local entry: Role 0 or User 1.
 */
namespace JalvaRel.Management
{
     public enum LocalRoleType
     {
          Role = 0,
          User = 1
     }
}
