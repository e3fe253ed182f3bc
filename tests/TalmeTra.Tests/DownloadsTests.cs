/*
 * Covers offline downloads: queuing episodes from a detail page, the background transfer queue,
 * the offline page and clearing the cache. Results are checked in the downloading and downloaded
 * lists of the VideoViewModel singleton, in BackgroundTransferService.Requests and in files under
 * Shared/Transfers in isolated storage. ClearDownloads removes every download and then calls
 * LoadOfflineVideosFromDb. Each test starts and ends with it, so counts begin at zero.
 * DownloadMode opens a title and presses app bar button 0, after which tapping an episode queues
 * it.
 */
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using Microsoft.Phone.BackgroundTransfer;
using Microsoft.Phone.Shell;
using PhoneHost;
using TalmeTra.Model;
using TalmeTra.Utility;
using TalmeTra.ViewModel;
using TalmeTra.Views;
using Xunit;

namespace TalmeTra.Tests
{
    /// <summary>Downloads for offline viewing, and clearing the cache.</summary>
    [Collection("app")]
    public class DownloadsTests
    {
        private readonly Phone phone;
        /// <summary>
        /// The singleton is read again on each use, so a replaced instance would still be picked
        /// up.
        /// </summary>
        private static VideoViewModel Vm { get { return VideoViewModel.Instance(); } }

        public DownloadsTests(AppFixture app)
        {
            phone = app.Phone;
        }

        private void ClearDownloads()
        {
            // Everything is removed first, then the lists are reloaded so the view model matches
            // what is stored.
            phone.Do(() => Vm.RemoveAllDownloadList(VideoDownloadType.VideoAll));
            phone.Do(() => Vm.LoadOfflineVideosFromDb());
        }

        private void DownloadMode(string subjectId)
        {
            phone.Go("/Views/DetailPage.xaml?subjectId=" + subjectId);
            phone.Bar(0);
        }

        /// <summary>
        /// Joins only the notices added since from, so Contains can search them as one text.
        /// </summary>
        private string Shown(int from) { return string.Join("\n", phone.Shown.Skip(from)); }

        [Fact]
        public void EpisodesQueuedFromTheDetailPageDownloadPlayOfflineAndAreDeleted()
        {
            ClearDownloads();
            DownloadMode("201");
            int shown = phone.Shown.Count;
            // Two episodes are queued, and both finish within the taps, as the finish toast for
            // episode 3 shows.
            phone.Tap("VideoListListBox", 0);
            phone.Tap("VideoListListBox", 2);
            Assert.Contains("#青石巷人家第3集#已经缓存完成", Shown(shown));

            phone.Go(Phone.StartPage);
            // Home counts the 2 downloaded videos.
            Assert.Contains("TextBlock \"离线视频\" | TextBlock \"2\"", phone.ScreenText());
            phone.Tap("@2", 3);
            Assert.IsType<OfflineVideoPage>(phone.Page);
            string screen = phone.ScreenText();
            Assert.Contains("青石巷人家第1集", screen);
            Assert.Contains("青石巷人家第3集", screen);
            // The downloaded file is named after the playId, 20101.
            Assert.True(IsolatedStorageFile.GetUserStoreForApplication().FileExists("Shared/Transfers/20101.mp4"));

            phone.Tap("DownloadedItemList", 0);
            Assert.IsType<VideoPlayerPage>(phone.Page);
            // A downloaded item plays from local storage.
            Assert.True(Vm.CurrentVideo.IsLocal);
            phone.Back();

            // Deleting one download leaves one in the list and removes its file.
            phone.Hold("DownloadedItemList", 0);
            phone.Answer(true);
            phone.Menu(0);
            Assert.Single(Vm.DownloadedOfflineVideos);
            Assert.False(IsolatedStorageFile.GetUserStoreForApplication().FileExists("Shared/Transfers/20101.mp4"));
            phone.Answer(true);
            // Bar button 1 deletes the rest after confirmation.
            phone.Bar(1);
            Assert.Contains("(no items)", phone.ScreenText());
            phone.Go(Phone.StartPage);
            Assert.Contains("TextBlock \"离线视频\" | TextBlock \"0\"", phone.ScreenText());

            Assert.Empty(phone.Errors);

            // the downloaded list removed as a whole, then a new download: it goes in
            DownloadMode("201");
            // Removing the downloaded list as a whole and then adding a download must not fail.
            // The new item must land in the downloaded list.
            phone.Do(() => { Vm.RemoveAllDownloadList(VideoDownloadType.VideoDownloaded); Vm.AddToDownloadList(Vm.VideoInfos[1]); });
            Assert.Empty(phone.Errors);
            Assert.Single(Vm.DownloadedOfflineVideos);
        }

