/*
 * Holds the signed-in user and talks to the login service for login, registration, logout, profile
 * refresh, the check picture and feedback. The user is cached in a field. This class writes it to
 * the local user table as at most one row, and the CurrentUser getter reloads the field from that
 * table when it is empty. Requests go through the shared HTTP service with the device id attached,
 * and outcomes reach callers as strings such as "success", "failure" or "NETERROR". Login and
 * logout also reload history and set the user item title on the home view through the video view
 * model.
 */
using System;
using System.Xml.Serialization;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

using TalmeTra.Service;

using TalmeTra.Utility;
using TalmeTra.Utility.Cryptography;
using TalmeTra.Model;

namespace TalmeTra.ViewModel
{
    public class UserViewModel:ObservableObject
    {
        /// <summary>
        /// Shared instance returned by Instance(), created on the first call and reused afterwards.
        /// </summary>
        private static UserViewModel _userModel;
        private ObservableCollection<string> _webSuffix;
        private User _currentUser;

        public static UserViewModel Instance()
        {
            if (_userModel == null)
            {
                _userModel = new UserViewModel();
            }

            return _userModel;
        }

        /// <summary>
        /// Fixed list of "@" suffixes, built on first read, that AppendUsernameWebSuffix appends to
        /// typed text.
        /// </summary>
        private ObservableCollection<string> WebSuffix
       {
           get
           {
               if (_webSuffix == null)
               {
                   _webSuffix = new ObservableCollection<string>();

                   _webSuffix.Add("@portal-mail.example");
                   _webSuffix.Add("@classmates-mail.example");
                   _webSuffix.Add("@search-mail.example");
                   _webSuffix.Add("@vip.portal-mail.example");
                   _webSuffix.Add("@games-mail.example");
                   _webSuffix.Add("@estate-mail.example");
                   _webSuffix.Add("@game.portal-mail.example");
                   _webSuffix.Add("@webgame-mail.example");
               }
               return _webSuffix;
           }
           set
           {
               if (_webSuffix != value)
               {
                   _webSuffix = value;
               }
           }
       }

        public ObservableCollection<string> WebAppendResult
       {
           get;
           set;
       }

       /// <summary>
       /// Replaces WebAppendResult with a new collection holding keyword plus each suffix in list
       /// order, then raises the change by hand because the auto setter raises none. For "abc" the
       /// first of the eight entries is "abc@portal-mail.example"; an empty keyword yields the bare
       /// suffixes.
       /// </summary>
       public void AppendUsernameWebSuffix(string keyword)
       {
           WebAppendResult = new ObservableCollection<string>();

           string resultString;

           foreach (string suffix in WebSuffix)
           {
               resultString = keyword + suffix;
               WebAppendResult.Add(resultString);
           }

           NotifyPropertyChanged("WebAppendResult");
       }

        public UserViewModel()
        {
        }

        /// <summary>
        /// When the field is null, the getter reads every row of the user table, so the last row
        /// wins and the home title is set once per row read. With an empty table the field stays
        /// null, and the next read queries the table again. The setter assigns without raising a
        /// change.
        /// </summary>
        public User CurrentUser
        {
            get
            {
                if (this._currentUser == null)
                {
                    foreach (User user in VideoDatabaseService.Instance().DataBase.Table<User>(Constant.TABELNAME_USER))
                    {
                        this._currentUser = user;

                        VideoViewModel.Instance().UpdateHomeViewItemTitle(Constant.ID_USER, this._currentUser.nickName);
                    }
                }

                return this._currentUser;
            }
            set
            {
                if (this._currentUser != value)
                {
                    this._currentUser = value;
                }
            }
        }

