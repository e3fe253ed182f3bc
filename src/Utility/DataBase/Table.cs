using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.IsolatedStorage;
using System.Xml.Serialization;

namespace TalmeTra.Utility.DataBase
{
    /// <summary>
    /// A table: an observable list of rows that Save writes to its file in the isolated store
    /// with XmlSerializer, so row types need a public parameterless constructor and public
    /// read/write properties. Changes stay in memory until Save.
    /// </summary>
    public class Table<T> : ObservableCollection<T>, ITable
    {
        private readonly Database _database;
        private readonly object _saveLock = new object();

        internal Table(Database database, string tableName)
        {
            _database = database;
            TableName = tableName;
        }

        public string TableName
        {
            get;
            private set;
        }

        /// <summary>
        /// Empties the table (in memory; Save writes it).
        /// </summary>
        public void ClearAll()
        {
            Clear();
        }

        public void AddRange(IEnumerable<T> items)
        {
            if (items == null)
            {
                return;
            }

            // Copied first, so a range taken from this table itself can be added.
            foreach (T item in new List<T>(items))
            {
                Add(item);
            }
        }

        /// <summary>
        /// Writes the rows to the table's file, recreating the database folder if the store was
        /// cleared meanwhile. A failure is logged and leaves the old file in place.
        /// </summary>
        public void Save()
        {
            lock (_saveLock)
            {
                string fileName = _database.TableFileName(typeof(T), TableName);
                string tempName = fileName + ".tmp";
                try
                {
                    List<T> rows = new List<T>(this);
                    XmlSerializer serializer = new XmlSerializer(typeof(List<T>));
                    using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        if (!store.DirectoryExists(_database.DatabaseName))
                        {
                            store.CreateDirectory(_database.DatabaseName);
                        }

                        using (IsolatedStorageFileStream stream = store.OpenFile(tempName, FileMode.Create, FileAccess.Write))
                        {
                            serializer.Serialize(stream, rows);
                        }

                        if (store.FileExists(fileName))
                        {
                            store.DeleteFile(fileName);
                        }
                        store.MoveFile(tempName, fileName);
                    }
                }
                catch (Exception exception)
                {
                    PhoneLogger.LogError("Table {0} save failed: {1}", TableName, exception.ToString());
                }
            }
        }

        /// <summary>
        /// Reads the rows from the table's file. An unreadable file gives an empty table.
        /// </summary>
        internal void Load()
        {
            string fileName = _database.TableFileName(typeof(T), TableName);
            try
            {
                using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (!store.FileExists(fileName))
                    {
                        return;
                    }

                    using (IsolatedStorageFileStream stream = store.OpenFile(fileName, FileMode.Open, FileAccess.Read))
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(List<T>));
                        List<T> rows = (List<T>)serializer.Deserialize(stream);
                        if (rows != null)
                        {
                            foreach (T row in rows)
                            {
                                Add(row);
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                PhoneLogger.LogError("Table {0} load failed: {1}", TableName, exception.ToString());
                Clear();
            }
        }
    }
}
