// Replacement for the vendor's servers (see README): the endpoints, routed by Host and path, each
// answer computed from the request and the catalogue (catalogue.json). What is not in the data is
// not found. Keys are the client's property names (DataContractJsonSerializer); UTF-8, no BOM.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace VideoServer
{
    public sealed class Api
    {
        public const string AppHost = "app.video.example", OpenHost = "open.video.example", ReviewHost = "review.video.example",
            CommentHost = "comment.video.example", HistoryHost = "history.video.example", PortalHost = "m.ent-portal.example",
            FeedbackHost = "v.m.video-portal.example", ApiHost = "api.video.example", MHost = "m.video.example",
            StatsHost = "pv.stats.example", BlogHost = "api.microblog.example", PicHost = "photocdn.video.example", MediaHost = "media.video.example";
        public static readonly string[] Hosts = { AppHost, OpenHost, ReviewHost, CommentHost, HistoryHost, PortalHost, FeedbackHost, ApiHost, MHost, StatsHost, BlogHost, PicHost, MediaHost };

        private static readonly JsonSerializerOptions json = new JsonSerializerOptions
        {
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
            DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull,
            IncludeFields = true,
            PropertyNameCaseInsensitive = true,
        };
        // An 8x8 grey PNG: every picture the catalogue names, and the check-code picture.
        public static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAgAAAAICAIAAABLbSncAAAAD0lEQVR42mM4gQMwDC0JAJwulgEYko6kAAAAAElFTkSuQmCC");
        private static readonly byte[] Gif = Convert.FromBase64String("R0lGODlhAQABAIAAAAAAAP///yH5BAEAAAAALAAAAAABAAEAAAIBRAA7");

        private readonly Catalogue cat;
        private readonly object gate = new object();
        private readonly Dictionary<string, Title> titles = new Dictionary<string, Title>();
        private readonly Dictionary<string, Dictionary<string, string>> news = new Dictionary<string, Dictionary<string, string>>();
        private readonly Dictionary<string, (Title title, Dictionary<string, string> video)> videos = new Dictionary<string, (Title, Dictionary<string, string>)>();
        private readonly Dictionary<string, int> media = new Dictionary<string, int>();   // media path -> seconds
        private readonly HashSet<string> pics = new HashSet<string>();
        private readonly Dictionary<string, List<string>> checkCodes = new Dictionary<string, List<string>>();
        private readonly Dictionary<string, Dictionary<string, Hist>> history = new Dictionary<string, Dictionary<string, Hist>>();
        private readonly Dictionary<string, string> deviceUids = new Dictionary<string, string>();

        private readonly List<string> records = new List<string>();

        /// <summary>What the server recorded so far (also printed): comments, feedback, push tokens, statistics, version reports, beacons, microblog posts.</summary>
        public string[] Records { get { lock (gate) return records.ToArray(); } }

        public Api()
        {
            using (Stream stream = typeof(Api).Assembly.GetManifestResourceStream("catalogue.json"))
                cat = JsonSerializer.Deserialize<Catalogue>(stream, json);
            foreach (Title t in cat.titles) Prepare(t);
            foreach (News n in cat.news) news[n.id] = NewsItem(n);
            for (int i = 0; i < cat.comments.Count; i++) cat.comments[i].id = (i + 1).ToString();
            for (int i = 0; i < cat.reviews.Count; i++) Pic("reviewer" + i);
            foreach (Loading l in cat.loading) l.pic = Pic("loading" + l.id);
            if (cat.home.Concat(cat.topics.SelectMany(x => x.items)).Concat(cat.reviews.Select(r => r.sid)).Any(id => !titles.ContainsKey(id)))
                throw new InvalidDataException("catalogue.json names a title it does not hold");
        }

        // ---------------------------------------------------------------- data shaping

        private Channel ChannelOf(string id) { return cat.channels.FirstOrDefault(c => c.id == id); }
        /// <summary>The URL of a picture the catalogue names; registered (at load only) so that the picture host serves it.</summary>
        private string Pic(string key, bool register = true) { if (register) pics.Add("/pic/" + key + ".png"); return "http://" + PicHost + "/pic/" + key + ".png"; }
        private static string Time(DateTime time) { return time.ToString("yyyy-MM-dd HH:mm:ss"); }

        private void Prepare(Title t)
        {
            Channel ch = ChannelOf(t.c);
            if (ch == null || !ch.types.Contains(t.type) || !ch.areas.Contains(t.area) || !ch.years.Contains(t.year))
                throw new InvalidDataException("title " + t.id + ": channel, type, area or year not in its channel");
            titles[t.id] = t;
            int count = Math.Max(1, t.eps);
            DateTime up = DateTime.Parse(t.up);
            for (int i = 1; i <= count; i++)
            {
                string playId = t.id + i.ToString("00");
                string url = "http://" + MediaHost + "/v/" + playId + ".mp4";
                media["/v/" + playId + ".mp4"] = t.minutes * 60;
                string name = t.videos != null && i <= t.videos.Count ? t.videos[i - 1] : count > 1 ? t.title + " 第" + i + "集" : t.title;
                var v = new Dictionary<string, string>
                {
                    ["id"] = playId, ["videoId"] = playId, ["playId"] = playId, ["playOrder"] = i.ToString(), ["videoTitle"] = name,
                    ["mobileUrl"] = i == t.noUrl ? "" : url, ["lowUrl"] = url, ["ipadNot"] = t.web ? "1" : "0", ["tv_start_time"] = t.open.ToString(), ["tv_end_time"] = t.close.ToString(),
                    ["smallPic"] = Pic(playId + "_s"), ["bigPic"] = Pic(playId + "_b"), ["typeId"] = ch.typeId,
                    ["tvFileLen10"] = Mp4Length.ToString(), ["fileSize"] = Mp4Length.ToString(), ["timeLength"] = (t.minutes * 60).ToString(),
                    ["playNum"] = (t.play / count).ToString(), ["upTime"] = Time(up.AddDays(i - count)), ["des"] = t.des,
                    ["webVideoUrl"] = "http://" + MHost + "/client/tv/webVideoUrl.action?cid=" + t.c + "&subjectId=" + t.id + "&playId=" + playId,
                    ["detailsubjectid"] = t.id,
                };
                t.list.Add(v);
                videos[playId] = (t, v);
            }
            var last = t.list[t.list.Count - 1];
            t.episode = new Dictionary<string, string>
            {
                ["id"] = t.id, ["subjectId"] = t.id, ["categoryId"] = t.c, ["categoryName"] = ch.name, ["subjectTitle"] = t.title,
                ["keyword"] = t.type, ["issueTime"] = t.year + "-01-01", ["upTime"] = Time(up), ["tvYear"] = t.year, ["area"] = t.area,
                ["tvSType"] = t.type, ["typeName"] = t.type, ["typeNames"] = t.type, ["director"] = t.director, ["mainActor"] = t.actors,
                ["des"] = t.des, ["fscore"] = t.score.ToString("0.0"), ["score"] = t.score.ToString("0.0"), ["playNum"] = t.play.ToString(),
                ["mobileVcount"] = count.ToString(), ["total"] = count.ToString(), ["vcount"] = last["playOrder"], ["lastTitle"] = last["videoTitle"],
                ["mobileUrl"] = last["mobileUrl"], ["pid"] = last["playId"], ["typeId"] = ch.typeId, ["timeLength"] = (t.minutes * 60).ToString(),
                ["verBigPic"] = Pic(t.id + "_vb"), ["verSmallPic"] = Pic(t.id + "_vs"), ["bigPic"] = Pic(t.id + "_b"), ["smallPic"] = Pic(t.id + "_s"),
                ["horBigPic"] = Pic(t.id + "_hb"), ["horSmallPic"] = Pic(t.id + "_hs"), ["vTV_IS_DOWNLOAD"] = t.noDownload ? "0" : "1",
                ["ipadNot"] = t.web ? "1" : "0", ["vIP_LIMIT"] = t.ipLimit ? "1" : "0", ["only"] = "0", ["vTV_EFFECTIVE"] = "1", ["videoStatus"] = "正片", ["recommend"] = "20",
                ["hasSingle"] = count > 1 ? "1" : "0", ["media"] = ch.name,
            };
        }

        private Dictionary<string, string> NewsItem(News n)
        {
            string path = "/v/n" + n.id + ".mp4";
            media[path] = n.minutes * 60;
            return new Dictionary<string, string>
            {
                ["id"] = n.id, ["videoId"] = n.id, ["videoTitle"] = n.title, ["mp4Url"] = "http://" + MediaHost + path,
                ["bigPic"] = Pic("n" + n.id + "_b"), ["smallPic"] = Pic("n" + n.id + "_s"), ["kindName"] = n.kind, ["timeLength"] = (n.minutes * 60).ToString(),
                ["topicId"] = "", ["des"] = n.des, ["keyword"] = n.kind, ["playNum"] = n.play.ToString(), ["videoOrder"] = "1", ["media"] = "资讯",
                ["upTime"] = Time(DateTime.Parse(n.up)),
            };
        }

        /// <summary>A title as the client's Episode, with its current comment count.</summary>
        private Dictionary<string, string> Ep(Title t)
        {
            var e = new Dictionary<string, string>(t.episode);
            lock (gate) e["commentNum"] = cat.comments.Count(c => c.objid == t.id).ToString();
            return e;
        }

        private static IEnumerable<T> Page<T>(IEnumerable<T> items, int page, int size) { return items.Skip((page - 1) * size).Take(size); }

        private static IOrderedEnumerable<Title> Order(IEnumerable<Title> items, string order)
        {
            switch ((order ?? "").ToLowerInvariant())
            {
                case "playnum": return items.OrderByDescending(t => t.play).ThenBy(t => t.id);
                case "fscore": return items.OrderByDescending(t => t.score).ThenBy(t => t.id);
                default: return items.OrderByDescending(t => DateTime.Parse(t.up)).ThenBy(t => t.id);
            }
        }

        private Dictionary<string, object> User(UserRec u)
        {
            return new Dictionary<string, object> { ["status"] = 0, ["passport"] = u.passport, ["nickName"] = u.nickName, ["userId"] = u.passport, ["email"] = u.passport };
        }

        private UserRec FindUser(string passport) { lock (gate) return cat.users.FirstOrDefault(u => string.Equals(u.passport, passport, StringComparison.OrdinalIgnoreCase)); }
        private static string Md5(string text) { return Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(text ?? ""))); }
        private static bool Same(string a, string b) { return string.Equals(a, b, StringComparison.OrdinalIgnoreCase); }

        private void Record(string what)
        {
            lock (gate) records.Add(what);
            Server.Log(what);
        }

        // ---------------------------------------------------------------- results

        private static IResult Json(object value) { return Raw(JsonSerializer.Serialize(value, json)); }
        private static IResult Raw(string text, int? status = null) { return Results.Text(text, "application/json; charset=utf-8", new UTF8Encoding(false), status); }
        private static IResult Csv(IEnumerable<string> labels) { return Results.Text(string.Join(",", labels), "text/plain; charset=utf-8", new UTF8Encoding(false)); }
        private static IResult NotFound() { return Results.NotFound(); }
        private static readonly IResult Ok = Raw("{\"status\":\"1\"}");

        // ---------------------------------------------------------------- routes

        private WebApplication app;

        public void Map(WebApplication app)
        {
            this.app = app;
            app.Use(async (ctx, next) =>
            {
                string path = ctx.Request.Path.Value ?? "";
                while (path.Contains("//")) path = path.Replace("//", "/");
                ctx.Request.Path = path;
                ctx.Response.Headers["Cache-Control"] = "no-cache, no-store";
                ctx.Response.Headers["Pragma"] = "no-cache";
                await next();
            });
            app.UseRouting();

            // catalogue (app.video.example)
            On(AppHost, "/client/tv/tvhome.action", r => Json(cat.home.Take(r.Int("n", 7)).Select(id => Ep(titles[id]))));
            On(AppHost, "/client/tv/loading.action", r => Json(cat.loading.Where(l => l.subjectId == null || titles.ContainsKey(l.subjectId))));   // the client picks the one for now
            On(AppHost, "/client/tv/topics.action", r => Json(cat.topics.Take(r.Int("n", 7)).Select(x => new { x.id, x.name, url = "/tv/topic.action?id=" + x.id })));
            On(AppHost, "/client/tv/topic.action", r =>
            {
                Topic topic = cat.topics.FirstOrDefault(x => x.id == r["id"]);
                return Json(topic == null ? new object[0] : Page(topic.items, r.Int("p", 1), r.Int("n", 20)).Select(id => Ep(titles[id])));
            });
            On(AppHost, "/client/tv/listtypemobile.action", r => Labels(r, c => c.types));
            On(AppHost, "/client/tv/areasmobile.action", r => Labels(r, c => c.areas));
            On(AppHost, "/client/tv/yearsmobile.action", r => Labels(r, c => c.years));
            On(AppHost, "/client/tv/list.action", r =>
            {
                if (ChannelOf(r["c"]) == null) return NotFound();
                var items = cat.titles.Where(t => t.c == r["c"] && Fits(r["tn"], t.type) && Fits(r["a"], t.area) && Fits(r["year"], t.year));
                return Json(Page(Order(items, r["order"]), r.Int("p", 1), r.Int("n", 10)).Select(Ep));
            });
            On(AppHost, "/client/tv/topday.action", r =>
            {
                string c = r["c"];
                bool all = string.IsNullOrEmpty(c) || c == "{c}";
                if (!all && ChannelOf(c) == null) return NotFound();
                return Json(Page(Order(cat.titles.Where(t => all || t.c == c), "playNum"), r.Int("p", 1), r.Int("n", 10)).Select(Ep));
            });
            On(AppHost, "/client/tvnews/list.action", r =>
            {
                string order = (r["order"] ?? "").ToLowerInvariant();
                var items = order == "playnum" ? cat.news.OrderByDescending(n => n.play) : order == "fscore" ? cat.news.OrderByDescending(n => n.score) : cat.news.OrderByDescending(n => DateTime.Parse(n.up));
                return Json(Page(items, r.Int("p", 1), r.Int("n", 10)).Select(n => news[n.id]));
            });
            On(AppHost, "/client/tvnews/viewByVid.action", r => news.TryGetValue(r["vid"] ?? "", out var n) ? Json(n) : NotFound());
            On(AppHost, "/client/tv/getvideo.action", r => titles.TryGetValue(r["subjectId"] ?? "", out Title t) ? Json(Ep(t)) : NotFound());
            On(AppHost, "/client/tv/listvideo.action", r =>
                titles.TryGetValue(r["subjectId"] ?? "", out Title t) ? Json(Page(t.list, r.Int("p", 1), r.Int("n", 20))) : NotFound());
            // original shows: the list feed, and each show's vurl (an object whose "details" holds the page)
            On(AppHost, "/client/tv/originallist.action", r => Json(Page(Order(cat.titles.Where(t => ChannelOf(t.c).original), "uptime"), r.Int("p", 1), r.Int("n", 20)).Select(t => new
            {
                aid = t.id, title = t.title, pic = t.episode["verBigPic"], smallPic = t.episode["smallPic"], totalNow = t.list.Count.ToString(),
                des = t.des, playNum = t.play.ToString(), upTime = t.episode["upTime"], vurl = "http://" + AppHost + "/client/tv/originalvideos.action?aid=" + t.id,
            })));
            On(AppHost, "/client/tv/originalvideos.action", r =>
            {
                if (!titles.TryGetValue(r["aid"] ?? "", out Title t)) return NotFound();
                var page = Page(t.list, r.Int("p", 1), r.Int("n", t.list.Count)).Select(v => v.Where(kv => kv.Key != "detailsubjectid").ToDictionary(kv => kv.Key, kv => kv.Value));
                return Json(new { aid = t.id, total = t.list.Count.ToString(), details = page });
            });
            On(AppHost, "/search/tv/searchhint.action", r =>
                Json(Matches(r["v"]).Take(r.Int("n", 10)).Select(t => new { keyword = t.title })));
            On(AppHost, "/search/tv/compound-search.action", r => Json(Page(Matches(r["v"]), r.Int("p", 1), r.Int("n", 20)).Select(Ep)));

            // open.video.example
            On(OpenHost, "/api/hotlist.action", r => Json(new { hotList = cat.hot.Take(r.Int("n", 10)).Select(w => new { name = w }) }));
            On(OpenHost, "/api/searchRecommend.action", r =>
            {
                if (!titles.TryGetValue(r["subjectId"] ?? "", out Title self)) return NotFound();
                var related = cat.titles.Where(t => t.c == self.c && t.id != self.id).OrderBy(t => t.type == self.type ? 0 : 1).ThenByDescending(t => t.play);
                return Json(Page(related, r.Int("p", 1), r.Int("s", 10)).Select(Ep));
            });

            // reviews and comments
            On(ReviewHost, "/user/{file}", r => Reviews(r));
            On(CommentHost, "/reply/list.do", r => Comments(r));
            On(CommentHost, "/reply/save.do", r => SaveComment(r));

            // play history
            On(HistoryHost, "/his/get.do", r => History(r));
            On(HistoryHost, "/his/ping.do", r => Ping(r));
            On(HistoryHost, "/his/del.do", r => DeleteHistory(r));

            // accounts
            On(PortalHost, "/client/login/getCheckPic.action", r => CheckPicture(r));
            On(PortalHost, "/client/login/regUser.action", r => Register(r));
            On(PortalHost, "/client/login/authUserMethod.action", r =>
            {
                UserRec u = FindUser(r["user"]);
                bool ok = u != null && Same(u.pwdMd5, r["pwd"]);
                Server.Log("login " + r["user"] + (ok ? " ok" : " refused") + " from device " + r.Uid("uid"));
                return ok ? Json(User(u)) : Raw("{\"status\":3}");
            });
            On(PortalHost, "/client/login/getUserInfo.action", r => FindUser(r["user"]) is UserRec u ? Json(User(u)) : Raw("{\"status\":1}"));
            On(PortalHost, "/client/login/logout.action", r =>
            {
                UserRec u = FindUser(r["user"]);
                Server.Log("logout " + r["user"] + " from device " + r.Uid("uid"));
                return Raw(u != null ? "{\"status\":0}" : "{\"status\":1}");
            });

            // feedback, control, statistics, push, beacons
            On(FeedbackHost, "/suggestion/record.action", r => Recorded("feedback", r));
            On(ApiHost, "/home/flag.action", r => Flag(r));
            On(ApiHost, "/stat/video/", r => Recorded("play stat", r));
            On(ApiHost, "/stat/update/", r => Recorded("version report", r));
            On(MHost, "/api/push/deviceToken.action", r => Recorded("push token", r));
            On(StatsHost, "/mc.gif", r => { Recorded("push feedback", r); return Results.Bytes(Gif, "image/gif"); });
            On(null, "/b", r => r["c1"] == null ? NotFound() : Recorded("page-view beacon", r));   // the third-party page-view beacon, whatever its host
            On(MHost, "/client/tv/webVideoUrl.action", r => SharePage(r));

            // microblog share (https, through CONNECT)
            On(BlogHost, "/statuses/upload.json", r => Microblog(r));

            // pictures and media
            On(PicHost, "/pic/{file}", r => pics.Contains(r.Ctx.Request.Path.Value) ? Results.Bytes(Png, "image/png") : NotFound());
            On(MediaHost, "/v/{file}", r => media.TryGetValue(r.Ctx.Request.Path.Value, out int seconds)
                ? Results.Bytes(Mp4(seconds), "video/mp4", enableRangeProcessing: true) : NotFound());
        }

        private void On(string host, string path, Func<Req, IResult> handler)
        {
            IEndpointConventionBuilder route = app.MapMethods(path, new[] { "GET", "POST", "HEAD" }, async ctx => await handler(await Req.Read(ctx)).ExecuteAsync(ctx));
            if (host != null) route.RequireHost(host);
        }

        private static bool Fits(string wanted, string value) { return string.IsNullOrEmpty(wanted) || wanted == value; }

        private IEnumerable<Title> Matches(string word)
        {
            word = (word ?? "").Trim();
            if (word.Length == 0) return Enumerable.Empty<Title>();
            return cat.titles.Where(t => t.title.Contains(word, StringComparison.OrdinalIgnoreCase)).OrderByDescending(t => t.play).ThenBy(t => t.id);
        }

        private IResult Labels(Req r, Func<Channel, List<string>> labels)
        {
            Channel ch = ChannelOf(r["c"]);
            return ch == null ? NotFound() : Csv(new[] { "全部" }.Concat(labels(ch)));
        }

        private IResult Reviews(Req r)
        {
            Match m = Regex.Match(r.Ctx.Request.RouteValues["file"] as string ?? "", @"^entries\.-15-utf8-(\d+)-(\d+)-0-([^.]+)\.html$");
            if (!m.Success || !titles.TryGetValue(m.Groups[3].Value, out Title t)) return NotFound();
            int page = Math.Max(1, int.Parse(m.Groups[1].Value)), size = Math.Max(1, int.Parse(m.Groups[2].Value));
            var all = cat.reviews.Select((v, i) => (v, i)).Where(x => x.v.sid == t.id).OrderByDescending(x => x.v.time).ToList();
            var list = Page(all, page, size).Select(x => new Dictionary<string, string>
            {
                ["userId"] = "r" + x.i, ["nickName"] = x.v.user, ["userPic"] = Pic("reviewer" + x.i, false), ["medal_list"] = "", ["score"] = x.v.score,
                ["link"] = "", ["title"] = x.v.title, ["content"] = x.v.content, ["summary"] = x.v.content.Length > 20 ? x.v.content.Substring(0, 20) : x.v.content,
                ["publishedTime"] = x.v.time, ["timeFrom"] = "", ["replyCount"] = "0", ["movieName"] = t.title, ["playLink"] = "",
                ["movieImage"] = t.episode["verBigPic"], ["classified"] = "", ["movieId"] = t.id, ["top"] = "0", ["quintessence"] = "0",
            });
            return Json(new { status = "1", statusText = "ok", data = new { page_title = t.title, size = size.ToString(), totalSize = all.Count.ToString(), currentPage = page.ToString(), list } });
        }

        private bool Commentable(string objid) { return objid != null && (titles.ContainsKey(objid) || news.ContainsKey(objid)); }

        private IResult Comments(Req r)
        {
            string objid = r["objid"];
            if (!Commentable(objid)) return NotFound();
            int start = int.TryParse(r["start"], out int s) && s > 0 ? s : 0, size = r.Int("size", 20);
            List<Comment> all;
            lock (gate) all = cat.comments.Where(c => c.objid == objid).OrderByDescending(c => c.time).ThenByDescending(c => int.Parse(c.id)).ToList();
            Dictionary<string, object> item(Comment c) => c == null ? null : new Dictionary<string, object>
            {
                ["replyid"] = c.id, ["objectid"] = c.objid, ["userid"] = c.user, ["userip"] = "127.0.0.1", ["title"] = "", ["content"] = c.content,
                ["support"] = "0", ["originalreplyid"] = c.re ?? "0", ["createTime"] = c.time, ["nickname"] = FindUser(c.user)?.nickName ?? c.user,
                ["smallphoto"] = "", ["userspacelink"] = "", ["originalreply"] = c.re == null ? null : item(cat.comments.FirstOrDefault(o => o.id == c.re)),
            };
            List<Dictionary<string, object>> list;
            lock (gate) list = all.Skip(start).Take(size).Select(item).ToList();
            return Json(new { status = "1", statusText = "ok", data = new { count = all.Count.ToString(), start = start.ToString(), size = size.ToString(), list } });
        }

        private IResult SaveComment(Req r)
        {
            string passport = r["passport"], objid = r["objid"], content = (r["content"] ?? "").Trim();
            string fail = FindUser(passport) == null ? "unknown passport"
                : !Same(r["sig"], Md5(passport + r["time"] + "<reply-sign-salt>")) ? "bad signature"
                : !Commentable(objid) ? "unknown object" : content.Length == 0 ? "empty comment" : null;
            if (fail != null)
            {
                Server.Log("comment refused (" + fail + ") from " + passport);
                return Json(new { status = "0", statusText = fail });
            }
            Comment c;
            lock (gate)
            {
                c = new Comment { id = (cat.comments.Count + 1).ToString(), objid = objid, objtype = r["objtype"], user = FindUser(passport).passport, content = content, time = Time(DateTime.Now) };
                cat.comments.Add(c);
            }
            Record("comment " + c.id + " on " + objid + " by " + passport + ": " + content);
            return Json(new { status = "1", statusText = "ok", data = new { content, replyId = c.id } });
        }

        private IResult History(Req r)
        {
            UserRec u = FindUser(r["passport"]);
            if (u == null) return NotFound();
            List<Dictionary<string, string>> list;
            lock (gate)
            {
                history.TryGetValue(u.passport, out var mine);
                list = (mine ?? new Dictionary<string, Hist>()).Values.OrderByDescending(h => h.time).Take(r.Int("pagesize", 30)).Select(h =>
                {
                    var (t, v) = videos[h.vid];
                    return new Dictionary<string, string>
                    {
                        ["vid"] = h.vid, ["sid"] = t.id, ["cid"] = t.c, ["t"] = h.t, ["title"] = v["videoTitle"], ["pic"] = t.episode["verBigPic"],
                        ["Smallpic"] = v["smallPic"], ["channel"] = v["playOrder"], ["mobileUrl"] = v["mobileUrl"], ["ipadNot"] = "0",
                        ["client"] = h.client, ["time"] = Time(h.time),
                    };
                }).ToList();
            }
            return Json(new { status = "1", videos = list });
        }

        private IResult Ping(Req r)
        {
            UserRec u = FindUser(r["passport"]);
            string vid = r["vid"];
            if (u == null || !Same(r["sig"], Md5(r["passport"] + vid)) || vid == null || !videos.ContainsKey(vid) || !double.TryParse(r["t"], out _))
            {
                Server.Log("history ping refused: " + r);
                return Raw("{\"status\":\"0\"}");
            }
            lock (gate)
            {
                if (!history.TryGetValue(u.passport, out var mine)) history[u.passport] = mine = new Dictionary<string, Hist>();
                mine[vid] = new Hist { vid = vid, t = r["t"], client = r["c"], time = DateTime.Now };
            }
            Server.Log("history " + u.passport + " vid=" + vid + " t=" + r["t"]);
            return Ok;
        }

        private IResult DeleteHistory(Req r)
        {
            UserRec u = FindUser(r["passport"]);
            string vs = r["vs"] ?? "";
            if (u == null || !Same(r["sig"], Md5(r["passport"] + vs))) return Raw("{\"status\":\"0\"}");
            lock (gate)
                if (history.TryGetValue(u.passport, out var mine))
                    foreach (string pair in vs.Split(';', StringSplitOptions.RemoveEmptyEntries)) mine.Remove(pair.Split('|')[0]);
            Server.Log("history delete " + u.passport + ": " + vs);
            return Ok;
        }

        private IResult CheckPicture(Req r)
        {
            string uid = r.Uid("uid") ?? "";
            string code = Random.Shared.Next(1000, 10000).ToString();
            lock (gate)
            {
                if (!checkCodes.TryGetValue(uid, out var codes)) checkCodes[uid] = codes = new List<string>();
                codes.Add(code);
            }
            Server.Log("check code for device " + uid + ": " + code);
            return Results.Bytes(Png, "image/png");
        }

        private IResult Register(Req r)
        {
            string uid = r.Uid("uid") ?? "", passport = (r["user"] ?? "").Trim(), pwd = r["pwd"] ?? "", code = (r["checkCode"] ?? "").Trim();
            string status;
            lock (gate)
            {
                if (!checkCodes.TryGetValue(uid, out var codes) || !codes.Remove(code)) status = "2";
                else if (passport.Length > 25 || !Regex.IsMatch(passport, @"^[a-z][a-z0-9_-]{3,15}@[^@\s]+\.[^@\s]+$") || pwd.Length < 6) status = "3";   // the rule the client's message states
                else if (cat.users.Any(u => Same(u.passport, passport))) status = "4";
                else
                {
                    cat.users.Add(new UserRec { passport = passport, nickName = passport.Substring(0, passport.IndexOf('@')), pwdMd5 = Md5(pwd) });
                    status = "0";
                }
            }
            Server.Log("register " + passport + " with code " + code + ": status " + status);
            return Raw("{\"status\":" + status + "}");
        }

        private IResult Flag(Req r)
        {
            string pid = r.Uid("pid") ?? "", uid;
            lock (gate)
                if (!deviceUids.TryGetValue(pid, out uid)) deviceUids[pid] = uid = (deviceUids.Count + 1001).ToString();
            // A release whose "when" matches the request's arguments (a staged rollout: the uids it goes to) comes before the plain update.
            Update up = cat.releases.FirstOrDefault(u => u.when.All(w => r[w.Key] == w.Value)) ?? cat.update;
            bool newer = Version.TryParse(r["sver"], out Version have) && Version.TryParse(up.sver, out Version latest) && latest > have;
            var flag = new Dictionary<string, string>
            {
                ["upflag"] = newer ? (up.critical ? "2" : "1") : "0", ["tip"] = newer ? up.tip : null, ["sver"] = up.sver, ["url"] = up.url,
                ["onflag"] = "1", ["uid"] = uid, ["now"] = "/Date(" + DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + ")/", ["nativeIp"] = up.nativeIp,
            };
            if (flag["tip"] == null) flag.Remove("tip");
            Server.Log("flag for device " + pid + ": uid " + uid + ", upflag " + flag["upflag"]);
            return Raw(JsonSerializer.Serialize(flag, json).Replace("\"/Date(", "\"\\/Date(").Replace(")/\"", ")\\/\""));
        }

        private IResult Recorded(string what, Req r)
        {
            Record(what + ": " + r);
            return Ok;
        }

        private IResult SharePage(Req r)
        {
            if (!titles.TryGetValue(r["subjectId"] ?? "", out Title t)) return NotFound();
            string name = videos.TryGetValue(r["playId"] ?? "", out var v) && v.title == t ? v.video["videoTitle"] : t.title;
            return Results.Text("<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>" + WebUtility.HtmlEncode(name) + "</title></head><body><h1>"
                + WebUtility.HtmlEncode(name) + "</h1><p>" + WebUtility.HtmlEncode(t.des) + "</p></body></html>", "text/html; charset=utf-8", new UTF8Encoding(false));
        }

        private IResult Microblog(Req r)
        {
            string auth = r.Ctx.Request.Headers["Authorization"].ToString(), passport = null, password = null;
            if (auth.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
            {
                string pair;
                try { pair = Encoding.ASCII.GetString(Convert.FromBase64String(auth.Substring(6).Trim())); } catch (FormatException) { pair = ""; }
                int colon = pair.IndexOf(':');
                if (colon > 0) { passport = pair.Substring(0, colon); password = pair.Substring(colon + 1); }
            }
            UserRec u = FindUser(passport);
            if (u == null || !Same(u.pwdMd5, Md5(password)))
            {
                Server.Log("microblog post refused for " + (passport ?? "(no credentials)"));
                return Raw("{\"code\":401,\"error\":\"auth failed\"}", 401);
            }
            Match m = Regex.Match(r.Body, "name=\"status\"\r?\n\r?\n(.*?)\r?\n--", RegexOptions.Singleline);
            if (!m.Success) return Raw("{\"code\":400,\"error\":\"no status\"}", 400);
            string status = Uri.UnescapeDataString(m.Groups[1].Value.Replace('+', ' '));
            Record("microblog " + u.passport + ": " + status);
            string id;
            lock (gate) id = records.Count(x => x.StartsWith("microblog ")).ToString();
            return Json(new { id, text = status, created_at = Time(DateTime.Now), user = new { passport = u.passport, nickName = u.nickName } });
        }

        // ---------------------------------------------------------------- media

        private static readonly int Mp4Length = Mp4(0).Length;

        /// <summary>A small MP4-shaped file: ftyp, moov/mvhd carrying the duration (timescale 1000), and 4 KB of mdat filler.</summary>
        public static byte[] Mp4(int seconds)
        {
            MemoryStream s = new MemoryStream();
            void U32(long v) { s.WriteByte((byte)(v >> 24)); s.WriteByte((byte)(v >> 16)); s.WriteByte((byte)(v >> 8)); s.WriteByte((byte)v); }
            void Tag(string t) { s.Write(Encoding.ASCII.GetBytes(t)); }
            U32(24); Tag("ftyp"); Tag("isom"); U32(0x200); Tag("isom"); Tag("mp41");
            U32(8 + 108); Tag("moov");
            U32(108); Tag("mvhd"); U32(0); U32(0); U32(0); U32(1000); U32(seconds * 1000L); U32(0x00010000); U32(0x01000000); U32(0); U32(0);
            foreach (long m in new long[] { 0x00010000, 0, 0, 0, 0x00010000, 0, 0, 0, 0x40000000 }) U32(m);
            for (int i = 0; i < 6; i++) U32(0);
            U32(2);
            U32(8 + 4096); Tag("mdat");
            for (int i = 0; i < 4096; i++) s.WriteByte((byte)(i * 7 + seconds));
            return s.ToArray();
        }

        // ---------------------------------------------------------------- request arguments

        /// <summary>
        /// The request's arguments: query string and, unless multipart, the body, both parsed as
        /// k=v&amp;k=v (URL-decoded, '+' as space, keys trimmed, empty segments skipped).
        /// </summary>
        private sealed class Req
        {
            public HttpContext Ctx;
            public string Body = "";
            public readonly Dictionary<string, string> Args = new Dictionary<string, string>();
            public string this[string key] { get { return Args.TryGetValue(key, out string v) ? v : null; } }
            public int Int(string key, int fallback) { return int.TryParse(this[key], out int v) && v > 0 ? v : fallback; }
            /// <summary>A device id (Base64) as sent: a '+' that arrived unencoded became a space.</summary>
            public string Uid(string key) { return this[key]?.Replace(' ', '+'); }
            public override string ToString() { return string.Join("&", Args.Select(kv => kv.Key + "=" + kv.Value)); }

            public static async Task<Req> Read(HttpContext ctx)
            {
                Req r = new Req { Ctx = ctx };
                r.Parse(ctx.Request.QueryString.Value);
                using (StreamReader reader = new StreamReader(ctx.Request.Body, Encoding.UTF8)) r.Body = await reader.ReadToEndAsync();
                if (!(ctx.Request.ContentType ?? "").StartsWith("multipart/", StringComparison.OrdinalIgnoreCase)) r.Parse(r.Body);
                return r;
            }

            private void Parse(string text)
            {
                foreach (string segment in (text ?? "").TrimStart('?').Split('&'))
                {
                    if (segment.Length == 0) continue;
                    int eq = segment.IndexOf('=');
                    string key = Decode(eq >= 0 ? segment.Substring(0, eq) : segment).TrimStart('?');
                    if (key.Length > 0) Args[key] = Decode(eq >= 0 ? segment.Substring(eq + 1) : "");
                }
            }

            private static string Decode(string text) { return Uri.UnescapeDataString(text.Replace('+', ' ')); }
        }

        // ---------------------------------------------------------------- catalogue shape

        private sealed class Catalogue
        {
            public List<Channel> channels; public List<Title> titles; public List<News> news; public List<string> home;
            public List<Topic> topics; public List<string> hot; public List<ReviewRec> reviews; public List<Comment> comments;
            public List<UserRec> users; public Update update; public List<Update> releases; public List<Loading> loading;
        }
        private sealed class Channel { public string id, name, typeId; public bool original; public List<string> types, areas, years; }
        private sealed class Title
        {
            public string id, c, title, type, area, year, up, actors, director, des;
            public long play; public double score; public int minutes, eps, open, close; public bool noDownload, web, ipLimit; public int noUrl; public List<string> videos;
            [System.Text.Json.Serialization.JsonIgnore] public List<Dictionary<string, string>> list = new List<Dictionary<string, string>>();
            [System.Text.Json.Serialization.JsonIgnore] public Dictionary<string, string> episode;
        }
        private sealed class News { public string id, title, kind, up, des; public long play; public double score; public int minutes; }
        private sealed class Topic { public string id, name; public List<string> items; }
        private sealed class ReviewRec { public string sid, user, score, title, content, time; }
        private sealed class Comment { public string id, objid, objtype, user, content, time, re; }
        private sealed class UserRec { public string passport, nickName, pwdMd5; }
        private sealed class Update { public string sver, tip, url, nativeIp; public bool critical; public Dictionary<string, string> when = new Dictionary<string, string>(); }
        private sealed class Loading { public string id, title, pic, subjectId, startTime, endTime; }
        private sealed class Hist { public string vid, t, client; public DateTime time; }
    }
}
