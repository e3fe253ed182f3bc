using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Resources;
using Microsoft.Phone.BackgroundTransfer;
using TalmeTra.Model;
using TalmeTra.Service;
using TalmeTra.Utility;
using DataBase = TalmeTra.Utility.DataBase;
using TalmeTra.Utility.Cryptography;
using System.Collections.ObjectModel;
using Coding4Fun.Phone.Controls;
using Microsoft.Phone.Tasks;
using System.Xml.Linq;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Devices;
using System.Windows.Media.Imaging;
using System.Windows.Media;

namespace TalmeTra.ViewModel
{
    /// <summary>
    /// Relies on NotifyPropertyChanged from ObservableObject; many setters below store a value
    /// without raising it, so bindings only see those changes when a later notification names the
    /// property. Many getters have side effects such as database reads or network requests, so
    /// reading a property from a binding or a debugger can start work.
    /// </summary>
    public class VideoViewModel : ObservableObject
    {
        /// <summary>
        /// Backing field that GetDetailInfo also writes directly; that method then raises the
        /// notification itself instead of going through the setter.
        /// </summary>
        private Episode _currentEpisode;
 
        /// <summary>
        /// Set by pages before they call GetDetailInfo, the video list, review or favorite methods;
        /// all of these read it without a null check.
        /// </summary>
        public Episode CurrentEpisode
        {
            get { return _currentEpisode; }
            set
            {
                // Reference comparison: assigning the same object again raises nothing.
                if (_currentEpisode != value)
                {
                    _currentEpisode = value;
                    NotifyPropertyChanged("CurrentEpisode");
                }
            }
        }

        /// <summary>
        /// Loads the details of one subject and makes it the current episode, then reports
        /// "success" or "failure" to the optional callback. The news channel is looked up by video
        /// id and converted from EpisodeNews; the CATEGORY_ID_Original channel keeps the vurl of
        /// the episode that was current before; every other channel replaces the episode with the
        /// reply as it stands.
        /// </summary>
        public void GetDetailInfo(string subjectId, string channelId = null, Action<string> onGetDetailInfoCompleted = null)
        {
            string uri = null;
            HttpArgs httpArgs = new HttpArgs();

            // A null channelId, the default, takes the non-news branch and sends the subjectId
            // argument.
            if (channelId == Constant.CATEGORY_ID_NEWS)
            {
                uri = "http://app.video.example/client/tvnews/viewByVid.action";
                httpArgs["vid"] = subjectId;
            }
            else
            {
                uri = "http://app.video.example/client/tv/getvideo.action";
                httpArgs["subjectId"] = subjectId;
            }

            // The result lambda parses the reply and fills state; the error lambda handles
            // transport failures only, so parse errors are reported from the catch block instead.
            VideoHttpService.Instance().DownloadStringAsync(
                uri,
                httpArgs,
                result =>
                {
                    try
                    {
                        // Same test as when the request was built, so the reply is parsed in the
                        // shape its endpoint returns.
                        if (channelId == Constant.CATEGORY_ID_NEWS)
                        {
                            EpisodeNews newsEpisode = CommonUtility.DeserializeFromJsonString<EpisodeNews>(result);
                            // A null parse result skips the update; the method then still notifies
                            // and reports "success" with the old episode left in place.
                            if (newsEpisode != null)
                            {
                                // Goes through the setter, so CurrentEpisode is raised here and
                                // again by the shared notification below.
                                CurrentEpisode = new Episode(newsEpisode);
                                // News has no separate video list (GetOneNextPageVideoList returns
                                // early for news), so the list is reset to one Video built from
                                // the episode itself, with start and end times "0" and the news
                                // channel id.
                                VideoInfos.Clear();
                                Instance().VideoInfos.Add(new Video() { Tag = _currentEpisode.subjectTitle, Tag2 = _currentEpisode.subjectTitle ,SubjectId = _currentEpisode.pid, smallPic =  _currentEpisode.smallPic,
                                    CategoryId = _currentEpisode.categoryId, bigPic = _currentEpisode.bigPic, des = _currentEpisode.des, timeLength = _currentEpisode.timeLength, videoTitle = _currentEpisode.subjectTitle,
                                    playId = _currentEpisode.pid, id = _currentEpisode.id, videoId = _currentEpisode.pid, mobileUrl = _currentEpisode.mobileUrl, tv_start_time = "0", tv_end_time = "0", ChannelId = Constant.CATEGORY_ID_NEWS });
                            }
                        } 
                        else if (channelId == Constant.CATEGORY_ID_Original)
                        {
                            // vurl is read from the episode that was current before this call,
                            // because the reply replaces that episode and GetOneNextPageVideoList
                            // later uses vurl as the list address for this channel. With no
                            // current episode this read throws and the catch reports failure.
                            string vurl = _currentEpisode.vurl;
                            _currentEpisode = CommonUtility.DeserializeFromJsonString<Episode>(result);
                            _currentEpisode.vurl = vurl;
                            // The channel id is stamped on so that later methods, which test
                            // CurrentEpisode.ChannelId, treat the new episode as belonging to this
                            // channel.
                            _currentEpisode.ChannelId = Constant.CATEGORY_ID_Original;
                        }
                        else
                        {
                            _currentEpisode = CommonUtility.DeserializeFromJsonString<Episode>(result);
                        }

                        // One notification covers the two branches that wrote the field directly.
                        NotifyPropertyChanged("CurrentEpisode");

                        // callback
                        if ( onGetDetailInfoCompleted != null )
                        {
                            onGetDetailInfoCompleted("success");
                        }
                    }
                    catch (Exception exception)
                    {
                        // Deserialization errors and the vurl read above end here; the callback
                        // still fires once, with "failure".
                        PhoneLogger.LogError("GetDetailInfo exception={0}", exception.ToString());

                        // callback
                        if ( onGetDetailInfoCompleted != null )
                        {
                            onGetDetailInfoCompleted("failure");

                        }
                    }
                },
                exception =>
{
    // Transport failures show the shared network error box before the callback gets "failure".
    PopupController.NetErrorMessageBox();
    if (onGetDetailInfoCompleted != null)
    {
        onGetDetailInfoCompleted("failure");
    }

},
""
            );
        }

        /// <summary>
        /// Public field and backing store of LastPlayed; GetRecommendList tests it for null to
        /// decide whether to set LastPlayed.
        /// </summary>
        public HistoryVideo _lastPlayed;
        /// <summary>
        /// The getter recomputes the value on every read instead of returning what was set: the
        /// first history entry if there is one, otherwise an entry built from the first
        /// recommendation, otherwise null. Reading it can therefore load history and
        /// recommendations through their getters.
        /// </summary>
        public HistoryVideo LastPlayed
        {
            get
            {
                if ( HistoryVideos != null && HistoryVideos.Count > 0)
                {
                    // SaveCurrentVideoToHistory inserts at index 0, so the first entry is the most
                    // recent one saved on this device.
                    _lastPlayed = HistoryVideos[0];
                }
                else
                {
                    _lastPlayed = null;
                }

                if ( _lastPlayed == null && Recommends != null && Recommends.Count > 0)
                {
                   // Example: empty history and three recommendations give a new HistoryVideo made
                   // from Recommends[0]; a fresh object is created on every such read.
                   _lastPlayed = HistoryVideo.CreateHistoryVideoWith(Recommends[0]);
                }
                return _lastPlayed;
            }
            set
            {
                // The stored value only lasts until the next read recomputes it; the setter's
                // lasting effect is the notification, raised even when the value did not change.
                if (value != _lastPlayed)
                {
                    _lastPlayed = value;
                }

                NotifyPropertyChanged("LastPlayed");
            }
        }

        /// <summary>
        /// Home page tiles, read once from a packaged XML file; UpdateHomeViewItemCount and
        /// UpdateHomeViewItemTitle edit these Category objects in place.
        /// </summary>
        private List<Category> _homeChannels;
        public List<Category> HomeChannels
        {
            get
            {
                // Parsed on first read and reused afterwards, unless the setter replaces the list.
                if (_homeChannels == null)
                {
                    // read from home.xml
                    Uri uri = new Uri("/TalmeTra;component/Config/home.xml", UriKind.Relative);
                    // The file must be in the app package; GetResourceStream gives null for a
                    // missing resource, and the next line then fails on info.Stream.
                    StreamResourceInfo info = Application.GetResourceStream(uri);
                    _homeChannels = CommonUtility.DeserializeFromXmlStream<List<Category>>(info.Stream);
                }
                
                return _homeChannels;
            }
            // Raises no notification, and HomeView keeps the list it was first built with.
            set
            {
                if (_homeChannels != value)
                {
                    _homeChannels = value;
                }
            }
        }

        private CollectionViewSource _homeView;
        /// <summary>
        /// Filtered view over HomeChannels, built on first read; categories whose IsVisible is
        /// false are hidden without being removed from the list.
        /// </summary>
        public CollectionViewSource HomeView
        {
            get
            {
                if (_homeView == null)
                {
                    _homeView = new CollectionViewSource();
                    _homeView.Source = HomeChannels;
                    // Each item is cast to Category, so the source list must hold only Category
                    // objects.
                    _homeView.View.Filter = f => ((Category)f).IsVisible;
                }
                return _homeView;
            }
            set
            {
                if (_homeView != value)
                {
                    _homeView = value;
                }
            }
        }

        private List<Category> _more;
        /// <summary>
        /// Same lazy pattern as HomeChannels, for the entries of the "more" page, read from their
        /// own packaged file.
        /// </summary>
        public List<Category> More
        {
            get
            {
                if (_more == null)
                {
                    Uri uri = new Uri("/TalmeTra;component/Config/more.xml", UriKind.Relative);
                    StreamResourceInfo info = Application.GetResourceStream(uri);
                    _more = CommonUtility.DeserializeFromXmlStream<List<Category>>(info.Stream);
                }
                return _more;
            }
            set
            {
                if ( _more != value)
                {
                    _more = value;
                }
            }
        }

        private CollectionViewSource _moreView;
        /// <summary>
        /// Filtered view over More, built the same way as HomeView and keeping the list it was
        /// built with.
        /// </summary>
        public CollectionViewSource MoreView
        {
            get
            {
                if (_moreView == null)
                {
                    _moreView = new CollectionViewSource();
                    _moreView.Source = More;
                    _moreView.View.Filter = f => ((Category) f).IsVisible;
                }
                return _moreView;
            }
            set
            {
                if (_moreView != value)
                {
                    _moreView = value;
                }
            }
        }

        private List<Category> _channels;
        /// <summary>
        /// Channel list for the channel page, parsed from its own packaged XML file on first read.
        /// </summary>
        public List<Category> Channels
        {
            get
            {
                if (_channels == null)
                {
                    Uri uri = new Uri("/TalmeTra;component/Config/channel.xml", UriKind.Relative);
                    StreamResourceInfo info = Application.GetResourceStream(uri);
                    _channels = CommonUtility.DeserializeFromXmlStream<List<Category>>(info.Stream);
                }
                return _channels;
            }
            set
            {
                if (_channels != value)
                {
                    _channels = value;
                }
            }
        }

        private CollectionViewSource _channelView;
        /// <summary>
        /// Filtered view over Channels, hiding categories whose IsVisible is false.
        /// </summary>
        public CollectionViewSource ChannelView
        {
            get
            {
                if (_channelView == null)
                {
                    _channelView = new CollectionViewSource();
                    _channelView.Source = Channels;
                    _channelView.View.Filter = f => ((Category)f).IsVisible;
                }
                return _channelView;
            }
            set
            {
                if (_channelView != value)
                {
                    _channelView = value;
                }
            }
        }

        #region Topic
        /// <summary>
        /// Topics as shown, each cut to at most LIMIT_TOPIC_ITEM_ITEMLIST_COUNT episodes; the full
        /// lists are kept in _cacheTopics.
        /// </summary>
        private ObservableCollection<Topic<Episode>> _topics;
        /// <summary>
        /// The first read runs GetTopicList, which fills this collection from the database before
        /// returning, so the getter returns the cached topics at once and the network refresh
        /// updates them later. It returns null again only after a failure path resets the field.
        /// </summary>
        public ObservableCollection<Topic<Episode>> Topics
        {
            get
            {
                if (_topics == null)
                {
                    // The empty callback only fills the parameter; results arrive through the
                    // Topics notification.
                    Instance().GetTopicList(result => { });    
                }
                return _topics;

            }
        }

        /// <summary>
        /// Full, untruncated topics; UnfoldRemainTopic copies the hidden items from here, so
        /// GetTopicList must have run before it is called.
        /// </summary>
        private ObservableCollection<Topic<Episode>> _cacheTopics;
        public ObservableCollection<Topic<Episode>> CacheTopics
        {
            get
            {
                return _cacheTopics;
            }
        }

