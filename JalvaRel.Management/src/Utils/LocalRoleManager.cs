/*
 * Replaces the role rows of one object in dic_object_role on a thread-pool thread. First every row
 * of the object is deleted, then one row is inserted for each role.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using JalvaRel.Management;

namespace JalvaRel.Utils
{
    public static class LocalRoleManager
    {
        /// <summary>
        /// Replaces the roles that may see the object (dic_object_role).
        /// </summary>
        public static async Task SetRolesForObject(uint id, List<uint> roles)
        {
            await Task.Run(() =>
            {
                var query = new QuickQuery();
                query.AddWhere("id_object", id);
                query.Delete("dic_object_role");
                foreach (var role in roles)
                {
                    // Each role gets a new query, because AddSet appends and a reused query would
                    // repeat the columns.
                    var add = new QuickQuery();
                    add.AddSet("id_object", id);
                    add.AddSet("id_role", role);
                    add.Insert("dic_object_role");
                }
            });
        }
    }
}
