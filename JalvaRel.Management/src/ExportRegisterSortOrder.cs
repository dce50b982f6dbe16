/*
 * Sort order for exported registers, by address or by name, with Russian descriptions.
 */
using System.ComponentModel;

namespace JalvaRel.Management
{
     public enum ExportRegisterSortOrder
     {
          [Description("Адресу")]
          Address = 0,
          [Description("Наименованию")]
          Name = 1
     }
}