        /// <summary>
        /// Runs once: while _topics is non-null later calls return at once, and only the failure
        /// paths, which set it back to null, let a later Topics read start over. The callback
        /// parameter is not called on any path of this method.
        /// </summary>
        public void GetTopicList(Action<string> onGetTopicListCompleted = null)
        {
            if(_topics != null)
                return;

            // Both collections exist before anything is read, so the early return above also
            // blocks a second run while the refresh is still pending.
            _topics = new ObservableCollection<Topic<Episode>>();
            _cacheTopics = new ObservableCollection<Topic<Episode>>();

            // 从数据库中取topic信息
            DataBase.Table<Topic<Episode>> table = VideoDatabaseService.Instance().DataBase.Table<Topic<Episode>>(Constant.TABELNAME_TOPIC);
            // Rows from the database become the full lists, kept as the same objects the table
            // holds.
            foreach (var topicInCache in table)
            {
                _cacheTopics.Add(topicInCache);
            }

            // 取topic中前，n个，填充topics
            foreach (var cacheTopic in _cacheTopics)
            {
                // Example: with a limit of 4, a cached topic with 10 episodes is shown as a new
                // Topic holding episodes 0 to 3, while the cached topic keeps all 10.
                Topic<Episode> aTopic = new Topic<Episode>();
                aTopic.id = cacheTopic.id;
                aTopic.name = cacheTopic.name;
                aTopic.url = cacheTopic.url;

                for (int i = 0; i < Constant.LIMIT_TOPIC_ITEM_ITEMLIST_COUNT && i < cacheTopic.Count; i++)
                {
                    aTopic.Add(cacheTopic[i]);
                }

                _topics.Add(aTopic);
            }

            // Raised here so pages show the cached topics before any network reply arrives.
            NotifyPropertyChanged("Topics");

            
            // DoWork only starts the asynchronous download and returns; all work on the reply is
            // passed to the UI thread with Dispatcher.BeginInvoke because it changes collections
            // that pages bind to.
            BackgroundWorker gettingTopicsWorker = new BackgroundWorker();
            gettingTopicsWorker.DoWork += delegate(object sender, DoWorkEventArgs e)
            {
                // A fresh local list collects this refresh; every per-topic callback below shares
                // it, and it only becomes the cache once all topics are filled.
                ObservableCollection<Topic<Episode>> topics = new ObservableCollection<Topic<Episode>>();

                HttpArgs ha = new HttpArgs();
                ha["n"] = "7";

                string uri = "http://app.video.example/client/tv/topics.action";

                VideoHttpService.Instance().DownloadStringAsync(
                    uri,
                    ha,
                    result =>
                    {
                        // The topic list and each topic's episodes are both handled on the UI
                        // thread, so these callbacks never run at the same time.
                        Deployment.Current.Dispatcher.BeginInvoke(() =>
                        {
                            try
                            {

                                // 先拿到topic列表，没有内容的，中间的不要求同步，后面只要判断是不是有内容的topics，
                                ObservableCollection<TopicCategory> topicCategories = CommonUtility.DeserializeFromJsonString<ObservableCollection<TopicCategory>>(result);
                                // First stage: the reply lists topics without their episodes, so
                                // each becomes an empty Topic carrying only id, name and url.
                                foreach (var topicCategory in topicCategories)
                                {
                                    // result
                                    Topic<Episode> topic = new Topic<Episode>();
                                    topic.id = topicCategory.id;
                                    topic.name = topicCategory.name;
                                    topic.url = topicCategory.url;
                                    topics.Add(topic);
                                }

                                foreach (var topic in topics)
                                {
                                    // Copies the loop variable so that each callback adds episodes
                                    // to its own topic, whatever scoping the compiler gives
                                    // foreach variables.
                                    var interTopic = topic;
                                    // Each topic's url is a path appended to the client base
                                    // address; page 1 with up to 20 episodes is requested for
                                    // every topic.
                                    string uri1 = "http://app.video.example/client" + interTopic.url + "&";
                                    HttpArgs ha1 = new HttpArgs();
                                    ha1["p"] = "1";
                                    ha1["n"] = "20";
                                    VideoHttpService.Instance().DownloadStringAsync(
                                        uri1,
                                        ha1,
                                        result1 =>
                                        {
                                            Deployment.Current.Dispatcher.BeginInvoke(() =>
                                                                                          {
                                                                                              try
                                                                                              {
                                                                                                  // result
                                                                                                  ObservableCollection<Episode> episodesInTopic = CommonUtility.DeserializeFromJsonString<ObservableCollection<Episode>>(result1);

                                                                                                  // Episodes go into the shared local topic, not into
                                                                                                  // the visible collection.
                                                                                                  foreach (var episode in episodesInTopic)
                                                                                                  {
                                                                                                      interTopic.Add(episode);
                                                                                                  }

                                                                                                  // 如果所有的topic的所有信息都拿到了才清除cache，并设置topics为拿到的内容
                                                                                                  bool allHaveData = true;
                                                                                                  foreach (var everyTopic in topics)
                                                                                                  {
                                                                                                      if (everyTopic.Count <= 0)
                                                                                                      {
                                                                                                          allHaveData = false;
                                                                                                          break;
                                                                                                      }
                                                                                                  }

                                                                                                  if (allHaveData)
                                                                                                  {
                                                                                                      // Guards against an empty topic list, though with no
                                                                                                      // topics no per-topic callback would run at all.
                                                                                                      if (topics != null && topics.Count() > 0)
                                                                                                      {
                                                                                                          // The fresh full lists become the cache that
                                                                                                          // UnfoldRemainTopic reads.
                                                                                                          _cacheTopics = topics;

                                                                                                          // The visible collection is cleared and refilled in
                                                                                                          // place rather than replaced, so bindings that
                                                                                                          // already hold it see the change.
                                                                                                          _topics.Clear();

                                                                                                          foreach (var cacheTopic in _cacheTopics)
                                                                                                          {
                                                                                                              Topic<Episode> aTopic = new Topic<Episode>();
                                                                                                              aTopic.id = cacheTopic.id;
                                                                                                              aTopic.name = cacheTopic.name;
                                                                                                              aTopic.url = cacheTopic.url;

                                                                                                              // Same truncation as when the cache was first
                                                                                                              // loaded.
                                                                                                              for (int i = 0;
                                                                                                                   i < Constant.LIMIT_TOPIC_ITEM_ITEMLIST_COUNT && i < cacheTopic.Count;
                                                                                                                   i++)
                                                                                                              {
                                                                                                                  aTopic.Add(cacheTopic[i]);
                                                                                                              }

                                                                                                              _topics.Add(aTopic);
                                                                                                          }

                                                                                                          NotifyPropertyChanged("Topics");

                                                                                                          DataBase.Table<Topic<Episode>>
                                                                                                              tableTopic =
                                                                                                                  VideoDatabaseService
                                                                                                                      .Instance
                                                                                                                      ()
                                                                                                                      .
                                                                                                                      DataBase
                                                                                                                      .Table
                                                                                                                      <
                                                                                                                      Topic
                                                                                                                          <
                                                                                                                          Episode>>
                                                                                                                      (Constant
                                                                                                                           .
                                                                                                                           TABELNAME_TOPIC);
                                                                                                          // The topic table is cleared, rewritten with the
                                                                                                          // fresh full lists and saved, so the next start
                                                                                                          // shows them from the database.
                                                                                                          tableTopic.
                                                                                                              ClearAll();
                                                                                                          tableTopic.
                                                                                                              AddRange(
                                                                                                                  _cacheTopics);
                                                                                                          tableTopic.Save();
                                                                                                      }
                                                                                                  }

                                                                                              }
                                                                                              catch (Exception)
                                                                                              {
                                                                                                  // A malformed or empty answer leaves this topic empty, so the cached topics stay.
                                                                                              }
                                                                                          });
                                        }
                                        ,null,
                                        ""
                                        );

                                }
                            }
                            catch (Exception exception)
                            {
                                // Reached when the topic list itself cannot be parsed; per-topic
                                // failures are caught inside their own callbacks.
                                exception.ToString();

                                // With nothing shown yet, the field goes back to null so the next
                                // Topics read retries; cached topics already on screen are kept.
                                if (_topics != null && _topics.Count == 0)
                                {
                                    _topics = null;
                                }
                            }
                        });

                    }
                    ,
                  exception =>
                  {
                      Deployment.Current.Dispatcher.BeginInvoke(() =>
                     {
                         // A failed topic-list request shows the error box only when there are no
                         // cached topics; otherwise the cached ones stay without a message.
                         if (_topics != null && _topics.Count == 0)
                         {
                             // 请求网络数据失败，显示错误信息
                             PopupController.NetErrorMessageBox();
                            
                             _topics = null;
                         }
                     });
                  }, ""
                );
            };
            // The worker finishes as soon as the download has been started, so this handler has
            // nothing to wait for.
            gettingTopicsWorker.RunWorkerCompleted += delegate(object o, RunWorkerCompletedEventArgs e)
            {

            };
            gettingTopicsWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Expands a shown topic to its full length by appending the cached episodes past the
        /// display limit, finding the cached topic by id. Nothing happens, and the callback is not
        /// called, if no cached topic has that id or the shown topic is already as long as its
        /// cached copy.
        /// </summary>
        public void UnfoldRemainTopic(Topic<Episode> topic, Action<string> onUnfoldRemainTopicCompleted = null)
        {
            foreach (var cacheTopic in _cacheTopics)
            {
                if (topic.id == cacheTopic.id)
                {
                    // Prevents appending twice: an already expanded topic has as many items as its
                    // cached copy.
                    if (topic.Count >= cacheTopic.Count)
                    {
                        return;
                    }
                    
                    // Starts at the limit, so it assumes the shown topic holds exactly the first
                    // LIMIT_TOPIC_ITEM_ITEMLIST_COUNT items, as GetTopicList and FoldRemainTopic
                    // leave it. Example: limit 4, cached 10, shown 4: items 4 to 9 are appended,
                    // giving 10.
                    for ( int i = Constant.LIMIT_TOPIC_ITEM_ITEMLIST_COUNT; i < cacheTopic.Count; i++)
                    {
                        topic.Add(cacheTopic[i]);
                    }

                    if ( onUnfoldRemainTopicCompleted != null)
                    {
                        onUnfoldRemainTopicCompleted("success");
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Undoes UnfoldRemainTopic by removing items from the end until only the display limit is
        /// left; a topic at or under the limit is unchanged. The callback always gets "success".
        /// </summary>
        public void FoldRemainTopic(Topic<Episode> topic, Action<string> onFoldRemainTopicCompleted = null)
        {
            while ( topic.Count > Constant.LIMIT_TOPIC_ITEM_ITEMLIST_COUNT)
            {
                topic.RemoveAt(topic.Count - 1);
            }

            if ( onFoldRemainTopicCompleted != null)
            {
                onFoldRemainTopicCompleted("success");
            }
        }
        #endregion

        #region CurrentChannel

        /// <summary>
        /// Options of the type filter, filled by GetSecondCategoryNames from a comma-separated
        /// reply; the setter raises nothing.
        /// </summary>
        private string[] _typeNames;
        public string[] TypeNames
        {
            get
            {
                return _typeNames;
            }
            set 
            {
                if(_typeNames != value)
                {
                    _typeNames = value;
                }
            }
        }

        /// <summary>
        /// Options of the area filter; as with TypeNames, element 0 is the default choice and the
        /// paging methods treat it as no filter.
        /// </summary>
        private string[] _typeAreas;
        public string[] TypeAreas
        {
            get
            {
                return _typeAreas;
            }
            set
            {
                if (_typeAreas != value)
                {
                    _typeAreas = value;
                }
            }
        }

        /// <summary>
        /// Options of the year filter, filled and used the same way.
        /// </summary>
        private string[] _typeYears;
        public string[] TypeYears
        {
            get
            {
                return _typeYears;
            }
            set
            {
                if (_typeYears != value)
                {
                    _typeYears = value;
                }
            }
        }

        /// <summary>
        /// Loads the type, area and year options for the current channel with three requests sent
        /// at once, all with the same arguments. Each reply fills its own array, picks its first
        /// entry as the channel's choice when none is set, and reports "success" once all three
        /// arrays are non-empty.
        /// </summary>
        public void GetSecondCategoryNames(Action<string> onGetSecondCategoryNameComplete = null)
        {
            // 获取剧类型 listtypemobile.action?c=13
            HttpArgs ha = new HttpArgs();
            // Reads the field directly, so a CurrentChannel must already exist; reading the
            // CurrentChannel property once creates an empty one.
            ha["c"] = _currentChannel.ChannelId;

            string uriType = "http://app.video.example/client/tv/listtypemobile.action";
            VideoHttpService.Instance().DownloadStringAsync(
                uriType,
                ha,
                result =>
                {
                    try
                    {
                        // Split on commas: "a,b,c" gives three options and "a" becomes the
                        // default; an empty reply still gives one empty entry, so the count tests
                        // below pass for it.
                        _typeNames = result.Split(new char[] { ',' });
                        // Only an unset choice is defaulted, so a choice the user made survives a
                        // reload of the options.
                        if (CurrentChannel.Type == null && _typeNames.Count() > 0)
                        {
                            CurrentChannel.Type = _typeNames[0];   
                            // The channel object is unchanged; the notification makes bindings
                            // read its members again.
                            NotifyPropertyChanged("CurrentChannel");
                        }

                        // The arrays may still hold values from an earlier call, so this test can
                        // pass before this call's other replies arrive, and "success" can be
                        // reported more than once per call.
                        if (_typeAreas != null && _typeAreas.Count() > 0
                            && _typeNames != null && _typeNames.Count() > 0
                            && _typeYears != null && _typeYears.Count() > 0)
                        {
                            if (onGetSecondCategoryNameComplete != null)
                            {
                                onGetSecondCategoryNameComplete("success");
                            }
                        }
                    }
                    catch (Exception )
                    {
                       
                        if (onGetSecondCategoryNameComplete != null)
                        {
                            onGetSecondCategoryNameComplete("failure");
                        }
                    }
                },
                exception =>
                {
                    // 请求网络数据失败，显示错误信息
                    PopupController.NetErrorMessageBox();

                    // Only this first request reports a transport failure to the callback; the
                    // area and year requests below only show the error box.
                    if (onGetSecondCategoryNameComplete != null)
                    {
                        onGetSecondCategoryNameComplete("failure");
                    }
                },
                ""
            );

            // Reuses the same arguments object as the type request.
            string uriArea = "http://app.video.example/client/tv/areasmobile.action";
                VideoHttpService.Instance().DownloadStringAsync(
                    uriArea,
                    ha,
                    result1 =>
                    {
                        try
                        {
                            // Same defaulting and completion rule as the type reply, applied to
                            // the area.
                            _typeAreas = result1.Split(new char[] { ',' });
                            if (CurrentChannel.Area == null && _typeAreas.Count() > 0)
                            {
                                CurrentChannel.Area = _typeAreas[0];
                                NotifyPropertyChanged("CurrentChannel");
                            }

                            if (_typeAreas != null && _typeAreas.Count() > 0
                                && _typeNames != null && _typeNames.Count() > 0
                                && _typeYears != null && _typeYears.Count() > 0)
                            {

                                if (onGetSecondCategoryNameComplete != null)
                                {
                                    onGetSecondCategoryNameComplete("success");
                                }
                            }
                        }
                        catch (Exception)
                        {
                            if (onGetSecondCategoryNameComplete != null)
                            {
                                onGetSecondCategoryNameComplete("failure");
                            }
                        }
                    },
                    exception =>
                    {
                        // 请求网络数据失败，显示错误信息
                        PopupController.NetErrorMessageBox();

                    },
                    ""
                );

            string uriTime = "http://app.video.example/client/tv/yearsmobile.action";
                VideoHttpService.Instance().DownloadStringAsync(
                    uriTime,
                    ha,
                    result2 =>
                    {
                        try
                        {
                            // Same rule again for the year.
                            _typeYears = result2.Split(new char[] { ',' });
                            if ( CurrentChannel.Year == null && _typeYears.Count() > 0)
                            {
                                CurrentChannel.Year = _typeYears[0];
                                NotifyPropertyChanged("CurrentChannel");
                            }
                            if (_typeAreas != null && _typeAreas.Count() > 0
                                && _typeNames != null && _typeNames.Count() > 0
                                && _typeYears != null && _typeYears.Count() > 0)
                            {
                                if (onGetSecondCategoryNameComplete != null)
                                {
                                    onGetSecondCategoryNameComplete("success");
                                }
                            }
                        }
                        catch (Exception)
                        {
                            if (onGetSecondCategoryNameComplete != null)
                            {
                                onGetSecondCategoryNameComplete("failure");
                            }
                        }
                    },
                    exception =>
                    {
                        // 请求网络数据失败，显示错误信息
                        PopupController.NetErrorMessageBox();
                    },
                    ""
                );
         
        }

        private CurrentChannel _currentChannel;
        /// <summary>
        /// Filter state of the channel page, replaced through the setter when another channel is
        /// opened.
        /// </summary>
        public CurrentChannel CurrentChannel
        {
            get 
            {
                // Created empty on first read, so callers never get null from the property.
                if ( _currentChannel == null)
                {
                    _currentChannel = new CurrentChannel();
                }

                return _currentChannel;
            }
            set 
            {
                // On a new channel the three pending list requests are cancelled by name and the
                // three lists dropped, so the next read of ChannelNewests, ChannelHotests or
                // ChannelScores starts again at page 1 for the new channel.
                if ( _currentChannel != value)
                {
                    _currentChannel = value;

                    // These names match the last argument the paging methods pass to
                    // DownloadStringAsync; the news variants use the same names, so both kinds are
                    // cancelled.
                    VideoHttpService.Instance().CancelWebClient("GetNextOnePageChannelNewests");
                    VideoHttpService.Instance().CancelWebClient("GetNextOnePageChannelHotests");
                    VideoHttpService.Instance().CancelWebClient("GetNextOnePageChannelScores");

                    if (_channelNewests != null)
                    {
                        // Clearing before dropping empties any page still bound to the old
                        // collection.
                        _channelNewests.Clear();
                        _channelNewests = null;
                    }

                    if (_channelHotests != null)
                    {
                        _channelHotests.Clear();
                        _channelHotests = null;
                    }

                    if (_channelScores != null)
                    {
                        _channelScores.Clear();
                        _channelScores = null;
                    }
                }
            }
        }

        private ObservableCollection<Episode> _channelNewests;
        /// <summary>
        /// Episodes of the current channel sorted by upload time, loaded page by page.
        /// </summary>
        public ObservableCollection<Episode> ChannelNewests
        {
            get
            {
                // A null list means not loaded: the getter starts page 1 and returns the new empty
                // collection, which fills when the reply arrives.
                if ( _channelNewests == null)
                {
                    // News channels are served by a separate endpoint with a different item type.
                    if ( CurrentChannel.ChannelId == Constant.CATEGORY_ID_NEWS)
                    {
                        GetNextOnePageNewsChannelNewests(true);
                    }
                    else
                    {
                        GetNextOnePageChannelNewests(true);
                    }
                    
                }

                return _channelNewests;
            }
            set 
            {
                if ( _channelNewests != value)
                {
                    _channelNewests = value;
                }
            }
        }

        /// <summary>
        /// Re-entry guard, true while a page request is pending, so extra scroll-triggered calls
        /// are dropped rather than queued.
        /// </summary>
        private bool gettingChannelNewests = false;
        /// <summary>
        /// Appends the next page of episodes sorted by upload time to ChannelNewests. firstGet
        /// starts over with an empty list, resets the guard and cancels a pending request under
        /// this method's name. The callback gets "success" or "failure".
        /// </summary>
        public void GetNextOnePageChannelNewests(bool firstGet, Action<string> onGetChannelNewestsComplete = null)
        {
            PhoneLogger.LogInfo("GetNextOnePageChannelNewests start");
            if (firstGet)
            {
                _channelNewests = new ObservableCollection<Episode>();
                gettingChannelNewests = false;
                VideoHttpService.Instance().CancelWebClient("GetNextOnePageChannelNewests");
            }

            if ( gettingChannelNewests)
            {
                return;
            }

            // Set before the request is sent; both the result and the error path clear it.
            gettingChannelNewests = true;

            int index = 1;

            if ( _channelNewests != null)
            {
                // The page number comes from the number of loaded items. Example with a page size
                // of 20: 40 items loaded give page 40 / 20 + 1 = 3; a fresh list gives page 1.
                index = _channelNewests.Count() / Constant.SCREEN_COUNT + 1;
            }

            HttpArgs httpArgs = new HttpArgs();
            httpArgs["p"] = index.ToString();
            httpArgs["n"] = Constant.SCREEN_COUNT.ToString();
            httpArgs["c"] = _currentChannel.ChannelId;
            httpArgs["order"] = "uptime";
            httpArgs["mobile"] = "phone";
            httpArgs["v"] = "4";

            // A filter is sent only when a choice is set, the options are loaded and the choice is
            // not the first option, which stands for no filter. Example: with options "A, B",
            // choosing "B" sends tn=B, choosing "A" sends no tn.
            if (CurrentChannel.Type != null && TypeNames != null && TypeNames.Count() > 0 && CurrentChannel.Type != TypeNames[0])
            {
                httpArgs["tn"] = CurrentChannel.Type;
            }
            // Area filter, same rule as the type filter.
            if (CurrentChannel.Area != null && TypeAreas != null && TypeAreas.Count() > 0 && CurrentChannel.Area != TypeAreas[0])
            {
                httpArgs["a"] = CurrentChannel.Area;
            }
            // Year filter, same rule.
            if (CurrentChannel.Year != null && TypeYears != null && TypeYears.Count() > 0 && CurrentChannel.Year != TypeYears[0])
            {
                httpArgs["year"] = CurrentChannel.Year;
            }

            // The last argument names the request so that CancelWebClient can stop it on a new
            // first page or a channel change.
            VideoHttpService.Instance().DownloadStringAsync(
                "http://app.video.example/client/tv/list.action",
                httpArgs,
                result =>
                {
                    // Cleared first, so a reply that cannot be parsed also releases the guard.
                    gettingChannelNewests = false;

                    try
                    {
                        // The endpoint returns a bare JSON array; wrapping it as {"Items": ...}
                        // lets it parse into an Episodes object with an Items list.
                        result = "{\"Items\" :" + result + "}";
                       Episodes apEpisodes = CommonUtility.DeserializeFromJsonString<Episodes>(result);

                       for (int i = 0; i < apEpisodes.Items.Count; i++)
                        {
                            // Only episodes of the channel current when the reply is handled are
                            // kept, so a late reply for another channel adds nothing.
                            if (apEpisodes.Items[i].categoryId == _currentChannel.ChannelId)
                            {
                                _channelNewests.Add(apEpisodes.Items[i]);
                            }
                        }

                        // Raised even when every item was filtered out, so pages can end their
                        // loading state.
                        NotifyPropertyChanged("ChannelNewests");

                        // callback
                        if (onGetChannelNewestsComplete != null)
                        {
                            onGetChannelNewestsComplete("success");
                        }
                    }
                    catch (Exception)
                    {
                        gettingChannelNewests = false;
                        if (onGetChannelNewestsComplete != null)
                        {
                            onGetChannelNewestsComplete("failure");
                        }
                    }
                },
                exception =>
                {
                    gettingChannelNewests = false;

                    // A failed first page leaves the list null again so the next read of
                    // ChannelNewests retries; loaded pages are kept when a later page fails.
                    if (_channelNewests != null && _channelNewests.Count <= 0)
                    {
                        _channelNewests = null;
                    }

                    if (onGetChannelNewestsComplete != null)
                    {
                        onGetChannelNewestsComplete("failure");
                    }

                    // The error box appears after the callback has run.
                    PopupController.NetErrorMessageBox();
                }
                , "GetNextOnePageChannelNewests"
            );
        }

         private ObservableCollection<Episode> _channelHotests;
        /// <summary>
        /// Episodes of the current channel sorted by play count; loaded and reset like
        /// ChannelNewests.
        /// </summary>
        public ObservableCollection<Episode> ChannelHotests
        {
            get
            {
                if (_channelHotests == null)
                {
                    if ( CurrentChannel.ChannelId == Constant.CATEGORY_ID_NEWS)
                    {
                        GetNextOnePageNewsChannelHotests(true);
                    }
                    else
                    {
                        GetNextOnePageChannelHotests(true);
                    }
                    
                }

                return _channelHotests;
            }
            set
            {
                if (_channelHotests != value)
                {
                    _channelHotests = value;
                }
            }
        }

        private bool gettingChannelHotests = false;
        /// <summary>
        /// Same flow as GetNextOnePageChannelNewests, with order=playNum, its own guard flag and
        /// request name, and results added to ChannelHotests.
        /// </summary>
        public void GetNextOnePageChannelHotests(bool firstGet, Action<string> onGetChannelHotestsComplete = null)
        {
            if (firstGet)
            {
                _channelHotests = new ObservableCollection<Episode>();
   
                gettingChannelHotests = false;

                VideoHttpService.Instance().CancelWebClient("GetNextOnePageChannelHotests");
            }

            if (gettingChannelHotests)
            {
                return;
            }

            gettingChannelHotests = true;

            int index = 1;

            if (_channelHotests != null)
            {
                // Same page arithmetic: loaded count divided by the page size, plus one.
                index = _channelHotests.Count() / Constant.SCREEN_COUNT + 1;
            }

            HttpArgs httpArgs = new HttpArgs();
            httpArgs["p"] = index.ToString();
            httpArgs["n"] = Constant.SCREEN_COUNT.ToString();
            httpArgs["c"] = _currentChannel.ChannelId;
            // Sorts by play count; the filters below follow the same rules as for the newest list.
            httpArgs["order"] = "playNum";
            httpArgs["mobile"] = "phone";
            httpArgs["v"] = "4";
            if (CurrentChannel.Type != null && TypeNames != null && TypeNames.Count() > 0 && CurrentChannel.Type != TypeNames[0])
            {
                httpArgs["tn"] = CurrentChannel.Type;
            }
            if (CurrentChannel.Area != null && TypeAreas != null && TypeAreas.Count() > 0 && CurrentChannel.Area != TypeAreas[0])
            {
                httpArgs["a"] = CurrentChannel.Area;
            }
            if (CurrentChannel.Year != null && TypeYears != null && TypeYears.Count() > 0 && CurrentChannel.Year != TypeYears[0])
            {
                httpArgs["year"] = CurrentChannel.Year;
            }

            VideoHttpService.Instance().DownloadStringAsync(
                "http://app.video.example/client/tv/list.action",
                httpArgs,
                result =>
                {
                    gettingChannelHotests = false;
                    try
                    {
                        // Same array wrapping as the newest list.
                        result = "{\"Items\" :" + result + "}";
                        Episodes apEpisodes = CommonUtility.DeserializeFromJsonString<Episodes>(result);

                        for (int i = 0; i < apEpisodes.Items.Count; i++)
                        {
                            // Same current-channel check, made when the reply is handled.
                            if (apEpisodes.Items[i].categoryId == _currentChannel.ChannelId)
                            {
                                _channelHotests.Add(apEpisodes.Items[i]);
                            }
                        }

                        NotifyPropertyChanged("ChannelHotests");

                        // callback
                        if (onGetChannelHotestsComplete != null)
                        {
                            onGetChannelHotestsComplete("success");
                        }
                    }
                    catch (Exception)
                    {
                        gettingChannelHotests = false;
                        if (onGetChannelHotestsComplete != null)
                        {
                            onGetChannelHotestsComplete("failure");
                        }
                    }
                   
                },
                exception =>
                {
                    gettingChannelHotests = false;

                    // Same retry rule: only a still-empty list goes back to null.
                    if (_channelHotests != null && _channelHotests.Count <= 0)
                    {
                        _channelHotests = null;
                    }
                    if (onGetChannelHotestsComplete != null)
                    {
                        onGetChannelHotestsComplete("failure");
                    }

                    PopupController.NetErrorMessageBox();
                }
                , "GetNextOnePageChannelHotests"
            );
        }

        private ObservableCollection<Episode> _channelScores;
        /// <summary>
        /// Episodes of the current channel sorted by score; loaded and reset like the other two
        /// lists.
        /// </summary>
        public ObservableCollection<Episode> ChannelScores
        {
            get
            {
                if (_channelScores == null)
                {
                    if (CurrentChannel.ChannelId == Constant.CATEGORY_ID_NEWS)
                    {
                        GetNextOnePageNewsChannelScores(true);
                    }
                    else
                    {
                        GetNextOnePageChannelScores(true);
                    }
                }

                return _channelScores ;
            }
            set
            {
                if (_channelScores != value)
                {
                    _channelScores = value;
                }
            }
        }

        private bool gettingChannelScores = false;
        /// <summary>
        /// Same flow again with order=fscore, adding to ChannelScores under its own name and guard.
        /// </summary>
        public void GetNextOnePageChannelScores(bool firstGet, Action<string> onGetChannelScoresComplete = null)
        {

            if (firstGet)
            {
                _channelScores = new ObservableCollection<Episode>();
                
                gettingChannelScores = false;

                VideoHttpService.Instance().CancelWebClient("GetNextOnePageChannelScores");
            }

            if (gettingChannelScores)
            {
                return;
            }

            gettingChannelScores = true;
            int index = 1;

            if (_channelScores != null)
            {
                // Same page arithmetic as the other two lists.
                index = _channelScores.Count() / Constant.SCREEN_COUNT + 1;
            }

            HttpArgs httpArgs = new HttpArgs();
            httpArgs["p"] = index.ToString();
            httpArgs["n"] = Constant.SCREEN_COUNT.ToString();
            httpArgs["c"] = _currentChannel.ChannelId;
            httpArgs["order"] = "fscore";
            httpArgs["mobile"] = "phone";
            httpArgs["v"] = "4";
            if (CurrentChannel.Type != null && TypeNames != null && TypeNames.Count() > 0 && CurrentChannel.Type != TypeNames[0])
            {
                httpArgs["tn"] = CurrentChannel.Type;
            }
            if (CurrentChannel.Area != null && TypeAreas != null && TypeAreas.Count() > 0 && CurrentChannel.Area != TypeAreas[0])
            {
                httpArgs["a"] = CurrentChannel.Area;
            }
            if (CurrentChannel.Year != null && TypeYears != null && TypeYears.Count() > 0 && CurrentChannel.Year != TypeYears[0])
            {
                httpArgs["year"] = CurrentChannel.Year;
            }

            VideoHttpService.Instance().DownloadStringAsync(
                "http://app.video.example/client/tv/list.action",
                httpArgs,
                result =>
                {
                    gettingChannelScores = false;
                    try
                    {
                        result = "{\"Items\" :" + result + "}";
                        // Parsed the same way as the other two lists.
                        Episodes apEpisodes = CommonUtility.DeserializeFromJsonString<Episodes>(result);

                        for (int i = 0; i < apEpisodes.Items.Count; i++)
                        {
                            if (apEpisodes.Items[i].categoryId == _currentChannel.ChannelId)
                            {
                                _channelScores.Add(apEpisodes.Items[i]);
                            }
                        }

                        NotifyPropertyChanged("ChannelScores");

                        // callback
                        if (onGetChannelScoresComplete != null)
                        {
                            onGetChannelScoresComplete("success");
                        }

                    }
                    catch (Exception)
                    {
                        gettingChannelScores = false;
                        if (onGetChannelScoresComplete != null)
                        {
                            onGetChannelScoresComplete("failure");
                        }
                    }
                },
                exception =>
                {
                    gettingChannelScores = false;

                    // An empty list goes back to null so the next read retries.
                    if (_channelScores != null && _channelScores.Count <= 0)
                    {
                        _channelScores = null;
                    }

                    if (onGetChannelScoresComplete != null)
                    {
                        onGetChannelScoresComplete("failure");
                    }

                    PopupController.NetErrorMessageBox();
                }
                , "GetNextOnePageChannelScores"
            );
        }

        /// <summary>
        /// The news variants have guards of their own, separate from the non-news ones, but share
        /// the collections and the cancel names with them.
        /// </summary>
        private bool gettingNewsChannelNewests = false;
        private bool gettingNewsChannelHotests = false;
        private bool gettingNewsChannelScores = false;

        /// <summary>
        /// News counterpart of GetNextOnePageChannelNewests: it pages the news list endpoint sorted
        /// by upload time, sends no type, area or year filters, and converts each EpisodeNews into
        /// an Episode.
        /// </summary>
        public void GetNextOnePageNewsChannelNewests(bool firstGet, Action<string> onGetChannelNewestsComplete = null)
        {
            if (firstGet)
            {
                _channelNewests = new ObservableCollection<Episode>();
                gettingNewsChannelNewests = false;
                // Cancels under the non-news name, the same name the news request below is sent
                // with, so a channel change cancels it too.
                VideoHttpService.Instance().CancelWebClient("GetNextOnePageChannelNewests");
            }

            if (gettingNewsChannelNewests)
            {
                return;
            }

            gettingNewsChannelNewests = true;

            int index = 1;

            if (_channelNewests != null)
            {
                index = _channelNewests.Count() / Constant.SCREEN_COUNT + 1;
            }

            HttpArgs httpArgs = new HttpArgs();
            // Fixed arguments t=0 and toptype=1 go with the upload-time order; the hot and score
            // variants send toptype=4 instead.
            httpArgs["t"] = "0";
            httpArgs["p"] = index.ToString();
            httpArgs["n"] = Constant.SCREEN_COUNT.ToString();
            httpArgs["toptype"] = "1";
            httpArgs["order"] = "uptime";

           
            VideoHttpService.Instance().DownloadStringAsync(
                "http://app.video.example/client/tvnews/list.action",
                httpArgs,
                result =>
                {
                    gettingNewsChannelNewests = false;

                    try
                    {

                        result = "{\"Items\" :" + result + "}";
                        EpisodesNews aNews = CommonUtility.DeserializeFromJsonString<EpisodesNews>(result);
                    
                        for ( int i = 0; i < aNews.Items.Count; i++ )
                        {
                            // Compares the channel current when the reply is handled with the news
                            // channel id, so either the whole page is added or, after a switch to
                            // another channel, none of it.
                            if (Constant.CATEGORY_ID_NEWS == _currentChannel.ChannelId)
                            {
                                // Converted with the same Episode(EpisodeNews) constructor that
                                // GetDetailInfo uses.
                                _channelNewests.Add(new Episode(aNews.Items[i]));    
                            }
                        }

                        NotifyPropertyChanged("ChannelNewests");

                        // callback
                        if (onGetChannelNewestsComplete != null)
                        {
                            onGetChannelNewestsComplete("success");
                        }
                    }
                    catch (Exception)
                    {
                        gettingNewsChannelNewests = false;
                        if (onGetChannelNewestsComplete != null)
                        {
                            onGetChannelNewestsComplete("failure");
                        }
                    }
                   
                },
                exception =>
                {
                    gettingNewsChannelNewests = false;

                    // Same retry rule as the other lists.
                    if (_channelNewests != null && _channelNewests.Count <= 0)
                    {
                        _channelNewests = null;
                    }

                    if (onGetChannelNewestsComplete != null)
                    {
                        onGetChannelNewestsComplete("failure");
                    }

                    PopupController.NetErrorMessageBox();
                }
                , "GetNextOnePageChannelNewests"
            );
        }

        /// <summary>
        /// News counterpart of the play-count list; same arguments as the news upload-time list
        /// except toptype=4 and order=playNum.
        /// </summary>
        public void GetNextOnePageNewsChannelHotests(bool firstGet, Action<string> onGetChannelHotestsComplete = null)
        {
            if (firstGet)
            {
                _channelHotests = new ObservableCollection<Episode>();

                gettingNewsChannelHotests = false;

                VideoHttpService.Instance().CancelWebClient("GetNextOnePageChannelHotests");
            }

            if (gettingNewsChannelHotests)
            {
                return;
            }

            gettingNewsChannelHotests = true;

            int index = 1;

            if (_channelHotests != null)
            {
                index = _channelHotests.Count() / Constant.SCREEN_COUNT + 1;
            }

            HttpArgs httpArgs = new HttpArgs();
            httpArgs["t"] = "0";
            httpArgs["p"] = index.ToString();
            httpArgs["n"] = Constant.SCREEN_COUNT.ToString();
            httpArgs["toptype"] = "4";
            httpArgs["order"] = "playNum";
           
            VideoHttpService.Instance().DownloadStringAsync(
                "http://app.video.example/client/tvnews/list.action",
                httpArgs,
                result =>
                {
                    gettingNewsChannelHotests = false;
                    try
                    {
                        result = "{\"Items\" :" + result + "}";
                        EpisodesNews aNews = CommonUtility.DeserializeFromJsonString<EpisodesNews>(result);

                        for (int i = 0; i < aNews.Items.Count; i++)
                        {
                            // Same whole-page check against the news channel id.
                            if (Constant.CATEGORY_ID_NEWS == _currentChannel.ChannelId)
                            {
                                _channelHotests.Add(new Episode(aNews.Items[i]));
                            }
                        }

                        NotifyPropertyChanged("ChannelHotests");

                        // callback
                        if (onGetChannelHotestsComplete != null)
                        {
                            onGetChannelHotestsComplete("success");
                        }
                    }
                    catch (Exception)
                    {
                        gettingNewsChannelHotests = false;
                        if (onGetChannelHotestsComplete != null)
                        {
                            onGetChannelHotestsComplete("failure");
                        }
                    }
                    
                },
                exception =>
                {
                    gettingNewsChannelHotests = false;

                    if (_channelHotests != null && _channelHotests.Count <= 0)
                    {
                        _channelHotests = null;
                    }
                    if (onGetChannelHotestsComplete != null)
                    {
                        onGetChannelHotestsComplete("failure");
                    }

                    PopupController.NetErrorMessageBox();
                }
                , "GetNextOnePageChannelHotests"
            );


        }

        /// <summary>
        /// News counterpart of the score list; same as the play-count variant but ordered by score.
        /// </summary>
        public void GetNextOnePageNewsChannelScores(bool firstGet, Action<string> onGetChannelScoresComplete = null)
        {

            if (firstGet)
            {
                _channelScores = new ObservableCollection<Episode>();

                gettingNewsChannelScores = false;

                VideoHttpService.Instance().CancelWebClient("GetNextOnePageChannelScores");
            }

            if (gettingNewsChannelScores)
            {
                return;
            }

            gettingNewsChannelScores = true;

            int index = 1;

            if (_channelScores != null)
            {
                index = _channelScores.Count() / Constant.SCREEN_COUNT + 1;
            }

            HttpArgs httpArgs = new HttpArgs();
            httpArgs["t"] = "0";
            httpArgs["p"] = index.ToString();
            httpArgs["n"] = Constant.SCREEN_COUNT.ToString();
            httpArgs["toptype"] = "4";
            httpArgs["order"] = "fscore";

            VideoHttpService.Instance().DownloadStringAsync(
                "http://app.video.example/client/tvnews/list.action",
                httpArgs,
                result =>
                {
                    gettingNewsChannelScores = false;
                    try
                    {
                        result = "{\"Items\" :" + result + "}";
                        EpisodesNews aNews = CommonUtility.DeserializeFromJsonString<EpisodesNews>(result);

                        for (int i = 0; i < aNews.Items.Count; i++)
                        {
                            // Same whole-page check against the news channel id.
                            if (Constant.CATEGORY_ID_NEWS == _currentChannel.ChannelId)
                            {
                                _channelScores.Add(new Episode(aNews.Items[i]));
                            }
                        }

                        NotifyPropertyChanged("ChannelScores");

                        // callback
                        if (onGetChannelScoresComplete != null)
                        {
                            onGetChannelScoresComplete("success");
                        }

                    }
                    catch (Exception)
                    {
                        gettingNewsChannelScores = false;
                        if (onGetChannelScoresComplete != null)
                        {
                            onGetChannelScoresComplete("failure");
                        }
                    }
                   
                },
                exception =>
                {
                    gettingNewsChannelScores = false;

                    if (_channelScores != null && _channelScores.Count <= 0)
                    {
                        _channelScores = null;
                    }

                    if (onGetChannelScoresComplete != null)
                    {
                        onGetChannelScoresComplete("failure");
                    }

                    PopupController.NetErrorMessageBox();
                }
                , "GetNextOnePageChannelScores"
            );
        }
        #endregion

        #region Recommends
        private ObservableCollection<Episode> _recommends;
        /// <summary>
        /// Front-page recommendations; the database copy is shown first and replaced by the network
        /// reply.
        /// </summary>
        public ObservableCollection<Episode> Recommends
        {
            get
            {
                // Every read calls GetRecommendList, which returns at once while the list exists,
                // so only the first read, or the first after a reset to null, loads anything.
                GetRecommendList();
                return _recommends;
            }
            set
            {
                if (_recommends != value)
                {
                    _recommends = value;

                }
            }
        }

        /// <summary>
        /// Loads recommendations from the database, notifies, then refreshes them from the network
        /// in the background. The reply replaces the collection and the table only when it holds at
        /// least one episode; the callback parameter is not called on any path of this method.
        /// </summary>
        public void GetRecommendList(Action<string> onGetRecommendListCompleted = null)
        {
            // Also blocks a second refresh while the first is still pending, since the list exists
            // from the start of the first call.
            if (_recommends != null)
            {
                return;
            }

            _recommends = new ObservableCollection<Episode>();

            // 从数据库取数据
            DataBase.Table<Episode> tableEpisode = VideoDatabaseService.Instance().DataBase.Table<Episode>(Constant.TABELNAME_RECOMENDED);
            foreach ( var episodeInTable in tableEpisode )
            {
                _recommends.Add(episodeInTable);
            }

            NotifyPropertyChanged("Recommends");

            // 启动后台任务下载网络数据
            BackgroundWorker gettingRecommendWorder = new BackgroundWorker();
            // The worker only starts the download; the reply is handled on the UI thread through
            // the dispatcher.
            gettingRecommendWorder.DoWork += delegate(object sender, DoWorkEventArgs e)
            {
                HttpArgs httpArgs = new HttpArgs();
                httpArgs["device"] = "ipad";
                httpArgs["n"] = "7";

                VideoHttpService.Instance().DownloadStringAsync(
                    "http://app.video.example/client/tv/tvhome.action",
                    httpArgs,
                    result =>
                    {
                        Deployment.Current.Dispatcher.BeginInvoke(() =>
                        {
                            try
                            {
                                // Same wrapping of a bare JSON array into an Items object as the
                                // channel lists.
                                result = "{\"Items\" :" + result + "}";
                                Episodes recommends = CommonUtility.DeserializeFromJsonString<Episodes>(result);
                               
                                // Each old recommendation whose id is missing from the new reply
                                // has its big picture cleared from the image cache.
                                foreach(var episode in _recommends )
                                {
                                    Episode ins = recommends.Items.Where(item => item.id == episode.id).FirstOrDefault();

                                    if ( ins == null )
                                    {
                                        CommonUtility.ClearImageCache(episode.bigPic);
                                    }
                                }

                                if (recommends.Items != null && recommends.Items.Count() > 0)
                                {
                                    // The collection object is replaced rather than filled in
                                    // place; the notification at the end of this block tells
                                    // bindings.
                                    _recommends = recommends.Items;

                                    // With no history, LastPlayed is set from the first new
                                    // recommendation so its notification is raised.
                                    if (_lastPlayed == null)
                                    {
                                        // Reading Recommends here only returns the field, because
                                        // GetRecommendList returns early on a non-null list.
                                        LastPlayed = HistoryVideo.CreateHistoryVideoWith(Recommends[0]);
                                    }

                                    // The table is cleared, filled with the new list and saved, so
                                    // the next start shows these recommendations without network.
                                    DataBase.Table<Episode> tableEpisode1 = VideoDatabaseService.Instance().DataBase.Table<Episode>(Constant.TABELNAME_RECOMENDED);
                                    tableEpisode1.ClearAll();
                                    tableEpisode1.AddRange(_recommends);
                                    tableEpisode1.Save();
                                }
                            }
                            catch(Exception )
                            {
                                // An unparsable reply with nothing cached resets the field to
                                // null; UpdatingNewPlayingTile then reads Recommends, which runs
                                // GetRecommendList again with a fresh database load and request.
                                if (_recommends == null || _recommends.Count == 0)
                                {
                                    _recommends = null;
                                }
                            }
                            // Runs after a successful and a failed parse alike, picking a random
                            // recommendation for the media history.
                            UpdatingNewPlayingTile();

                            NotifyPropertyChanged("Recommends");
                        });
                    }, 
                    exception =>
                    {
                        Deployment.Current.Dispatcher.BeginInvoke(() =>
                        {
                            // The error box appears only when nothing cached is shown; the null
                            // reset lets the next read retry.
                            if (_recommends == null || _recommends.Count == 0)
                            {
                                PopupController.NetErrorMessageBox();
                                _recommends = null;
                                
                            }
                        });
                    }, "");
                };

            gettingRecommendWorder.RunWorkerCompleted += delegate(object o, RunWorkerCompletedEventArgs e)
            {

            };

            gettingRecommendWorder.RunWorkerAsync();
        }
        #endregion

        #region Search
        /// <summary>
        /// Has the DoWork signature so the HotWords getter can attach it to a BackgroundWorker
        /// directly; sender and e are not used. Fetches up to ten hot search words, replaces
        /// HotWords with them and rewrites their table.
        /// </summary>
        public void GetHotWords(object sender, DoWorkEventArgs e)
        {
            HttpArgs httpArgs = new HttpArgs();
            httpArgs["plat"] = Constant.PLATFORM;
            httpArgs["sver"] = Constant.VERSION;
            httpArgs["n"] = "10";
            httpArgs["poid"] = "1";

            VideoHttpService.Instance().DownloadStringAsync(
                "http://open.video.example/api/hotlist.action",
                httpArgs,
                result =>
                {
                    // Handled on the UI thread because HotWords is bound by the search page.
                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        try
                        {
                            KeyWords keyWords = CommonUtility.DeserializeFromJsonString<KeyWords>(result);
                            if (keyWords != null && keyWords.hotList != null)
                            {
                                // The setter raises no notification; the call after the try block
                                // covers it.
                                HotWords = keyWords.hotList;

                                // 存入数据库中
                                VideoDatabaseService.Instance().DataBase.Table<HotWord>(Constant.TABELNAME_HOTWORD).ClearAll();
                                // The table cleared on the line above is refilled with the new
                                // words and then saved.
                                VideoDatabaseService.Instance().DataBase.Table<HotWord>(Constant.TABELNAME_HOTWORD).AddRange(HotWords);
                                VideoDatabaseService.Instance().DataBase.Table<HotWord>(Constant.TABELNAME_HOTWORD).Save();
                            }
                        }
                        catch (Exception)
                        {
                            // An unparsable reply with no stored words leaves the field null so
                            // the next read loads again.
                            if (_hotWords == null || _hotWords.Count == 0)
                            {
                                _hotWords = null;
                            }
                        }

                        // 刷新
                        NotifyPropertyChanged("HotWords");
                    });
                }, 
                exception =>
                {
                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        if (_hotWords == null || _hotWords.Count == 0)
                        {
                            _hotWords = null;

                            PopupController.NetErrorMessageBox();
                        }
                    });
                }, "");
        }

        private ObservableCollection<HotWord> _hotWords;
        /// <summary>
        /// Hot search words, shown from the database at once and refreshed from the network each
        /// time the list is loaded.
        /// </summary>
        public ObservableCollection<HotWord> HotWords
        {
            get
            {
                // 启动后台网络数据下载
                if (_hotWords == null)
                {
                    // The list exists before the worker starts, so reads during the refresh return
                    // the stored words instead of starting another refresh.
                    _hotWords = new ObservableCollection<HotWord>();
                    // 先从数据库取排行榜列表
                    DataBase.Table<HotWord> tableHotWord =
                        VideoDatabaseService.Instance().DataBase.Table<HotWord>(Constant.TABELNAME_HOTWORD);
                    foreach (var hotWordInDb in tableHotWord)
                    {
                        _hotWords.Add(hotWordInDb);
                    }

                    // 网络数据下载
                    BackgroundWorker gettingHotWordsWorder = new BackgroundWorker();
                    // GetHotWords runs as the DoWork handler; it only starts the download, and the
                    // reply is handled on the UI thread.
                    gettingHotWordsWorder.DoWork += GetHotWords;

                    gettingHotWordsWorder.RunWorkerCompleted += delegate(object o, RunWorkerCompletedEventArgs e)
                    {

                    };

                    gettingHotWordsWorder.RunWorkerAsync();

                }
                return _hotWords;
            }
            set
            {
                if (_hotWords != value)
                {
                    _hotWords = value;

                }
            }
        }

        public void AddKeyWords(string keyword)
        {
            // check whether keyword is empty
            if (keyword == null || keyword == "")
            {
                return;
            }


            // remove the same keyword 
            ObservableCollection<KeyWord> keyWordsFromDataBase = VideoDatabaseService.Instance().DataBase.Table<KeyWord>(Constant.TABELNAME_KEYWORD);
            // Searching again for a stored keyword removes its old row, so the insert at the front
            // below moves it to the top instead of storing it twice.
            foreach (var keyWord in keyWordsFromDataBase)
            {
                if (keyWord.keyword == keyword)
                {
                    VideoDatabaseService.Instance().DataBase.Table<KeyWord>(Constant.TABELNAME_KEYWORD).Remove(keyWord);
                    break;
                }
            }

            // 只能存放十条， 去除最后的
            if (keyWordsFromDataBase.Count >= 10 )
            {
                // Makes room by dropping the last, oldest, entry when ten are stored. Example: ten
                // stored and a new word: the last goes, the word is inserted at the front, and
                // there are ten again.
                VideoDatabaseService.Instance().DataBase.Table<KeyWord>(Constant.TABELNAME_KEYWORD).RemoveAt(keyWordsFromDataBase.Count - 1);

            }

            // add keyword
            KeyWord newKeyWord = new KeyWord();
            newKeyWord.keyword = keyword;

            // Insert at index 0 keeps the newest keyword first.
            VideoDatabaseService.Instance().DataBase.Table<KeyWord>(Constant.TABELNAME_KEYWORD).Insert(0, newKeyWord);
            VideoDatabaseService.Instance().DataBase.Table<KeyWord>(Constant.TABELNAME_KEYWORD).Save();

            // 清空， 重新从数据库中取 sort
            if ( _keyWords != null)
            {
                // The KeyWords getter refills from the table whenever the list is empty, so
                // clearing it is what makes the new order show.
                _keyWords.Clear();
            }

            NotifyPropertyChanged("KeyWords");
        }

        /// <summary>
        /// Fetches up to ten search suggestions for partly typed text and shows them through
        /// KeyWords. While a request is pending further calls return at once, dropped rather than
        /// queued. The callback gets "success" when suggestions came back, "successButEmpty" when
        /// none did, and "failure" otherwise.
        /// </summary>
        public void GetKeyWords(string keyword, Action<string> onGetKeyWordsComplete = null)
        {
            if (IsBusyGetingKeyWords)
            {
                return;
            }

            IsBusyGetingKeyWords = true;

            HttpArgs httpArgs = new HttpArgs();
            httpArgs["v"] = keyword;
            httpArgs["n"] = "10";
            httpArgs["iv"] = "4";
            VideoHttpService.Instance().DownloadStringAsync(
                "http://app.video.example/search/tv/searchhint.action",
                httpArgs,
                result =>
                {
                    try
                    {
                        // The reply is a bare array; wrapping it as {"keywordList": ...} lets it
                        // parse into a KeyWords object.
                        result = "{\"keywordList\" :" + result + "}";
                        KeyWords keyWords = CommonUtility.DeserializeFromJsonString<KeyWords>(result);
                        if (keyWords.keywordList != null && keyWords.keywordList.Count() > 0)
                        {
                            // Replaces the list with the server's suggestions, which the getter
                            // returns as long as the list is not empty.
                            _keyWords = keyWords.keywordList;

                            
                            if (onGetKeyWordsComplete != null)
                            {

                                onGetKeyWordsComplete("success");
                            }
                        }
                        else
                        {
                            if (_keyWords != null)
                            {
                                // With no suggestions the list is emptied, so the next KeyWords
                                // read shows the stored search history instead.
                                _keyWords.Clear();
                            }

                            if (onGetKeyWordsComplete != null)
                            {

                                onGetKeyWordsComplete("successButEmpty");
                            }
                        }

                        NotifyPropertyChanged("KeyWords");
                    }
                    catch (Exception)
                    {
                        if (onGetKeyWordsComplete != null)
                        {

                            onGetKeyWordsComplete("failure");
                        }
                    }

                    // Released after a parsed reply and after a parse failure alike; the error
                    // path releases it on the dispatcher.
                    IsBusyGetingKeyWords = false;
                },
                exception =>
                {
                    // 显示错误信息
                    PopupController.NetErrorMessageBox();
                    // The list is emptied and the guard released on the UI thread; the callback
                    // below runs without waiting for that.
                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                                                                   {

                                                                       if (_keyWords != null)
                                                                       {
                                                                           _keyWords.Clear();
                                                                       }

                                                                       IsBusyGetingKeyWords = false;

                                                                   });
                    if (onGetKeyWordsComplete != null)
                    {
                        onGetKeyWordsComplete("failure");
                    }

                }, ""
            );

        }
        /// <summary>
        /// Busy flag of GetKeyWords.
        /// </summary>
        private bool IsBusyGetingKeyWords;

