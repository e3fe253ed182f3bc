using TalmeTra.Utility;
using TalmeTra.Model.OriginalChannel;

namespace TalmeTra.Model
{
    /// <summary>
    /// Wrapper for a list of episodes. Items stays null until set.
    /// </summary>
    public class Episodes
    {
        public System.Collections.ObjectModel.ObservableCollection<Episode> Items { get; set; }
    }

    /// <summary>
    /// All fields are strings, including counts, flags and codes, so values such as "0" or "1" are
    /// compared as text.
    /// </summary>
    public class Episode
    {
        /// <summary>
        /// A news item fills several fields from one source: videoId becomes both subjectId and
        /// pid, bigPic both bigPic and verBigPic, and categoryId and ChannelId both get the news
        /// category constant. mobileVcount is always null here.
        /// </summary>
        public Episode(EpisodeNews news)
        {
            this.id = news.id;
            this.mobileUrl = news.mp4Url;
            this.timeLength = news.timeLength;
            this.mobileVcount = null;
            this.topicId = news.topicId;
            this.smallPic = news.smallPic;
            this.verBigPic = news.bigPic;
            this.bigPic = news.bigPic;
            this.categoryId = Constant.CATEGORY_ID_NEWS;
            this.categoryName = news.kindName;
            this.des = news.des;
            this.keyword = news.keyword;
            this.playNum = news.playNum;
            this.videoOrder = news.videoOrder;

            this.subjectId = news.videoId;
            this.pid = news.videoId;
            this.subjectTitle = news.videoTitle;
            this.media = news.media;
            this.ChannelId = Constant.CATEGORY_ID_NEWS;
        }

        /// <summary>
        /// Sets only subjectId, ChannelId and vurl. Everything else, including subjectTitle, stays
        /// null, and concatenating a null title yields an empty string.
        /// </summary>
        public Episode(OriginalItem originalItem)
        {
            this.subjectId = originalItem.aid;
            this.ChannelId = Constant.CATEGORY_ID_Original;
            this.vurl = originalItem.vurl;
        }

        /// <summary>
        /// Leaves every field null.
        /// </summary>
        public Episode() { }

