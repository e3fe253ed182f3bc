/*
 * Wraps the network availability check and sets up a startup warning plus a lasting handler for
 * network changes. NetworkAvailabilityChangedMonitor does nothing on the emulator. On a device it
 * shows a message box if the network is up without Wi-Fi, then subscribes to
 * DeviceNetworkInformation.NetworkAvailabilityChanged. Each change is marshalled to the UI thread,
 * where it raises property-change notifications on the shared VideoViewModel instance so bound
 * lists re-read their data, and shows a toast naming the connection type. A second call adds a
 * second handler, which would duplicate every toast and notification.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Devices;
using Microsoft.Phone.Net.NetworkInformation;
using System.Net.NetworkInformation;
using TalmeTra.ViewModel;
using System.Windows.Media;
using Coding4Fun.Phone.Controls;

namespace TalmeTra.Utility
{
    public class NetworkUtility
    {

        //软件是否处于联网状态
        public static bool GetIsNetworkAvailable()
        {
            return System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable();
        }

        public static void NetworkAvailabilityChangedMonitor()
        {
            if (Microsoft.Devices.Environment.DeviceType == DeviceType.Emulator)
            {
                return;

            }

            if (NetworkUtility.GetIsNetworkAvailable())
            {

                // The flags are read on the calling thread and captured by the closure, so the
                // dispatched lambda sees the values from the moment of the check.
                bool isWifiEnabled = DeviceNetworkInformation.IsWiFiEnabled;
                bool isCellularDataEnabled = DeviceNetworkInformation.IsCellularDataEnabled;

                // MessageBox must run on the UI thread, so the prompt is queued through the
                // deployment dispatcher instead of being shown directly.
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {

                    if (!isWifiEnabled)
                    {

                        MessageBox.Show("您正在使用移动网络,观看视频会产生大量流量,推荐使用WiFi网络", "网络提示", MessageBoxButton.OK);
                    }
                });

            }

            DeviceNetworkInformation.NetworkAvailabilityChanged += (sender, e) =>
            {

                bool isWifiEnabled = DeviceNetworkInformation.IsWiFiEnabled;
                bool isCellularDataEnabled = DeviceNetworkInformation.IsCellularDataEnabled;

                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {

                    // Notifications are raised only when a network is available, prompting
                    // bindings to re-read these view model properties. A change to no network
                    // skips them but may still show a toast based on the flags read earlier.
                    if (NetworkUtility.GetIsNetworkAvailable())
                    {
 
                        VideoViewModel.Instance().NotifyPropertyChanged("Recommends");

                        VideoViewModel.Instance().NotifyPropertyChanged("Topics");

                        VideoViewModel.Instance().NotifyPropertyChanged("HotWords");

                        VideoViewModel.Instance().NotifyPropertyChanged("LastPlayed");

                        VideoViewModel.Instance().NotifyPropertyChanged("ChannelScores");

                        VideoViewModel.Instance().NotifyPropertyChanged("ChannelHotests");

                        VideoViewModel.Instance().NotifyPropertyChanged("ChannelNewests");

                        VideoViewModel.Instance().NotifyPropertyChanged("CurrentEpisode");

                        VideoViewModel.Instance().NotifyPropertyChanged("SearchMovies");

                        VideoViewModel.Instance().NotifyPropertyChanged("SearchEntertainments");

                        //数据排行页面ListBox重绑
                        VideoViewModel.Instance().NotifyPropertyChanged("EpisodeRankList");

                    }
                    if (isWifiEnabled)
                    {

                        ToastPrompt toastPrompt = new ToastPrompt
                        {
                            Title = "网络",
                            Message = "正在使用WIFI网络",
                            Background = (Brush)Application.Current.Resources["BelrefenRed_Brush"]
                        };
                        toastPrompt.Show();

                    }
                    else if (isCellularDataEnabled)
                    {

                        ToastPrompt toastPrompt = new ToastPrompt
                        {
                            Title = "网络",
                            Message = "正在使用移动网络",
                            Background = (Brush)Application.Current.Resources["BelrefenRed_Brush"]
                        };
                        toastPrompt.Show();
                    }

                });
            };

        }

       

    }
}