        private ObservableCollection<KeyWord> _keyWords;
        /// <summary>
        /// Either the last server suggestions or, when the list is empty, the stored search
        /// history.
        /// </summary>
        public ObservableCollection<KeyWord> KeyWords
        {
            get
            {
                if (_keyWords == null)
                {
                    _keyWords = new ObservableCollection<KeyWord>();   
                }

                // An empty list, whether new, cleared by AddKeyWords or Search, or emptied by
                // GetKeyWords, is refilled from the keyword table.
                if (_keyWords.Count <= 0)
                {
                    ObservableCollection<KeyWord> keyWordsFromDataBase = VideoDatabaseService.Instance().DataBase.Table<KeyWord>(Constant.TABELNAME_KEYWORD);
                    foreach (var keyWord in keyWordsFromDataBase)
                    {
                        _keyWords.Add(keyWord);
                    }
                }

                return _keyWords;
            }
            set
            {
                if (_keyWords != value)
                {
                    _keyWords = value;
                }
            }
        }

        /// <summary>
        /// Busy flag of Search, set while a search request is pending.
        /// </summary>
        private bool Searching;

        /// <summary>
        /// Runs one page of a compound search and sorts the hits into SearchMovies and
        /// SearchEntertainments. Page 1 records the keyword in the history and empties both result
        /// lists; later pages append. Calls made while a search is pending return at once.
        /// </summary>
        public void Search( int page, string keyWord, Action<string> onSearchComplete = null)
        {
            // add to the keywords
            if (page == 1 && keyWord != null && keyWord != "")
            {
                // Runs before the busy check, so a page-1 call dropped by the guard still stores
                // its keyword.
                AddKeyWords(keyWord);
            }
        
            // 防止重入
            if ( Searching )
            {
                return;
            }

            Searching = true;

            if ( page == 1)
            {
                SearchEntertainments.Clear();
                SearchMovies.Clear();  
            }

            // Emptying the suggestion list makes KeyWords show the stored history again.
            if (_keyWords != null)
            {
                _keyWords.Clear();
            }

            HttpArgs httpArgs = new HttpArgs();
            httpArgs["v"] = keyWord;
            httpArgs["p"] = page.ToString();
            // SearchCount is a static page size shared by every caller.
            httpArgs["n"] = SearchCount.ToString();
            httpArgs["tot"] = "1";
            httpArgs["iv"] = "4";


            VideoHttpService.Instance().DownloadStringAsync(
                "http://app.video.example/search/tv/compound-search.action",
                httpArgs,
                result =>
                {
                    try
                    {
                        // Cleared before parsing, so a reply that cannot be parsed also frees the
                        // guard.
                        Searching = false;

                        // Same array wrapping as the list endpoints.
                        result = "{\"Items\" :" + result + "}";
                        Episodes ep = CommonUtility.DeserializeFromJsonString<Episodes>(result);
                        if (ep.Items != null && ep.Items.Count() > 0)
                        {
                            for ( int i = 0; i < ep.Items.Count; i++ )
                            {
                                // movie 是电影"1" variety “7”
                                if (ep.Items[i].categoryId != "7")
                                {
                                    // Any category other than "7" counts as a movie here, so hits
                                    // of further categories land in SearchMovies too.
                                    SearchMovies.Add(ep.Items[i]);
                                }
                                else
                                {
                                    SearchEntertainments.Add(ep.Items[i]);
                                }
                            }

                            NotifyPropertyChanged("SearchMovies");
                            NotifyPropertyChanged("SearchEntertainments");
                        }

                        // Reports "success" also when the reply had no items; the lists are then
                        // left as they were.
                        if ( onSearchComplete != null)
                        {
                            onSearchComplete("success");
                        }
                    }
                    catch (Exception)
                    {
                        if ( onSearchComplete != null)
                        {
                            onSearchComplete("failure");
                        }
                    }
                },
                exception =>
                {
                    Searching = false;

                    PopupController.NetErrorMessageBox();
                    if (onSearchComplete != null)
                    {

                        onSearchComplete("failure");
                    }
                }, ""
            );
        }

