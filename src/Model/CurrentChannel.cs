namespace TalmeTra.Model
{
    /// <summary>
    /// The channel being browsed and its type, area and year filters (null until chosen), kept in
    /// page State across tombstoning.
    /// </summary>
    public class CurrentChannel
    {
        public string ChannelId { get; set; }
        public string Type { get; set; }
        public string Area { get; set; }
        public string Year { get; set; }

        /// <summary>
        /// The filter page was left with new values, so the channel page drops it from the back
        /// stack.
        /// </summary>
        public bool RemoveBack { get; set; }

        /// <summary>
        /// The filters were set and the channel page should restore SelectedIndex and reload.
        /// </summary>
        public bool HaveBeenSet { get; set; }

        /// <summary>
        /// The channel page's pivot index.
        /// </summary>
        public int SelectedIndex { get; set; }
    }
}
