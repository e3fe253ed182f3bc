namespace TalmeTra.Model.OriginalChannel
{
    /// <summary>
    /// An original (原创) show as the original list answers it.
    /// </summary>
    public class OriginalItem
    {
        /// <summary>
        /// Album id.
        /// </summary>
        public string aid { get; set; }
        public string title { get; set; }
        public string pic { get; set; }
        /// <summary>
        /// Episodes so far.
        /// </summary>
        public string totalNow { get; set; }
        /// <summary>
        /// Absolute URL of the album's video list, already holding a query; answers
        /// {"details":[Video…]}.
        /// </summary>
        public string vurl { get; set; }
    }
}