        private ObservableCollection<Episode> _searchEntertainments;
        /// <summary>
        /// Search hits in category "7"; created on first read so Search can clear it without a null
        /// check.
        /// </summary>
        public ObservableCollection<Episode> SearchEntertainments
        {
            get
            {
                if (_searchEntertainments == null)
                {
                    _searchEntertainments = new ObservableCollection<Episode>();
                }

                return _searchEntertainments;
            }
            set
            {
                if (_searchEntertainments != value)
                {
                    _searchEntertainments = value;
                }
            }
        }

        private ObservableCollection<Episode> _searchMovies;
        /// <summary>
        /// All other search hits, created on first read the same way.
        /// </summary>
        public ObservableCollection<Episode> SearchMovies
        {
            get
            {
                if (_searchMovies == null)
                {
                    _searchMovies = new ObservableCollection<Episode>();
                }

                return _searchMovies;
            }
            set
            {
                if (_searchMovies != value)
                {
                    _searchMovies = value;
                }
            }
        }
        #endregion

        #region Favorates
        /// <summary>
        /// Favorites, read from their table on first use and afterwards changed in step with it.
        /// </summary>
        private ObservableCollection<Episode> _favorites;

        public ObservableCollection<Episode> Favorites
        {
            get
            {
                // GetFavorites loads the list and also updates the favorites counter on the home
                // page.
                if(_favorites == null)
                    GetFavorites();
                return _favorites;
            }
        }

        public void GetFavorites()
        {
            if(_favorites != null)
                return;

            _favorites = new ObservableCollection<Episode>();

            foreach (var item in VideoDatabaseService.Instance().DataBase.Table<Episode>(Constant.TABELNAME_FAVORITE))
            {
                _favorites.Add(item);
            }

            // The home tile shows the number of favorites.
            UpdateHomeViewItemCount(Constant.ID_FAVORATE, _favorites.Count());
        }

        // 判断当前的episode 是否在保存的收藏的列表里
        public bool CurrentItemNotSavedToFavorite()
        {
            // Favorites are matched by subjectId; CurrentEpisode must be set before calling.
            bool notSaved = true;
            
                // Walks the favorite table by index and stops at the first match; the table is
                // fetched by name on each step.
                for (int i = 0; i < VideoDatabaseService.Instance().DataBase.Table<Episode>(Constant.TABELNAME_FAVORITE).Count; i++)
                {
                    if (VideoDatabaseService.Instance().DataBase.Table<Episode>(Constant.TABELNAME_FAVORITE)[i].subjectId == _currentEpisode.subjectId)
                    {
                        notSaved = false;
                        break;
                    }
                }
            return notSaved;
        }

        // 保存当前到Episode到收藏列表
        public void SaveCurrentItemToFavorite()
        {
            // Returns without change when an episode with the same subjectId is stored already, so
            // one subject is never stored twice.
            for (int i = 0; i < VideoDatabaseService.Instance().DataBase.Table<Episode>(Constant.TABELNAME_FAVORITE).Count; i++)
            {
                if (VideoDatabaseService.Instance().DataBase.Table<Episode>(Constant.TABELNAME_FAVORITE)[i].subjectId == _currentEpisode.subjectId)
                {
                    return;
                }
            }
            
            // Inserted at the front of the table; the loaded list below gets the same position, so
            // indexes in the two stay aligned.
            VideoDatabaseService.Instance().DataBase.Table<Episode>(Constant.TABELNAME_FAVORITE).Insert(0, _currentEpisode);
            
            VideoDatabaseService.Instance().DataBase.Table<Episode>(Constant.TABELNAME_FAVORITE).Save();

        // 在第一页中更新
            if (_favorites != null)
            {
                // Only a loaded list is updated, and only then is the home counter refreshed; a
                // list loaded later reads the new row from the table.
                _favorites.Insert(0, _currentEpisode);
                
                UpdateHomeViewItemCount(Constant.ID_FAVORATE, _favorites.Count());
            }
        }

        public void DeleteFavoriteItem(int index)
        {
            // Deletes by position, so index must be valid in both the table and the loaded list,
            // which hold the same order. The counter update at the end reads _favorites, so the
            // list must have been loaded.
            VideoDatabaseService.Instance().DataBase.Table<Episode>(Constant.TABELNAME_FAVORITE).RemoveAt(index);
            
            VideoDatabaseService.Instance().DataBase.Table<Episode>(Constant.TABELNAME_FAVORITE).Save();

            if ( _favorites != null)
            {
                _favorites.RemoveAt(index);
            }
            
            NotifyPropertyChanged("Favorites");

            UpdateHomeViewItemCount(Constant.ID_FAVORATE, _favorites.Count());

        }

        public void DeleteAllFavoriteItem()
        {
            // Removes the front row until the table is empty, removing the front item of the
            // loaded list each time so both shrink together.
            while (VideoDatabaseService.Instance().DataBase.Table<Episode>(Constant.TABELNAME_FAVORITE).Count > 0)
            {
                VideoDatabaseService.Instance().DataBase.Table<Episode>(Constant.TABELNAME_FAVORITE).RemoveAt(0);

                if ( _favorites != null)
                {
                    _favorites.RemoveAt(0);
                }
            }
            
            VideoDatabaseService.Instance().DataBase.Table<Episode>(Constant.TABELNAME_FAVORITE).Save();
         
            NotifyPropertyChanged("Favorites");

            // As in DeleteFavoriteItem, the counter update reads _favorites, so the list must be
            // loaded first.
            UpdateHomeViewItemCount(Constant.ID_FAVORATE, _favorites.Count());
        }

        #endregion

        #region Offline Videos
        /// <summary>
        /// Last snapshot of the system's transfer requests; each object in it has this class's
        /// status and progress handlers attached.
        /// </summary>
        private IEnumerable<BackgroundTransferRequest> _transferRequests;

        private ObservableCollection<OfflineVideo> _downloadingOfflineVideos;
        /// <summary>
        /// Queue of offline videos that are waiting or downloading, in the same order as their rows
        /// in the offline table. The first read also reconnects to transfers the system kept
        /// running and may start the next download.
        /// </summary>
        public ObservableCollection<OfflineVideo> DownloadingOfflineVideos
        {
            get
            {
                if ( _downloadingOfflineVideos == null)
                {
                    _downloadingOfflineVideos = new ObservableCollection<OfflineVideo>();

                    DataBase.Table<OfflineVideo> tableOfflineVideo =
                                VideoDatabaseService.Instance().DataBase.Table<OfflineVideo>(Constant.TABELNAME_OFFLINEVIDEOINFO);
                    
                    // Rows in the waiting and downloading states; downloaded rows go to
                    // DownloadedOfflineVideos instead.
                    var waitingOfflineVideos = tableOfflineVideo.Where(item => item.DownloadState == VideoDownloadState.VideoDownloadWaiting || item.DownloadState == VideoDownloadState.VideoDownloading);
                   
                    foreach (var waitingOfflineVideo in waitingOfflineVideos)
                    {
                        _downloadingOfflineVideos.Add(waitingOfflineVideo);
                    }

                    // 遍历下载请求，如果是下载完成自动加入到DownloadedOfflineVideoList里面
                    if ( _transferRequests != null)
                    {
                        // The objects of a previous snapshot are disposed before a new one is
                        // read.
                        foreach (var oItem in _transferRequests)
                        {
                            oItem.Dispose();
                        }
                    }
                    
                    _transferRequests = BackgroundTransferService.Requests;

                    PhoneLogger.LogInfo("EpisodeViewModel.LoadOfflineVideosFromDb _transferRequests.Count={0}", _transferRequests.Count());


                    // Each system request gets the handlers attached again and its progress copied
                    // onto the queued item with the same RequestId.
                    foreach (var transferRequest in _transferRequests)
                    {
                        transferRequest.TransferStatusChanged += TransferStatusChanged;
                        transferRequest.TransferProgressChanged += TransferProgressChanged;

                        // 更新
                        var video = _downloadingOfflineVideos.Where(oneItem => oneItem.RequestId == transferRequest.RequestId).FirstOrDefault();

                        if (video != null)
                        {
                            video.BytesReceived = transferRequest.BytesReceived;
                            video.TotalBytesToReceive = transferRequest.TotalBytesToReceive;
                            video.TransferStatus = transferRequest.TransferStatus;
                        }
                        // isStartUp true: transfers that finished while the app was closed move to
                        // the downloaded list without a toast, and requests with no queued item
                        // are removed.
                        ProcessTransfer(transferRequest, true);
                    }

                    // A slot may be free now, so the first waiting video can start.
                    ScheduleNextDownloadTask();
                }

                return _downloadingOfflineVideos;
            }
            set
            {
                if ( _downloadingOfflineVideos != value)
                {
                    _downloadingOfflineVideos = value;
                }
            }
        }

