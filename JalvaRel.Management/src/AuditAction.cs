/*
 * Audit event kinds with fixed numeric codes 0 to 5.
 */
namespace JalvaRel.Management
{
     public enum AuditAction
     {
          DeviceAdd = 0,
          DeviceRemove = 1,
          Login = 2,
          Logout = 3,
          LoginError = 4,
          UserAccount = 5,
     }
}
