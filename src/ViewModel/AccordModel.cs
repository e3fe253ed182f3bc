/*
 * Sends statistics and control requests to the video service through VideoHttpService, using one
 * shared instance. Each request collects device, network, version and partner values into an
 * HttpArgs. Server flags are fetched on a background worker and parsed on the UI dispatcher. They
 * update the stored uid, and an update status is passed to an optional callback. A play report is
 * sent at once when the network is available, and a queued-report flush is started alongside it.
 * When offline, the report is stored in a local database table instead. Responses to upload
 * requests are ignored.
 */
using System;
using System.Windows;
using Microsoft.Phone.Net.NetworkInformation;
using Microsoft.Phone.Info;
using System.ComponentModel;
using TalmeTra.Model;
using TalmeTra.Service;
using TalmeTra.Utility;
using DataBase = TalmeTra.Utility.DataBase;

namespace TalmeTra.ViewModel
{
    public class AccordModel
    {

        /// <summary>
        /// Created on the first Instance() call and kept for the life of the process.
        /// </summary>
        private static AccordModel _dataModel;
        /// <summary>
        /// Null means the flags were never requested or the last fetch failed, so the next
        /// ServerFlagInfo read starts a new fetch.
        /// </summary>
        private ServerFlagInfo _serverFlagInfo;

        public static AccordModel Instance()
        {
            if (_dataModel == null)
            {
                _dataModel = new AccordModel();
            }
            return _dataModel;
        }

        public ServerFlagInfo ServerFlagInfo
        {
            get
            {
                // The first read returns a placeholder that holds only the local time and the
                // stored uid, and starts a background fetch. When that fetch succeeds, it replaces
                // the field, so a caller holding the earlier reference keeps the placeholder
                // values.
                if (_serverFlagInfo == null)
                {
                    _serverFlagInfo = new ServerFlagInfo();
                    _serverFlagInfo.now = DateTime.Now;
                    _serverFlagInfo.uid = AppSetting.Uid; 
                    GetServerFlagInfo();
                }
                return _serverFlagInfo;
            }
            set
            {
                // Assigning the same reference again does nothing.
                if (value != _serverFlagInfo)
                {
                    _serverFlagInfo = value;
                }
            }
        }
        /// <summary>
        /// 提交所有本地数据库中的关键参数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UploadPlayAccordInDB(object sender, DoWorkEventArgs e)
        {
            // When offline, the queued entries stay in the table for a later attempt.
            if (!NetworkUtility.GetIsNetworkAvailable())
                return;

            DataBase.Table<HttpArgs> table = VideoDatabaseService.Instance().DataBase.Table<HttpArgs>(Constant.TABELNAME_PLAYACCORD);
            if (table.Count > 0)
            {
                foreach (HttpArgs args in table)
                {
                    if (args != null)
                    {
                        UploadPlayAccord(args);
                    }
                }
                // Entries are removed once their requests have been started, whatever each
                // request's outcome turns out to be.
                table.ClearAll();
                table.Save();
            }
        }