        public void AdjustWaitingItemIndex(OfflineVideo offlineVideo, int desIndex = 0)
        {
            // Moves an offline video to a position counted from the first waiting item, in both
            // the table and the queue; desIndex 0 puts it in front of all waiting videos, so
            // ScheduleNextDownloadTask starts it next. If the video is already queued (matched by
            // PlayId), its transfer is cancelled, its partial file deleted and it is removed
            // before being inserted again.
            DataBase.Table<OfflineVideo> tableOfflineVideo = VideoDatabaseService.Instance().DataBase.Table<OfflineVideo>(Constant.TABELNAME_OFFLINEVIDEOINFO);

            var waitingOfflineVideosOffline = tableOfflineVideo.Where(item => item.DownloadState == VideoDownloadState.VideoDownloadWaiting);
            // With no waiting rows the base index stays 0, so the video goes to the very front.
            int foundWaitingItemIndexOffline = 0;
            if ( waitingOfflineVideosOffline.Count() > 0)
            {
                var video = waitingOfflineVideosOffline.ElementAt(0);
                foundWaitingItemIndexOffline = tableOfflineVideo.IndexOf(video);
            }

            // The queue and the table hold different sets (the table also holds downloaded rows),
            // so the first waiting index is found in each separately.
            var waitingOfflineVideosClient = _downloadingOfflineVideos.Where(oneItem => oneItem.DownloadState == VideoDownloadState.VideoDownloadWaiting);
            int foundWaitingItemIndexClient = 0;
            if ( waitingOfflineVideosClient.Count() > 0)
            {
                var video = waitingOfflineVideosClient.ElementAt(0);
                foundWaitingItemIndexClient = _downloadingOfflineVideos.IndexOf(video);
            }

            var oneItemClient = _downloadingOfflineVideos.Where(oneItem => oneItem.PlayId == offlineVideo.PlayId).FirstOrDefault();

            if (oneItemClient != null)
            {
                RemoveTransferRequest(offlineVideo.RequestId);
                // delete the file
                CommonUtility.DeleteFile(offlineVideo.LocalLocation);
                //移除掉
                _downloadingOfflineVideos.Remove(offlineVideo);
                tableOfflineVideo.Remove(offlineVideo);
                tableOfflineVideo.Save();
            }

            // Example for the queue: [A downloading, B waiting, C waiting], C moved with desIndex
            // 0: the first waiting index is 1, C leaves index 2 and is inserted at 1, giving [A,
            // C, B]; the table row moves the same way.
            tableOfflineVideo.Insert(foundWaitingItemIndexOffline + desIndex,offlineVideo);
            tableOfflineVideo.Save();


            //插入
            _downloadingOfflineVideos.Insert(foundWaitingItemIndexClient + desIndex,offlineVideo);


        }

        /// <summary>
        /// Finished offline videos, read from the table on first use; ProcessTransfer adds to it as
        /// downloads complete.
        /// </summary>
        private ObservableCollection<OfflineVideo> _downloadedOfflineVideos;
        public ObservableCollection<OfflineVideo> DownloadedOfflineVideos
        {
            get
            {
                if ( _downloadedOfflineVideos == null)
                {
                    _downloadedOfflineVideos = new ObservableCollection<OfflineVideo>();
                    DataBase.Table<OfflineVideo> tableOfflineVideo = VideoDatabaseService.Instance().DataBase.Table<OfflineVideo>(Constant.TABELNAME_OFFLINEVIDEOINFO);
                    var videos = tableOfflineVideo.Where(item => item.DownloadState == VideoDownloadState.VideoDownloaded);
                    
                    foreach (var video in videos )
                    {
                        _downloadedOfflineVideos.Add(video);
                    }
                }

                return _downloadedOfflineVideos;
            }
        }

        /// <summary>
        /// Rewrites the whole offline table from the two loaded lists, queued items first and then
        /// downloaded ones; a list that is not loaded adds no rows.
        /// </summary>
        public void SaveOfflineVideosToDb()
        {
            DataBase.Table<OfflineVideo> tableOfflineVideo = VideoDatabaseService.Instance().DataBase.Table<OfflineVideo>(Constant.TABELNAME_OFFLINEVIDEOINFO);
            tableOfflineVideo.ClearAll();

            if ( _downloadingOfflineVideos != null)
            {
                tableOfflineVideo.AddRange(_downloadingOfflineVideos);
            }

            if( _downloadedOfflineVideos != null)
            {

                tableOfflineVideo.AddRange(_downloadedOfflineVideos);
            }
            
            tableOfflineVideo.Save();
        }

        /// <summary>
        /// Reading the two properties loads them, and for the queue reconnects to running
        /// transfers; the home counter then shows the total.
        /// </summary>
        public void LoadOfflineVideosFromDb()
        {
            int downloadingCount = DownloadingOfflineVideos.Count();

            int downloadedCount = DownloadedOfflineVideos.Count();

            UpdateHomeViewItemCount(Constant.ID_OFFLINEVIDEO, downloadingCount + downloadedCount);
        }

        //达到缓存的上限个数
        public bool ExceedDownloadLimitCount()
        {
            bool exceeded = false;
            int downloadingCount = DownloadingOfflineVideos.Count();
            if ( downloadingCount >= Constant.LIMIT_DOWNLOAD_COUNT)
            {
                exceeded = true;
            }
            return exceeded;
        }

        //保存至下载队列
        public void AddToDownloadList(Video newVideo)
        {
            PhoneLogger.LogInfo("EpisodeViewModel.AddToDownloadList");

            // A video already waiting, downloading or downloaded is not queued again;
            // MarkNextPageVideoDownloadState sets such a state for videos already in the offline
            // table.
            if ( newVideo.DownloadState == VideoDownloadState.VideoDownloading
                || newVideo.DownloadState == VideoDownloadState.VideoDownloaded
                || newVideo.DownloadState == VideoDownloadState.VideoDownloadWaiting )
            {
                return;
            }

            // The state is set on the given Video too, so a list bound to it shows it as queued.
            newVideo.DownloadState = VideoDownloadState.VideoDownloadWaiting;

            OfflineVideo offlineVideo = OfflineVideo.CreateOfflineVideoWith(newVideo);

            // The property loads the queue first; the new row is then appended to the table, so
            // both end with the same item.
            DownloadingOfflineVideos.Add(offlineVideo);

            VideoDatabaseService.Instance().DataBase.Table<OfflineVideo>(Constant.TABELNAME_OFFLINEVIDEOINFO).Add(
                offlineVideo);
            VideoDatabaseService.Instance().DataBase.Table<OfflineVideo>(Constant.TABELNAME_OFFLINEVIDEOINFO).
                Save();

            // Starts it at once if a transfer slot is free.
            ScheduleNextDownloadTask();

            NotifyPropertyChanged("DownloadingOfflineVideos");

            UpdateHomeViewItemCount(Constant.ID_OFFLINEVIDEO, DownloadedOfflineVideos.Count() + _downloadingOfflineVideos.Count());
        }

        // 从下载队列中移除
        public void RemoveFromDownloadList(OfflineVideo offlineVideo)
        {
            // Removes one offline video, matched by PlayId, from the queue or, if it is not
            // queued, from the downloaded list. A queued one also has its transfer cancelled;
            // either way its local file is deleted and its table row removed.
            DataBase.Table<OfflineVideo> tableOfflineVideo = VideoDatabaseService.Instance().DataBase.Table<OfflineVideo>(Constant.TABELNAME_OFFLINEVIDEOINFO);

            var oneItem1 = _downloadingOfflineVideos.Where(oneItem => oneItem.PlayId == offlineVideo.PlayId).FirstOrDefault();

            if (oneItem1 != null)
            {
                RemoveTransferRequest(oneItem1.RequestId);
                // delete the file
                CommonUtility.DeleteFile(oneItem1.LocalLocation);
                //移除掉
                _downloadingOfflineVideos.Remove(oneItem1);

                tableOfflineVideo.Remove(oneItem1);
                tableOfflineVideo.Save();

                NotifyPropertyChanged("DownloadingOfflineVideos");

                UpdateHomeViewItemCount(Constant.ID_OFFLINEVIDEO, DownloadedOfflineVideos.Count() + _downloadingOfflineVideos.Count());

                // A video is in only one of the two lists, so the downloaded list is not searched
                // after a queued match.
                return;
            }

            // Reading the property loads the downloaded list if needed, so the field used below is
            // not null.
            var oneItem = DownloadedOfflineVideos.Where(oneItem1 => oneItem1.PlayId == offlineVideo.PlayId).FirstOrDefault();
     
            if (oneItem != null)
            {
                // delete the file
                CommonUtility.DeleteFile(oneItem.LocalLocation);
                //移除掉
                _downloadedOfflineVideos.Remove(oneItem);

                tableOfflineVideo.Remove(oneItem);
                tableOfflineVideo.Save();

                NotifyPropertyChanged("DownloadedOfflineVideos");

                UpdateHomeViewItemCount(Constant.ID_OFFLINEVIDEO, DownloadedOfflineVideos.Count() + _downloadingOfflineVideos.Count());

            }
        }

        public void RemoveAllDownloadList(VideoDownloadType type)
        {
            // Empties the queue, the downloaded list, or both, with their table rows; each emptied
            // list field is then set to null so the next read rebuilds it from the table.
            DataBase.Table<OfflineVideo> tableOfflineVideo = VideoDatabaseService.Instance().DataBase.Table<OfflineVideo>(Constant.TABELNAME_OFFLINEVIDEOINFO);

            if (type == VideoDownloadType.VideoDownloading)
            {
                if (_downloadingOfflineVideos != null)
                {
                    foreach (var item in _downloadingOfflineVideos)
                    {
                        // The item's transfer is cancelled by request id before its file is
                        // deleted.
                        RemoveTransferRequest(item.RequestId);
                        // delete the file
                        CommonUtility.DeleteFile(item.LocalLocation);
                        //移除掉
                        OfflineVideo oneItem =
                            tableOfflineVideo.Where(oneItem1 => oneItem1.PlayId == item.PlayId).FirstOrDefault();
                        // Rows are looked up by PlayId; a queue item with no row is skipped.
                        if (oneItem != null)
                        {
                            tableOfflineVideo.Remove(oneItem);
                        }

                    }

                    _downloadingOfflineVideos.Clear();

                    int downloadedCount = 0;
                    if (_downloadedOfflineVideos != null)
                    {
                        downloadedCount = _downloadedOfflineVideos.Count();
                    }

                    // Counted after the queue is cleared, so the home counter shows only the
                    // downloaded videos.
                    UpdateHomeViewItemCount(Constant.ID_OFFLINEVIDEO, downloadedCount + _downloadingOfflineVideos.Count());

                    // Null makes the next DownloadingOfflineVideos read rebuild the queue and
                    // reconnect to the system's transfers.
                    _downloadingOfflineVideos = null;

                    tableOfflineVideo.Save();
                }
            }
            else if (type == VideoDownloadType.VideoDownloaded)
            {
                if (_downloadedOfflineVideos != null)
                {
                    foreach (var item in _downloadedOfflineVideos)
                    {
                        // delete the file
                        CommonUtility.DeleteFile(item.LocalLocation);
                        
                        OfflineVideo oneItem =
                               tableOfflineVideo.Where(oneItem1 => oneItem1.PlayId == item.PlayId).FirstOrDefault();
                        if (oneItem != null)
                        {
                               tableOfflineVideo.Remove(oneItem);
                        }
                    }

                    _downloadedOfflineVideos.Clear();

                    int downloadingCount = 0;
                    if (_downloadingOfflineVideos != null)
                    {
                        downloadingCount = _downloadingOfflineVideos.Count();
                    }

                    // Counted after the clear, so only the queue counts.
                    UpdateHomeViewItemCount(Constant.ID_OFFLINEVIDEO, _downloadedOfflineVideos.Count() + downloadingCount);

                    _downloadedOfflineVideos = null;

                    tableOfflineVideo.Save();
                }
            }
            else if ( type == VideoDownloadType.VideoAll)
            {
                // Runs only when both lists are loaded; otherwise nothing changes. Transfers are
                // cancelled and the table is cleared outright instead of row by row.
                if (_downloadingOfflineVideos != null && _downloadedOfflineVideos != null)
                {
                    foreach (var item in _downloadingOfflineVideos)
                    {
                        RemoveTransferRequest(item.RequestId);
                    }

                    _downloadingOfflineVideos.Clear();
                    _downloadedOfflineVideos.Clear();

                    // Both lists are empty here, so the counter becomes 0.
                    UpdateHomeViewItemCount(Constant.ID_OFFLINEVIDEO, _downloadedOfflineVideos.Count() + _downloadingOfflineVideos.Count());

                    _downloadingOfflineVideos = null;
                    _downloadedOfflineVideos = null;

                    tableOfflineVideo.ClearAll();
                    tableOfflineVideo.Save();
                }
            }
        }

        // 安排下一个可行的下载任务
        private void ScheduleNextDownloadTask()
        {
            // Starts at most one waiting download per call, and only while the system holds fewer
            // than CONCURRENCY_DOWNLOAD_COUNT requests. Example with a limit of 2: one running
            // request lets the first waiting video start; two running requests start nothing.
            // TransferStatusChanged calls this again after each status change, which starts the
            // next one as slots free up.
            int count = BackgroundTransferService.Requests.Count();
            PhoneLogger.LogInfo("EpisodeViewModel.ScheduleNextDownloadTask current request count = {0}", count);
            
            // 保证只有两下任务在下载,数据库里只保存两条视频
            if (_downloadingOfflineVideos == null || count >= Constant.CONCURRENCY_DOWNLOAD_COUNT)
            {
                return;
            }


            // 选择第一个下载要等待的下载，准备取下下载
            var waitingVideoList =
               _downloadingOfflineVideos.Where(video => video.DownloadState == VideoDownloadState.VideoDownloadWaiting);

            // The first waiting item in queue order is chosen, so the order set by
            // AdjustWaitingItemIndex decides which starts next.
            if (waitingVideoList.Count() > 0)
            {
                DataBase.Table<OfflineVideo> tableOfflineVideo = VideoDatabaseService.Instance().DataBase.Table<OfflineVideo>(Constant.TABELNAME_OFFLINEVIDEOINFO);

                var oneItem = waitingVideoList.ElementAt(0);
                int foundIndex = _downloadingOfflineVideos.IndexOf(oneItem);
                // The item is taken out of the queue and the table and put back at the same
                // indexes after its state changes, so the collection raises remove and add events
                // and bound pages draw it again.
                _downloadingOfflineVideos.RemoveAt(foundIndex);

                int foundIndexOffline = tableOfflineVideo.IndexOf(oneItem);
                tableOfflineVideo.RemoveAt(foundIndexOffline);

                // Null when the system refused the request; AddTransferRequest has then shown a
                // message already.
                string requestId = AddTransferRequest(oneItem);

                // A request the system refused leaves the video waiting, to be tried again.
                oneItem.DownloadState = requestId != null ? VideoDownloadState.VideoDownloading : VideoDownloadState.VideoDownloadWaiting;
                // Reset for the new transfer; ProcessTransfer copies in the real status from the
                // first event.
                oneItem.TransferStatus = TransferStatus.None;
                oneItem.RequestId = requestId ?? oneItem.RequestId;

                _downloadingOfflineVideos.Insert(foundIndex, oneItem);

                tableOfflineVideo.Insert(foundIndexOffline,oneItem);

                tableOfflineVideo.Save();
            }
        }

        /// <summary>
        /// Runs for every status change of any attached request; processing first lets a finished
        /// request be removed before the schedule check counts requests.
        /// </summary>
        private void TransferStatusChanged(object sender, BackgroundTransferEventArgs e)
        {
            // If the transfer completed, process it and schedule a new one if needed
            ProcessTransfer(e.Request);

            ScheduleNextDownloadTask();
        }

        /// <summary>
        /// Progress events only update byte counts and never start new downloads.
        /// </summary>
        private void TransferProgressChanged(object sender, BackgroundTransferEventArgs e)
        {
            ProcessTransfer(e.Request);
        }


