/*
 * Defines the data model for online and offline videos. Video carries one online clip's fields as
 * plain strings, plus DownloadState and IsCurrentPlaying, which raise change notifications through
 * the ObservableObject base. CreateOfflineVideoWith builds an OfflineVideo from a Video by copying
 * a subset of its fields and working out where the downloaded file will live under
 * Shared/Transfers. The OfflineVideo's transfer status, byte counters and download state also
 * notify on change, so views bound to them refresh while a download runs.
 */
using System;
using System.Collections.ObjectModel;
using TalmeTra.Utility;
using Microsoft.Phone.BackgroundTransfer;

namespace TalmeTra.Model
{
    /// <summary>
    /// Groups videos in an ObservableCollection, which raises collection-changed events when items
    /// are added or removed; assigning a new collection to Items raises no notification.
    /// </summary>
    public class Videos
    {
        public ObservableCollection<Video> Items { get; set; }
    }

    /// <summary>
    /// Only DownloadState and IsCurrentPlaying notify on change; every other property is a plain
    /// auto-property, so a view bound to one of them does not refresh if it is set after binding.
    /// </summary>
    public class Video : ObservableObject
    {
        private VideoDownloadState _downloadState;
        private bool _isCurrentPlaying;
        /// <summary>
        /// The event is raised only when the new value differs, so setting the same state twice
        /// sends nothing.
        /// </summary>
        public VideoDownloadState DownloadState
        {
            get { return _downloadState; }
            set
            {
                if (_downloadState != value)
                {
                    _downloadState = value;
                    NotifyPropertyChanged("DownloadState");
                }
            }
        }

        public bool IsCurrentPlaying
        {
            get { return _isCurrentPlaying; }
            set
            {
                if (_isCurrentPlaying != value)
                {
                    _isCurrentPlaying = value;
                    NotifyPropertyChanged("IsCurrentPlaying");
                }
            }
        }

        public string Tag { get; set; }

        public string Tag2 { get; set; }

        public string SubjectId { get; set; }

        public string CategoryId { get; set; }

        public string ChannelId { get; set; }

        public string smallPic { get; set; }

        public string bigPic { get; set; }

        public string des { get; set; }

        public string timeLength { get; set; }

        public string tvFileLen21 { get; set; }

        public string videoTitle { get; set; }

        public string playId { get; set; }

        public string playNum { get; set; }

        public string fileSize { get; set; }

        public string id { get; set; }

        public string playOrder { get; set; }

        public string tv_end_time { get; set; }

        public string videoId { get; set; }

        public string highUrl { get; set; }

        public string tvVideoId { get; set; }

        public string tvFileLen10 { get; set; }

        public string tvFileLen2 { get; set; }

        public string tvFileLen1 { get; set; }

        public string url { get; set; }

        public string splitFileSize { get; set; }

        public string splitTimeLength { get; set; }

        public string typeName { get; set; }

        public string commentNum { get; set; }

        public string detailsubjectid { get; set; }

        public string upTime { get; set; }

        public string topicId { get; set; }

        public string tv_start_time { get; set; }

        public string lowUrl { get; set; }

        public string typeId { get; set; }

        public string mobileUrl { get; set; }

        public string webVideoUrl { get; set; }

        public string ipadNot { get; set; }
    }

    public class OfflineVideo : ObservableObject
    {
        private TransferStatus _transferStatus;
        private long _bytesReceived;
        private long _totalBytesToReceive;
        private VideoDownloadState _downloadState;

        /// <summary>
        /// Copies the fields the offline list needs from an online Video and derives the local file
        /// path. mobileUrl must be a non-null absolute URI, since new Uri throws otherwise.
        /// DownloadState is copied once, so later changes on the Video are not seen here.
        /// </summary>
        public static OfflineVideo CreateOfflineVideoWith(Video video)
        {
            OfflineVideo offlineVideo = new OfflineVideo();

            offlineVideo.PlayId = video.playId;
            offlineVideo.VideoTitle = video.videoTitle;

            offlineVideo.MobileUrl = video.mobileUrl;
            Uri mobileUrl = new Uri(video.mobileUrl);
            string videoFileName = mobileUrl.LocalPath;
            string pureFileName = videoFileName.Substring(videoFileName.LastIndexOf("/") + 1);
            offlineVideo.LocalLocation = "Shared/Transfers/" + pureFileName;

            offlineVideo.DownloadState = video.DownloadState;
            
            // The request id and transfer status are set to fixed starting values instead of being
            // taken from the Video.
            offlineVideo.RequestId = "invalid_id";
            offlineVideo.TransferStatus = TransferStatus.None;

            offlineVideo.ImageUrl = video.bigPic;
            offlineVideo.SmallImageUrl = video.smallPic;

            offlineVideo.SubjectId = video.SubjectId;
            offlineVideo.TypeId = video.typeId;
            offlineVideo.CategoryId = video.CategoryId;
            offlineVideo.TvStartTime = video.tv_start_time;
            offlineVideo.TvEndTime = video.tv_end_time;
            offlineVideo.PlayOrder = video.playOrder;
            offlineVideo.tvFileLen10 = video.tvFileLen10;

            return offlineVideo;
        }
        
        public string PlayId { get; set; }

        public string MobileUrl { get; set; }

        public string VideoTitle { get; set; }

        public string LocalLocation { get; set; }

        public string ImageUrl { get; set; }

        public string SmallImageUrl { get; set; }
        
        public string TypeId { get; set; }

        public string SubjectId { get; set; }

        public string CategoryId { get; set; }

        public string TvStartTime { get; set; }

        public string TvEndTime { get; set; }

        public string PlayOrder { get; set; }

        public string tvFileLen10 { get; set; }

        /// <summary>
        /// TransferStatus, BytesReceived, TotalBytesToReceive and DownloadState each raise
        /// PropertyChanged only on a real change, so repeated progress updates with unchanged
        /// values send no events.
        /// </summary>
        public TransferStatus TransferStatus
        {
            get { return _transferStatus; }
            set
            {
                if (_transferStatus != value)
                {
                    _transferStatus = value;
                    NotifyPropertyChanged("TransferStatus");
                }
            }
        }

        public long BytesReceived
        {
            get { return _bytesReceived; }
            set
            {
                if (_bytesReceived != value)
                {
                    _bytesReceived = value;
                    NotifyPropertyChanged("BytesReceived");
                }
            }
        }
        
        public long TotalBytesToReceive
        {
            get { return _totalBytesToReceive; }
            set
            {
                if (_totalBytesToReceive != value)
                {
                    _totalBytesToReceive = value;
                    NotifyPropertyChanged("TotalBytesToReceive");
                }
            }
        }

        public string RequestId { get; set; }

        public VideoDownloadState DownloadState
        {
            get { return _downloadState; }
            set
            {
                if (_downloadState != value)
                {
                    _downloadState = value;
                    NotifyPropertyChanged("DownloadState");
                }
            }
        }
    }
}