        [Fact]
        public void TheDownloadTapRefusesForbiddenTitlesMissingAddressesRepeatsAndAFullList()
        {
            ClearDownloads();
            phone.Go("/Views/DetailPage.xaml?subjectId=112");
            Assert.Contains("此视频受版权限制,无法缓存", phone.ScreenText());
            // Title 112 may not be downloaded, so the test expects pressing the bar button to
            // throw.
            Assert.Throws<InvalidOperationException>(() => phone.Bar(0));

            phone.Go("/Views/SettingsPage.xaml");
            // Turns the finish toast off for the downloads that follow.
            phone.Check("TipForDownloadCheckBox", false);
            DownloadMode("2991");
            int shown = phone.Shown.Count;
            // Episode index 1 of 2991 has no address, so the tap reports that instead of queuing.
            phone.Tap("VideoListListBox", 1);
            Assert.Contains("很抱歉，无法获取视频地址", Shown(shown));
            phone.Tap("VideoListListBox", 0);
            phone.Tap("VideoListListBox", 2);
            Assert.Equal(2, Vm.DownloadedOfflineVideos.Count);
            Assert.DoesNotContain("缓存完成", Shown(shown));   // the finish toast is off
            phone.Go("/Views/SettingsPage.xaml");
            phone.Check("TipForDownloadCheckBox", true);

            // a second visit marks what is already downloaded: the tap only says so
            DownloadMode("2991");
            shown = phone.Shown.Count;
            phone.Tap("VideoListListBox", 0);
            Assert.Contains("#缺页的剧本第1集#已经加入缓存列表", Shown(shown));
            Assert.DoesNotContain("缓存完成", Shown(shown));
            Assert.Equal(2, Vm.DownloadedOfflineVideos.Count);

            // 30 waiting or downloading items are the limit
            phone.Do(() => { for (int i = 0; i < 30; i++) Vm.DownloadingOfflineVideos.Add(new OfflineVideo { PlayId = "x" + i }); });
            DownloadMode("202");
            shown = phone.Shown.Count;
            phone.Tap("VideoListListBox", 0);
            Assert.Contains("离线视频最多只能30个哟", Shown(shown));
            // The placeholders are cleared directly, since they have no stored downloads to
            // remove.
            phone.Do(() => Vm.DownloadingOfflineVideos.Clear());
            ClearDownloads();

            // an address the transfer service refuses: the video waits, it is not shown as downloading
            shown = phone.Shown.Count;
            // The transfer service refuses an rtsp address. The item is kept in the waiting state
            // instead of being shown as downloading.
            phone.Do(() => Vm.AddToDownloadList(new Video { playId = "29919", videoTitle = "缺页的剧本第9集", mobileUrl = "rtsp://media.video.example/v/29919.3gp" }));
            Assert.Contains("Unable to add background transfer request", Shown(shown));
            Assert.Equal(VideoDownloadState.VideoDownloadWaiting, Vm.DownloadingOfflineVideos.Single().DownloadState);
            ClearDownloads();
        }