        /// <summary>
        /// True when any row of the offline table has this playId, whatever its state, so waiting
        /// and downloading videos count too.
        /// </summary>
        private bool VideoIsInDownloadedList(string playId)
        {
            bool result = false;
            DataBase.Table<OfflineVideo> tableOfflineVideo = VideoDatabaseService.Instance().DataBase.Table<OfflineVideo>(Constant.TABELNAME_OFFLINEVIDEOINFO);

            // 已经缓存完成的列表

            var oneItem = tableOfflineVideo.Where(oneItem1 => oneItem1.PlayId == playId).FirstOrDefault();

            if (oneItem != null)
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Brings a queued offline video in line with its system request, matched by RequestId. A
        /// completed transfer with HTTP 200 or 206 is removed from the system, moved to the
        /// downloaded list and marked downloaded in the table; other completions and unlisted
        /// statuses remove the request and log any error; waiting and paused states are only
        /// logged.
        /// </summary>
        private void ProcessTransfer(BackgroundTransferRequest transfer, bool isStartUp = false)
        {
            // check whether the download item is being deleted by client
            if ( _downloadingOfflineVideos == null)
            {
                return;
            }

            var oneClientItem =
              _downloadingOfflineVideos.Where(oneItem => oneItem.RequestId == transfer.RequestId).FirstOrDefault();

            // A request with no queued item, such as one left after its item was removed, is
            // deleted from the system so it stops taking a slot.
            if ( oneClientItem == null)
            {
                RemoveTransferRequest(transfer.RequestId);

                return;
            }

            // Copied for every status, before the switch.
            oneClientItem.TransferStatus = transfer.TransferStatus;

            // Handle any completed transfers
            switch (transfer.TransferStatus)
            {
                case TransferStatus.Completed:
                    PhoneLogger.LogInfo("ProcessTransfer Completed HttpStatusCode = {0}", transfer.StatusCode);
                    // If the status code of a completed transfer is 200 or 206, the
                    // transfer was successful
                    if ( transfer.StatusCode == 200 || transfer.StatusCode == 206)
                    {
                        // Remove the transfer request in order to make room in the
                        // queue for more transfers. Transfers are not automatically
                        // removed by the system.
                        RemoveTransferRequest(transfer.RequestId);

                        // The same item as oneClientItem, looked up again by request id.
                        var oneItem =
                            _downloadingOfflineVideos.Where(oneItem1 => oneItem1.RequestId == transfer.RequestId).FirstOrDefault();

                        if ( oneItem != null)
                        {
                            // 将对应的Item从正在下载的列表移动到缓存完成的列表
                            DownloadingOfflineVideos.Remove(oneItem);
                            DownloadedOfflineVideos.Add(oneItem);

                            oneItem.DownloadState = VideoDownloadState.VideoDownloaded;
                        }
                        
                        // 将数据库中的更新  vid 唯一
                        DataBase.Table<OfflineVideo> tableOfflineVideo = VideoDatabaseService.Instance().DataBase.Table<OfflineVideo>(Constant.TABELNAME_OFFLINEVIDEOINFO);

                        // The table row with the same RequestId is marked too and the table saved,
                        // so the state survives a restart.
                        var offlineVideo = tableOfflineVideo.Where(video => video.RequestId == transfer.RequestId).FirstOrDefault();

                        if (offlineVideo != null)
                        {
                            offlineVideo.DownloadState = VideoDownloadState.VideoDownloaded;
                        }
                        tableOfflineVideo.Save();

                        // 提示缓存信息 
                        if (!isStartUp && TipForDownload)
                        {
                            // Shown only for transfers that finish while the app runs (isStartUp
                            // false) and when TipForDownload is on.
                            ToastPrompt toast = new ToastPrompt();
                            toast.Title = "缓存";
                            toast.Message =
                                string.Format("#{0}#已经缓存完成", oneItem.VideoTitle);
                            // The brush must exist in the application resources under this key, or
                            // the cast throws inside the handler.
                            toast.Background = (SolidColorBrush)App.Current.Resources["BelrefenRed_Brush"];
                            toast.Show();
                        }
                    }
                    else
                    {
                        // This transfer was not successful.
                        RemoveTransferRequest(transfer.RequestId);

                        // A failed completion leaves the item in the queue with TransferStatus
                        // Completed; only the system request is removed.
                        if (transfer.TransferError != null)
                        {
                            PhoneLogger.LogError("ProcessTransfer Completed TransferError = {0}", transfer.TransferError.ToString());
                        }
                    }
                    break;

                case TransferStatus.Transferring:
                    {
                        // Progress of a running transfer is copied onto the queued item for the
                        // progress display.
                        var oneItem = _downloadingOfflineVideos.Where(oneItem1 => oneItem1.RequestId == transfer.RequestId).FirstOrDefault();

                        if ( oneItem != null)
                        {
                            oneItem.BytesReceived = transfer.BytesReceived;
                            oneItem.TotalBytesToReceive = transfer.TotalBytesToReceive;
                        }
                    }
                     break;
                case TransferStatus.None:
                case TransferStatus.Waiting:
                case TransferStatus.WaitingForWiFi:
                case TransferStatus.WaitingForExternalPower:
                case TransferStatus.WaitingForExternalPowerDueToBatterySaverMode:
                case TransferStatus.WaitingForNonVoiceBlockingNetwork:
                case TransferStatus.Paused:
                    PhoneLogger.LogError("ProcessTransfer status={0}", transfer.TransferStatus);
                    break;
                default:
                    // Any status not listed above ends the request; the item stays in the queue.
                    RemoveTransferRequest(transfer.RequestId);
                    if ( transfer.TransferError != null)
                    {
                        PhoneLogger.LogInfo("ProcessTransfer Completed TransferError = {0}", transfer.TransferError.ToString());
                    }
                    break;
            }
        }

        // 添加下载请求
        private string AddTransferRequest(OfflineVideo video)
        {
            // Builds and registers a GET transfer from the video's MobileUrl into its
            // LocalLocation, and returns the new RequestId, or null after a message box when the
            // system refuses it.
            PhoneLogger.LogInfo("EpisodeViewModel.AddTransferRequest");

            // The address is escaped first, so characters not allowed in a URI do not make the Uri
            // constructor fail.
            Uri transferUri = new Uri(Uri.EscapeUriString(video.MobileUrl), UriKind.RelativeOrAbsolute);

            BackgroundTransferRequest transferRequest = new BackgroundTransferRequest(transferUri);

            // The request method is GET by default, but you can explicitly
            // set the method to GET as shown in the sample, or you can
            // specify POST if the remote service requires a POST.
            transferRequest.Method = "GET";

            // Sends a fixed User-Agent header with each transfer.
            transferRequest.Headers.Add("User-Agent", "Mozilla/5.0 (compatible; MSIE 9.0; Windows Phone OS 7.5; Trident/5.0; IEMobile/9.0; <manufacturer>; <model> [;<operator])");

            Uri downloadFile = new Uri(video.LocalLocation, UriKind.RelativeOrAbsolute);

            // For a non-polling request, you must specify the location of
            // the local file on the phone or emulator.
            transferRequest.DownloadLocation = downloadFile;

            // For example, you can use it to store metadata about the 
            // transfer. 
            transferRequest.Tag = video.MobileUrl;

            // None keeps the platform's strictest conditions, under which a transfer runs only on
            // Wi-Fi with external power.
            TransferPreferences tPreferences = TransferPreferences.None;

            if (!string.IsNullOrEmpty(video.tvFileLen10))
            {
                // tvFileLen10 must hold a decimal number; long.Parse throws on anything else and
                // nothing here catches it. Example: a length under
                // MAX_DOWNLOADFILESIZE_OVERWIFI_WITHOUT_EXTERNALPOWER lets the transfer run on
                // battery; an unknown or larger length needs external power.
                long fileLength = long.Parse(video.tvFileLen10);

                // 如果小于一定数量，可以使用电池
                if (fileLength < Constant.MAX_DOWNLOADFILESIZE_OVERWIFI_WITHOUT_EXTERNALPOWER)
                {
                    tPreferences = TransferPreferences.AllowBattery;
                }
                
            }

            transferRequest.TransferPreferences = tPreferences;

            // Add an event handler for the event that is raised when
            // the transfer completes successfully
            transferRequest.TransferStatusChanged += TransferStatusChanged;
            // Both handlers are attached before the request is handed to the system.
            transferRequest.TransferProgressChanged += TransferProgressChanged;

            try
            {
                // A refused request throws; each catch shows a message box and returns null.
                BackgroundTransferService.Add(transferRequest);
            }
            catch (InvalidOperationException exception)
            {
                MessageBox.Show("Unable to add background transfer request. " + exception.Message);
                return null;
            }
            catch (Exception)
            {
                MessageBox.Show("Unable to add background transfer request.");
                return null;
            }

            return transferRequest.RequestId;
        }

        private void RemoveTransferRequest(string requestId)
        {
            // Cancels and removes a system transfer by id; an id with no request does nothing, and
            // errors from Remove are shown in a message box instead of being thrown.
            PhoneLogger.LogInfo("EpisodeViewModel.RemoveTransferRequest");
            
            // Use Find to locate the request, and then call the Remove
            // method to remove it.
            BackgroundTransferRequest transferToRemove =
                            BackgroundTransferService.Find(requestId);
            try
            {
                if (transferToRemove != null)
                {
                    BackgroundTransferService.Remove(transferToRemove);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message.ToString());
            }
        }

        #endregion
 
        #region Settings
        public void ClearCache()
        {
            // 缓存相关
            // 1 正在缓存中的和已缓存的
            RemoveAllDownloadList(VideoDownloadType.VideoAll);
            // Clears all local data: offline videos, counters, recommendations, favorites, hot
            // words, the signed-in user, history, the loading item and search keywords. Each
            // in-memory field goes to null so its getter reloads from the now empty table.
            // Counters are set to 0 directly because the lists behind them are only reset here,
            // not reloaded.
            UpdateHomeViewItemCount(Constant.ID_FAVORATE, 0);
            UpdateHomeViewItemCount(Constant.ID_HISTORY, 0);
            UpdateHomeViewItemTitle(Constant.ID_USER, "个人");
            
            // 2 推荐数据
            _recommends = null;
            VideoDatabaseService.Instance().DataBase.Table<Episode>(Constant.TABELNAME_RECOMENDED).ClearAll();
             
            // 3 收藏的数据
            _favorites = null;
            VideoDatabaseService.Instance().DataBase.Table<Episode>(Constant.TABELNAME_FAVORITE).ClearAll();

            // 4 热门的词
           
            _hotWords = null;
            VideoDatabaseService.Instance().DataBase.Table<HotWord>(Constant.TABELNAME_HOTWORD).ClearAll();

            // 5 登录的用户
            UserViewModel.Instance().CurrentUser = null;
            VideoDatabaseService.Instance().DataBase.Table<User>(Constant.TABELNAME_USER).ClearAll();

            // 6 历史记录
            _historyVideos = null;
            VideoDatabaseService.Instance().DataBase.Table<HistoryVideo>(Constant.TABELNAME_HISTORYVIDEOINFO).ClearAll();

            // 7 cache loading 消息
            LoadingModel.Instance().Item = null;
            VideoDatabaseService.Instance().DataBase.Table<LoadingItem>(Constant.TABELNAME_LOADING).ClearAll();

          
            // 8 搜索关键字
            _keyWords = null;
            VideoDatabaseService.Instance().DataBase.Table<KeyWord>(Constant.TABELNAME_KEYWORD).ClearAll();

            // One save for all the tables cleared above.
            VideoDatabaseService.Instance().DataBase.Save();

            // 9 删除系统缓存图片
            CommonUtility.ClearCache();
        }
        #endregion

        #region Media

        /// <summary>
        /// The video being played; history, tiles and the playing marker in the video list read it
        /// without a null check.
        /// </summary>
        private CurrentVideo _currentVideo;

        public CurrentVideo CurrentVideo
        {
            get { return _currentVideo; }
            set
            {
                if ( _currentVideo != value )
                {
                    _currentVideo = value;
                    NotifyPropertyChanged("CurrentVideo");
                }
            }
        }

        private ObservableCollection<HistoryVideo> _historyVideos;
        /// <summary>
        /// Watch history, loaded by GetHistoryVideos on first read.
        /// </summary>
        public ObservableCollection<HistoryVideo> HistoryVideos
        {
            get
            {
                if (_historyVideos == null)
                {
                    GetHistoryVideos();
                }

                return _historyVideos;
            }
            set
            {
                // No comparison and no notification; GetHistoryVideos raises the notifications
                // itself.
                _historyVideos = value;
            }
        }

        /// <summary>
        /// Loads watch history; reGet forces a reload. Signed out, it shows the rows recorded while
        /// signed out. Signed in, it shows the rows recorded while signed in at once and then
        /// replaces them, and the whole table, with page 1 of the server's history. Notifications
        /// and the home counter are updated at once and again when the reply arrives.
        /// </summary>
        public void GetHistoryVideos(bool reGet = false, Action<string> onGetHistoryVideosComplete = null ) 
        {
            if ( reGet )
            {  
                _historyVideos = null;
            }
            
            // 如果不重新获取并已经获取信息了 不重新获取
            if ( _historyVideos != null)
            {
                return;
            }

            // 先从数据库取数据
            DataBase.Table<HistoryVideo> table = VideoDatabaseService.Instance().DataBase.Table<HistoryVideo>(Constant.TABELNAME_HISTORYVIDEOINFO);
            // Created before the branch, so the early return above blocks a second load while the
            // server request is pending.
            _historyVideos = new ObservableCollection<HistoryVideo>();

            // 从当前登录用户的状态来确定取什么数据

            var currentUser = UserViewModel.Instance().CurrentUser;
            if ( currentUser != null )
            {
                // 如果有登录用户
                // 将数据库中没有历史记录加入到
                var unpostedHistoryVideos = table.Where(oneItem => oneItem.IsLocalRecord == false);
                foreach ( var item in unpostedHistoryVideos)
                {
                    _historyVideos.Add(item);
                }

                // 根据passport, page( 第几页) size(每页显示数目)
                // 获取历史记录信息（如果有登录用户的话）
                HttpArgs ha = new HttpArgs();
                ha["passport"] = currentUser.passport;
                ha["page"] = "1";
                // Only the first 30 server entries are fetched; there is no paging here.
                ha["pagesize"] = "30"; 

                VideoHttpService.Instance().DownloadStringAsync(
                    "http://history.video.example/his/get.do",
                    ha,
                    result =>
                    {
                        try
                        {
                            HistoryVideos historyVideos = CommonUtility.DeserializeFromJsonString<HistoryVideos>(result);

                            // A reply with any other status changes nothing and calls no callback.
                            if ( historyVideos.status == "1")
                            {
                                // 网络数据库是包括本地数据库的,用本地数据库去更新网络数据库
                                // 修改网络数据库信息的下载信息
                                foreach (var itemInClient in _historyVideos)
                                {
                                    // For each local entry stored offline, the server entry with
                                    // the same vid takes over IsLocal and LocalLocation, so
                                    // replacing the list keeps the link to the downloaded file.
                                    if (historyVideos.videos != null && itemInClient.IsLocal)
                                    {
                                        var theOneItemInResult = historyVideos.videos.Where(oneItem => itemInClient.vid == oneItem.vid)
                                            .FirstOrDefault();
                                        if (theOneItemInResult != null)
                                        {
                                            theOneItemInResult.IsLocal = itemInClient.IsLocal;
                                            theOneItemInResult.LocalLocation = itemInClient.LocalLocation;
                                        }
                                    }
                                }

                                //  默认是从头开始播放，所以历史记录中的开始时间和结束时间应该是“0”
                               if ( historyVideos.videos != null)
                               {
                                   foreach (var historyVideo in historyVideos.videos)
                                   {
                                       // Start and end times "0" make history entries play from
                                       // the beginning.
                                       historyVideo.TvStartTime = "0";
                                       historyVideo.TvEndTime = "0";
                                   }
                               }


                                // 网络数据库更新到客户端
                                if (historyVideos.videos == null)
                                {
                                    // A status-1 reply with no videos gives an empty history.
                                    _historyVideos = new ObservableCollection<HistoryVideo>();
                                }
                                else
                                {
                                    _historyVideos = historyVideos.videos;
                                }

                                // 客户端的数据更新到数据库(服务器中的数据放到数据库)
                               table.ClearAll();
                               table.AddRange(_historyVideos);
                               table.Save();

                               // Raised again because the list object was replaced; LastPlayed
                               // reads its first entry.
                               NotifyPropertyChanged("HistoryVideos");
                               NotifyPropertyChanged("LastPlayed");

                                // 更新模块
                               UpdateHomeViewItemCount(Constant.ID_HISTORY, _historyVideos.Count());

                                // callback
                                if ( onGetHistoryVideosComplete != null)
                                {
                                    onGetHistoryVideosComplete("success");
                                }
                            }
                           
                        }
                        catch ( Exception )
                        {
                            // A reply that cannot be parsed also shows the network error box, like
                            // a transport failure.
                            PopupController.NetErrorMessageBox();

                            if ( onGetHistoryVideosComplete != null)
                            {
                                onGetHistoryVideosComplete("failure");
                            }
                        }
                    },
                    exception =>
                    {
                        PopupController.NetErrorMessageBox();
                        // 网络连接失败 不再从本地数据库取数据

                        if (onGetHistoryVideosComplete != null)
                        {
                            onGetHistoryVideosComplete("failure");
                        }
                    }
                    , ""
                );

            }
            else
            {
                // 如果没有登录用户，取出数据库中的播放记录
                _historyVideos = new ObservableCollection<HistoryVideo>();

                foreach (var item in VideoDatabaseService.Instance().DataBase.Table<HistoryVideo>(Constant.TABELNAME_HISTORYVIDEOINFO))
                {
                    // Signed out, only rows saved while signed out are shown.
                    if (item.IsLocalRecord)
                    {
                        _historyVideos.Add(item);
                    }
                }

                if (onGetHistoryVideosComplete != null)
                {
                    onGetHistoryVideosComplete("success");
                }
            }

            NotifyPropertyChanged("HistoryVideos");

            NotifyPropertyChanged("LastPlayed");

            // 更新模块
            UpdateHomeViewItemCount(Constant.ID_HISTORY, _historyVideos.Count());
        }

        public void SaveCurrentVideoToHistory()
        {
            // Puts CurrentVideo at the front of the history, in both the table and the loaded
            // list. An existing entry with the same vid or the same sid is removed first, so one
            // series keeps only its latest episode. When signed in, the play is also sent to the
            // server without waiting for or checking the reply.
            DataBase.Table<HistoryVideo> tableHistory =
                VideoDatabaseService.Instance().DataBase.Table<HistoryVideo>(Constant.TABELNAME_HISTORYVIDEOINFO);

            // 如果已经在历史纪录里面 先删除已经存在的
            var existVideoInHistory = tableHistory.Where(oneItem => oneItem.vid == _currentVideo.PlayId || oneItem.sid == _currentVideo.SubjectId).FirstOrDefault();
            if ( existVideoInHistory != null)
            {
                tableHistory.Remove(existVideoInHistory);
                // Reading HistoryVideos loads the list if needed, so the insert near the end finds
                // it loaded.
                HistoryVideos.Remove(existVideoInHistory);
            }
            
            // historyVideos 不计录 收藏中最多的记录数量
            int count = HistoryVideos.Count();
            // The cap is LIMIT_FAVORITE_COUNT, counted after the duplicate is gone. Example with a
            // limit of 50: 50 entries and no duplicate, the last is removed and the new one
            // inserted, leaving 50; with a duplicate the count is 49 and nothing else is removed.
            if ( count >= Constant.LIMIT_FAVORITE_COUNT )
            {
                tableHistory.Remove(HistoryVideos[count - 1]);
                HistoryVideos.RemoveAt(count - 1);
            }

            // 更新到最前面
            HistoryVideo currentPlayHistoryVideo = HistoryVideo.CreateHistoryVideoWith(_currentVideo);


            // 判断是否有用户登录决定是不是离线数据
            var currentUser = UserViewModel.Instance().CurrentUser;
            // Marks whether the record was saved signed out or signed in, which decides where
            // GetHistoryVideos shows it.
            if ( currentUser == null)
            {
                currentPlayHistoryVideo.IsLocalRecord = true;
            }
            else
            {
                currentPlayHistoryVideo.IsLocalRecord = false;
            }
           
            tableHistory.Insert(0, currentPlayHistoryVideo);
            tableHistory.Save();

            // 如果当前有用户登录则上传当前记录
            if ( currentUser != null )
            {
                // passport  通行证
                // vid       视频id
                // sid       专辑id
                // t         播放时长（s）
                // c         手机平台
                // sig       验证码 passport+vid Md5

                HttpArgs ha = new HttpArgs();
                ha["passport"] = currentUser.passport;
                ha["vid"] = currentPlayHistoryVideo.vid;
                ha["sid"] = currentPlayHistoryVideo.sid;
                ha["t"] = currentPlayHistoryVideo.t;
                ha["c"] = currentPlayHistoryVideo.client;
                // The signature is the MD5 hash of passport followed by vid.
                ha["sig"] = Md5Core.GetHashString(currentUser.passport + currentPlayHistoryVideo.vid);

                VideoHttpService.Instance().DownloadStringAsync(
                    "http://history.video.example/his/ping.do",
                     ha,
                     result => { },
                     exception => { },
                     ""
                );
            }

            // view
            if ( _historyVideos != null)
            {
                // Same front position as the table row, so list and table keep the same order.
                _historyVideos.Insert(0, currentPlayHistoryVideo);
                UpdateHomeViewItemCount(Constant.ID_HISTORY, _historyVideos.Count());
            }

            // LastPlayed now returns this entry.
            NotifyPropertyChanged("LastPlayed");
        }

        public void DeleteHistoryVideo(IList<HistoryVideo> historyVideosToBeDeleted)
        {
           
            // 先删除客户端
            DataBase.Table<HistoryVideo> tableHistory =
                VideoDatabaseService.Instance().DataBase.Table<HistoryVideo>(Constant.TABELNAME_HISTORYVIDEOINFO);

            // Deletes the given history entries, matched by vid, from the loaded list and the
            // table, saving after each, then sends the deletions to the server when signed in. The
            // list must be loaded, since the lookup reads it before its null check.
            foreach (var historyVideo in historyVideosToBeDeleted)
            {
                var historyVideoToBeDeleted = _historyVideos.Where(oneItem => historyVideo.vid == oneItem.vid).FirstOrDefault();
                tableHistory.Remove(historyVideoToBeDeleted);
                tableHistory.Save();

                if ( _historyVideos != null)
                {
                    _historyVideos.Remove(historyVideoToBeDeleted);    
                }
            }

            NotifyPropertyChanged("HistoryVideos");
            UpdateHomeViewItemCount(Constant.ID_HISTORY, _historyVideos.Count());

            NotifyPropertyChanged("LastPlayed");


            // 判断是否有用户登录，如果有再将删除信息发到服务器中
            var currentUser = UserViewModel.Instance().CurrentUser;
            if (currentUser != null)
            {
                HttpArgs ha = new HttpArgs();
                ha["passport"] = currentUser.passport;
                //vs 格式如下：
                //videoId1|albumId1;videoId1|albumId1;

                bool firstItem = true;
                string vs = string.Empty;
                // Builds "vid|sid" pairs joined by semicolons, with none at the end. Example:
                // entries (v1, s1) and (v2, s2) give "v1|s1;v2|s2".
                foreach (var item in historyVideosToBeDeleted)
                {
                    if ( firstItem)
                    {
                        firstItem = false;
                    }
                    else
                    {
                        vs += ";";
                    }

                    vs += item.vid;
                    vs += "|";
                    vs += item.sid;
                }

                ha["vs"] = vs;
                ha["c"] = "-2";
                // The signature is the MD5 hash of passport followed by the joined pairs.
                ha["sig"] = Md5Core.GetHashString(currentUser.passport + vs);

                VideoHttpService.Instance().DownloadStringAsync(
                    "http://history.video.example/his/del.do",
                     ha,
                     result => { },
                     exception => { },
                     ""
                );
                //不管成功还是失败，均认为此操作已完成，不再反馈用户
            }
        }

        public HistoryVideo FindHistoryVideoByCurrentEpisode()
        {
            // Finds the history entry of the current episode's series by matching sid to
            // subjectId; null when no episode is current, the history is not loaded or empty, or
            // nothing matches. It reads the field only, so it never starts a load.
            if ( CurrentEpisode == null || _historyVideos == null || _historyVideos.Count <= 0)
            {
                return null;
            }

            string _sid = CurrentEpisode.subjectId;

            var foundRecord = _historyVideos.Where(item => item.sid == _sid ).FirstOrDefault();
            
            return foundRecord;
        }

        #endregion
 
        #region Personal Center
        private ObservableCollection<Episode> _episodeRankList;
        /// <summary>
        /// Ranking list: the first read shows the stored first page from the database and requests
        /// page 1 again.
        /// </summary>
        public ObservableCollection<Episode> EpisodeRankList
        {
            get
            {
                if (_episodeRankList == null)
                {
                    _episodeRankList = new ObservableCollection<Episode>();
                    GetRanklinkFromDataBase();
                    GetEpisodeRankList(true);
                }
                return _episodeRankList;
            }
            set
            {
                if (_episodeRankList != value)
                {
                    _episodeRankList = value;
                }
            }
        }

        private void GetRanklinkFromDataBase()
        {
            // Appends the stored rows to the list; the list must have been created first.
            DataBase.Table<Episode> tableRankList = VideoDatabaseService.Instance().DataBase.Table<Episode>(Constant.TABLENAME_RANKLIST);
            foreach (var item in tableRankList)
            {
                _episodeRankList.Add(item);
            }

            NotifyPropertyChanged("EpisodeRankList");
        }

        private void UpdateRanklistDataBase()
        {
            // Stores only the first page. Example with a page size of 20 and 45 items loaded: 20
            // rows are written.
            DataBase.Table<Episode> tableRankList = VideoDatabaseService.Instance().DataBase.Table<Episode>(Constant.TABLENAME_RANKLIST);
            tableRankList.ClearAll();

            int count = Math.Min(Constant.SCREEN_COUNT,_episodeRankList.Count);

            for ( int i = 0; i < count; i++ )
            {
                tableRankList.Add(_episodeRankList[i]);
            }
            
            tableRankList.Save();
        }

        private bool isGettingRanklist = false;
        /// <summary>
        /// Loads a page of the ranking list; firstGet requests page 1 and replaces the list
        /// contents, later calls append the next page. Calls made while a request is pending, or
        /// without network, return at once and do not call the callback.
        /// </summary>
        public void GetEpisodeRankList(bool firstGet, Action<string> onGettingMoreComplete = null)
        {
            if (isGettingRanklist)
            {
                return;
            }

            // Checked before the flag is set, so a call without network leaves the guard free.
            if (!NetworkUtility.GetIsNetworkAvailable()) return;

            isGettingRanklist = true;

            BackgroundWorker gettingRankListWorker = new BackgroundWorker();
            gettingRankListWorker.DoWork += delegate(object sender, DoWorkEventArgs e)
            {
                HttpArgs httpArgs = new HttpArgs();
                // Sent exactly as written, braces included.
                httpArgs["c"] = "{c}";
                httpArgs["toptype"] = "1";
                // The first page replaces the list read from the database when it arrives.
                int p = firstGet ? 1 : _episodeRankList.Count() / Constant.SCREEN_COUNT + 1;
                httpArgs["p"] = p.ToString();
                httpArgs["n"] = Constant.SCREEN_COUNT.ToString();
                httpArgs["v"] = "4";

                VideoHttpService.Instance().DownloadStringAsync(
                    "http://app.video.example/client/tv/topday.action",
                    httpArgs,
                    result =>
                    {
                        // Cleared before the reply is dispatched, so a new call may start while
                        // this reply is still being applied.
                        isGettingRanklist = false;
                        Deployment.Current.Dispatcher.BeginInvoke(() =>
                        {
                            try
                            {
                                result = "{\"Items\" :" + result + "}";
                                Episodes episodes = CommonUtility.DeserializeFromJsonString<Episodes>(result);
                                // Each incoming episode whose id is not already in the list has
                                // its big picture cleared from the image cache.
                                foreach (var episode in episodes.Items)
                                {
                                    Episode ins = _episodeRankList.Where(item => item.id == episode.id).FirstOrDefault();
                                    if (ins == null)
                                    {
                                        CommonUtility.ClearImageCache(episode.bigPic);
                                    }
                                }

                                if (episodes.Items != null && episodes.Items.Count() > 0)
                                {
                                    // Cleared in place and only when the new page has items, so
                                    // the stored list stays on screen after an empty reply.
                                    if ( firstGet)
                                    {
                                        _episodeRankList.Clear();
                                    }

                                    foreach (Episode episode in episodes.Items)
                                    {
                                        _episodeRankList.Add(episode);
                                    }

                                    if ( firstGet)
                                    {
                                        // Only a fresh page 1 is written back to the table.
                                        UpdateRanklistDataBase();
                                    }
                                }

                                if (onGettingMoreComplete != null)
                                {

                                    onGettingMoreComplete("success");
                                }
                            }
                            catch (Exception)
                            {
                                // A failure with nothing shown resets the field to null, so the
                                // next read reloads it.
                                if (_episodeRankList == null || _episodeRankList.Count == 0)
                                {
                                    _episodeRankList = null;
                                }

                                if (onGettingMoreComplete != null)
                                {

                                    onGettingMoreComplete("failure");
                                }
                            }

                            NotifyPropertyChanged("EpisodeRankList");

                        });
                    }, 
                    exception =>
                    {
                        isGettingRanklist = false;
                        Deployment.Current.Dispatcher.BeginInvoke(() =>
                        {
                            // The error box appears only when nothing is shown.
                            if (_episodeRankList == null || _episodeRankList.Count <= 0)
                            {
                                PopupController.NetErrorMessageBox();
                                _episodeRankList = null;

                            }
                        });
                    }, "");
            };

            gettingRankListWorker.RunWorkerCompleted += delegate(object o, RunWorkerCompletedEventArgs e)
            {

            };

            gettingRankListWorker.RunWorkerAsync();
        }
        #endregion

        #region Video Infos
        private ObservableCollection<Video> _videoInfos;
        /// <summary>
        /// Videos of the current episode; replaced by GetOneNextPageVideoList on a first page and
        /// by GetDetailInfo for news.
        /// </summary>
        public ObservableCollection<Video> VideoInfos
        {
            get
            {
                if (_videoInfos == null)
                {
                    _videoInfos = new ObservableCollection<Video>();
                }

                return _videoInfos;
            }
            set
            {
                if (_videoInfos != value)
                {
                    _videoInfos = value;
                }
            }
        }

        /// <summary>
        /// Loads a page of the current episode's videos, or all of them when ifGetAll is set; start
        /// is the number already loaded and gives the page number. isFirstGet cancels the pending
        /// request of this method, clears the list and later replaces it with the reply; later
        /// pages are appended. News episodes report "success" at once, since GetDetailInfo has
        /// filled the list already.
        /// </summary>
        public void GetOneNextPageVideoList(bool isFirstGet, int start, bool ifGetAll, Action<string> onGetVideoListCompleted = null)
        {
            if (isFirstGet)
            {
                VideoHttpService.Instance().CancelWebClient("GetOneNextPageVideoList");

                // Uses the field, so VideoInfos must have been read before, which creates it.
                _videoInfos.Clear();
                NotifyPropertyChanged("VideoInfos");
            }

            if ( CurrentEpisode.ChannelId == Constant.CATEGORY_ID_NEWS)
            {
                if ( onGetVideoListCompleted != null)
                {
                    onGetVideoListCompleted("success");
                }

                return ;
            }

            HttpArgs httpArgs = new HttpArgs();
            // Example with 20 per page: start 0 gives page 1, start 40 gives page 3.
            int p = start / Constant.VIDEOLIST_PERPAGE_COUNT + 1;

            string uri;
            if (CurrentEpisode.ChannelId == Constant.CATEGORY_ID_Original)
            {
                // This channel uses the episode's own vurl as the address with no argument object;
                // paging goes into the URL text instead.
                uri = CurrentEpisode.vurl;
                httpArgs = null;
                if  (!ifGetAll )
                {
                    uri = uri + "&p=" + p.ToString() + "&n=" + Constant.VIDEOLIST_PERPAGE_COUNT.ToString();
                }
            }
            else
            {
                uri = "http://app.video.example/client/tv/listvideo.action";

                if  ( ifGetAll )
                {
                     // With ifGetAll, n is the episode's video count, so one page holds all of
                     // them.
                     httpArgs["n"] = _currentEpisode.mobileVcount.ToString();
                }
                else
                {
                    httpArgs["n"] = Constant.VIDEOLIST_PERPAGE_COUNT.ToString();
                }

                httpArgs["p"] = p.ToString();
                httpArgs["subjectId"] = _currentEpisode.subjectId;
                httpArgs["mobile"] = "phone";
                httpArgs["pagecut"] = "1";

            }

            VideoHttpService.Instance().DownloadStringAsync(
                uri,
                httpArgs,
                result =>
                {
                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        try
                        {
                            if (CurrentEpisode.ChannelId == Constant.CATEGORY_ID_Original)
                            {
                                // This channel's reply names its list "details"; the text replace
                                // turns it into "Items" so it parses into Videos. It changes every
                                // occurrence of the word in the reply text, not only the key.
                                result = result.Replace("details", "Items");
                            }
                            else
                            {
                                // Other replies are a bare array and are wrapped as usual.
                                result = "{\"Items\" :" + result + "}";
                            }
                            Videos videos = CommonUtility.DeserializeFromJsonString<Videos>(result);

                            for (int i = 0; i < videos.Items.Count(); i++)
                            {
                                if (CurrentEpisode.ChannelId == Constant.CATEGORY_ID_Original)
                                {
                                    videos.Items[i].ChannelId = CurrentEpisode.ChannelId;
                                }

                                videos.Items[i].ipadNot = CurrentEpisode.ipadNot;
                                // Titles are trimmed and every space inside them removed.
                                videos.Items[i].videoTitle = videos.Items[i].videoTitle.Trim().Replace(" ", "");

                                // 处理显示id
                                if (_currentEpisode.categoryId == Constant.CATEGORY_ID_TELEPLAY || _currentEpisode.categoryId == Constant.CATEGORY_ID_CARTOON)
                                {
                                    // Teleplays and cartoons get an episode label built from
                                    // playOrder; playOrder 3 gives "第3集".
                                    videos.Items[i].Tag = string.Format("第{0}集", videos.Items[i].playOrder);
                                    videos.Items[i].Tag2 = videos.Items[i].Tag;
                                }
                                else
                                {
                                    // assume  count is 1
                                    string theTag = string.Empty;
                                    // total must be numeric, or int.Parse throws and the catch
                                    // reports failure. A single video gets only its title; several
                                    // get "order.title", e.g. "3.Title".
                                    if (int.Parse(_currentEpisode.total) == 1)
                                    {
                                        theTag = string.Format("{0}", videos.Items[i].videoTitle);
                                    }
                                    else
                                    {
                                        theTag = string.Format("{0}.{1}", videos.Items[i].playOrder,
                                                               videos.Items[i].videoTitle);
                                    }
                                    videos.Items[i].Tag = theTag;
                                    videos.Items[i].Tag2 = theTag;
                                }
                                videos.Items[i].SubjectId = _currentEpisode.subjectId;
                                videos.Items[i].CategoryId = _currentEpisode.categoryId;

                                // pic 设置为专辑的大图
                                if ( CurrentEpisode != null && CurrentEpisode.verBigPic != null)
                                {
                                    // The series' vertical big picture replaces each video's own
                                    // when the episode has one.
                                    videos.Items[i].bigPic = CurrentEpisode.verBigPic;
                                }
                             
                            }

                            if (isFirstGet)
                            {
                                // A first page replaces the collection object; the notification
                                // lets bindings pick up the new one.
                                _videoInfos = videos.Items;
                                NotifyPropertyChanged("VideoInfos");
                            }
                            else
                            {
                                // 插入指定Item
                                foreach (Video video in videos.Items)
                                {
                                    _videoInfos.Add(video);
                                }
                            }

                            if (onGetVideoListCompleted != null)
                            {
                                onGetVideoListCompleted("success");
                            }
                        }
                        catch (Exception exception )
                        {
                            PhoneLogger.LogError("GetOneNextPageVideoList exception={0}", exception.ToString() );
                            PopupController.NetErrorMessageBox();
                            if (onGetVideoListCompleted != null)
                            {
                                onGetVideoListCompleted("failure");
                            }
                        }
                    });

                }, 
                exception =>
                {
                    // Transport failures only report "failure", with no error box.
                    if (onGetVideoListCompleted != null)
                    {
                        onGetVideoListCompleted("failure");
                    }
                }, "GetOneNextPageVideoList"
                );
        }

