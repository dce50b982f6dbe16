using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using JalvaRel.Management;
using Xunit;

namespace SyviVik.Tests
{
    /// <summary>
    /// The MariaDB that .ci/run starts, reached through SYVIVIK_DB; an inline dispatcher stands in
    /// for the UI thread the program hands to InvaObject.
    /// </summary>
    public sealed class DatabaseFixture
    {
        public DatabaseFixture()
        {
            ConnectionString = Environment.GetEnvironmentVariable("SYVIVIK_DB")
                ?? throw new InvalidOperationException("Set SYVIVIK_DB to the connection string of the test database (see README).");
            ConnectionManager.ConnectionString = ConnectionString;
            InvaObject.CurrentDispatcher = new InlineDispatcher();
        }

        public string ConnectionString { get; }

        public static string Template => Path.Combine(AppContext.BaseDirectory, "Template", "WDM.set");

        /// <summary>
        /// A new object with the template imported into it, loaded back through the object tree.
        /// </summary>
        public async Task<(InvaObject Object, ExportDevice Device)> ImportAsync(string name, InvaObject owner = null)
        {
            var obj = new InvaObject { Name = name, Type = "AGGREGATE", Owner = owner };
            await obj.Insert();
            var imported = DataModelExtensions.InsertDevice(Template, obj.Id, ConnectionString, true);
            var tree = InvaObject.BuildObjectTree();
            var loaded = tree.SelectMany(o => o.GetAllObjects()).Single(o => o.Id == obj.Id);
            var unique = Convert.ToUInt32(SqlExtensions.ExecuteScalar("select unique_number from dat_device where id_device=@id", new SimpleParameter("@id", imported.Id)));
            return (loaded, await DataUtility.GetDeviceOrWait(tree, unique, 10000));
        }

        private class InlineDispatcher : ILocalDispatcher
        {
            public void InvokeInMainThread(Action action) => action();
        }
    }

    [CollectionDefinition("Database")]
    public class DatabaseCollection : ICollectionFixture<DatabaseFixture>
    {
    }
}
