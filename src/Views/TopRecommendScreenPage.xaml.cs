/*
 * Page whose bindings read from the shared LoadingModel instance, which is set as its data context
 * right after the XAML is built.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using TalmeTra.ViewModel;

namespace TalmeTra.Views
{
    public partial class TopRecommendScreenPage : PhoneApplicationPage
    {
        public TopRecommendScreenPage()
        {
            InitializeComponent();

            DataContext = LoadingModel.Instance();
        }
    }
}
