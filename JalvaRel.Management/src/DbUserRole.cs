/*
 * Database user roles with fixed codes: Viewer 0, Editor 1, Admin 2.
 */
namespace JalvaRel.Management
{
     public enum DbUserRole
     {
          Admin = 2,
          Editor = 1,
          Viewer = 0
     }
}
