using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Text;
using TalmeTra.Utility.DataBase.Exceptions;

namespace TalmeTra.Utility.DataBase
{
    /// <summary>
    /// A database in the isolated store: a folder named after the database, holding one XML file
    /// per table. A table is known by its row type and its name, is read from its file the first
    /// time it is asked for and then kept, so every caller gets the same instance.
    /// </summary>
    public class Database
    {
        private readonly Dictionary<TableDefinition, ITable> _tables = new Dictionary<TableDefinition, ITable>();
        private readonly object _lock = new object();

        private Database(string databaseName)
        {
            DatabaseName = databaseName;
        }

        public string DatabaseName
        {
            get;
            private set;
        }

        public static bool DoesDatabaseExists(string databaseName)
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                return store.DirectoryExists(databaseName);
            }
        }

        /// <summary>
        /// Creates an empty database; throws DatabaseExistsException if it is already there.
        /// </summary>
        public static Database CreateDatabase(string databaseName)
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (store.DirectoryExists(databaseName))
                {
                    throw new DatabaseExistsException("Database " + databaseName + " already exists");
                }
                store.CreateDirectory(databaseName);
            }
            return new Database(databaseName);
        }

        /// <summary>
        /// Opens an existing database; throws DatabaseDoesNotExistsException if there is none.
        /// </summary>
        public static Database OpenDatabase(string databaseName)
        {
            if (!DoesDatabaseExists(databaseName))
            {
                throw new DatabaseDoesNotExistsException("Database " + databaseName + " does not exist");
            }
            return new Database(databaseName);
        }

        public bool DoesTableExists(Type rowType, string tableName)
        {
            lock (_lock)
            {
                if (_tables.ContainsKey(new TableDefinition(rowType, tableName)))
                {
                    return true;
                }
            }

            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                return store.FileExists(TableFileName(rowType, tableName));
            }
        }

        /// <summary>
        /// Creates an empty table and writes its file; throws TableExistsException if the table
        /// is already there.
        /// </summary>
        public void CreateTable<T>(string tableName)
        {
            if (DoesTableExists(typeof(T), tableName))
            {
                throw new TableExistsException("Table " + tableName + " of " + typeof(T).Name + " already exists");
            }

            Table<T> table = new Table<T>(this, tableName);
            lock (_lock)
            {
                _tables[new TableDefinition(typeof(T), tableName)] = table;
            }
            table.Save();
        }

        /// <summary>
        /// The table of rows T named tableName, read from its file on first use.
        /// </summary>
        public Table<T> Table<T>(string tableName)
        {
            TableDefinition definition = new TableDefinition(typeof(T), tableName);
            lock (_lock)
            {
                ITable table;
                if (_tables.TryGetValue(definition, out table))
                {
                    return (Table<T>)table;
                }

                if (!DoesTableExists(typeof(T), tableName))
                {
                    throw new InvalidOperationException("Table " + tableName + " of " + typeof(T).Name + " does not exist");
                }

                Table<T> loaded = new Table<T>(this, tableName);
                loaded.Load();
                _tables[definition] = loaded;
                return loaded;
            }
        }

        /// <summary>
        /// Writes every table read so far.
        /// </summary>
        public void Save()
        {
            List<ITable> tables;
            lock (_lock)
            {
                tables = new List<ITable>(_tables.Values);
            }

            foreach (ITable table in tables)
            {
                table.Save();
            }
        }

        internal string TableFileName(Type rowType, string tableName)
        {
            return DatabaseName + "/" + tableName + "." + TypeKey(rowType) + ".xml";
        }

        /// <summary>
        /// A file-safe name for a row type, e.g. Topic_Episode for Topic&lt;Episode&gt;.
        /// </summary>
        private static string TypeKey(Type type)
        {
            if (!type.IsGenericType)
            {
                return type.Name;
            }

            StringBuilder builder = new StringBuilder();
            string name = type.Name;
            int tick = name.IndexOf('`');
            builder.Append(tick >= 0 ? name.Substring(0, tick) : name);
            foreach (Type argument in type.GetGenericArguments())
            {
                builder.Append('_');
                builder.Append(TypeKey(argument));
            }
            return builder.ToString();
        }
    }

    internal interface ITable
    {
        void Save();
    }
}
