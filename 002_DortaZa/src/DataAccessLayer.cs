namespace DortaZa
{
    using System;
    using SQLite;
    using Android.Content;
    using System.Collections.Generic;

    public class DataAccessLayer
    {
        /// <summary>
        /// SQLiteConnection obj for the database file
        /// </summary>
        private readonly SQLiteConnection oDatabase;

        /// <summary>
        /// Context obj used as lock
        /// </summary>
        private readonly Context oContext;
        //https://github.com/praeclarum/sqlite-net
        public SQLiteConnection Database { get => oDatabase; }

        public DataAccessLayer(string dbFilePath, bool storeDateTimeAsTicks)
        {
            oContext = Android.App.Application.Context;
            oDatabase = new SQLiteConnection(dbFilePath, storeDateTimeAsTicks);
        }

        /// <summary>
        /// For service uses
        /// </summary>
        public T GetItem<T>(int id) where T : SQLiteTableBase, new()
        {
            // Every access locks on the same context so that calls from services and screens do
            // not share the connection at once.
            lock (oContext)
            {
                // The id is an int, so concatenating it cannot inject text; the table name comes
                // from the type name and must match the mapped table.
                string sQuery = "SELECT * FROM " + typeof(T).Name + " WHERE ID = " + id.ToString() + " LIMIT 1";
                return QueryRecord<T>(sQuery);
            }
        }

        /// <summary>
        /// For service uses
        /// </summary>
        public T GetItem<T>(string key) where T : SQLiteTableBase, new()
        {
            lock (oContext)
            {
                // The key matches exactly; a null key is sent as an empty string.
                string sQuery = "SELECT * FROM " + typeof(T).Name + " WHERE Key = ? LIMIT 1";
                return QueryRecord<T>(sQuery, key ?? string.Empty);
            }
        }

        /// <summary>
        /// Use to save or update to data dase "If the ID is not 0 then update else insert"
        /// Return ID for inserted obj
        /// </summary>
        public int SaveItem<T>(T item) where T : SQLiteTableBase
        {
            lock (oContext)
            {
                try
                {
                    // An ID of 0 means not yet stored, so a record whose ID was set by hand is
                    // updated rather than inserted.
                    if (item.ID != 0)
                    {
                        oDatabase.Update(item);
                        return item.ID;
                    }
                    
                    oDatabase.Insert(item);
                    // The returned ID is the one the insert set on the item when the table
                    // auto-increments.
                    return item.ID;
                }
                catch (Exception)
                {
                    // Every failure returns 0, the same value a new record has, so callers cannot
                    // tell an error from an unsaved item.
                    return 0;
                }
            }
        }
        /// <summary>
        /// Query DB with arguments. Arguments will be replace the question marks "?" in ordre in which they are passed.
        /// </summary>

        public List<T> QueryRecords<T>(string sQuery, params object[] args)
     where T : SQLiteTableBase, new()
        {
            lock (oContext) return oDatabase.Query<T>(sQuery, args);
        }

        /// <summary>
        /// Query DB with arguments. Arguments will be replace the question marks "?" in ordre in which they are passed.
        /// </summary>

        public T QueryRecord<T>(string sQuery, params object[] args)
     where T : SQLiteTableBase, new()
        {
            lock (oContext)
            {
                List<T> nRec = oDatabase.Query<T>(sQuery, args);
                // Callers never get null here: when no row matches they get a new T whose ID is 0,
                // so check ID rather than null.
                return nRec.Count > 0 ? nRec[0] : new T();
            }
        }

        /// <summary>
        /// Query DB with arguments. Arguments will be replace the question marks "?" in ordre in which they are passed.
        /// </summary>
        public int Execute(string sQuery, params object[] args)
        {
            lock (oContext)
            {
                return oDatabase.Execute(sQuery, args);
            }
        }

        /// <summary>
        /// Query DB with arguments. Arguments will be replace the question marks "?" in ordre in which they are passed.
        /// </summary>
        public T ExecuteScalerValue<T>(string sQuery, params object[] args)
        {
            lock (oContext) return oDatabase.ExecuteScalar<T>(sQuery, args);
        }
    }

    public class SQLiteTableBase
    {
        [PrimaryKey]
        [AutoIncrement]
        public int ID { get; set; }
        public string Key { get; set; }

        public SQLiteTableBase()
        {
            ID = 0;
        }

    }

}
