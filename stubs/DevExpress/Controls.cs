// Stand-in for the DevExpress WPF editors and bars: plain WPF controls derived from the nearest standard ones.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/core", "DevExpress.Xpf.Core")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/editors", "DevExpress.Xpf.Editors")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/bars", "DevExpress.Xpf.Bars")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/grid", "DevExpress.Xpf.Grid")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/mvvm", "DevExpress.Mvvm.UI.Interactivity")]

namespace DevExpress.Xpf.Editors
{
    /// <summary>Combo box raising the bubbling SelectedIndexChanged event when its selection changes once it is
    /// loaded.</summary>
    public class LookUpEditBase : ComboBox
    {
        public static readonly RoutedEvent SelectedIndexChangedEvent = EventManager.RegisterRoutedEvent(
            "SelectedIndexChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(LookUpEditBase));

        public static void AddSelectedIndexChangedHandler(DependencyObject element, RoutedEventHandler handler) =>
            ((UIElement)element).AddHandler(SelectedIndexChangedEvent, handler);

        /// <summary>Name of the item property shown for each item.</summary>
        public string DisplayMember
        {
            get { return DisplayMemberPath; }
            set { DisplayMemberPath = value; }
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            if (IsLoaded)
                RaiseEvent(new RoutedEventArgs(SelectedIndexChangedEvent, this));
        }
    }

    public class ComboBoxEdit : LookUpEditBase
    {
        /// <summary>Whether text may be typed in place of choosing an item.</summary>
        public bool IsTextEditable
        {
            get { return IsEditable; }
            set { IsEditable = value; }
        }
    }

    public class TextEdit : TextBox
    {
    }

    public class TrackBarEdit : Slider
    {
    }
}

namespace DevExpress.Xpf.Bars
{
    /// <summary>Gives an element its context menu.</summary>
    public static class BarManager
    {
        public static readonly DependencyProperty DXContextMenuProperty = DependencyProperty.RegisterAttached(
            "DXContextMenu", typeof(PopupMenu), typeof(BarManager),
            new PropertyMetadata(null, (d, e) => ((FrameworkElement)d).ContextMenu = (PopupMenu)e.NewValue));

        public static PopupMenu GetDXContextMenu(DependencyObject element) => (PopupMenu)element.GetValue(DXContextMenuProperty);

        public static void SetDXContextMenu(DependencyObject element, PopupMenu value) => element.SetValue(DXContextMenuProperty, value);
    }

    public class PopupMenu : ContextMenu
    {
    }

    public class BarButtonItem : MenuItem
    {
    }

    public class ToolBarControl : ToolBar
    {
    }
}
