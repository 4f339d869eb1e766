// Stand-in for the phone's local database (LINQ to SQL over SQL CE: System.Data.Linq,
// System.Data.Linq.Mapping, Microsoft.Phone.Data.Linq), which does not run off the phone.
//
// A DataContext opens the isolated-store file its connection string names
// ("Data Source=isostore:/userDB.sdf"). The file is plain XML:
//
//   <Database>
//     <Table Name="Categories" NextId="2">
//       <Row id="1" sid="0" labelName="默认" ... />
//     </Table>
//   </Database>
//
// Table Name is the row class's [Table(Name = ...)] (else its type name); a Row has one attribute per
// [Column] property (invariant culture; DateTime in round-trip form; a null value leaves the attribute
// out). NextId is the next IsDbGenerated key. The file is read on the first use of a table and written
// by SubmitChanges; inserts and deletes wait for SubmitChanges, and changes made to queried rows are
// written with it.
using System.Collections;
using System.Collections.Generic;
using System.Data.Linq.Mapping;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Xml.Linq;

namespace System.Data.Linq.Mapping
{
    public enum AutoSync { Default, Always, Never, OnInsert, OnUpdate }
    public enum UpdateCheck { Always, Never, WhenChanged }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class TableAttribute : Attribute
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// DbType, CanBeNull, AutoSync and UpdateCheck are only stored in this stub and nothing reads
    /// them. In LINQ to SQL, DbType shapes the created column, UpdateCheck drives optimistic
    /// concurrency checks, and AutoSync controls refreshing generated values.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class ColumnAttribute : Attribute
    {
        public bool IsPrimaryKey { get; set; }
        public bool IsDbGenerated { get; set; }
        public string DbType { get; set; }
        public bool CanBeNull { get; set; }
        public AutoSync AutoSync { get; set; }
        public UpdateCheck UpdateCheck { get; set; }
    }
}

namespace System.Data.Linq
{
    public interface ITable
    {
        string Name { get; }
        void Load(XElement table);
        XElement Save();
        void Submit();
    }

    public class DataContext : IDisposable
    {
        readonly string fileName;
        readonly List<ITable> tables = new List<ITable>();
        int loadedGeneration = -1;

        public DataContext(string connectionString)
        {
            fileName = connectionString.Substring(connectionString.IndexOf("isostore:", StringComparison.Ordinal) + 9).TrimStart('/');
            foreach (FieldInfo field in GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                if (field.FieldType.IsGenericType && field.FieldType.GetGenericTypeDefinition() == typeof(Table<>))
                {
                    ITable table = (ITable)Activator.CreateInstance(field.FieldType, BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { this }, null);
                    tables.Add(table);
                    field.SetValue(this, table);
                }
            }
        }