        [Fact]
        public void TwoDownloadAtOnceAWaitingItemGoesFirstAndRunningOnesArePickedUpAtStart()
        {
            ClearDownloads();
            phone.Go("/Views/DetailPage.xaml?subjectId=204");
            // Four episodes of series 204. started records the order in which waiting items begin,
            // and most records the peak number of transfer requests seen at a start.
            List<Video> videos = Vm.VideoInfos.Take(4).ToList();
            List<string> started = new List<string>();
            int most = 0, requests = 0, waiting = 0;
            phone.Do(delegate
            {
                foreach (Video v in videos.Take(4)) Vm.AddToDownloadList(v);
                // After four adds only 2 requests exist: two items run while two wait.
                requests = BackgroundTransferService.Requests.Count();
                foreach (OfflineVideo o in Vm.DownloadingOfflineVideos.Where(o => o.DownloadState == VideoDownloadState.VideoDownloadWaiting))
                {
                    OfflineVideo item = o;
                    waiting++;
                    // posted, so that the change notices the adds queued are not taken for a start
                    Deployment.Current.Dispatcher.BeginInvoke(() => item.PropertyChanged += (s, e) =>
                    {
                        // Other properties, changes back to waiting and repeat notices are
                        // ignored, so each item is recorded once, at its first start.
                        if (e.PropertyName != "DownloadState" || item.DownloadState == VideoDownloadState.VideoDownloadWaiting || started.Contains(item.PlayId)) return;
                        started.Add(item.PlayId);
                        most = Math.Max(most, BackgroundTransferService.Requests.Count());
                    });
                }
                // Moves the fourth video to the front of the waiting items, so it starts before
                // the third.
                Vm.AdjustWaitingItemIndex(Vm.DownloadingOfflineVideos[3], 0);
                // the app starting again with these transfers still running
                Vm.DownloadingOfflineVideos = null;
                // The reload has to pick up the running transfers. By the time Do returns, all
                // four are downloaded and no requests remain.
                Vm.LoadOfflineVideosFromDb();
            });
            Assert.Equal(2, requests);
            Assert.Equal(2, waiting);
            // Start order: videos[3], moved to the front, then videos[2].
            Assert.Equal(new[] { videos[3].playId, videos[2].playId }, started);
            // At most two requests existed whenever a waiting item started.
            Assert.True(most <= 2);
            Assert.Equal(4, Vm.DownloadedOfflineVideos.Count);
            Assert.Empty(Vm.DownloadingOfflineVideos);
            Assert.Empty(BackgroundTransferService.Requests);
            ClearDownloads();
        }

        [Fact]
        public void UnderCellularADownloadWaitsForWiFiAndThenFinishes()
        {
            ClearDownloads();
            try
            {
                // On cellular the transfer waits for WiFi. Switching to wifi lets it finish and
                // raises the toast.
                phone.Net("cell");
                DownloadMode("201");
                phone.Tap("VideoListListBox", 0);
                Assert.Equal(TransferStatus.WaitingForWiFi, Vm.DownloadingOfflineVideos.Single().TransferStatus);
                int shown = phone.Shown.Count;
                phone.Net("wifi");
                Assert.Contains("#青石巷人家第1集#已经缓存完成", Shown(shown));
            }
            finally
            {
                // Restores both networks even when an assertion fails, so later tests do not run
                // on cellular.
                phone.Net("both");
            }
            ClearDownloads();
        }

        [Fact]
        public void ClearingTheCacheRemovesDownloadsTablesAndTilesAndZeroesTheHomeCounts()
        {
            ClearDownloads();
            DownloadMode("202");
            phone.Tap("VideoListListBox", 0);
            // Bar button 1 saves the title as a favourite, so the cache clearing can be seen to
            // empty favourites too.
            phone.Bar(1);
            // Pins a tile for the title, which the clearing must remove.
            phone.Do(() => ShellTile.Create(new Uri("/Views/DetailPage.xaml?subjectId=202", UriKind.Relative), new StandardTileData { Title = "长安夜雨" }));
            phone.Go(Phone.StartPage);
            Assert.Contains("TextBlock \"离线视频\" | TextBlock \"1\"", phone.ScreenText());

            phone.Go("/Views/SettingsPage.xaml");
            // Declining the confirmation keeps the download.
            phone.Answer(false);
            phone.Tap("清除缓存");
            Assert.Single(Vm.DownloadedOfflineVideos);

            int shown = phone.Shown.Count;
            phone.Answer(true);
            phone.Tap("清除缓存");
            Assert.Contains("缓存已清除", Shown(shown));
            // Clearing removes the pinned title tile, leaving a single tile.
            Assert.Single(Phone.Tiles());
            Assert.Empty(Vm.DownloadedOfflineVideos);
            Assert.Empty(Vm.Favorites);
            Assert.False(IsolatedStorageFile.GetUserStoreForApplication().FileExists("Shared/Transfers/20201.mp4"));
            // The downloaded file is gone, but the Shared/Transfers directory itself is kept.
            Assert.True(IsolatedStorageFile.GetUserStoreForApplication().DirectoryExists("Shared/Transfers"));
            phone.Go(Phone.StartPage);
            string home = phone.ScreenText();
            Assert.Contains("TextBlock \"离线视频\" | TextBlock \"0\"", home);
            Assert.Contains("TextBlock \"收藏\" | TextBlock \"0\"", home);
        }
    }
}
