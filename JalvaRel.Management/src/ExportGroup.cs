/*
 * ExportGroup is one node in a tree of register groups: Children holds its registers, Subgroups
 * holds nested groups, and Name, GroupType, GroupChannel and Settings are kept in the dic_group
 * and dat_group_settings tables. The parent links are XmlIgnore, so SetParents must run over a
 * deserialized tree before ExpandUp or RemoveSelf can use them. The traversal helpers
 * GetAllGroups, ForAllInternals and GetContainer recurse through Subgroups. Insert, Save and
 * RollbackAsync sync the scalar fields and settings with the database and then clear HasChanges.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using JalvaRel.Data;
using MySql.Data.MySqlClient;
using netExtensionLib.Sql;

namespace JalvaRel.Management
{
    /// <summary>
    /// Представляет группу сигналов
    /// </summary>
    public sealed class ExportGroup : AbstractUpdatable
    {
		/// <summary>
		/// Идентификатор
		/// </summary>
		[XmlIgnore]
		public uint Id { get; set; }


		/// <summary>
		/// Родительский прибор
		/// </summary>
		[XmlIgnore]
		public ExportDevice ParentDevice { get; set; }

		/// <summary>
		/// Развернуть себя и предков
		/// </summary>
		public void ExpandUp()
		{
			IsExpanded = true;
			// The recursion marks every ancestor expanded and stops at the top group, whose
			// ParentGroup is null.
			ParentGroup?.ExpandUp();
		}

		/// <summary>
		/// Родительская группа
		/// </summary>
		[XmlIgnore]
		public ExportGroup ParentGroup { get; set; }


		/// <summary>
		/// Установить родителей
		/// </summary>
		/// <param name="device"></param>
		/// <param name="parentGroup"></param>
		public void SetParents(ExportDevice device, ExportGroup parentGroup)
		{
			ParentDevice = device;
			ParentGroup = parentGroup;

			// Registers get only this group as their parent, while subgroups recurse with the same
			// device, so the whole subtree ends up sharing one ParentDevice.
			foreach (var d in Children)
			{
				d.ParentGroup = this;
			}

			foreach (var c in Subgroups)
			{
				c.SetParents(device, this);
			}
		}

		/// <summary>
		/// Удалить себя
		/// </summary>
		public void RemoveSelf()
		{
			// This reduces to "has registers, or has neither registers nor subgroups". A group
			// that holds only subgroups is left in place.
			if (Children.Count > 0 || (Children.Count == 0 && Subgroups.Count == 0))
			{
				if (ParentGroup != null)
				{
					ParentGroup.Subgroups.Remove(this);
					// Removing the last subgroup changes what HChildren returns, so the parent
					// must announce HChildren again.
					ParentGroup.RefreshChildren();
				}
				else
				{
					// A group with no parent group is treated as a top-level group and is removed
					// from its device's Children.
					ParentDevice?.Children?.Remove(this);
				}
			}
		}

		/// <summary>
		/// Получить контейнер
		/// </summary>
		/// <param name="container"></param>
		/// <param name="name"></param>
		public void GetContainer(List<RegisterContainer> container, List<string> name)
		{
			name.Add(Name);
			// IsDiagnostic is set only when GroupType is exactly "DIAGNOSTIC" (case-sensitive).
			// Name becomes this group's full path from the first call's top group.
			container.Add(new RegisterContainer { Registers = Children, IsDiagnostic = GroupType == "DIAGNOSTIC", Name = name.ToArray() });

			foreach (var g in Subgroups)
			{
				// Each subgroup gets its own copy of the path, so siblings don't see each other's
				// names. For example, top group "A" with subgroups "B" and "C" yields the paths
				// [A], [A,B] and [A,C].
				g.GetContainer(container, name.ToList());
			}
		}

		/// <summary>
		/// Получить все вложенные группы
		/// </summary>
		/// <returns></returns>
		public IEnumerable<ExportGroup> GetAllGroups()
		{
			// Direct subgroups are yielded first, then the descendants of each subgroup in turn.
			// Every descendant appears once, and the group itself is never included.
			foreach (var g in Subgroups)
			{
				yield return g;
			}

			foreach (var g in Subgroups.SelectMany(c => c.GetAllGroups()))
			{
				yield return g;
			}
		}

		/// <summary>
		/// Содержит сигнал с адресом
		/// </summary>
		/// <param name="address"></param>
		/// <param name="direct">Содержит прямо</param>
		/// <returns></returns>
		public bool GotRegisterWithAddress(uint address, ref bool direct)
		{
			direct = false;
			// The result is true if this group or any nested group has a register at the address.
			var res = GetAllGroups().Any(g => g.Children.Any(c => c.Address == address)) || Children.Any(c => c.Address == address);
			if (res)
			{
				// direct is true only when the address is among this group's own registers, not
				// when it is found only in nested groups.
				direct = Children.Any(c => c.Address == address);
			}
			return res;
		}

		/// <summary>
		/// Содержит сигнал
		/// </summary>
		/// <param name="signalId"></param>
		/// <returns></returns>
		public bool GotRegister(uint signalId)
		{
			// Checks both this group's own registers and those of the nested groups.
			return Children.Any(c => c.Id == signalId) || GetAllGroups().Any(g => g.Children.Any(c => c.Id == signalId));
		}

		/// <summary>
		/// Найти и обработать все дочерние
		/// </summary>
		/// <param name="selector"></param>
		/// <param name="action"></param>
		public void ForAllInternals(Func<ExportGroup, bool> selector, Action<ExportGroup> action)
		{
			// This is a pre-order walk: the group itself is tested before its subgroups.
			if (selector(this))
			{
				action(this);
			}

			foreach (var g in Subgroups)
			{
				g.ForAllInternals(selector, action);
			}
		}

		private string _name;

		/// <summary>
		/// Имя
		/// </summary>
		public string Name
		{
			get { return _name; }
			set
			{
				_name = value;
				OnPropertyChanged(nameof(Name));
			}

		}


		private ObservableCollection<ExportGroup> _subgroups = new ObservableCollection<ExportGroup>();
		/// <summary>
		/// Подгруппы
		/// </summary>
		public ObservableCollection<ExportGroup> Subgroups
		{
			// The collection setters raise no change notification.
			get { return _subgroups; }
			set
			{
				_subgroups = value;
			}
		}

		/// <summary>
		/// Объединить подгруппы и потомков
		/// </summary>
		[XmlIgnore]
		public IEnumerable<object> HChildren
		{
			get
			{
				// A group with both subgroups and registers shows only its subgroups here.
				if (Subgroups.Count > 0)
				{
					return _subgroups;
				}

				return Children;
			}
		}

		/// <summary>
		/// Обновить связи
		/// </summary>
		public void RefreshChildren()
		{
			OnPropertyChangedBase(nameof(HChildren));
		}

		private ObservableCollection<ExportRegister> _children = new ObservableCollection<ExportRegister>();
		/// <summary>
		/// Потомки
		/// </summary>
		public ObservableCollection<ExportRegister> Children
		{
			get { return _children; }
			set
			{
				_children = value;
			}
		}

		private string _groupType;

		/// <summary>
		/// Тип группы
		/// </summary>
		public string GroupType
		{
			get { return _groupType; }
			set
			{
				_groupType = value;
				OnPropertyChanged(nameof(GroupType));
			}
		}

		/// <summary>
		/// Идентификатор родителя
		/// </summary>
		[XmlIgnore]
		public uint? ParentId { get; set; }

		/// <summary>
		/// Идентификатор прибора
		/// </summary>
		[XmlIgnore]
		public uint? DeviceId { get; set; }

		private uint? _groupChannel;
		/// <summary>
		/// Канал
		/// </summary>
		public uint? GroupChannel
		{
			get { return _groupChannel; }
			set
			{
				_groupChannel = value;
				OnPropertyChanged(nameof(GroupChannel));
			}
		}

		/// <summary>
		/// Канал
		/// </summary>
		[XmlIgnore]
		public int ChannelIndex
		{
			get
			{
				// ChannelIndex is GroupChannel shifted by one, with 0 meaning no channel. For
				// example, channel 3 gives index 4, and setting the index to 0 clears the channel.
				if (_groupChannel == null)
				{
					return 0;
				}

				return (int)_groupChannel.Value + 1;
			}
			set
			{
				if (value == 0)
				{
					_groupChannel = null;
				}
				else
				{
					_groupChannel = (uint)(value - 1);
				}
				// Both names are raised because the two properties share one backing field.
				OnPropertyChanged(nameof(GroupChannel));
				OnPropertyChanged(nameof(ChannelIndex));
			}
		}


		private List<GroupSettings> _settings = new List<GroupSettings>();
		/// <summary>
		/// Конфигурация группы
		/// </summary>
		public List<GroupSettings> Settings
		{
			get { return _settings; }
			set
			{
				_settings = value;
			}
		}

		/// <summary>
		/// Представляет конфигурацию
		/// </summary>
		public class GroupSettings
		{
			/// <summary>
			/// Ключ
			/// </summary>
			public string Key { get; set; }

			/// <summary>
			/// Значения
			/// </summary>
			public string Value { get; set; }
		}


		/// <summary>
		/// Получить имя
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			return Name;
		}

		private void SelectGroupData(out System.Data.DataRow row, out System.Data.DataTable table)
		{
			// FirstOrDefault gives null when no group row has this Id.
			row = SqlExtensions.ExecuteTable("select * from dic_group where id_group=@id_group", new SimpleParameter("@id_group", Id)).Rows.OfType<System.Data.DataRow>().FirstOrDefault();
			table = SqlExtensions.ExecuteTable("select * from dat_group_settings where id_group=@id_group", new SimpleParameter("@id_group", Id));
		}

		private Tuple<System.Data.DataRow, System.Data.DataTable> LoadGroupData()
		{
			System.Data.DataRow row;
			System.Data.DataTable table;
			SelectGroupData(out row, out table);
			return new Tuple<System.Data.DataRow, System.Data.DataTable>(row, table);
		}

		/// <summary>
		/// Откатить
		/// </summary>
		/// <returns></returns>
		public override async Task RollbackAsync()
		{
			try
			{
				// The database reads run on the thread pool. The fields are then applied after the
				// await, and any failure is reported through ExceptionManager instead of being
				// thrown.
				var data = await Task.Run(() => LoadGroupData());
				SyncRollback(data.Item1, data.Item2);
			}
			catch (Exception ex)
			{
				ExceptionManager.ProcessMessage(ex);
			}
		}

		private void SyncRollback(System.Data.DataRow row, System.Data.DataTable table)
		{
			try
			{
				this.Name = row.GetCellAs<string>("s_name");

				// When the stored channel is NULL, the current GroupChannel is kept unchanged.
				if (!row.IsNull("channel"))
				{
					this.GroupChannel = row.GetCellAs<uint>("channel");
				}

				this.GroupType = row.GetCellAs<string>("type");

				// Settings are replaced as a whole, and one Settings notification is raised after
				// the loop.
				_settings.Clear();
				foreach (System.Data.DataRow sett in table.Rows)
				{
					_settings.Add(new GroupSettings
					{
						Key = sett.GetCellAs<string>("s_key"),
						Value = sett.GetCellAs<string>("s_value")
					});
				}

				OnPropertyChanged(nameof(Settings));

				HasChanges = false;
				UpdateHasChanges();
			}
			catch (Exception ex)
			{
				ExceptionManager.ProcessMessage(ex);
			}
		}

		/// <summary>
		/// Получить родительский прибор
		/// </summary>
		/// <returns></returns>
		public uint GetDevice()
		{
			using (var conn = new MySqlConnection(ConnectionManager.ConnectionString))
			{
				conn.Open();

				// The device is looked up through the group's root group, as returned by
				// fn_GetRootGroup. If no row matches, ExecuteScalar returns null and
				// Convert.ToUInt32 turns that into 0.
				using (var command = new MySqlCommand("select id_device from dat_device_group where id_group=fn_GetRootGroup(@group) limit 1;", conn))
				{
					command.Parameters.AddWithValue("@group", Id);

					return Convert.ToUInt32(command.ExecuteScalar());
				}
			}
		}


		/// <summary>
		/// Получить адрес
		/// </summary>
		/// <param name="objects"></param>
		/// <param name="last"></param>
		/// <returns></returns>
		public uint GetAddress(IEnumerable<InvaObject> objects, out ExportRegister last)
		{
			last = null;
			var curdev = objects.FindDevice(this);
			if (curdev != null)
			{
				var start = (ushort)1;
				// exist is lazy: it is re-evaluated on every Any, Contains and Max call. It holds
				// the register addresses of every group of the device whose Id matches this
				// group's device.
				var exist = objects.SelectMany(o => o.GetAllDevices()).Where(d => d.Id == curdev.Id).SelectMany(d => d.GetAllGroups()).SelectMany(d => d.Children).Select(r => r.Address);
				if (Children.Any())
				{
					last = Children.OrderBy(r => r.Address).LastOrDefault();

					if (last != null)
					{
						// The 32-bit types take two addresses, so the next free one is two past
						// the last. For example, a FLOAT32 at 10 gives a start of 12, while a
						// 16-bit type at 10 gives 11.
						switch (last.DataType)
						{
							case "F4_INT32":
							case "F4_FLOAT32":
							case "F4_UINT32":
							case "FLOAT32":
							case "INT32":
							case "UINT32":
								start = (ushort)(last.Address + 2);
								break;
							default:
								start = (ushort)(last.Address + 1);
								break;
						}
					}

				}
				else if (exist.Any())
				{
					// An empty group starts just past the highest address anywhere in the device.
					start = (ushort)(exist.Max() + 1);
				}

				if (exist.Any())
				{
					if (!exist.Contains(start))
					{
						return start;
					}
				}
				else
				{
					// A device with no registers at all starts addressing at 1.
					return 1U;
				}

				if (exist.Any())
				{
					// If the proposed start is already taken, the result falls back to one past
					// the device-wide maximum.
					return exist.Max(a => a) + 1;
				}
			}

			// 0xffff is returned when the group's device cannot be found among objects.
			return 0xffff;
		}

		/// <summary>
		/// Удалить из базы данных
		/// </summary>
		/// <returns></returns>
		public override async Task Remove()
		{
			// Registers and subgroups are deleted first, one at a time, before the group's own
			// dic_group row.
			foreach (var r in Children)
			{
				await r.Remove();
			}

			foreach (var g in Subgroups)
			{
				await g.Remove();
			}

			var query = new QuickQuery();
			query.AddWhere("id_group", Id);
			await Task.Run(() => query.Delete("dic_group"));
		}

		/// <summary>
		/// Клонировать группу
		/// </summary>
		/// <returns></returns>
		public ExportGroup Clone()
		{
			// Only the name, type, channel and a copy of each setting are carried over. The clone
			// has no Id, parents, registers or subgroups.
			var res = new ExportGroup
			{
				Name = _name,
				GroupType = GroupType,
				GroupChannel = GroupChannel
			};

			foreach (var s in _settings)
			{
				res.Settings.Add(new GroupSettings { Key = s.Key, Value = s.Value });
			}

			return res;
		}

		/// <summary>
		/// Добавить группу
		/// </summary>
		/// <returns></returns>
		public override async Task Insert()
		{
			var create = new QuickQuery();
			create.AddSet("s_name", Name);
			create.AddSet("type", GroupType);
			if (GroupChannel != null)
			{
				create.AddSet("channel", GroupChannel);
			}
			// New groups are always written with level 0.
			create.AddSet("level", 0);

			if (ParentId != null)
			{
				create.AddSet("parent_id", ParentId.Value);
			}
			// This insert runs synchronously on the caller's thread, and its returned key becomes
			// Id before the dependent rows are written.
			Id = (uint)create.Insert("dic_group");

			var del = new QuickQuery();
			del.AddWhere("id_group", Id);
			await Task.Run(() => del.Delete("dat_group_settings"));

			// The device link row is written only when DeviceId is set.
			if (DeviceId != null)
			{
				var up = new QuickQuery();
				up.AddSet("id_device", DeviceId.Value);
				up.AddSet("id_group", Id);
				await Task.Run(() => up.Insert("dat_device_group"));
			}

			// Each setting becomes its own dat_group_settings row, inserted one at a time.
			foreach (var s in _settings)
			{
				var add = new QuickQuery();
				add.AddSet("id_group", Id);
				add.AddSet("s_key", s.Key);
				add.AddSet("s_value", s.Value);
				await Task.Run(() => add.Insert("dat_group_settings"));
			}

			HasChanges = false;
			UpdateHasChanges();
		}

		/// <summary>
		/// Сохранить в базе данных
		/// </summary>
		/// <returns></returns>
		public override async Task<bool> Save()
		{
			var up = new QuickQuery();
			up.AddSet("s_name", Name);
			up.AddSet("type", GroupType);
			if (GroupChannel != null)
			{
				// A null GroupChannel is not written, so the stored channel keeps its previous
				// value.
				up.AddSet("channel", GroupChannel);
			}
			up.AddWhere("id_group", Id);
			await Task.Run(() => up.UpdateTable("dic_group"));

			var del = new QuickQuery();
			del.AddWhere("id_group", Id);
			// Settings are saved by deleting all stored rows for the group and inserting the
			// current list again.
			await Task.Run(() => del.Delete("dat_group_settings"));

			foreach (var s in _settings)
			{
				var add = new QuickQuery();
				add.AddSet("id_group", Id);
				add.AddSet("s_key", s.Key);
				add.AddSet("s_value", s.Value);
				await Task.Run(() => add.Insert("dat_group_settings"));
			}

			HasChanges = false;
			UpdateHasChanges();

			// Every path that doesn't throw returns true.
			return true;
		}
	}

}
