using System.Collections.ObjectModel;
using TalmeTra.Utility;

namespace TalmeTra.Model
{
    /// <summary>
    /// Answer of the history list: status "1" means success.
    /// </summary>
    public class HistoryVideos
    {
        public string status { get; set; }
        public ObservableCollection<HistoryVideo> videos { get; set; }
    }

    /// <summary>
    /// One play-history record, from the server's history list or made on the phone, and a row
    /// of the history table. The lower-case fields are the server's; IsLocal, LocalLocation,
    /// IsLocalRecord, TvStartTime, TvEndTime and ChannelId are the phone's own.
    /// </summary>
    public class HistoryVideo
    {
        /// <summary>
        /// The "last played" stand-in made from a recommended episode: it plays from the start.
        /// </summary>
        public static HistoryVideo CreateHistoryVideoWith(Episode episode)
        {
            return new HistoryVideo
            {
                vid = episode.pid,
                sid = episode.subjectId,
                cid = episode.categoryId,
                t = "0",
                title = string.IsNullOrEmpty(episode.lastTitle) ? episode.subjectTitle : episode.lastTitle,
                pic = episode.bigPic,
                Smallpic = episode.verSmallPic,
                channel = episode.vcount,
                mobileUrl = episode.mobileUrl,
                client = Constant.PLATFORM,
                IsLocal = false,
                LocalLocation = "",
                TvStartTime = "0",
                TvEndTime = "0",
                ChannelId = episode.ChannelId,
                ipadNot = episode.ipadNot
            };
        }

        /// <summary>
        /// The record of the video being played, at its current position; the inverse of
        /// CurrentVideo.CreateCurrentVideoWith(HistoryVideo).
        /// </summary>
        public static HistoryVideo CreateHistoryVideoWith(CurrentVideo currentVideo)
        {
            return new HistoryVideo
            {
                vid = currentVideo.PlayId,
                sid = currentVideo.SubjectId,
                cid = currentVideo.CategoryId,
                t = string.IsNullOrEmpty(currentVideo.Position) ? "0" : currentVideo.Position,
                title = currentVideo.VideoTitle,
                pic = currentVideo.BigPicUri,
                Smallpic = currentVideo.SmallPicUri,
                channel = currentVideo.PlayOrder,
                mobileUrl = currentVideo.MobileUrl,
                client = Constant.PLATFORM,
                IsLocal = currentVideo.IsLocal,
                LocalLocation = currentVideo.LocalUri,
                TvStartTime = string.IsNullOrEmpty(currentVideo.TvStartTime) ? "0" : currentVideo.TvStartTime,
                TvEndTime = string.IsNullOrEmpty(currentVideo.TvEndTime) ? "0" : currentVideo.TvEndTime,
                ChannelId = currentVideo.ChannelId,
                ipadNot = currentVideo.IpadNot
            };
        }

        /// <summary>
        /// 视频ID
        /// </summary>
        public string vid { get; set; }
        /// <summary>
        /// 专辑ID
        /// </summary>
        public string sid { get; set; }
        /// <summary>
        /// 分类ID
        /// </summary>
        public string cid { get; set; }
        /// <summary>
        /// 播放时长（s）, "-1" when played to the end
        /// </summary>
        public string t { get; set; }
        public string title { get; set; }
        public string pic { get; set; }
        public string Smallpic { get; set; }
        /// <summary>
        /// The play order of the video in its album.
        /// </summary>
        public string channel { get; set; }
        public string mobileUrl { get; set; }
        /// <summary>
        /// 手机平台
        /// </summary>
        public string client { get; set; }
        public string ipadNot { get; set; }

        public bool IsLocal { get; set; }
        public string LocalLocation { get; set; }
        /// <summary>
        /// Saved while no user was logged in.
        /// </summary>
        public bool IsLocalRecord { get; set; }
        public string TvStartTime { get; set; }
        public string TvEndTime { get; set; }
        public string ChannelId { get; set; }
    }
}
