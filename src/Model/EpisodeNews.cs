using System.Collections.ObjectModel;

namespace TalmeTra.Model
{
    /// <summary>
    /// Wrapper for a list of news items.
    /// </summary>
    public class EpisodesNews
    {
        public ObservableCollection<EpisodeNews> Items { get; set; }
    }

    /// <summary>
    /// A news item as the news list and news detail answer it; made into an Episode to be shown.
    /// </summary>
    public class EpisodeNews
    {
        public string id { get; set; }
        /// <summary>
        /// The stream played.
        /// </summary>
        public string mp4Url { get; set; }
        public string timeLength { get; set; }
        public string topicId { get; set; }
        public string smallPic { get; set; }
        public string bigPic { get; set; }
        public string kindName { get; set; }
        public string des { get; set; }
        public string keyword { get; set; }
        public string playNum { get; set; }
        public string videoOrder { get; set; }
        /// <summary>
        /// The news video's id: both its subject id and its play id.
        /// </summary>
        public string videoId { get; set; }
        public string videoTitle { get; set; }
        public string media { get; set; }
    }
}