        /// <summary>
        /// Refreshes the stored user's profile from the server and reports "success" or "failure".
        /// A current user must exist, because its passport is sent.
        /// </summary>
        public void GetUserDetail(Action<string> onGetUserDetailComplete = null)
        {
            HttpArgs data = new HttpArgs();

            // The local code is captured before the request and copied onto the server's user
            // object, which replaces the cached one, so the stored record keeps the code.
            String code = this.CurrentUser.code;

            data["user"] = this.CurrentUser.passport;
            data["uid"] = CommonUtility.GetDeviceUniqueID();
            
            VideoHttpService.Instance().DownloadStringAsync(
                "http://m.ent-portal.example/client/login/getUserInfo.action", data, 
                (result) =>
                {
                    // The rest runs on the UI thread, where the cached user and the table are
                    // changed and the callback is invoked.
                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                        {
                            User tempUser = null;

                            try
                            {
                                tempUser = CommonUtility.DeserializeFromJsonString<User>(result);

                                // Only status 0 is accepted; any other status, or a null parse
                                // result, takes the failure branch.
                                if (tempUser != null && tempUser.status == 0)
                                {
                                    this._currentUser = tempUser;
                                    this._currentUser.code = code;

                                    // Clear, add, then save, so the table ends up holding exactly
                                    // this one user.
                                    VideoDatabaseService.Instance().DataBase.Table<User>(Constant.TABELNAME_USER).ClearAll();
                                    VideoDatabaseService.Instance().DataBase.Table<User>(Constant.TABELNAME_USER).Add(this._currentUser);
                                    VideoDatabaseService.Instance().DataBase.Table<User>(Constant.TABELNAME_USER).Save();

                                    if (onGetUserDetailComplete != null)
                                    {
                                        onGetUserDetailComplete("success");
                                    }
                                }
                                else
                                {
                                    // With both the field and the table cleared, the next
                                    // CurrentUser read finds no user.
                                    this._currentUser = null;

                                    VideoDatabaseService.Instance().DataBase.Table<User>(Constant.TABELNAME_USER).ClearAll();
                                    VideoDatabaseService.Instance().DataBase.Table<User>(Constant.TABELNAME_USER).Save();

                                    if (onGetUserDetailComplete != null)
                                    {
                                        onGetUserDetailComplete("failure");
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                // A parse error reports failure but leaves the cached user and the
                                // table as they were.
                                if (onGetUserDetailComplete != null)
                                {
                                    onGetUserDetailComplete("failure");
                                }
                            }
                        });
                }, 
                (exception) => 
                {
                    // On a transport error only the network-error box is shown, and the callback
                    // is not called.
                    PopupController.NetErrorMessageBox();
                },
                "");
        }

        /// <summary>
        /// Downloads the check picture for this device, with the args' string form appended after
        /// "?", and sets it as the given Image's source on the UI thread.
        /// </summary>
        public void CheckCode(Image image)
        {
            HttpArgs data = new HttpArgs(); 

            data["uid"] = CommonUtility.GetDeviceUniqueID();
            
            VideoHttpService.Instance().DownloadImageAsync(
                "http://m.ent-portal.example/client/login/getCheckPic.action?" + data.ToString(),
                (result) =>
                {
                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        image.Source = result;
                    });
                },
                (exception) => 
                {
                    PopupController.NetErrorMessageBox();
                });
        }

        /// <summary>
        /// Sets a provisional current user from the name and code before sending the request; this
        /// user is not written to the table. The raw server reply goes to the callback unchanged.
        /// On a transport error the callback gets "NETERROR" first, then the error box is shown and
        /// the provisional user is dropped.
        /// </summary>
        public void Register(string name, string code, string checkCode, Action<string> onRegisterComplete)
        {
            this._currentUser = new User();
            this._currentUser.passport = name;
            this._currentUser.code = code;

            HttpArgs data = new HttpArgs();

            data["uid"] = CommonUtility.GetDeviceUniqueID();
            data["checkCode"] = checkCode;
            data["user"] = name;
            data["pwd"] = code;
            VideoHttpService.Instance().DownloadStringAsync(
                "http://m.ent-portal.example/client/login/regUser.action",
                data,
                (result) =>
                {
                    if (onRegisterComplete != null)
                    {
                        onRegisterComplete(result);
                    }
                },
                (exception) =>
                {
                    if (onRegisterComplete != null)
                    {
                        onRegisterComplete("NETERROR");
                    }

                    PopupController.NetErrorMessageBox();

                    this._currentUser = null;
                },
                "");
        }

