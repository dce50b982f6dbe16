/*
 * Parses setup blobs from GIS-DM, CDR and PDAnalyzer devices by deserializing them as stSetup and
 * deriving the fiber-optic mode from the first ClientServer byte.
 */
using JalvaRel.Data;
using JalvaRel.Data.TDM.Config;

namespace JalvaRel.Management.ConfigParser
{
     public class GisDmConfigParser : IConfigParser
     {
          public string[] SupportedDevices
          {
               get;
          } = new string[] { "GIS-DM", "CDR", "PDAnalyzer" };

          public ConfigParserParameters Parse(byte[] config)
          {
               try
               {
                    if (config == null) return null;
                    var cs = config.Deserialize<stSetup>();
                    var res = new ConfigParserParameters();
                    // A value of 1 gives Master and any other value gives Slave, so this parser
                    // never yields None.
                    if (cs.SetupInfo.ClientServer[0] == 1)
                    {
                         res.FiberOpticMode = FiberOpticMode.Master;
                    }
                    else
                    {
                         res.FiberOpticMode = FiberOpticMode.Slave;
                    }
                    return res;
               }
               catch
               {
                    // Any failure in deserialization or indexing returns null, as a null input
                    // does.
                    return null;
               }
          }
     }
}
