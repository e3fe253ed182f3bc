/*
 * Chooses the start-screen item from the cached Loading table, whose rows carry a start and end
 * time. TryGetLoadingItem first picks from the cached rows, then asks the server for the current
 * list, replaces the whole table with it, saves it and picks again, so Item may change twice in
 * one call.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using TalmeTra.Model;
using TalmeTra.Service;
using TalmeTra.Utility;

namespace TalmeTra.ViewModel
{
    /// <summary>
    /// The start-screen recommendation: Item is the cached loading item whose time window holds
    /// the server time, or null.
    /// </summary>
    public class LoadingModel : ObservableObject
    {
        private static LoadingModel _dataModel;

        /// <summary>
        /// FindItem returns the table's own row object; after a refresh the rows are new objects,
        /// so Item is notified again even when the same time window is chosen.
        /// </summary>
        private LoadingItem _item;

        public static LoadingModel Instance()
        {
            if (_dataModel == null)
            {
                _dataModel = new LoadingModel();
            }
            return _dataModel;
        }

        public LoadingItem Item
        {
            get { return _item; }
            set
            {
                if (_item != value)
                {
                    _item = value;
                    NotifyPropertyChanged("Item");
                }
            }
        }

        /// <summary>
        /// Picks the cached item valid at now, then refreshes the cache from the server and picks
        /// again. A failed refresh keeps the cache and says nothing.
        /// </summary>
        public void TryGetLoadingItem(DateTime now)
        {
            // If the Loading table does not exist, Table throws InvalidOperationException here and
            // no request is sent.
            Item = FindItem(now);

            HttpArgs args = new HttpArgs();
            args["plat"] = Constant.PLATFORM;
            args["sver"] = Constant.VERSION;
            args["poid"] = "1";

            VideoHttpService.Instance().DownloadStringAsync(
                "http://app.video.example/client/tv/loading.action",
                args,
                result =>
                {
                    try
                    {
                        ObservableCollection<LoadingItem> items = CommonUtility.DeserializeFromJsonString<ObservableCollection<LoadingItem>>(result);
                        if (items != null)
                        {
                            // The cached rows are replaced only when the answer parses to a list;
                            // a null result leaves them as they were. Save logs its own failures,
                            // so the in-memory table holds the new rows even if the file was not
                            // written.
                            var table = VideoDatabaseService.Instance().DataBase.Table<LoadingItem>(Constant.TABELNAME_LOADING);
                            table.ClearAll();
                            table.AddRange(items);
                            table.Save();

                            // Uses the caller's time again, not the time the answer arrived.
                            Item = FindItem(now);
                        }
                    }
                    catch (Exception exception)
                    {
                        PhoneLogger.LogError("TryGetLoadingItem exception={0}", exception.ToString());
                    }
                },
                exception =>
                {
                },
                "");
        }

        private static LoadingItem FindItem(DateTime now)
        {
            foreach (LoadingItem item in VideoDatabaseService.Instance().DataBase.Table<LoadingItem>(Constant.TABELNAME_LOADING))
            {
                DateTime start;
                DateTime end;
                // Rows with a missing or unparsable time are passed over. Both bounds are
                // inclusive and the first matching row in table order wins: with start 08:00 and
                // end 20:00, a now of 20:00 matches.
                if (item != null
                    && DateTime.TryParse(item.startTime, CultureInfo.InvariantCulture, DateTimeStyles.None, out start)
                    && DateTime.TryParse(item.endTime, CultureInfo.InvariantCulture, DateTimeStyles.None, out end)
                    && start <= now && now <= end)
                {
                    return item;
                }
            }
            return null;
        }
    }
}