        /// <summary>
        /// From index start to the end, marks every video with a row in the offline table, in any
        /// state, as downloading, so AddToDownloadList skips it.
        /// </summary>
        public void MarkNextPageVideoDownloadState(int start)
        {
            int count = _videoInfos.Count();

            for (int i = start; i < count; i++)
            {
                bool isCompelete = VideoIsInDownloadedList(_videoInfos[i].playId);
                if (isCompelete)
                {
                    _videoInfos[i].DownloadState = VideoDownloadState.VideoDownloading;
                }
            }
        }

        /// <summary>
        /// Reverses MarkNextPageVideoDownloadState from start on: every video marked downloading
        /// goes back to not downloaded.
        /// </summary>
        public void UnMarkVideoDownloadState(int start)
        {
            int count =  _videoInfos.Count();

            for (int i = start; i < count; i++)
            {
                if (_videoInfos[i].DownloadState == VideoDownloadState.VideoDownloading)
                {
                    _videoInfos[i].DownloadState = VideoDownloadState.VideoNotDownload;
                }
            }
        }

        // 设置Videos中的IsCurrentPlaying
        public void SetVideosWhichIsInPlaying()
        {
            // With no PlayId on the current video, the first video is marked as playing and the
            // others are left as they were.
            if (String.IsNullOrEmpty(_currentVideo.PlayId))
            {
                if (_videoInfos.Count() > 0)
                {
                    _videoInfos[0].IsCurrentPlaying = true;
                }
                return;
            }

            // All flags are cleared first so at most one video ends up marked.
            foreach (var item in _videoInfos)
            {
                item.IsCurrentPlaying = false;
            }

            // 找到当前视频播放的
            // 从默认播放情况和历史播放情况得到的视频信息中不带有PlayId和PlayOrder
            // playId, playOrder 用来判断现在播放的video 可能的情况是
            // 当前_currentPlay PlayOrder不等于_episode  playOrder
            // 默认播放情况下_currentPlay 的PlayOrder等于空
            // 历史播放情况下_currentPlay的playOrder不等于空
            var theItemInPlaying =
                VideoInfos.Where(item => item.playOrder.Equals(_currentVideo.PlayOrder)).FirstOrDefault();

            // When no video has the current PlayOrder, none is marked.
            if (theItemInPlaying != null)
            {
                int foundIndex = VideoInfos.IndexOf(theItemInPlaying);

                if (foundIndex >= 0)
                {
                    _videoInfos[foundIndex].IsCurrentPlaying = true;
                }
            }
        }

        #endregion

        #region Reveiw

        private Reply _reply;
        /// <summary>
        /// Comments of the current episode; filled and extended by GetOneNextPageReviewList and
        /// SubmitReview.
        /// </summary>
        public Reply Reply
        {
            get { return _reply; }
        }

        /// <summary>
        /// Loads comments 20 at a time from offset start. A first call discards the old reply and
        /// starts at 0; later calls start at the number loaded and report "failure" without a
        /// request once all are loaded. The callback is invoked without a null check on the success
        /// and transport-failure paths, so one must be passed.
        /// </summary>
        public void GetOneNextPageReviewList(bool isFirstGet, Action<string> onGetReviewListComplete)
        {
            int start = -1;
            if (isFirstGet)
            {
                _reply = null;
                start = 0;

                NotifyPropertyChanged("Reply");
            }
            else
            {
                if (_reply == null)
                {
                     if (onGetReviewListComplete != null)
                     {

                        onGetReviewListComplete("failure");
                    }
                    return;
                }
                //判断是否读取完
                int total = int.Parse(_reply.data.count);
                int count = _reply.data.list.Count;
                start = count;
                if (count >= total)
                {
                    if (onGetReviewListComplete != null)
                    {
                        onGetReviewListComplete("failure");
                    }
                    return;
                }
            }

            string objtype = "";
            // The comment service takes object type 1000 for movies and the category id for every
            // other category.
            if (_currentEpisode.categoryId == Constant.CATEGORY_ID_MOVIE)
            {
                // 接口规定电影objtype取值为1000,现在请求的数据类型是movieid
                objtype = "1000";
            }
            else
            {
                //variety(综艺)的ID是7          teleplay( 电影cid) = 2      cartoon = 16
                objtype = _currentEpisode.categoryId;
            }

            HttpArgs header = new HttpArgs();
            header["objtype"] = objtype;
            header["objid"] = _currentEpisode.subjectId;
            header["pagetype"] = "data";
            header["start"] = start.ToString();
            header["size"] = "20";

            VideoHttpService.Instance().DownloadStringAsync(
                "http://comment.video.example/reply/list.do",
                header,
                result =>
                    {
                        try
                        {
                            if (isFirstGet)
                            {
                                // Replaces the whole reply; its count then decides when paging
                                // stops.
                                _reply = CommonUtility.DeserializeFromJsonString<Reply>(result);
                                NotifyPropertyChanged("Reply");
                            }
                            else
                            {
                                if (_reply != null)
                                {
                                    Reply newReply = CommonUtility.DeserializeFromJsonString<Reply>(result);

                                    int count = newReply.data.list.Count;

                                    foreach (var item in newReply.data.list)
                                    {
                                        // Appended into the existing list; no notification is
                                        // raised for the append.
                                        _reply.data.list.Add(item);
                                    }
                                }
                            }
                            onGetReviewListComplete("success");
                        }
                        catch (Exception)
                        {
                            if (onGetReviewListComplete != null)
                            {
                                onGetReviewListComplete("failure");
                            }
                        }
                    },
                    exception =>
                    {
                        PopupController.NetErrorMessageBox();
                        
                        onGetReviewListComplete("failure");
                        // 请求数据失败
                    },
                    "" 
                );
        }

