/*
 * Ways to connect to a device, with Russian display descriptions: USB driver, TCP/IP, COM port,
 * database, and database over TCP/IP.
 */
using System.ComponentModel;

namespace JalvaRel.Management
{
     public enum ConnectionType
     {
          [Description("USB драйвер")]
          USB = 0,
          [Description("TCP/IP")]
          TCP = 1,
          [Description("COM-порт")]
          COM = 2,
          [Description("База данных")]
          MySql = 3,
          [Description("База данных по TCP/IP")]
          MySqlAndTcp = 4
     }
}