        public bool DatabaseExists()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                return store.FileExists(fileName);
            }
        }

        /// <summary>Reads the file when it was not read yet, or the store was wiped since.</summary>
        internal void EnsureLoaded()
        {
            if (loadedGeneration == Microsoft.Phone.Emulator.Generation) return;
            loadedGeneration = Microsoft.Phone.Emulator.Generation;
            XElement root = null;
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (store.FileExists(fileName))
                {
                    using (Stream stream = store.OpenFile(fileName, FileMode.Open, FileAccess.Read))
                    {
                        root = XElement.Load(stream);
                    }
                }
            }
            foreach (ITable table in tables)
            {
                table.Load(root == null ? null : root.Elements("Table").FirstOrDefault(t => (string)t.Attribute("Name") == table.Name));
            }
        }

        public void SubmitChanges()
        {
            EnsureLoaded();
            foreach (ITable table in tables)
            {
                table.Submit();
            }
            XElement root = new XElement("Database");
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // Tables the file holds that this context does not map are kept as they are.
                if (store.FileExists(fileName))
                {
                    using (Stream stream = store.OpenFile(fileName, FileMode.Open, FileAccess.Read))
                    {
                        root.Add(XElement.Load(stream).Elements("Table").Where(t => !tables.Any(m => m.Name == (string)t.Attribute("Name"))));
                    }
                }
                root.Add(tables.Select(t => t.Save()));
                using (Stream stream = store.OpenFile(fileName, FileMode.Create, FileAccess.Write))
                {
                    root.Save(stream);
                }
            }
        }

        internal void AddTableToFile(string name)
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                XElement root;
                using (Stream stream = store.OpenFile(fileName, FileMode.Open, FileAccess.Read))
                {
                    root = XElement.Load(stream);
                }
                if (root.Elements("Table").Any(t => (string)t.Attribute("Name") == name))
                {
                    throw new InvalidOperationException("There is already an object named '" + name + "' in the database.");
                }
                root.Add(new XElement("Table", new XAttribute("Name", name), new XAttribute("NextId", 1)));
                using (Stream stream = store.OpenFile(fileName, FileMode.Create, FileAccess.Write))
                {
                    root.Save(stream);
                }
            }
            loadedGeneration = -1;
        }

        /// <summary>
        /// This stub's Dispose does nothing, whereas the real DataContext releases its connection.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public sealed class Table<T> : IQueryable<T>, ITable where T : class
    {
        readonly DataContext context;
        readonly List<T> rows = new List<T>();
        readonly List<T> toInsert = new List<T>();
        readonly List<T> toDelete = new List<T>();
        readonly PropertyInfo[] columns;
        readonly PropertyInfo generated;
        int nextId = 1;

        internal Table(DataContext context)
        {
            this.context = context;
            // Only properties carrying [Column] are mapped here, unlike LINQ to SQL, which also
            // maps fields marked with [Column].
            columns = typeof(T).GetProperties().Where(p => p.IsDefined(typeof(ColumnAttribute), true)).ToArray();
            generated = columns.FirstOrDefault(p => ((ColumnAttribute)p.GetCustomAttributes(typeof(ColumnAttribute), true)[0]).IsDbGenerated);
            TableAttribute attribute = (TableAttribute)typeof(T).GetCustomAttributes(typeof(TableAttribute), true).FirstOrDefault();
            Name = attribute != null && attribute.Name != null ? attribute.Name : typeof(T).Name;
        }

        public string Name { get; private set; }

        public void InsertOnSubmit(T entity)
        {
            toDelete.Remove(entity);
            if (!toInsert.Contains(entity)) toInsert.Add(entity);
        }

        public void InsertAllOnSubmit<TSubEntity>(IEnumerable<TSubEntity> entities) where TSubEntity : T
        {
            foreach (TSubEntity entity in entities) InsertOnSubmit(entity);
        }

        public void DeleteOnSubmit(T entity)
        {
            if (!toInsert.Remove(entity) && !toDelete.Contains(entity)) toDelete.Add(entity);
        }

        public void DeleteAllOnSubmit<TSubEntity>(IEnumerable<TSubEntity> entities) where TSubEntity : T
        {
            foreach (TSubEntity entity in entities.ToList()) DeleteOnSubmit(entity);
        }

        void ITable.Load(XElement table)
        {
            rows.Clear();
            nextId = 1;
            if (table == null) return;
            nextId = (int?)table.Attribute("NextId") ?? 1;
            foreach (XElement row in table.Elements("Row"))
            {
                T entity = (T)Activator.CreateInstance(typeof(T));
                foreach (PropertyInfo column in columns)
                {
                    XAttribute value = row.Attribute(column.Name);
                    if (value != null) column.SetValue(entity, Parse(value.Value, column.PropertyType));
                }
                rows.Add(entity);
            }
        }

        void ITable.Submit()
        {
            foreach (T entity in toDelete) rows.Remove(entity);
            foreach (T entity in toInsert)
            {
                if (generated != null) generated.SetValue(entity, nextId++);
                rows.Add(entity);
            }
            toInsert.Clear();
            toDelete.Clear();
        }

        XElement ITable.Save()
        {
            return new XElement("Table", new XAttribute("Name", Name), new XAttribute("NextId", nextId),
                rows.Select(entity => new XElement("Row", columns.Select(c => Format(c.GetValue(entity))).Zip(columns, (v, c) => v == null ? null : new XAttribute(c.Name, v)))));
        }

        static object Parse(string value, Type type)
        {
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            if (target == typeof(string)) return value;
            if (target == typeof(DateTime)) return DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }

        static string Format(object value)
        {
            if (value == null) return null;
            if (value is DateTime) return ((DateTime)value).ToString("o", CultureInfo.InvariantCulture);
            if (value is bool) return (bool)value ? "true" : "false";
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        IQueryable<T> Query
        {
            get
            {
                context.EnsureLoaded();
                // Queries run as LINQ to Objects over the loaded list, so string comparisons are
                // case-sensitive and a null member used in a predicate throws. The phone's
                // database translates the query to SQL, where the default collation ignores case
                // and nulls follow SQL rules.
                return rows.AsQueryable();
            }
        }

        public IEnumerator<T> GetEnumerator() { return Query.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
        public Type ElementType { get { return typeof(T); } }
        public Expression Expression { get { return Query.Expression; } }
        public IQueryProvider Provider { get { return Query.Provider; } }
    }
}

namespace Microsoft.Phone.Data.Linq
{
    using System.Data.Linq;

    /// <summary>
    /// This stub supports only AddTable and Execute. The phone's updater also offers AddColumn,
    /// AddIndex, AddAssociation and DatabaseSchemaVersion.
    /// </summary>
    public sealed class DatabaseSchemaUpdater
    {
        readonly DataContext context;
        readonly List<string> newTables = new List<string>();

        internal DatabaseSchemaUpdater(DataContext context)
        {
            this.context = context;
        }

        public void AddTable<T>()
        {
            TableAttribute attribute = (TableAttribute)typeof(T).GetCustomAttributes(typeof(TableAttribute), true).FirstOrDefault();
            newTables.Add(attribute != null && attribute.Name != null ? attribute.Name : typeof(T).Name);
        }

        public void Execute()
        {
            foreach (string name in newTables) context.AddTableToFile(name);
            newTables.Clear();
        }
    }

    public static class Extensions
    {
        public static DatabaseSchemaUpdater CreateDatabaseSchemaUpdater(this DataContext context)
        {
            return new DatabaseSchemaUpdater(context);
        }
    }
}
