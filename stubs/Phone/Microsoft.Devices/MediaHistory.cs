// Stand-in for the phone SDK's Microsoft.Devices.MediaHistory and MediaHistoryItem: the Music+Videos hub, recorded on the phone's screen.
using System;
using System.Collections.Generic;
using System.IO;
using PhoneStub;

namespace Microsoft.Devices
{
    public class MediaHistoryItem
    {
        readonly Dictionary<string, string> playerContext = new Dictionary<string, string>();

        public Stream ImageStream { get; set; }

        public IDictionary<string, string> PlayerContext
        {
            get { return playerContext; }
        }

        public string Source { get; set; }

        public string Title { get; set; }
    }

    /// <summary>
    /// The hub's "now playing", "history" and "new" lists. A tap on an item launches the app's start
    /// page with the item's PlayerContext as its query.
    /// </summary>
    public sealed class MediaHistory
    {
        static readonly MediaHistory instance = new MediaHistory();

        readonly List<MediaHistoryItem> recentPlays = new List<MediaHistoryItem>();
        readonly List<MediaHistoryItem> acquiredItems = new List<MediaHistoryItem>();
        MediaHistoryItem nowPlaying;

        MediaHistory()
        {
        }

        public static MediaHistory Instance
        {
            get { return instance; }
        }

        public MediaHistoryItem NowPlaying
        {
            get { return nowPlaying; }
            set
            {
                Check(value);
                nowPlaying = value;
                Screen.Show("Hub now playing: " + Describe(value));
            }
        }

        /// <summary>Host: the hub's history list, newest first.</summary>
        public IList<MediaHistoryItem> RecentPlays
        {
            get
            {
                lock (recentPlays)
                {
                    return recentPlays.ToArray();
                }
            }
        }

        /// <summary>Host: the hub's "new" list, newest first.</summary>
        public IList<MediaHistoryItem> AcquiredItems
        {
            get
            {
                lock (acquiredItems)
                {
                    return acquiredItems.ToArray();
                }
            }
        }

        public void WriteRecentPlay(MediaHistoryItem item)
        {
            Check(item);
            lock (recentPlays)
            {
                recentPlays.Insert(0, item);
            }
            Screen.Show("Hub history: " + Describe(item));
        }

        public void WriteAcquiredItem(MediaHistoryItem item)
        {
            Check(item);
            lock (acquiredItems)
            {
                acquiredItems.Insert(0, item);
            }
            Screen.Show("Hub new: " + Describe(item));
        }

        static void Check(MediaHistoryItem item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }
            if (string.IsNullOrEmpty(item.Title))
            {
                throw new ArgumentException("MediaHistoryItem.Title is required.");
            }
            if (item.ImageStream == null)
            {
                throw new ArgumentException("MediaHistoryItem.ImageStream is required.");
            }
        }

        static string Describe(MediaHistoryItem item)
        {
            List<string> context = new List<string>();
            foreach (KeyValuePair<string, string> pair in item.PlayerContext)
            {
                context.Add(pair.Key + "=" + pair.Value);
            }
            return "\"" + item.Title + "\" " + string.Join("&", context);
        }
    }
}
