namespace TalmeTra.Model
{
    /// <summary>
    /// A start-screen recommendation shown between startTime and endTime
    /// ("yyyy-MM-dd HH:mm:ss", server time), cached in the loading table.
    /// </summary>
    public class LoadingItem
    {
        public string id { get; set; }
        public string title { get; set; }
        /// <summary>
        /// Image URL.
        /// </summary>
        public string pic { get; set; }
        /// <summary>
        /// Album the recommendation opens, if any.
        /// </summary>
        public string subjectId { get; set; }
        public string startTime { get; set; }
        public string endTime { get; set; }
    }
}
