using System;
using System.IO.IsolatedStorage;

namespace TalmeTra.Utility
{
    /// <summary>
    /// The app's persisted settings, kept in IsolatedStorageSettings.ApplicationSettings and
    /// saved on every change. Read and written from worker threads too, so access is locked.
    /// </summary>
    public static class AppSetting
    {
        private const string KEY_JUMPOVERPOSITION = "JumpOverPosition";
        private const string KEY_TIPFORDOWNLOAD = "TipForDownload";
        private const string KEY_SHOWMODE = "ShowMode";
        private const string KEY_PROMPTEXIT = "PromptExit";
        private const string KEY_ALLOWPUSH = "AllowPush";
        private const string KEY_SINAACCESSTOKEN = "SinaAccessToken";
        private const string KEY_SINAREFLESHTOKEN = "SinaRefleshToken";
        private const string KEY_SINAACCESSTOKENVALIDTIME = "SinaAccessTokenValidTime";
        private const string KEY_UID = "Uid";
        private const string KEY_APPVERSION = "AppVersion";
        private const string KEY_PARTNER = "Partner";

        private static readonly object _lock = new object();

        /// <summary>
        /// Skip the opening and closing credits while playing.
        /// </summary>
        public static bool JumpOverPosition()
        {
            return GetValue(KEY_JUMPOVERPOSITION, true);
        }

        public static void JumpOverPositionSetting(bool jumpOver)
        {
            SetValue(KEY_JUMPOVERPOSITION, jumpOver);
        }

        /// <summary>
        /// Show a toast when a download completes.
        /// </summary>
        public static bool TipForDownload
        {
            get { return GetValue(KEY_TIPFORDOWNLOAD, true); }
            set { SetValue(KEY_TIPFORDOWNLOAD, value); }
        }

        /// <summary>
        /// 0 表示列表，其他表示海报
        /// </summary>
        public static int ShowMode
        {
            get { return GetValue(KEY_SHOWMODE, 0); }
            set { SetValue(KEY_SHOWMODE, value); }
        }

        public static bool PromptExit
        {
            get { return GetValue(KEY_PROMPTEXIT, true); }
            set { SetValue(KEY_PROMPTEXIT, value); }
        }

        /// <summary>
        /// Push notifications are off until the user turns them on.
        /// </summary>
        public static bool AllowPush
        {
            get { return GetValue(KEY_ALLOWPUSH, false); }
            set { SetValue(KEY_ALLOWPUSH, value); }
        }

        /// <summary>
        /// Empty when no Sina account is bound.
        /// </summary>
        public static string SinaAccessToken
        {
            get { return GetValue(KEY_SINAACCESSTOKEN, string.Empty); }
            set { SetValue(KEY_SINAACCESSTOKEN, value); }
        }

        public static string SinaRefleshToken
        {
            get { return GetValue(KEY_SINAREFLESHTOKEN, string.Empty); }
            set { SetValue(KEY_SINAREFLESHTOKEN, value); }
        }

        public static string SinaAccessTokenValidTime
        {
            get { return GetValue(KEY_SINAACCESSTOKENVALIDTIME, string.Empty); }
            set { SetValue(KEY_SINAACCESSTOKENVALIDTIME, value); }
        }

        /// <summary>
        /// The uid the server issued; empty until the first flag answer.
        /// </summary>
        public static string Uid
        {
            get { return GetValue(KEY_UID, string.Empty); }
            set { SetValue(KEY_UID, value); }
        }

        /// <summary>
        /// The app version that ran before this one (sent as osver by the version report), or
        /// the current version on a first run. Reading it records the current version, so the
        /// next run reports this one.
        /// </summary>
        public static string AppVersion
        {
            get { return GetAndRecord(KEY_APPVERSION, Constant.VERSION); }
        }

        /// <summary>
        /// The partner of the version that ran before this one (sent as opartner), recorded the
        /// same way as AppVersion.
        /// </summary>
        public static string Partner
        {
            get { return GetAndRecord(KEY_PARTNER, Constant.PARTNER); }
        }

        private static string GetAndRecord(string key, string current)
        {
            lock (_lock)
            {
                string previous = GetValue(key, current);
                if (previous != current || !IsolatedStorageSettings.ApplicationSettings.Contains(key))
                {
                    SetValue(key, current);
                }
                return previous;
            }
        }

        private static T GetValue<T>(string key, T defaultValue)
        {
            lock (_lock)
            {
                IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;
                if (settings.Contains(key))
                {
                    object value = settings[key];
                    if (value is T)
                    {
                        return (T)value;
                    }
                }
                return defaultValue;
            }
        }

        private static void SetValue<T>(string key, T value)
        {
            lock (_lock)
            {
                IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;
                settings[key] = value;
                settings.Save();
            }
        }
    }
}