        /// <summary>
        /// 缓存该key参数到数据库
        /// </summary>
        /// <param name="args"></param>
        private void AddCurrentArgsToDB(HttpArgs args)
        {
            DataBase.Table<HttpArgs> table = VideoDatabaseService.Instance().DataBase.Table<HttpArgs>(Constant.TABELNAME_PLAYACCORD);
            table.Add(args);
            table.Save();
        }
        /// <summary>
        /// 获取控制信息
        /// </summary>
        /// <param name="onGetServerFlagInfoComplete"></param>
        public void GetServerFlagInfo( Action<string, string> onGetServerFlagInfoComplete = null )
        {
            // The completed handler does nothing, so results reach the caller only through
            // onGetServerFlagInfoComplete.
            BackgroundWorker GetServerFlagInfoWork = new BackgroundWorker();

            GetServerFlagInfoWork.DoWork += delegate( object o, DoWorkEventArgs e )
            {
                try
                {

                    bool isWiFiEnabled = DeviceNetworkInformation.IsWiFiEnabled;
                    // "1" when Wi-Fi is enabled and "2" otherwise. PlayAccord uses the same rule.
                    string isnet = "2";
                    if (DeviceNetworkInformation.IsWiFiEnabled)
                        isnet = "1";

                    HttpArgs args = new HttpArgs();
                    args["pid"] = CommonUtility.GetDeviceUniqueID();
                    args["uid"] = AppSetting.Uid;
                    args["sver"] = Constant.VERSION;
                    args["sysver"] = Environment.OSVersion.Version.ToString();
                    args["code"] = "0";
                    args["plat"] = Constant.PLATFORM;
                    args["partner"] = Constant.PARTNER;
                    args["isnet"] = isnet;
                    args["net"] = DeviceNetworkInformation.CellularMobileOperator;
                    args["poid"] = "1";
                    args["pn"] = DeviceStatus.DeviceManufacturer + DeviceStatus.DeviceName;
                    args["res"] = "480*800";
                    VideoHttpService.Instance().DownloadStringAsync
                    (
                        "http://api.video.example//home/flag.action",
                        args,
                    delegate( string result )
                    {
                        // Parsing and the callback run on the UI dispatcher, so the callback may
                        // update the UI directly.
                        Deployment.Current.Dispatcher.BeginInvoke(
                            (Action)delegate()
                            {
                                try
                                {
                                    _serverFlagInfo = CommonUtility.DeserializeFromJsonString<ServerFlagInfo>( result );
                                    // The server's uid replaces the stored one before the callback
                                    // runs, so later requests from this class send it.
                                    AppSetting.Uid = _serverFlagInfo.uid;
                                    LoadingModel.Instance().TryGetLoadingItem( _serverFlagInfo.now );

                                    if ( onGetServerFlagInfoComplete != null )
                                    {
                                        // Example: upflag "2" with tip "x" gives
                                        // ("success_criticalupdate", "x"). Upflag "1" with a null
                                        // tip gives ("success_none", "").
                                        if ( _serverFlagInfo.upflag == "2" && _serverFlagInfo.tip != null )
                                            onGetServerFlagInfoComplete( "success_criticalupdate", _serverFlagInfo.tip );
                                        else if ( _serverFlagInfo.upflag == "1" && _serverFlagInfo.tip != null )
                                            onGetServerFlagInfoComplete( "success_generalupdate", _serverFlagInfo.tip );
                                        else
                                            onGetServerFlagInfoComplete( "success_none", string.Empty );
                                    }
                                }
                                catch ( Exception )
                                {
                                    // A response that fails to parse, or fails in the steps after
                                    // parsing, is reported as "failure".
                                    if ( onGetServerFlagInfoComplete != null )
                                        onGetServerFlagInfoComplete( "failure", string.Empty );
                                }
                            }
                        );
                    },
                    delegate( Exception exception )
                    {
                        PopupController.NetErrorMessageBox();
                        // On a request error the user sees the network error box. The field is
                        // cleared so the next ServerFlagInfo read fetches again.
                        _serverFlagInfo = null;
                        if ( onGetServerFlagInfoComplete != null )
                            onGetServerFlagInfoComplete( "failure", string.Empty );
                    }
                    );
                }
                catch (Exception)
                {
                    // If building the request throws, the field is cleared but the callback is not
                    // called.
                    _serverFlagInfo = null;
                }
            };

            GetServerFlagInfoWork.RunWorkerCompleted += (object o, RunWorkerCompletedEventArgs e) => { };
            GetServerFlagInfoWork.RunWorkerAsync();
        }
        /// <summary>
        /// 上传版本参数
        /// </summary>
        private void UpdateAccord( object sender, DoWorkEventArgs e )
        {
            bool isWiFiEnabled = DeviceNetworkInformation.IsWiFiEnabled;
            
            HttpArgs args = new HttpArgs();
            args[ "poid" ] = "1";
            args[ "plat" ] = Constant.PLATFORM;
            // The stored app version and partner from AppSetting are sent alongside the build's
            // own version and partner constants.
            args[ "osver"] = AppSetting.AppVersion;
            args[ "opartner" ] = AppSetting.Partner;
            args[ "sver" ] = Constant.VERSION;
            args[ "partner" ] = Constant.PARTNER;

            VideoHttpService.Instance().DownloadStringAsync
            (
                Constant.URL_SENDUPDATEARGS,
                args,
            delegate( string result )
            {
                // Both the response and any error are ignored.
                return;
            },
            delegate( Exception exception )
            {
                return;
            }
            );
        }
        /// <summary>
        /// 上传版本参数
        /// </summary>

