/*
 * Gives each table class a typed wrapper over one lazily opened, encrypted SQLite connection. The
 * constructor creates the table and calls the CreateIndexes hook, and all CRUD and raw SQL calls
 * go through Connection. All caches a full-table read for each instance. The static fields live in
 * a generic class, so every closed type such as BaseDatabaseTable<A> has its own lock object and
 * its own connection. KillConnection and the transaction methods therefore only affect the
 * connection of the type they are called on. The encryption key and the database path must be
 * resolvable from SimpleIoc before Connection is first read.
 */
using RALLAREX.OBRORO.Core;
using RALLAREX.OBRORO.Core.Services;
using RALLAREX.OBRORO.Core.Services.DB;
using GalaSoft.MvvmLight.Ioc;
using Newtonsoft.Json;
using SymeFen.Core.Logging;
using SQLite;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SymeFen.Data
{
    /// <summary>
    /// The base database table.
    /// </summary>
    /// <typeparam name="T">The class of the table</typeparam>
    public abstract class BaseDatabaseTable<T> where T : new()
    {
        protected static readonly object lockObject = new object();

        private static SQLiteConnection _connection;

        /// <summary>
        /// Per-instance cache filled by All. Insert, Update, Delete and DeleteAllRecords leave it
        /// as it is, so pass clearCache to All to see their effect.
        /// </summary>
        private List<T> _items;

        /// <summary>
        /// Closes and disposes the connection and clears the field, so the next Connection read
        /// opens a fresh one. Does nothing when no connection is open.
        /// </summary>
        public static void KillConnection()
        {
            if (_connection != null)
            {
                _connection.Close();
                _connection.Dispose();
                _connection = null;
            }
        }

        /// <summary>
        /// Constructor to create the table if it does not exist
        /// </summary>
        public BaseDatabaseTable()
        {
            lock (lockObject)
            {
                // The Connection getter takes lockObject again on this same thread, which Monitor
                // allows because its locks are re-entrant.
                Connection.CreateTable<T>();
                CreateIndexes();
            }
        }

        /// <summary>
        /// Resolved from SimpleIoc on every read and never cached here. The Connection getter reads
        /// it twice while opening.
        /// </summary>
        public string EncryptionKey
        {
            get
            {
                var encryptionKey = SimpleIoc.Default.GetInstance<CoreDatabaseService>().EncryptionKey;

                return encryptionKey;
            }
        }

        /// <summary>
        /// Hook for subclasses that runs inside the constructor's lock, after CreateTable. The
        /// default adds no indexes.
        /// </summary>
        internal virtual void CreateIndexes()
        {
        }

        /// <summary>
        /// Will hold the name of the table in the database, and this will be used for querys
        /// </summary>
        public virtual string TableName
        {
            get
            {
                // Subclasses must override this. All builds its SELECT from it, so without an
                // override All throws whenever it has to query.
                throw new NotImplementedException("Inheriting classes must implement this");
            }
        }

        /// <summary>
        /// Runs Execute on a task from Task.Factory and yields the affected row count. It uses the
        /// same per-type connection as the synchronous methods.
        /// </summary>
        public Task<int> ExecuteQuery(string query, params object[] args)
        {
            return Task.Factory.StartNew<int>(() =>
            {
                var records = Connection.Execute(query, args);
                return records;
            });
        }

        /// <summary>
        /// Like ExecuteQuery, but yields the first column of the first row as a string.
        /// </summary>
        public Task<string> ExecuteScalar(string query, params object[] args)
        {
            return Task.Factory.StartNew<string>(() =>
            {
                var records = Connection.ExecuteScalar<string>(query, args);
                return records;
            });
        }

        /// <summary>
        /// Acts on the shared per-type connection, so every call through this type's Connection
        /// between begin and Commit or Rollback takes part in the transaction.
        /// </summary>
        public void BeginTransaction()
        {
            Connection.BeginTransaction();
        }

        public void CommitTransaction()
        {
            Connection.Commit();
        }

        public void Rollback()
        {
            Connection.Rollback();
        }

        /// <summary>
        /// A SQLite database connection to hold all common settings settings
        /// </summary>
        public SQLiteConnection Connection
        {
            get
            {
                if (_connection == null)
                {
                    // Fails with NullReferenceException when the key is null or empty, before any
                    // database file is opened.
                    if (string.IsNullOrEmpty(EncryptionKey))
                    {
                        throw new NullReferenceException("EncryptionKey cannot be null for database");
                    }

                    var dbPath = SimpleIoc.Default.GetInstance<RallarexAppSettingsManager>().DatabasePath;
                    lock (lockObject)
                    {
                        // storeDateTimeAsTicks saves DateTime values as tick counts, and the key
                        // is passed so the database file is opened encrypted.
                        _connection = new SQLiteConnection(new SQLiteConnectionString(dbPath, storeDateTimeAsTicks: true, key: EncryptionKey));
                        _connection.ExecuteScalar<int>($"PRAGMA cipher_license = '{SQLCipherKey.KEY}';");
                        // Waits up to 3 seconds for a locked database before an operation fails.
                        _connection.BusyTimeout = new TimeSpan(0, 0, 0, 3, 0);
                    }
                }

                return _connection;
            }
        }

        protected virtual List<K> Query<K>(string query)
            where K : new()
        {
            return Connection.Query<K>(query);
        }

        protected virtual int Execute(string query)
        {
            return Connection.Execute(query);
        }

        public virtual int Insert(T record)
        {
            return Connection.Insert(record);
        }

        public virtual int Update(T record)
        {
            return Connection.Update(record);
        }

        public virtual int Delete(T record)
        {
            return Connection.Delete(record);
        }

        public virtual int DeleteAllRecords()
        {
            var records = Connection.DeleteAll<T>();
            return records;
        }

        public int Count
        {
            get
            {
                // Reports only the cached list, so it is 0 until All has run. It never queries the
                // database.
                if (_items != null)
                {
                    return _items.Count;
                }

                return 0;
            }
        }

        public virtual List<T> All(bool clearCache = false)
        {
            if (clearCache || _items == null)
            {
                // For example, TableName "Trips" gives SELECT * FROM Trips. The name is inserted
                // unquoted.
                var query = string.Format("SELECT * FROM {0}", TableName);
                _items = Connection.Query<T>(query);
            }

            return _items;
        }
    }
}
