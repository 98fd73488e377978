// Stand-in for the DevExpress WPF grid: a DataGrid whose columns are named by field and whose column layout
// is saved to and restored from a stream as XML.
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Xml.Linq;

namespace DevExpress.Xpf.Grid
{
    /// <summary>A column showing the field named by FieldName.</summary>
    public class GridColumn : DataGridTextColumn
    {
        private string fieldName;

        public string FieldName
        {
            get { return fieldName; }
            set
            {
                fieldName = value;
                Binding = new Binding(value);
                if (Header == null)
                    Header = value;
            }
        }

        public bool Visible
        {
            get { return Visibility == Visibility.Visible; }
            set { Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }
    }

    /// <summary>The grid's columns, also found by field name.</summary>
    public class GridColumnCollection : ObservableCollection<GridColumn>
    {
        public GridColumn this[string fieldName] => this.FirstOrDefault(c => c.FieldName == fieldName);
    }

    /// <summary>The grid's view; it receives the grid's key presses and knows whether a cell is being edited.</summary>
    public class TableView : FrameworkElement
    {
        public bool IsEditing { get; internal set; }
    }

    public class CopyingToClipboardEventArgs : RoutedEventArgs
    {
    }

    public class GridControl : DataGrid
    {
        private TableView view;

        public GridControl()
        {
            AutoGenerateColumns = false;
            CanUserDeleteRows = false;
            Columns = new GridColumnCollection();
            Columns.CollectionChanged += (s, e) =>
            {
                base.Columns.Clear();
                foreach (var column in Columns)
                    base.Columns.Add(column);
            };
            BeginningEdit += (s, e) => { if (view != null) view.IsEditing = true; };
            CellEditEnding += (s, e) => { if (view != null) view.IsEditing = false; };
        }

        public new GridColumnCollection Columns { get; }

        public TableView View
        {
            get { return view; }
            set { view = value; }
        }

        public event EventHandler<CopyingToClipboardEventArgs> CopyingToClipboard;

        public object GetFocusedRow() => CurrentItem ?? SelectedItem;

        /// <summary>Writes each column's field name, visibility, width and position.</summary>
        public void SaveLayoutToStream(Stream stream)
        {
            new XElement("Layout", Columns.Select(c => new XElement("Column",
                new XAttribute("FieldName", c.FieldName ?? string.Empty),
                new XAttribute("Visible", c.Visible),
                new XAttribute("Width", c.ActualWidth),
                new XAttribute("DisplayIndex", c.DisplayIndex)))).Save(stream);
        }

        /// <summary>Applies a layout written by SaveLayoutToStream to the columns with the same field names.</summary>
        public void RestoreLayoutFromStream(Stream stream)
        {
            stream.Position = 0;
            foreach (var element in XElement.Load(stream).Elements("Column"))
            {
                var column = Columns[(string)element.Attribute("FieldName")];
                if (column == null)
                    continue;
                column.Visible = (bool)element.Attribute("Visible");
                double width = (double)element.Attribute("Width");
                if (width > 0)
                    column.Width = new DataGridLength(width);
                int displayIndex = (int)element.Attribute("DisplayIndex");
                if (displayIndex >= 0 && displayIndex < Columns.Count)
                    column.DisplayIndex = displayIndex;
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            view?.RaiseEvent(new KeyEventArgs(e.KeyboardDevice, e.InputSource, e.Timestamp, e.Key) { RoutedEvent = Keyboard.KeyDownEvent });
            base.OnKeyDown(e);
        }

        protected override void OnExecutedCopy(ExecutedRoutedEventArgs args)
        {
            var e = new CopyingToClipboardEventArgs();
            CopyingToClipboard?.Invoke(this, e);
            if (!e.Handled)
                base.OnExecutedCopy(args);
        }
    }
}
