/*
 * Everything here runs once, inside the private constructor, on the first Instance() call. That
 * constructor opens the database if it is already in the isolated store and creates it otherwise,
 * then checks the twelve model-type/table-name pairs through EnsureTable. Other code reaches the
 * tables only through the DataBase property of the shared instance.
 */
using TalmeTra.Model;
using TalmeTra.Utility;
using TalmeTra.Utility.DataBase;

namespace TalmeTra.Service
{
    /// <summary>
    /// Opens the app's database in the isolated store on first use, creating it and any missing
    /// table, so every table the app names exists from then on.
    /// </summary>
    public class VideoDatabaseService
    {
        private const string DATABASE_NAME = "TalmeTraDB";

        private static VideoDatabaseService _instance;
        private static readonly object _instanceLock = new object();

        private VideoDatabaseService()
        {
            // Opening rather than creating keeps the rows already stored in an existing database.
            if (Database.DoesDatabaseExists(DATABASE_NAME))
            {
                DataBase = Database.OpenDatabase(DATABASE_NAME);
            }
            else
            {
                DataBase = Database.CreateDatabase(DATABASE_NAME);
            }

            // The tables are checked on every start, not only at creation, so a pair added to this
            // list also gets its table in a database that already exists. The same type can back
            // several tables: Episode backs four, told apart by name.
            EnsureTable<Topic<Episode>>(Constant.TABELNAME_TOPIC);
            EnsureTable<Episode>(Constant.TABELNAME_RECOMENDED);
            EnsureTable<Episode>(Constant.TABELNAME_FAVORITE);
            EnsureTable<Episode>(Constant.TABLENAME_RANKLIST);
            EnsureTable<HotWord>(Constant.TABELNAME_HOTWORD);
            EnsureTable<KeyWord>(Constant.TABELNAME_KEYWORD);
            EnsureTable<OfflineVideo>(Constant.TABELNAME_OFFLINEVIDEOINFO);
            EnsureTable<User>(Constant.TABELNAME_USER);
            EnsureTable<HistoryVideo>(Constant.TABELNAME_HISTORYVIDEOINFO);
            EnsureTable<LoadingItem>(Constant.TABELNAME_LOADING);
            EnsureTable<CurrentVideo>(Constant.TABELNAME_MEDIAHISTORY);
            EnsureTable<HttpArgs>(Constant.TABELNAME_PLAYACCORD);
        }

        public static VideoDatabaseService Instance()
        {
            // The lock makes concurrent first calls build a single instance, so the database is
            // opened once.
            lock (_instanceLock)
            {
                if (_instance == null)
                {
                    _instance = new VideoDatabaseService();
                }
                return _instance;
            }
        }

        public Database DataBase
        {
            get;
            private set;
        }

        /// <summary>
        /// A table is looked up by both its row type and its name, and is created only when that
        /// pair is absent.
        /// </summary>
        private void EnsureTable<T>(string tableName)
        {
            if (!DataBase.DoesTableExists(typeof(T), tableName))
            {
                DataBase.CreateTable<T>(tableName);
            }
        }
    }
}
