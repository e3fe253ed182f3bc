// Stand-in for the phone toolkit's Microsoft.Phone.Controls.Primitives: LoopingSelector and its data source, MenuBase.
using System;
using System.Windows;
using System.Windows.Controls;

namespace Microsoft.Phone.Controls.Primitives
{
    public interface ILoopingSelectorDataSource
    {
        object SelectedItem { get; set; }

        event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        object GetNext(object relativeTo);

        object GetPrevious(object relativeTo);
    }

    /// <summary>
    /// Only stores its settings here: unlike the toolkit control, it shows no items and never calls
    /// DataSource.
    /// </summary>
    public class LoopingSelector : Control
    {
        public ILoopingSelectorDataSource DataSource { get; set; }
        public bool IsExpanded { get; set; }
        public Size ItemSize { get; set; }
        public Thickness ItemMargin { get; set; }
        public DataTemplate ItemTemplate { get; set; }
    }

    public class MenuBase : ItemsControl
    {
    }
}
