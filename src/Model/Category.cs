using TalmeTra.Utility;

namespace TalmeTra.Model
{
    /// <summary>
    /// An item of the home, more and channel lists read from Config/*.xml. Title and Count change
    /// while shown, so they notify.
    /// </summary>
    public class Category : ObservableObject
    {
        private string _title;
        private string _count;

        public string Id { get; set; }

        public string Title
        {
            get { return _title; }
            set
            {
                if (_title != value)
                {
                    _title = value;
                    NotifyPropertyChanged("Title");
                }
            }
        }

        public string Count
        {
            get { return _count; }
            set
            {
                if (_count != value)
                {
                    _count = value;
                    NotifyPropertyChanged("Count");
                }
            }
        }

        /// <summary>
        /// Relative page URI with no query.
        /// </summary>
        public string Link { get; set; }

        public string ChannelId { get; set; }

        /// <summary>
        /// Absolute URL of the pinned tile's background.
        /// </summary>
        public string PinImageURL { get; set; }

        public bool IsVisible { get; set; }
    }
}
