/*
 * Contract for a config parser: the device types it handles and the conversion from a blob to
 * parameters.
 */
namespace JalvaRel.Management.ConfigParser
{
     public interface IConfigParser
     {
          string[] SupportedDevices
          {
               get;
          }
          ConfigParserParameters Parse(byte[] config);
     }
}
