/*
 * Exports a device's current online measurements to a file. It reads value and address pairs for
 * the device from MySQL and keeps those whose address belongs to an item in a non-diagnostic group
 * and lies below DeviceValueList.COMMON. It then builds a dataset from them and writes its bytes,
 * replacing any existing file. The async variant only runs the synchronous export on a thread-pool
 * thread.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

namespace JalvaRel.Management
{
	#region Using Directives
	using JalvaRel.Data;

	using MySql.Data.MySqlClient;

	using netExtensionLib.Dataset;
	using netExtensionLib.Sql;

	using System.Data;
	using System.IO;
	using System.Linq;
	using System.Xml.Serialization;
	#endregion

	public static class ExportDeviceExtensions
    {
        public static async Task SaveDeviceDataAsync(this ExportDevice device, string fileName, string name = null, string group = null)
        {
            await Task.Run(() => device.SaveDeviceData(fileName, name, group));
        }
        public static void SaveDeviceData(this ExportDevice device, string fileName, string name =null , string group = null)
		{
			using (var cn = new MySqlConnection(ConnectionManager.ConnectionString))
			{
				cn.Open();

				using (var cmd = new MySqlCommand(@"SELECT dat_measures_online.value,  dat_item.addr FROM dat_measures_online  INNER JOIN dat_item ON dat_measures_online.id_item = dat_item.id_item WHERE dat_measures_online.id_device=@id_device", cn))
				{
                    cmd.Parameters.AddWithValue("@id_device", device.Id);
                    using (var rd = cmd.ExecuteReader())
					{
						using (var dt = new DataTable())
						{
							dt.Load(rd);
							// Each row becomes an anonymous address and value pair; this
							// projection is deferred and is enumerated by the join below.
							var values = dt.Rows.OfType<DataRow>().Select(r =>
								new {
									Address = r.GetCellAs<uint>("addr"),
									Value = r.GetCellAs<float>("value")
								});
							// The join yields a stored value once for each matching group child,
							// so an address listed under two non-diagnostic groups gives two
							// entries, and children with no stored value are dropped.
							var ds = DeviceValueList.CreateDataset(device.GetAllGroups().Where(g => g.GroupType != "DIAGNOSTIC").SelectMany(g => g.Children)
								.Join(values, a => a.Address, b => b.Address, (a, b) => b)
                                .Where(i=>i.Address<DeviceValueList.COMMON), device.Type, (i) => i.Value, i=>(ushort)i.Address, name, group);
                            if (File.Exists(fileName))
                            {
                                File.Delete(fileName);
                            }
							File.WriteAllBytes(fileName, ds.ToByteArray());
						}
					}
				}
			}

		}

	}
}
