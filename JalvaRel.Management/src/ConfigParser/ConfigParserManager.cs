/*
 * Loads the newest configuration record for a device from the dat_signals table and turns it into
 * ConfigParserParameters. It uses the first registered parser whose SupportedDevices contains the
 * device type. Get serializes database access with a lock and asks only for records newer than the
 * time of the device's existing parameters. It decompresses archived records and stamps the result
 * with the record's savetime. CanUseIndex checks once whether a named index exists and keeps the
 * answer in the static IndexExists until Refresh clears it; when the index exists the query forces
 * it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using JalvaRel.Data;
using MySql.Data.MySqlClient;
using netExtensionLib.Sql;

namespace JalvaRel.Management.ConfigParser
{
     public class ConfigParserManager
     {
          public ConfigParserManager()
          {
          }

          public static ConfigParserManager Current
          {
               get;
          } = new ConfigParserManager();

          /// <summary>
          /// Get calls on the same instance, such as Current, run one at a time.
          /// </summary>
          private readonly object _dbLock = new object();

          /// <summary>
          /// Order matters: Get picks the first parser whose SupportedDevices contains the device
          /// type.
          /// </summary>
          public IConfigParser[] Parsers
          {
               get;
          } = new IConfigParser[]
          {
               new GisDmConfigParser(),
          };

          public static void Refresh()
          {
               // Clearing the cached answer makes the next CanUseIndex query the index list again.
               IndexExists = null;
          }

          /// <summary>
          /// null means not yet checked; CanUseIndex always leaves it true or false.
          /// </summary>
          public static bool? IndexExists
          {
               get;
               set;
          }

          /// <summary>
          /// The key_name comparison ignores case. Any exception, such as a failed connection,
          /// caches false, so the unforced query is used until Refresh.
          /// </summary>
          private static bool CanUseIndex()
          {
               try
               {
                    if (IndexExists != null) return IndexExists.Value;
                    using (var connection = new MySqlConnection(ConnectionManager.ConnectionString))
                    {
                         const string iName = "IDX_dat_signals_3";
                         connection.Open();
                         using (var command = new MySqlCommand("SHOW INDEX FROM dat_signals", connection))
                         using (var reader = command.ExecuteReader())
                         {
                              while (reader.Read())
                              {
                                   if (reader.GetString("key_name").ToLowerInvariant() == iName.ToLowerInvariant())
                                   {
                                        IndexExists = true;
                                        return true;
                                   }
                              }
                         }
                    }
                    IndexExists = false;
                    return IndexExists.GetValueOrDefault();
               }
               catch(Exception ex)
               {
                    IndexExists = false;
                    return IndexExists.Value;
               }
          }

          public ConfigParserParameters Get(ExportDevice device)
          {
               lock (_dbLock)
               {
                    try
                    {
                         var parser = Parsers.FirstOrDefault((p) => p.SupportedDevices.Contains(device.Type));
                         if (parser == null) return null;
                         // The fixed lower bound is used when the device has no parsed parameters
                         // yet.
                         var offset = new DateTime(2016, 1, 1);
                         var existing = (device.ConfigParameters as ConfigParserParameters);
                         if (existing != null)
                         {
                              // Only records newer than the last parsed one are fetched; if none
                              // are newer, Get returns null even though the device already holds
                              // parameters.
                              offset = existing.Time;
                         }
                         DataTable dt = null;
                         // Newest first with limit 1, so the loop below handles at most one row.
                         var query = "select * from dat_signals where id_device=@id_device and savetime>@savetime and type>65535 order by savetime desc limit 1";
                         if (CanUseIndex())
                         {
                              query = "select * from dat_signals force index (IDX_dat_signals_3) where id_device=@id_device and savetime>@savetime and type>65535 order by savetime desc limit 1";
                         }
                         dt = SqlExtensions.ExecuteTable(query, new SimpleParameter("@id_device", device.Id), new SimpleParameter("@savetime", offset));
                         if (dt == null)
                              return null;
                         foreach (DataRow dr in dt.Rows)
                         {
                              var data = dr["value"] as byte[];
                              // A value that is not a byte array ends the loop, and Get returns
                              // null.
                              if (data == null)
                                   break;
                              // An archived value greater than 0 marks the stored bytes as
                              // deflate-compressed.
                              if (dr.GetCellAs<int>("archived") > 0)
                              {
                                   data = CompressionUtils.DecompressDeflateStream(data);
                              }
                              // The parser may return null, and then Get returns null without a
                              // time.
                              var parameters = parser.Parse(data);
                              if (parameters != null)
                              {
                                   parameters.Time = dr.GetCellAs<DateTime>("savetime");
                              }
                              return parameters;
                         }
                         return null;
                    }
                    catch (Exception ex)
                    {
                         // Any query or parse exception yields null, the same result as "no
                         // record".
                         return null;
                    }
               }
          }
     }
}