        /// <summary>
        /// Posts a comment on the current episode for the signed-in user and, on status "1", shows
        /// it at the top of the loaded comments. Signed out, a message box asks the user to sign in
        /// and the callback is not called.
        /// </summary>
        public void SubmitReview(string content, Action<string> onSubmitComplete = null)
        {
            //1.判断是否已登录，如未登录弹出提示信息：未登录，请登录。
            User u = UserViewModel.Instance().CurrentUser;

            if (u == null)
            {
                MessageBox.Show("未登录，请登录。");
                return;
            }

            //2.passport取得 login接口返回
            string passport = u.passport;
            string api ="http://comment.video.example/reply/save.do";

            string objtype = "";
            if (_currentEpisode.categoryId == Constant.CATEGORY_ID_MOVIE)
            {
                 //接口规定电影objtype取值为1000,现在请求的数据类型是movieid
                objtype = "1000";
            }
            else
            {
                objtype = _currentEpisode.categoryId;//variety(综艺)的ID是7
            }

           DateTime dt = DateTime.Now;
            // Current local time as text; the same text goes into the signature and the time
            // argument, so the two always agree.
            string time = dt.ToString();

            string sig = "<reply-sign-salt>";  
   
            string passportSig = passport + time + sig ;

            // The signature is the MD5 hash of passport, time and a fixed salt, in that order.
            string signature =Md5Core.GetHashString(passportSig);

            HttpArgs ha = new HttpArgs();
            ha["passport"] = passport;
            ha["time"] = time;
            ha["sig"] = signature;
            ha["objtype"] = objtype;
            ha["objid"] = _currentEpisode.subjectId;
            ha["content"] = content;
            
            // Sent with UploadStringAsync instead of as a download.
            VideoHttpService.Instance().UploadStringAsync(
                api,
                    ha,
                    result =>
                    {
                        try
                        {
                            //解析返回结果
                            Review review = CommonUtility.DeserializeFromJsonString<Review>(result);

                            if ( review.status == "1")
                            {
                                if (_reply != null && _reply.data != null)
                                {
                                    // A local item with the new text and the user's nickname is
                                    // inserted at the front, and the stored total goes up by one
                                    // to match, e.g. "45" becomes "46".
                                    listItem item = new listItem();
                                    item.content = content;
                                    item.nickname = UserViewModel.Instance().CurrentUser.nickName;

                                    _reply.data.list.Insert(0, item);
                                    int count = int.Parse(_reply.data.count);
                                    count++;
                                    _reply.data.count = count.ToString();
                                }

                                if ( onSubmitComplete != null)
                                {
                                    onSubmitComplete("success");
                                }
                            }
                            else
                            {
                                if (onSubmitComplete != null)
                                {
                                    onSubmitComplete("failure");
                                }
                            }
                        }
                        catch (Exception)
                        {
                            if ( onSubmitComplete != null)
                            {
                                onSubmitComplete("failure");
                            }
                        }
                    },
                    exception =>
                    {
                        PopupController.NetErrorMessageBox();

                        if (onSubmitComplete != null)
                        {
                            onSubmitComplete("failure");
                        }
                        // 请求数据失败
                    }
                );
        }

        #endregion

        #region Settings
        public bool JumpOverPosition
        {
            // Read and written straight through AppSetting; nothing is kept in this class.
            get { return AppSetting.JumpOverPosition(); }
            set { AppSetting.JumpOverPositionSetting(value); }
        }

        public bool TipForDownload
        {
            get { return AppSetting.TipForDownload; }
            set { AppSetting.TipForDownload = value; }
        }

        /// <summary>
        /// Labels for the show-mode picker; index 0 matches ShowMode 0, the list mode, and index 1
        /// the poster mode.
        /// </summary>
        public List<string> _showModeText;

        public List<string> ShowModeText
        {
            get
            {
                if ( _showModeText == null)
                {
                    _showModeText = new List<string>();
                    _showModeText.Add("列表");
                    _showModeText.Add("海报");
                }

                return _showModeText;
            }
        }
        
        // 0 表示列表，其他表示海报
        public int ShowMode
        {
            get { return AppSetting.ShowMode; }
            set 
            { 
               // A change raises Topics so topic pages bind again and show the new mode.
               if ( AppSetting.ShowMode !=value)
                {
                    AppSetting.ShowMode = value;
                    NotifyPropertyChanged("Topics");
                }

            }
        }

        public bool PromptExit
        {
            get { return AppSetting.PromptExit; }
            set 
            {
                if ( AppSetting.PromptExit != value)
                {
                    AppSetting.PromptExit = value;
                    NotifyPropertyChanged("PromptExit");
                }
            }
        }
        
        /// <summary>
        /// The setter raises the notification even when the value is unchanged.
        /// </summary>
        public bool AllowPush
        {
            get { return AppSetting.AllowPush; }
            set 
            { 
                AppSetting.AllowPush = value;

                NotifyPropertyChanged("AllowPush");
            }
        }
        #endregion

        #region WanderfulReview
        private WanderfulReply _wanderfulReply;
        /// <summary>
        /// Pages of review entries for the current episode, loaded by
        /// GetOneNextPageWonderfulReviewList.
        /// </summary>
        public WanderfulReply WanderfulReply
        {
            get { return _wanderfulReply; }
            set
            {
                if (_wanderfulReply != value)
                {
                    _wanderfulReply = value;
                }
            }
        }

        /// <summary>
        /// Loads a page of review entries, numbered from 1. A first call discards the old pages; a
        /// later call computes the next page from the number loaded and stops with "failure" once
        /// totalSize entries are loaded. An empty page also reports "failure", meaning there is
        /// nothing more.
        /// </summary>
        public void GetOneNextPageWonderfulReviewList(bool isFirstGet, Action<string> onGetWonderfulReviewListComplete)
        {
            int index = -1;
            if (isFirstGet)
            {
                _wanderfulReply = null;
                index = 1;

                NotifyPropertyChanged("WanderfulReply");
            }
            else
            {
                //判断是否读取完
                if (_wanderfulReply == null)
                {
                    // Nothing loaded yet: returns without calling the callback.
                    return;
                }

                int totalSize = int.Parse(_wanderfulReply.data.totalSize);
                int count = _wanderfulReply.data.list.Count;

                // Example with 10 per page and 20 loaded: page 20 / 10 + 1 = 3.
                index = count / Constant.REVIEWLIST_PERPAGE_COUNT + 1;

                if ( count >= totalSize )
                {
                    if (onGetWonderfulReviewListComplete != null)
                    {
                        onGetWonderfulReviewListComplete("failure");
                    }

                    return;
                }

            }

            // The placeholders are filled out of order in the path: page index, then page size,
            // then the subject id.
            string endPart = string.Format("entries.-15-utf8-{0}-{2}-0-{1}.html", index, _currentEpisode.subjectId, Constant.REVIEWLIST_PERPAGE_COUNT);
            string uri = "http://review.video.example/user/" + endPart;

            // No query arguments; everything is in the path.
            HttpArgs header = new HttpArgs();
            VideoHttpService.Instance().DownloadStringAsync(
                uri,
                header,
                result =>
                {
                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        try
                        {
                            WanderfulReply wanderfulReply = CommonUtility.DeserializeFromJsonString<WanderfulReply>(result);
                            // An empty page leaves the stored pages untouched.
                            if (wanderfulReply.data.list.Count <= 0)
                            {
                                // 没有数据了
                                if (onGetWonderfulReviewListComplete != null)
                                {
                                    onGetWonderfulReviewListComplete("failure");
                                }

                                return;
                            }

                            if (isFirstGet)
                            {
                                _wanderfulReply = wanderfulReply;
                                NotifyPropertyChanged("WanderfulReply");
                            }
                            else
                            {
                                if (_wanderfulReply != null)
                                {
                                    int count = wanderfulReply.data.list.Count;

                                    foreach (var item in wanderfulReply.data.list)
                                    {
                                        _wanderfulReply.data.list.Add(item);
                                    }
                                }
                            }

                            if (onGetWonderfulReviewListComplete != null)
                            {
                                onGetWonderfulReviewListComplete("success");
                            }
                        }
                        catch (Exception)
                        {
                            if (onGetWonderfulReviewListComplete != null)
                            {
                                onGetWonderfulReviewListComplete("failure");
                            }
                        }
                    });
                },
                exception =>
                {
                    if (onGetWonderfulReviewListComplete != null)
                    {
                        onGetWonderfulReviewListComplete("failure");
                    }
                    // 请求数据失败
                },
                ""
                );
        }
        #endregion 

        #region TV play
        private Episodes _relatedRecommend;
        /// <summary>
        /// Episodes related to the current one, paged by GetOneNextPageRelatedRecommendList.
        /// </summary>
        public Episodes RelatedRecommend
        {
            get { return _relatedRecommend; }
            set
            {
                if (_relatedRecommend != value)
                {
                    _relatedRecommend = value;
                }
            }
        }

        /// <summary>
        /// Loads related episodes for the current episode's category and subject, first or next
        /// page. A next-page call needs a first page already loaded; with none, the count read
        /// throws before any request is sent.
        /// </summary>
        public void GetOneNextPageRelatedRecommendList(bool isFirstGet, 
            Action<string> onGetRelatedRecommendListComplete)
        {
            int start = -1;
            if (isFirstGet)
            {
                _relatedRecommend = null;
                start = 0;

                NotifyPropertyChanged("RelatedRecommend");
            }
            else
            {
                int count = _relatedRecommend.Items.Count();
                start = count;
            }
            /*cid           分类ID
subjectId   专辑ID
p           页数
s           条数
         */

            HttpArgs httpArgs = new HttpArgs();
            httpArgs["cid"] = _currentEpisode.categoryId;
            httpArgs["subjectId"] = _currentEpisode.subjectId;
           httpArgs["subjectId"] = _currentEpisode.subjectId;

            // Example with 10 per page and 20 loaded: page 3.
            int p = start / Constant.RELATED_RECOMMEND_LIST_PERPAGE_COUNT + 1;
            httpArgs["p"] = p.ToString();
            httpArgs["s"] = Constant.RELATED_RECOMMEND_LIST_PERPAGE_COUNT.ToString();

            VideoHttpService.Instance().DownloadStringAsync(
                "http://open.video.example/api/searchRecommend.action",
                httpArgs,
                result =>
                {
                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        try
                        {
                            // Same array wrapping as the other list endpoints.
                            result = "{\"Items\" :" + result + "}";
                            Episodes video = CommonUtility.DeserializeFromJsonString<Episodes>(result);
                            if (isFirstGet)
                            {
                                _relatedRecommend = video;
                                NotifyPropertyChanged("RelatedRecommend");
                            } 
                            else
                            {
                                foreach(var video1 in video.Items)
                                {
                                    _relatedRecommend.Items.Add(video1);
                                }

                                NotifyPropertyChanged("RelatedRecommend");
                            }

                            if (onGetRelatedRecommendListComplete != null)
                            {
                                onGetRelatedRecommendListComplete("success");
                            }
                        }
                        catch (Exception)
                        {
                            // A reply that cannot be parsed also shows the network error box.
                            PopupController.NetErrorMessageBox();
                            if (onGetRelatedRecommendListComplete != null)
                            {
                                onGetRelatedRecommendListComplete("failure");
                            }
                        }
                    });
                },
                exception =>
                {
                    PopupController.NetErrorMessageBox();
                    if (onGetRelatedRecommendListComplete != null)
                    {
                        onGetRelatedRecommendListComplete("failure");
                    }
                    // 请求数据失败
                },
                ""
                );
        }
        #endregion

        #region Tile
        public void UpdatingNowPlayingTile()
        {
            // Puts the current video in the platform's Now Playing media history: its small
            // picture is downloaded, re-encoded as a JPEG and attached with the source address and
            // PlayId. Errors are dropped silently.
            var video = CurrentVideo;
            if (String.IsNullOrEmpty(video.SmallPicUri))
            {
                return;
            }

            VideoHttpService.Instance().DownloadImageAsync(
                video.SmallPicUri,
                result =>
                {
                    try
                    {
                        WriteableBitmap wb = new WriteableBitmap(result);
                        MemoryStream oMemoryStream = new MemoryStream();
                        // Full-quality JPEG at the picture's own size; the stream is rewound so it
                        // is read from the start.
                        wb.SaveJpeg(oMemoryStream, wb.PixelWidth, wb.PixelHeight, 0, 100);
                        oMemoryStream.Seek(0, 0);

                        MediaHistoryItem mHistoryItem = new MediaHistoryItem();
                        mHistoryItem.ImageStream = oMemoryStream;
                        if (video.IsLocal)
                        {
                            // Offline copies point at their local address, others at MobileUrl.
                            mHistoryItem.Source = video.LocalUri;
                        }
                        else
                        {
                            mHistoryItem.Source = video.MobileUrl;
                        }

                        mHistoryItem.Title = "NowPlaying";
                        // The PlayId goes into the player context under "keyString".
                        mHistoryItem.PlayerContext.Add("keyString", video.PlayId);
                        MediaHistory.Instance.NowPlaying = mHistoryItem;
                    }
                    catch ( Exception )
                    {
                    }

                }, exception =>
                {
                }
                );
        }

        public void UpdatingNewPlayingTile()
        {
            // Writes a randomly chosen recommendation, one of the first six, to the platform's
            // new-media history.
            Random rand = new Random();
            // Next(0, 6) gives 0 to 5. Example: with four recommendations a draw of 5 writes
            // nothing this time; with none, nothing is ever written.
            int randomInt = rand.Next(0, 6);
            // Reading Recommends runs GetRecommendList, which returns at once while the list
            // exists.
            if (Recommends.Count == 0 || randomInt >= Recommends.Count || String.IsNullOrEmpty(Recommends[randomInt].verBigPic))
            {
                return;
            }

            VideoHttpService.Instance().DownloadImageAsync(
                Recommends[randomInt].verBigPic,
                result =>
                {
                    try
                    {
                        WriteableBitmap wb = new WriteableBitmap(result);
                        MemoryStream oMemoryStream = new MemoryStream();
                        wb.SaveJpeg(oMemoryStream, wb.PixelWidth, wb.PixelHeight, 0, 100);
                        oMemoryStream.Seek(0, 0);

                        MediaHistoryItem mHistoryItem = new MediaHistoryItem();
                        mHistoryItem.ImageStream = oMemoryStream;
                        mHistoryItem.Source = Recommends[randomInt].mobileUrl;
                        mHistoryItem.Title = "MediaHistoryNew";
                        // Here the subjectId, not a PlayId, goes under "keyString".
                        mHistoryItem.PlayerContext.Add("keyString", Recommends[randomInt].subjectId);
                        MediaHistory.Instance.WriteAcquiredItem(mHistoryItem);
                    }
                    catch (Exception )
                    {
                    }

                }, null
                );
        }

        public void UpdatingHistoryPlayingTile()
        {
            // Writes the current video to the platform's recent-play history and keeps a table of
            // played videos, at most 100, without two rows for the same address. News videos and
            // videos without a small picture are skipped.
            var video = CurrentVideo;
            if (video.CategoryId == Constant.CATEGORY_ID_NEWS || String.IsNullOrEmpty(video.SmallPicUri))
            {
                return;
            }

            VideoHttpService.Instance().DownloadImageAsync(
                video.SmallPicUri,
                result =>
                {
                    try
                    {
                        WriteableBitmap wb = new WriteableBitmap(result);
                        MemoryStream oMemoryStream = new MemoryStream();
                        wb.SaveJpeg(oMemoryStream, wb.PixelWidth, wb.PixelHeight, 0, 100);
                        oMemoryStream.Seek(0, 0);

                        MediaHistoryItem mHistoryItem = new MediaHistoryItem();
                        mHistoryItem.ImageStream = oMemoryStream;
                        if (video.IsLocal)
                        {
                            mHistoryItem.Source = video.LocalUri;
                        }
                        else
                        {
                            mHistoryItem.Source = video.MobileUrl;
                        }

                        mHistoryItem.Title = "RecentPlay";
                        mHistoryItem.PlayerContext.Add("keyString", video.PlayId);
                        MediaHistory.Instance.WriteRecentPlay(mHistoryItem);

                        // add to current video to db
                        DataBase.Table<CurrentVideo> tableCurrentVideo = VideoDatabaseService.Instance().DataBase.Table<CurrentVideo>(Constant.TABELNAME_MEDIAHISTORY);
                        // An earlier row with the same address is removed, so replaying moves the
                        // video to the end.
                        var existVideo = tableCurrentVideo.Where(oneItem => mHistoryItem.Source == oneItem.MobileUrl).FirstOrDefault();
                        if (existVideo != null)
                        {
                            tableCurrentVideo.Remove(existVideo);
                        }
                        tableCurrentVideo.Add(video);

                        // New rows go to the end, so row 0 is the oldest. Example: 100 rows plus a
                        // new one make 101, and the first is removed, leaving 100.
                        if (tableCurrentVideo.Count > 100)
                        {
                            // Remove the oldest one, the first in the table, if the table is full
                            tableCurrentVideo.RemoveAt(0);
                        }

                        tableCurrentVideo.Save();
                    }
                    catch ( Exception exception)
                    {
                        PhoneLogger.LogInfo(exception.ToString());
                    }

                }, exception =>
                {
                }
                );
        }
        #endregion

        /// <summary>
        /// 主界面每块模块更新名称接口
        /// </summary>
        /// <param name="id"> 每项的ID </param>
        /// <param name="title"> 每项的名称 </param>
        public void UpdateHomeViewItemTitle(string id, string title)
        {

            // Renames the first home tile with this id; reading HomeChannels loads the file if
            // needed, and an unknown id changes nothing.
            foreach (Category chanel in HomeChannels)
            {
                if (chanel.Id == id)
                {
                    chanel.Title = title;
                    break;
                }
            }
        }

        // 目前支持更新 频道页的用户，收藏， 离线视频，观看记录
        // id为用于确定的名字
        // 每个频道的数据量为多少
        private void UpdateHomeViewItemCount(string id, int count)
        {
          
            // Sets the count text of the first home tile with this id; an unknown id changes
            // nothing.
            foreach ( Category chanel in HomeChannels)
            {
                if ( chanel.Id == id)
                {
                    chanel.Count = count.ToString();
                    break;
                }
            }
        }

        /// <summary>
        /// Single shared instance, created on the first call of Instance().
        /// </summary>
        private static VideoViewModel _dataModel = null;

        /// <summary>
        /// Used by pages and by callbacks inside this class; creation takes no lock, and every
        /// later call returns the same object.
        /// </summary>
        public static VideoViewModel Instance()
        {
            if (_dataModel == null)
            {
                _dataModel = new VideoViewModel();
            }

            return _dataModel;
        }

        /// <summary>
        /// Page size sent by Search; static, so a change applies to every later search.
        /// </summary>
        public static int SearchCount = 20;
    }
}
