/*
 * Links the settings page's controls to the VideoViewModel instance in both directions.
 * OnNavigatedTo copies each setting into its control under the _isLoading guard. Each change
 * handler then writes one control's value back, and the push switch also opens or closes the push
 * channel through PushModel. The guard is needed because setting IsChecked or SelectedIndex in
 * code raises the same events a tap does. Without it, every visit would write the values back and
 * set up or close the push channel.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using TalmeTra.ViewModel;

namespace TalmeTra.Views
{
    public partial class SettingsPage : PhoneApplicationPage
    {
        /// <summary>
        /// True while OnNavigatedTo copies the settings into the controls, so the change handlers
        /// do not write them back.
        /// </summary>
        private bool _isLoading;

        public SettingsPage()
        {
            InitializeComponent();
            this.DataContext = VideoViewModel.Instance();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            _isLoading = true;
            JumpOverPositionCheckBox.IsChecked = VideoViewModel.Instance().JumpOverPosition;
            TipForDownloadCheckBox.IsChecked = VideoViewModel.Instance().TipForDownload;
            PromptExitCheckBox.IsChecked = VideoViewModel.Instance().PromptExit;
            AllowPushCheckBox.IsChecked = VideoViewModel.Instance().AllowPush;
            // 0 表示列表，其他表示海报
            ShowModeListBox.SelectedIndex = VideoViewModel.Instance().ShowMode == 0 ? 0 : 1;
            _isLoading = false;
        }

        private void JumpOverPositionCheckBox_Changed(object sender, RoutedEventArgs e)
        {
            if (_isLoading) return;
            // IsChecked is a nullable bool, so comparing it with true stores false both when the
            // box is unchecked and when its state is null. The other check boxes follow the same
            // pattern.
            VideoViewModel.Instance().JumpOverPosition = JumpOverPositionCheckBox.IsChecked == true;
        }

        private void TipForDownloadCheckBox_Changed(object sender, RoutedEventArgs e)
        {
            if (_isLoading) return;
            VideoViewModel.Instance().TipForDownload = TipForDownloadCheckBox.IsChecked == true;
        }

        private void PromptExitCheckBox_Changed(object sender, RoutedEventArgs e)
        {
            if (_isLoading) return;
            VideoViewModel.Instance().PromptExit = PromptExitCheckBox.IsChecked == true;
        }

        /// <summary>
        /// 推送开关: the push channel is set up or closed with the setting.
        /// </summary>
        private void AllowPushCheckBox_Changed(object sender, RoutedEventArgs e)
        {
            if (_isLoading) return;
            bool allowPush = AllowPushCheckBox.IsChecked == true;
            VideoViewModel.Instance().AllowPush = allowPush;
            // The setting is stored before the channel call, so it stays changed even if
            // SetupChannel or CloseChannel throws.
            if (allowPush)
            {
                PushModel.Instance().SetupChannel();
            }
            else
            {
                PushModel.Instance().CloseChannel();
            }
        }

        private void ShowModeListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected, and that case is skipped so ShowMode
            // never becomes -1. A stored ShowMode of 2 shows as index 1 and is saved as 1 only
            // when the selection next changes.
            if (_isLoading || ShowModeListBox.SelectedIndex < 0) return;
            VideoViewModel.Instance().ShowMode = ShowModeListBox.SelectedIndex;
        }

        private void ClearCacheButton_Click(object sender, RoutedEventArgs e)
        {
            // The cache is cleared only when the box returns OK; Cancel, or dismissing the box,
            // leaves everything as it was.
            if (MessageBox.Show("您确定要清除所有缓存吗？", "提示", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                VideoViewModel.Instance().ClearCache();
                MessageBox.Show("缓存已清除。", "提示", MessageBoxButton.OK);
            }
        }
    }
}