        public void UpdateAccord()
        {
            // Runs the request on a background worker so the caller is not blocked.
            BackgroundWorker UpdateAccordWork = new BackgroundWorker();

            UpdateAccordWork.DoWork += new DoWorkEventHandler( UpdateAccord );
            UpdateAccordWork.RunWorkerCompleted += (object o, RunWorkerCompletedEventArgs e) => { };
            UpdateAccordWork.RunWorkerAsync();
        }

        /// <summary>
        /// 上传统计参数
        /// </summary>
        /// <param name="args"></param>
        private void UploadPlayAccord( HttpArgs args )
        {
            // Both callbacks return at once, so a failed upload is neither retried nor stored.
            VideoHttpService.Instance().DownloadStringAsync
            (
                "http://api.video.example/stat/video/",
                args,
            delegate( string result )
            {
                return;
            },
            delegate( Exception exception )
            {
                return;
            }
            );
        }

        /// <summary> 
        /// 上传统计参数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PlayAccord( object sender, DoWorkEventArgs e )
        {
            string isnet = "2";
            if ( DeviceNetworkInformation.IsWiFiEnabled )
                isnet = "1";

            // The video and play time are those the call that started the worker had.
            Tuple<CurrentVideo, string> call = (Tuple<CurrentVideo, string>)e.Argument;
            HttpArgs args = new HttpArgs();
            args[ "type" ] = call.Item1.TypeId;
            args[ "code" ] = "0";
            args[ "vid" ] = call.Item1.PlayId;
            args[ "aid" ] = call.Item1.SubjectId;
            args[ "ontime" ] = call.Item2;
            args[ "plat" ] = Constant.PLATFORM;
            args[ "sysver" ] = Environment.OSVersion.Version.ToString();
            args[ "uid" ] = AppSetting.Uid;
            args[ "sver" ] = Constant.VERSION;
            args[ "partner" ] = Constant.PARTNER;
            args[ "isnet" ] = isnet;
            args[ "net" ] = DeviceNetworkInformation.CellularMobileOperator;
            args[ "poid" ] = "1";

            // When online, the report is sent at once and a separate worker flushes the queued
            // reports. When offline, the report is only added to the table.
            if
            (
                NetworkUtility.GetIsNetworkAvailable()
            )
            {
                UploadPlayAccord( args );

                // This is the only caller of UploadPlayAccordInDB, so queued reports are sent only
                // when a later play report goes out while online.
                BackgroundWorker UploadPlayAccordInDBWork = new BackgroundWorker();
                UploadPlayAccordInDBWork.DoWork += new DoWorkEventHandler( UploadPlayAccordInDB );
                UploadPlayAccordInDBWork.RunWorkerCompleted += ( object o, RunWorkerCompletedEventArgs err ) => { };
                UploadPlayAccordInDBWork.RunWorkerAsync();
            }
            else
                AddCurrentArgsToDB( args );
        }

        /// <summary>
        /// 上传统计参数
        /// </summary>
        /// <param name="onTime"></param>
        public void PlayAccord( string onTime )
        {
            // A null, empty or "0" play time sends nothing and queues nothing.
            if (string.IsNullOrEmpty(onTime) || onTime == "0")
                return;

            BackgroundWorker PlayAccordWork = new BackgroundWorker();

            PlayAccordWork.DoWork += new DoWorkEventHandler( PlayAccord );
            PlayAccordWork.RunWorkerCompleted += (object o, RunWorkerCompletedEventArgs e) => { };
            // The tuple is built on the calling thread before the worker starts, so the worker
            // reports the video that was current at this call.
            PlayAccordWork.RunWorkerAsync(Tuple.Create(VideoViewModel.Instance().CurrentVideo, onTime));
        }
        /// <summary> 
        /// 上传comscorePV
        /// </summary>
        public void ComScorePlayAccord()
        {
            // Sends a request with empty args from the calling thread, without a worker, and
            // ignores the outcome.
            HttpArgs args = new HttpArgs();

            VideoHttpService.Instance().DownloadStringAsync
            (
                "http://b.scorecardresearch.com/b?c1=1&c2=YOUR_COMSCORE_CLIENT_ID&c3=&c4=&c5=&c6=",
                args,
            delegate( string result )
            {
                return;
            },
            delegate( Exception exception )
            {
                return;
            }
            );
        }
    }
}
