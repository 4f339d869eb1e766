// Stand-in for the phone's SQLite wrapper (namespace SQLiteClient: SQLiteConnection, SQLiteCommand), with
// which the app read the SQLite file an older version left in its isolated store. It hands on to
// Microsoft.Data.Sqlite; ExecuteQuery<T> fills each row's public properties from the columns of the same name.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Reflection;
using Microsoft.Data.Sqlite;

namespace SQLiteClient
{
    public class SQLiteConnection : IDisposable
    {
        readonly SqliteConnection connection;

        /// <summary>dbName is a file of the app's isolated store.</summary>
        public SQLiteConnection(string dbName)
        {
            string root;
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // .NET has the store's folder only in an internal property
                root = (string)typeof(IsolatedStorageFile).GetProperty("RootDirectory", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(store);
            }
            connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = Path.Combine(root, dbName), Pooling = false }.ToString());
        }

        public void Open()
        {
            connection.Open();
        }

        public SQLiteCommand CreateCommand(string cmdText)
        {
            return new SQLiteCommand(connection) { CommandText = cmdText };
        }

        public void Dispose()
        {
            connection.Dispose();
        }
    }

    public class SQLiteCommand
    {
        readonly SqliteConnection connection;

        internal SQLiteCommand(SqliteConnection connection)
        {
            this.connection = connection;
        }

        public string CommandText { get; set; }

        public IEnumerable<T> ExecuteQuery<T>() where T : new()
        {
            List<T> rows = new List<T>();
            using (SqliteCommand command = connection.CreateCommand())
            {
                command.CommandText = CommandText;
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        T row = new T();
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            PropertyInfo property = typeof(T).GetProperty(reader.GetName(i), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                            if (property != null && property.CanWrite && !reader.IsDBNull(i))
                            {
                                property.SetValue(row, Convert.ChangeType(reader.GetValue(i), property.PropertyType, CultureInfo.InvariantCulture));
                            }
                        }
                        rows.Add(row);
                    }
                }
            }
            return rows;
        }
    }
}
