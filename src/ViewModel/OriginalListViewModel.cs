/*
 * Fetches the original channel's show list once and keeps it in a single shared instance. Reading
 * OriginalItems while it is null starts GetOriginalItems; the answer replaces the field, and a
 * property change notice makes bindings read it again. _gettingOriginalItems keeps a second
 * request from starting while one is out.
 */
using System;
using System.Collections.ObjectModel;
using TalmeTra.Model.OriginalChannel;
using TalmeTra.Service;
using TalmeTra.Utility;

namespace TalmeTra.ViewModel
{
    /// <summary>
    /// The original (原创) channel's shows. OriginalItems is fetched on first read and is null
    /// until the answer arrives.
    /// </summary>
    public class OriginalListViewModel : ObservableObject
    {
        private static OriginalListViewModel _dataModel;

        private ObservableCollection<OriginalItem> _originalItems;
        private bool _gettingOriginalItems;

        public static OriginalListViewModel Instance()
        {
            if (_dataModel == null)
            {
                _dataModel = new OriginalListViewModel();
            }
            return _dataModel;
        }

        public ObservableCollection<OriginalItem> OriginalItems
        {
            get
            {
                if (_originalItems == null)
                {
                    // A failed fetch leaves the field null, so the next read starts another
                    // request.
                    GetOriginalItems();
                }
                return _originalItems;
            }
        }

        public void GetOriginalItems(Action<string> onGetOriginalItemsCompleted = null)
        {
            if (_gettingOriginalItems)
            {
                // A call made while a request is out returns here, and its callback is never
                // invoked.
                return;
            }
            _gettingOriginalItems = true;

            HttpArgs args = new HttpArgs();
            args["c"] = Constant.CATEGORY_ID_Original;

            VideoHttpService.Instance().DownloadStringAsync(
                "http://app.video.example/client/tv/originallist.action",
                args,
                result =>
                {
                    // Cleared first in both outcomes, so a later call can fetch again even if
                    // parsing throws.
                    _gettingOriginalItems = false;
                    try
                    {
                        // A null parse becomes an empty list, so a later read of OriginalItems
                        // does not fetch again.
                        _originalItems = CommonUtility.DeserializeFromJsonString<ObservableCollection<OriginalItem>>(result)
                                         ?? new ObservableCollection<OriginalItem>();
                        NotifyPropertyChanged("OriginalItems");

                        if (onGetOriginalItemsCompleted != null)
                        {
                            onGetOriginalItemsCompleted("success");
                        }
                    }
                    catch (Exception exception)
                    {
                        PhoneLogger.LogError("GetOriginalItems exception={0}", exception.ToString());
                        if (onGetOriginalItemsCompleted != null)
                        {
                            onGetOriginalItemsCompleted("failure");
                        }
                    }
                },
                exception =>
                {
                    _gettingOriginalItems = false;
                    // Network failures show the shared error box; a parse failure above is only
                    // logged.
                    PopupController.NetErrorMessageBox();
                    if (onGetOriginalItemsCompleted != null)
                    {
                        onGetOriginalItemsCompleted("failure");
                    }
                },
                "");
        }
    }
}
