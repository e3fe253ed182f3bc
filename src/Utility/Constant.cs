namespace TalmeTra.Utility
{
    /// <summary>
    /// Ids, limits, table names and service identifiers shared by the app. The category ids agree
    /// with Config/channel.xml and the server's catalogue; the home ids with Config/home.xml.
    /// </summary>
    public static class Constant
    {
        #region Category / channel ids
        // movie 是电影"1" variety "7" teleplay "2" cartoon "16"
        public const string CATEGORY_ID_MOVIE = "1";
        public const string CATEGORY_ID_TELEPLAY = "2";
        public const string CATEGORY_ID_CARTOON = "16";
        public const string CATEGORY_ID_Original = "8";

        /// <summary>
        /// The news channel id and the news category id are one value.
        /// </summary>
        public const string CATEGORY_ID_NEWS = "9";

        /// <summary>
        /// The news category as a push payload names it (cid).
        /// </summary>
        public const string CATEGORY_ID_NEWS_FORPUSH = "13";
        #endregion

        #region Home grid item ids (Config/home.xml)
        public const string ID_USER = "user";
        public const string ID_FAVORATE = "favorite";
        public const string ID_HISTORY = "history";
        public const string ID_OFFLINEVIDEO = "offline";
        #endregion

        #region Counts and limits
        public const int SCREEN_COUNT = 10;
        public const int LIMIT_TOPIC_ITEM_ITEMLIST_COUNT = 6;

        // 离线视频最多只能30个
        public const int LIMIT_DOWNLOAD_COUNT = 30;
        public const int LIMIT_FAVORITE_COUNT = 30;

        // 保证只有两个任务在下载
        public const int CONCURRENCY_DOWNLOAD_COUNT = 2;
        public const int VIDEOLIST_PERPAGE_COUNT = 20;
        public const int REVIEWLIST_PERPAGE_COUNT = 10;
        public const int RELATED_RECOMMEND_LIST_PERPAGE_COUNT = 10;
        public const int RELATED_RECOMMEND_LIST_MAX_COUNT = 30;
        public const int REVIEWTEXT_MAXLENGTH = 140;

        /// <summary>
        /// 100 MB, in the bytes of Video.tvFileLen10: below it a download may run on battery.
        /// </summary>
        public const long MAX_DOWNLOADFILESIZE_OVERWIFI_WITHOUT_EXTERNALPOWER = 100L * 1024 * 1024;

        /// <summary>
        /// About three lines of review text.
        /// </summary>
        public const double TEXT_NORMAL_MAXHEIGHT = 90;
        #endregion

        #region Service identifiers
        public const string VERSION = "1.0";
        public const string PLATFORM = "11";
        public const string PARTNER = "1";
        public const string URL_SENDUPDATEARGS = "http://api.video.example/stat/update/";
        #endregion

        #region Database table names
        public const string TABELNAME_TOPIC = "Topic";
        public const string TABELNAME_RECOMENDED = "Recommended";
        public const string TABELNAME_HOTWORD = "HotWord";
        public const string TABELNAME_KEYWORD = "KeyWord";
        public const string TABELNAME_FAVORITE = "Favorite";
        public const string TABELNAME_OFFLINEVIDEOINFO = "OfflineVideoInfo";
        public const string TABELNAME_USER = "User";
        public const string TABELNAME_HISTORYVIDEOINFO = "HistoryVideoInfo";
        public const string TABELNAME_LOADING = "Loading";
        public const string TABELNAME_MEDIAHISTORY = "MediaHistory";
        public const string TABELNAME_PLAYACCORD = "PlayAccord";
        public const string TABLENAME_RANKLIST = "RankList";
        #endregion
    }
}
