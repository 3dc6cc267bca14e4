/*
 * Wraps each BaseDatabaseTable read and write in a lock and a retry loop, so a SQLite Busy result
 * is retried instead of surfacing at once. Every override runs the base call in a closure that
 * writes its result to a local variable, passes that closure to LockedSQLActionWithRetries, and
 * returns the local. The lock object is reached through BaseDatabaseTable<T>, so every table with
 * the same record type T shares it. Retries follow one another with no delay and run while the
 * lock is held.
 */
using System;
using System.Collections.Generic;
using SymeFen.Data;
using SQLite;

namespace RALLAREX.OBRORO.Core.Services.DB
{
    public class BaseDatabaseTableWithSQLBusyHandling<T> : BaseDatabaseTable<T> where T: new()
    {
        /// <summary>
        /// Cap on attempts; after this many Busy results in a row, the last Busy exception is
        /// thrown.
        /// </summary>
        private const int maxAttempts = 10000;

        public override List<T> All(bool clearCache = false)
        {
            List<T> result = null;
            LockedSQLActionWithRetries(() => result = base.All(clearCache));
            return result;
        }

        public override int Delete(T record)
        {
            int result = 0;
            LockedSQLActionWithRetries(() => result = base.Delete(record));
            return result;
        }

        public override int DeleteAllRecords()
        {
            int result = 0;
            LockedSQLActionWithRetries(() => result = base.DeleteAllRecords());
            return result;
        }

        public override int Insert(T record)
        {
            int result = 0;
            LockedSQLActionWithRetries(() => result = base.Insert(record));
            return result;
        }

        protected override int Execute(string query)
        {
            int result = 0;
            LockedSQLActionWithRetries(() => result = base.Execute(query));
            return result;
        }

        protected override List<K> Query<K>(string query)
        {
            List<K> result = null;
            LockedSQLActionWithRetries(() => result = base.Query<K>(query));
            return result;
        }

        public override int Update(T record)
        {
            int result = 0;
            LockedSQLActionWithRetries(() => result = base.Update(record));
            return result;
        }

        private void LockedSQLActionWithRetries(Action sqlAction)
        {
            // The lock is held for the whole retry loop, so other callers on the same lock wait
            // until the action succeeds or fails for good.
            lock (BaseDatabaseTable<T>.lockObject)
            {
                int attempts = 0;
                SQLiteException sqliteException = null;
                while (attempts < maxAttempts)
                {
                    // The count goes up before each try, so on the 10000th Busy result attempts
                    // equals maxAttempts and the check below throws instead of letting the loop
                    // end with no error.
                    attempts++;
                    try
                    {
                        sqlAction();
                        break;
                    }
                    catch (SQLiteException sqlException)
                    {
                        // Only Busy is retried; any other SQLite result is rethrown at once.
                        if (sqlException.Result == SQLite3.Result.Busy)
                        {
                            sqliteException = sqlException;
                        }
                        else
                        {
                            throw sqlException;
                        }
                    }
                    catch (Exception e)
                    {
                        // Exceptions that are not SQLiteException are not retried.
                        throw e;
                    }

                    // For example, an action that reports Busy on every one of its 10000 passes
                    // ends here on the last pass, and the Busy exception it kept is thrown.
                    if (attempts == maxAttempts)
                    {
                        throw sqliteException;
                    }
                }
            }
        }
    }
}