        /// <summary>
        /// Set only by the OriginalItem constructor.
        /// </summary>
        public string vurl { get; set; }
      /// <summary>
        /// 专辑ID
        /// </summary>
        public string id { get; set; }
        /// <summary>
        /// 专辑分类ID
        /// </summary>
        public string categoryId { get; set; }
        /// <summary>
        /// 专辑分类名称
        /// </summary>
        public string categoryName { get; set; }
        /// <summary>
        /// 视频关键字
        /// </summary>
        public string keyword { get; set; }
        /// <summary>
        /// 发行时间
        /// </summary>
        public string issueTime { get; set; }
        /// <summary>
        /// 视频最近更新时间
        /// </summary>
        public string upTime { get; set; }
        /// <summary>
        /// 发行年份
        /// </summary>
        public string tvYear { get; set; }
        /// <summary>
        /// 视频显示顺序
        /// </summary>
        public string videoOrder { get; set; }
        /// <summary>
        /// 是否允许订阅，0：不允许，1：允许
        /// </summary>
        public string TV_IS_INTREST { get; set; }
        /// <summary>
        /// 综艺是否有单期，0：没有，1：有
        /// </summary>
        public string hasSingle { get; set; }
        /// <summary>
        /// 导演
        /// </summary>
        public string director { get; set; }
        /// <summary>
        /// 评论数
        /// </summary>
        public string commentNum { get; set; }
        /// <summary>
        /// 类型名称
        /// </summary>
        public string typeName { get; set; }
        /// <summary>
        /// vip专辑是否受限，0：全免费，1：vip免费，2：单片点击预约订阅，3：会员专辑需付费
        /// </summary>
        public string vIP_LIMIT { get; set; }
        /// <summary>
        /// 视频源，
        /// </summary>
        public string source { get; set; }
        /// <summary>
        /// 版权ID
        /// </summary>
        public string vTV_COPYRIGHT_ID { get; set; }
        /// <summary>
        /// 专辑ID
        /// </summary>
        public string subjectId { get; set; }
        /// <summary>
        /// 专题ID
        /// </summary>
        public string topicId { get; set; }
        /// <summary>
        /// 视频地区
        /// </summary>
        public string area { get; set; }
        /// <summary>
        /// 影视类型
        /// </summary>
        public string tvSType { get; set; }
        /// <summary>
        /// 专辑评分
        /// </summary>
        public string fscore { get; set; }
        /// <summary>
        /// 是否会员专辑，0：不是，1 ：是
        /// </summary>
        public string only { get; set; }
        /// <summary>
        /// 专辑名称
        /// </summary>
        public string subjectTitle { get; set; }
        /// <summary>
        /// 版权状态，0：失效，1:生效
        /// </summary>
        public string vTV_EFFECTIVE { get; set; }
        /// <summary>
        /// 影视评分
        /// </summary>
        public string score { get; set; }
        /// <summary>
        /// 播放数
        /// </summary>
        public string playNum { get; set; }
        /// <summary>
        /// 3G版播放次数
        /// </summary>
        public string mobileVcount { get; set; }
        /// <summary>
        /// 视频描述
        /// </summary>
        public string des { get; set; }
        /// <summary>
        /// 播放时长
        /// </summary>
        public string timeLength { get; set; }
        /// <summary>
        /// 专辑状态，正片;预告片;花絮;资讯
        /// </summary>
        public string videoStatus { get; set; }
        /// <summary>
        /// 总集数
        /// </summary>
        public string total { get; set; }
        /// <summary>
        /// 是否推荐，0：非推荐；10:用户上传视频；20:推荐
        /// </summary>
        public string recommend { get; set; }
        /// <summary>
        /// 当前话数
        /// </summary>
        public string vcount { get; set; }
        /// <summary>
        /// 视频最近期名称
        /// </summary>
        public string lastTitle { get; set; }
        /// <summary>
        /// 类型别名
        /// </summary>
        public string typeNames { get; set; }
        /// <summary>
        /// 3G播放地址
        /// </summary>
        public string mobileUrl { get; set; }
        /// <summary>
        /// 视频类型code，1：电影；2：电视剧；3：资讯；4：拍客；5：视频；6：专辑
        /// </summary>
        public string typeId { get; set; }
        /// <summary>
        /// 小图片URL地址
        /// </summary>
        public string smallPic { get; set; }
        /// <summary>
        /// 大图片URL地址
        /// </summary>
        public string bigPic { get; set; }
        /// <summary>
        /// // 大宽高图片URL地址   160*120
        /// </summary>
        public string horSmallPic { get; set; }
        /// <summary>
        /// // 大高宽图片URL地址  120*160
        /// </summary>
        public string verSmallPic { get; set; }
        /// <summary>
        /// 小高宽图片URL地址
        /// </summary>
        public string verBigPic { get; set; }
        /// <summary>
        /// 小宽高图片URL地址
        /// </summary>
        public string horBigPic { get; set; }
        /// <summary>
        /// 主演,演员列表，以逗号分隔
        /// </summary>
        public string mainActor { get; set; }
        /// <summary>
        /// 版权下载ID，为空不允许下载
        /// </summary>
        public string vTV_IS_DOWNLOAD { get; set; }
        /// <summary>
        /// 是否有Ipad专享版视频
        /// </summary>
        public string ipadNot { get; set; }
        /// <summary>
        /// 视频的专辑ID
        /// </summary>
        public string pid { get; set; }
        /// <summary>
        /// 视频的频道
        /// </summary>
        public string media { get; set; }

        /// <summary>
        /// Set by both constructors to a category constant; stays null when the parameterless
        /// constructor is used.
        /// </summary>
        public string ChannelId { get; set; }
    }
}