        public void Logout()
        {
            HttpArgs data = new HttpArgs();

            // The passport is read before the cache is cleared below; after the clear, CurrentUser
            // would read the emptied table and return null.
            data["user"] = this.CurrentUser.passport;
            data["uid"] = CommonUtility.GetDeviceUniqueID();

            VideoHttpService.Instance().DownloadStringAsync(
                "http://m.ent-portal.example/client/login/logout.action",
                data,
                (result) =>
                {
                    //update the ui
                    VideoViewModel.Instance().GetHistoryVideos(true, null);
                    VideoViewModel.Instance().UpdateHomeViewItemTitle(Constant.ID_USER, "个人");
                },
                (exception) =>
                {
                    PopupController.NetErrorMessageBox();
                },
                "");

            // The cached user and the stored row are cleared right away, without waiting for the
            // server; the reply handler only reloads history and resets the home title to its
            // default text.
            this._currentUser = null;
            
            VideoDatabaseService.Instance().DataBase.Table<User>(Constant.TABELNAME_USER).ClearAll();
            VideoDatabaseService.Instance().DataBase.Table<User>(Constant.TABELNAME_USER).Save();
        }
        
        /// <summary>
        /// Reports "success" on status 0, "failure" on another status or a parse error, and
        /// "NETERROR" on a transport error.
        /// </summary>
        public void Login(string userName, string code, Action<string> onLoginComplete)
        {
            HttpArgs data = new HttpArgs();

            data["user"] =userName;
            // The code is sent as the lowercased Md5Core hash string, while Register sends it as
            // given; the cached user keeps the code as entered.
            data["pwd"] = Md5Core.GetHashString(code).ToLowerInvariant();
            data["uid"] = CommonUtility.GetDeviceUniqueID();

            VideoHttpService.Instance().DownloadStringAsync(
                "http://m.ent-portal.example/client/login/authUserMethod.action",
                data,
                (result) =>
                {
                    try
                    {
                        User tempUser = null;

                        tempUser = CommonUtility.DeserializeFromJsonString<User>(result);

                        if (tempUser != null)
                        {
                            if (tempUser.status == 0)
                            {
                                this._currentUser = tempUser;
                                this._currentUser.code = code;

                                // The table is replaced so it holds only this user, as in
                                // GetUserDetail.
                                VideoDatabaseService.Instance().DataBase.Table<User>(Constant.TABELNAME_USER).ClearAll();
                                VideoDatabaseService.Instance().DataBase.Table<User>(Constant.TABELNAME_USER).Add(this._currentUser);
                                VideoDatabaseService.Instance().DataBase.Table<User>(Constant.TABELNAME_USER).Save();

                                if (onLoginComplete != null)
                                {
                                    onLoginComplete("success");
                                }

                                // After the callback runs, the home title takes the new nickname
                                // and history is reloaded.
                                VideoViewModel.Instance().UpdateHomeViewItemTitle(Constant.ID_USER, tempUser.nickName);
                                VideoViewModel.Instance().GetHistoryVideos(true, null);
                            }
                            else
                            {
                                if (onLoginComplete != null)
                                {
                                    onLoginComplete("failure");
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        if (onLoginComplete != null)
                        {
                            onLoginComplete("failure");
                        }
                    }
                },
                (exception) =>
                {
                    if (onLoginComplete != null)
                    {
                        onLoginComplete("NETERROR");
                    }

                    PopupController.NetErrorMessageBox();
                },
                "");
        }

        /// <summary>
        /// Posts the feedback text with phone, email, app version, OS version and platform. Any
        /// reply counts as "success" without being read; a transport error shows the error box and
        /// reports "failure".
        /// </summary>
        public void Feedback(string phoneNumer, string email, string content, Action<string> onFeedbackComplete = null)
        {
            HttpArgs data = new HttpArgs();

            data["uid"] = CommonUtility.GetDeviceUniqueID();
            data["sver"] = Constant.VERSION;
            data["sysver"] = Environment.OSVersion.Version.ToString();
            data["plat"] = Constant.PLATFORM;
            data["pnumber"] = phoneNumer;
            data["content"] = content;
            data["email"] = email;

            VideoHttpService.Instance().DownloadStringAsync(
                "http://v.m.video-portal.example/suggestion/record.action",
                data,
                (result) =>
                {
                        if (onFeedbackComplete != null)
                        {
                            onFeedbackComplete("success");
                        }
                },
                (exception) =>
                {
                    PopupController.NetErrorMessageBox();

                    if (onFeedbackComplete != null)
                    {
                        onFeedbackComplete("failure");
                    }
                },
                "");
        }
    }
}
