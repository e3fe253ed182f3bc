/*
 * Builds the state of the video about to play from one of four sources: an Episode, a Video, a
 * HistoryVideo or an OfflineVideo. Each source has its own CreateCurrentVideoWith overload, which
 * copies fields across. Only the OfflineVideo overload sets IsLocal to true. The HistoryVideo
 * overload copies IsLocal from its source, and the Episode and Video overloads fix it to false
 * with an empty LocalUri. A property that an overload does not assign keeps its default: null for
 * strings, 0 for Duration.
 */
using System.Windows;
using Microsoft.Phone.Data.Linq.Mapping;

namespace TalmeTra.Model
{
    public class CurrentVideo
    {
        /// <summary>
        /// For an Episode, Position and both TV times start as the string "0". PlayId, VideoTitle
        /// and PlayOrder come from pid, lastTitle and vcount.
        /// </summary>
        public static CurrentVideo CreateCurrentVideoWith(Episode episode)
        {
            return new CurrentVideo
                       {
                           IsLocal = false, LocalUri = "", MobileUrl = episode.mobileUrl, PlayId = episode.pid, VideoTitle = episode.lastTitle,
                           Position = "0", Duration = 0, BigPicUri = episode.bigPic, SmallPicUri = episode.verSmallPic, PlayOrder = episode.vcount,
                           TvStartTime = "0", TvEndTime = "0",
                           TypeId = episode.typeId, SubjectId = episode.subjectId, CategoryId = episode.categoryId, ChannelId = episode.ChannelId,IpadNot=episode.ipadNot
                       };
        }

        /// <summary>
        /// Unlike the Episode overload, the TV start and end times are copied from tv_start_time
        /// and tv_end_time instead of being fixed at "0".
        /// </summary>
        public static CurrentVideo CreateCurrentVideoWith(Video video)
        {
            return new CurrentVideo
            {
                IsLocal = false,
                LocalUri = "",
                MobileUrl = video.mobileUrl,
                PlayId = video.playId,
                VideoTitle = video.videoTitle,
                Position = "0",
                Duration = 0,
                BigPicUri = video.bigPic,
                SmallPicUri = video.smallPic,
                PlayOrder = video.playOrder,
                TvStartTime = video.tv_start_time,
                TvEndTime = video.tv_end_time,
                TypeId = video.typeId,
                SubjectId = video.SubjectId,
                CategoryId = video.CategoryId,
                ChannelId = video.ChannelId,IpadNot=video.ipadNot
            };
        }

        /// <summary>
        /// Position is taken from the source's t field instead of starting at "0". Duration and
        /// TypeId are not assigned, so they stay 0 and null. PlayOrder is filled from channel.
        /// </summary>
        public static CurrentVideo CreateCurrentVideoWith(HistoryVideo historyVideo)
        {
            return new CurrentVideo
            {
                IsLocal = historyVideo.IsLocal,
                LocalUri = historyVideo.LocalLocation,
                MobileUrl = historyVideo.mobileUrl,
                PlayId = historyVideo.vid,
                VideoTitle = historyVideo.title,
                Position = historyVideo.t,
                BigPicUri = historyVideo.pic,
                SmallPicUri = historyVideo.Smallpic,
                PlayOrder = historyVideo.channel,
                TvStartTime = historyVideo.TvStartTime,
                TvEndTime = historyVideo.TvEndTime,
                SubjectId = historyVideo.sid,
                CategoryId = historyVideo.cid,
                ChannelId = historyVideo.ChannelId,IpadNot=historyVideo.ipadNot
		};
        }

        /// <summary>
        /// For local playback, IsLocal is true and LocalUri is the stored LocalLocation. ChannelId
        /// and IpadNot are not assigned and stay null.
        /// </summary>
        public static CurrentVideo CreateCurrentVideoWith(OfflineVideo offlineVideo)
        {
            return new CurrentVideo
                       {
                           IsLocal = true,
                           LocalUri = offlineVideo.LocalLocation,
                           MobileUrl = offlineVideo.MobileUrl,
                           PlayId = offlineVideo.PlayId,
                           VideoTitle = offlineVideo.VideoTitle,
                           Position = "0",
                           Duration = 0,
                           BigPicUri = offlineVideo.ImageUrl,
                           SmallPicUri = offlineVideo.SmallImageUrl,
                           SubjectId = offlineVideo.SubjectId,
                           TypeId = offlineVideo.TypeId,
                           CategoryId = offlineVideo.CategoryId,
                           TvStartTime = offlineVideo.TvStartTime,
                           TvEndTime = offlineVideo.TvEndTime,
                           PlayOrder = offlineVideo.PlayOrder
                       };
        }

        public bool IsLocal { get; set; }
        public string LocalUri { get; set; }
        public string MobileUrl { get; set; }
        public string PlayId { get; set; }
        public string VideoTitle { get; set; }
        /// <summary>
        /// Position is kept as a string and Duration as a long. Every factory here writes Position,
        /// and all but the HistoryVideo one set it to "0".
        /// </summary>
        public string Position { get; set; }
        public long Duration { get; set; }
        public string BigPicUri { get; set; }
        public string SmallPicUri { get; set; }
        public string PlayOrder { get; set; }
        public string TvStartTime { get; set; }
        public string TvEndTime { get; set; }
        public string TypeId { get; set; }
        public string SubjectId { get; set; }
        public string CategoryId { get; set; }
        public string ChannelId { get; set; }
        public string IpadNot { get; set; }
    }
}
