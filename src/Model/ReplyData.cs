/*
 * Data shapes for reply lists. ReplyData is one page of replies with count, start and size, and
 * listItem is a single reply. WanderfulReply is a status envelope around WanderfulReplyData, which
 * is a page of WanderfulReplyListItem entries. Every scalar field is a string, numbers and times
 * included.
 */
using System.Collections.ObjectModel;
using TalmeTra.Utility;

namespace TalmeTra.Model
{
    /// <summary>
    /// Only count raises a change notification; start, size and list are plain auto-properties, so
    /// replacing them does not update a bound view.
    /// </summary>
    public class ReplyData : ObservableObject
    {
        private string _count;
        
        public string count
        {
            get { return _count; }
            set
            {
                // An equal value raises no notification. A new value is sent through
                // ObservableObject, which posts the event to the UI dispatcher, so handlers run
                // later on the UI thread.
                if ( _count != value )      
                {      
                    _count = value;      
                    NotifyPropertyChanged( "count" );      
                }   
            }
        }
        public string start { get; set; }
        public string size { get; set; }
        /// <summary>
        /// The collection raises its own add and remove events, but assigning a new collection to
        /// list does not notify.
        /// </summary>
        public ObservableCollection<listItem> list { get; set; }
    }

    public class listItem
    {
        public string replyid { get; set; }
        public string objectid { get; set; }
        public string userid { get; set; }
        public string userip { get; set; }
        public string title { get; set; }
        public string content { get; set; }
        public string support { get; set; }
        public string originalreplyid { get; set; }
        public string createTime { get; set; }
        public string nickname { get; set; }
        public string smallphoto { get; set; }
        public string userspacelink { get; set; }
        /// <summary>
        /// A reply can carry the reply it quotes as a nested listItem of the same shape, so a chain
        /// of quoted replies nests to any depth.
        /// </summary>
        public listItem originalreply { get; set; }
    }

    public class WanderfulReply
    {
        public string status { get; set; }
        public string statusText { get; set; }
        public WanderfulReplyData data { get; set; }
    }
    public class WanderfulReplyData
    {
        public string page_title { get; set; }
        public string size { get; set; }
        public string totalSize { get; set; }
        public string currentPage { get; set; }
        public ObservableCollection<WanderfulReplyListItem> list{ get; set; }
    }
    /// <summary>
    /// Flat record of one entry in the page; every field, including counts, flags and times, stays
    /// a string.
    /// </summary>
    public class WanderfulReplyListItem
    { 

        public string userId { get; set; }
        public string nickName { get; set; }
        public string userPic { get; set; }
        public string medal_list { get; set; }
        public string score { get; set; }
        public string link { get; set; }
        public string title { get; set; }
        public string content { get; set; }
        public string summary { get; set; }
        public string publishedTime { get; set; }
        public string timeFrom { get; set; }
        public string replyCount { get; set; }
        public string movieName { get; set; }
        public string playLink { get; set; }
        public string movieImage { get; set; }
        public string classified { get; set; }
        public string movieId { get; set; }
        public string top { get; set; }
        public string quintessence { get; set; }
    }
}
