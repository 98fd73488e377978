// Stand-in for the host application's card index framework: the forms navigator, card index views and their
// plug-ins, menu operations and command parameters, and the card index grid control.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Sage.PL.Common.Controls.Commands;
using Sage.PL.Common.Interfaces.CardIndex;

namespace Sage.PL.Common.Interfaces.CardIndex
{
    public enum FormState
    {
        Browse,
        Edit,
        New
    }

    /// <summary>Which card index the caller prefers: the view selector's choice, the native one or the new one.</summary>
    public enum PreferredViewVisibility
    {
        Auto,
        NativeCardIndex,
        CardIndex
    }

    /// <summary>CardIndex is the native card index; NewCardIndex the module's own view.</summary>
    public enum CardIndexViewVisibility
    {
        CardIndex,
        NewCardIndex
    }

    /// <summary>A request to open a form: its name, state, item and named parameters.</summary>
    public class OpenEditFormArgs
    {
        public string FormName { get; }
        public FormState FormState { get; }
        public IEnumerable<object> OpenArgs { get; }
        public int ItemId { get; set; }
        public PreferredViewVisibility PreferredVisibility { get; set; }
        public Dictionary<string, object> NamedParams { get; } = new Dictionary<string, object>();

        public OpenEditFormArgs(string formName, FormState formState, IEnumerable<object> openArgs)
        {
            FormName = formName;
            FormState = formState;
            OpenArgs = openArgs;
        }
    }

    /// <summary>Whether a handler took the request, with the values it gives back.</summary>
    public class CardIndexViewOpenResult
    {
        public bool Handled { get; }
        public Dictionary<string, object> Values { get; } = new Dictionary<string, object>();

        public CardIndexViewOpenResult(bool handled)
        {
            Handled = handled;
        }

        public void Add(string key, object value) => Values.Add(key, value);

        public static implicit operator CardIndexViewOpenResult(bool handled) => new CardIndexViewOpenResult(handled);
    }

    public interface ICardIndexFormsNavigator
    {
        void RegisterHandler(Func<OpenEditFormArgs, CardIndexViewOpenResult> handler, int priority);
        CardIndexViewOpenResult OpenForm(OpenEditFormArgs args);
    }

    /// <summary>Passes a request to the handlers, the highest priority first, until one handles it.</summary>
    public class CardIndexFormsNavigator : ICardIndexFormsNavigator
    {
        private readonly List<KeyValuePair<int, Func<OpenEditFormArgs, CardIndexViewOpenResult>>> handlers =
            new List<KeyValuePair<int, Func<OpenEditFormArgs, CardIndexViewOpenResult>>>();

        public void RegisterHandler(Func<OpenEditFormArgs, CardIndexViewOpenResult> handler, int priority)
        {
            handlers.Add(new KeyValuePair<int, Func<OpenEditFormArgs, CardIndexViewOpenResult>>(priority, handler));
        }

        public CardIndexViewOpenResult OpenForm(OpenEditFormArgs args)
        {
            foreach (var handler in handlers.OrderByDescending(h => h.Key))
            {
                var result = handler.Value(args);
                if (result.Handled)
                    return result;
            }
            return false;
        }
    }

    public interface ICardIndexViewSelector
    {
        CardIndexViewVisibility GetViewVisibility(string formName);
    }

    public interface ICardIndexFeaturesSwitch
    {
        bool NewFormsCardIndexAvailable { get; }
    }

    /// <summary>The new card index views are on and chosen for every form.</summary>
    public class CardIndexFeatures : ICardIndexFeaturesSwitch, ICardIndexViewSelector
    {
        public bool NewFormsCardIndexAvailable { get; set; } = true;

        public CardIndexViewVisibility GetViewVisibility(string formName) => CardIndexViewVisibility.NewCardIndex;
    }

    public class MenuOperationsNeededEventArgs : EventArgs
    {
        public string CardIndexName { get; }
        public string MenuName { get; }
        public IList<CardIndexMenuOperation> MenuOperations { get; } = new List<CardIndexMenuOperation>();

        public MenuOperationsNeededEventArgs(string cardIndexName, string menuName)
        {
            CardIndexName = cardIndexName;
            MenuName = menuName;
        }
    }

    public interface ICardIndexMenuOperationsRegister
    {
        event EventHandler<MenuOperationsNeededEventArgs> MenuOperationsNeeded;
        IList<CardIndexMenuOperation> GetMenuOperations(string cardIndexName, string menuName);
    }

    /// <summary>Collects a menu's operations, the host's print operation and the modules', each time the menu is built.</summary>
    public class CardIndexMenuOperationsRegister : ICardIndexMenuOperationsRegister
    {
        public event EventHandler<MenuOperationsNeededEventArgs> MenuOperationsNeeded;

        public IList<CardIndexMenuOperation> GetMenuOperations(string cardIndexName, string menuName)
        {
            var args = new MenuOperationsNeededEventArgs(cardIndexName, menuName);
            args.MenuOperations.Add(new CardIndexMenuOperation("Toolbar~/!Print", new KeyGesture(Key.P, ModifierKeys.Control),
                new PrintSourcesCommand(), 0, "_Wydruki", 0));
            MenuOperationsNeeded?.Invoke(this, args);
            return args.MenuOperations;
        }
    }

    /// <summary>An operation of a card index menu: its path, shortcut and command.</summary>
    public class CardIndexMenuOperation
    {
        public string Name { get; }
        public KeyGesture Gesture { get; }
        public ICommand Command { get; }
        public int Group { get; }
        public string MenuPath { get; }
        public int Order { get; }
        /// <summary>Set by the menu that shows the operation.</summary>
        public CardIndexOperationCommandParam CommandParameter { get; set; }

        public CardIndexMenuOperation(string name, KeyGesture gesture, ICommand command, int group, string menuPath, int order)
        {
            Name = name;
            Gesture = gesture;
            Command = command;
            Group = group;
            MenuPath = menuPath;
            Order = order;
        }
    }

    /// <summary>The host's print operation: prints the items it is pointed at, a line of their values each.</summary>
    public class PrintSourcesCommand : ICommand
    {
        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter) => parameter is CardIndexOperationCommandParam;

        public void Execute(object parameter)
        {
            var dialog = new PrintDialog();
            if (dialog.ShowDialog() != true)
                return;
            var document = new FlowDocument();
            foreach (var item in ((CardIndexOperationCommandParam)parameter).Sources ?? Enumerable.Empty<object>())
                document.Blocks.Add(new Paragraph(new Run(string.Join("; ", item.GetType().GetProperties().Select(p => p.GetValue(item))))));
            dialog.PrintDocument(((IDocumentPaginatorSource)document).DocumentPaginator, "Kartoteka");
        }
    }

    /// <summary>The items a card index lists.</summary>
    public interface ICardIndexQueryableSource<T>
    {
        IQueryable<T> GetQueryable();
    }

    public interface ICardIndexNavigator<T>
    {
    }

    /// <summary>A plug-in of the card index of T: a command, a menu or a side bar.</summary>
    public interface ICardIndexPlugin<T>
    {
    }

    public interface IExport
    {
        void ExportGridDataToExcel();
    }
}

namespace Sage.PL.Common.Controls.Commands
{
    /// <summary>The parameter of a card index command: the current item and the selected items.</summary>
    public class CardIndexCommandParam
    {
        public int? CurrentItemId { get; set; }
        public IEnumerable<object> Sources { get; set; }
        public object Parent { get; set; }
        /// <summary>Selections of the card index's side bars, such as "KindId" and "CatalogId".</summary>
        public Dictionary<string, object> PluginsData { get; } = new Dictionary<string, object>();
    }

    /// <summary>The parameter of a menu operation: the card index control it runs on and its items.</summary>
    public class CardIndexOperationCommandParam
    {
        private readonly object owner;

        public CardIndexOperationCommandParam(object owner)
        {
            this.owner = owner;
        }

        public IEnumerable<object> Sources { get; private set; }

        public void SetSources(IEnumerable<object> sources) => Sources = sources;

        /// <summary>The owner as T, or null when it does not implement T.</summary>
        public T GetInterface<T>() where T : class => owner as T;
    }

    public static class CardIndexGridControlCommands
    {
        public static readonly RoutedUICommand Refresh = new RoutedUICommand("Odśwież", "Refresh", typeof(CardIndexGridControlCommands));
    }
}

namespace Sage.PL.Common.Controls
{
    /// <summary>The card index grid: selection, copying and export of its rows.</summary>
    public class CardIndexControl : DataGrid, IExport
    {
        public CardIndexControl()
        {
            IsReadOnly = true;
            ClipboardCopyMode = DataGridClipboardCopyMode.IncludeHeader;
        }

        public void ReverseSelection()
        {
            var selected = SelectedItems.Cast<object>().ToList();
            UnselectAll();
            foreach (var item in Items.Cast<object>().Except(selected))
                SelectedItems.Add(item);
        }

        public void CopyToClipboard() => ApplicationCommands.Copy.Execute(null, this);

        /// <summary>Writes the rows as a CSV file that Excel opens.</summary>
        public void ExportGridDataToExcel()
        {
            var dialog = new Microsoft.Win32.SaveFileDialog { Filter = "CSV|*.csv" };
            if (dialog.ShowDialog() != true)
                return;
            var lines = Items.Cast<object>().Select(item => string.Join(";", Columns.Select(c => (c.OnCopyingCellClipboardContent(item) ?? "").ToString())));
            File.WriteAllLines(dialog.FileName, new[] { string.Join(";", Columns.Select(c => c.Header)) }.Concat(lines));
        }

        /// <summary>The host renders PDF; the stand-in prints the grid.</summary>
        public void ExportGridDataToPdf(bool open)
        {
            var dialog = new PrintDialog();
            if (dialog.ShowDialog() == true)
                dialog.PrintVisual(this, "Kartoteka");
        }
    }

    public class CommandButton : Button
    {
    }
}

namespace Sage.PL.Common.Controls.Helpers
{
    public static class CardIndexPluginsDataHelper
    {
        public static int? GetSelectedKindId(CardIndexCommandParam par, bool throwIfMissing) => GetSelectedId(par, "KindId", throwIfMissing);

        public static int? GetSelectedCatalogId(CardIndexCommandParam par, bool throwIfMissing) => GetSelectedId(par, "CatalogId", throwIfMissing);

        private static int? GetSelectedId(CardIndexCommandParam par, string key, bool throwIfMissing)
        {
            if (par.PluginsData.TryGetValue(key, out var id))
                return (int?)id;
            if (throwIfMissing)
                throw new InvalidOperationException("Nie wybrano: " + key);
            return null;
        }
    }
}

namespace Sage.PL.Common.Controls.Views
{
    /// <summary>A card index menu built from the operations the modules give for it.</summary>
    public class CardIndexContextMenu
    {
        private readonly ICardIndexMenuOperationsRegister register;
        private readonly string menuName;

        public CardIndexContextMenu(ICardIndexMenuOperationsRegister register, string cardIndexName, string menuName)
        {
            this.register = register;
            this.menuName = menuName;
        }

        /// <summary>The named operation of the card index, with its parameter set; null when no module gives it.</summary>
        public CardIndexMenuOperation GetSpecificMenuItem(string cardIndexName, string name)
        {
            var operation = register.GetMenuOperations(cardIndexName, menuName).FirstOrDefault(o => o.Name == name);
            if (operation != null && operation.CommandParameter == null)
                operation.CommandParameter = new CardIndexOperationCommandParam(null);
            return operation;
        }
    }

    public class CardIndexNavigator<T> : ICardIndexNavigator<T>
    {
    }
}

namespace Sage.PL.Common.Application.ViewModels.SideBars
{
    /// <summary>The filters side bar of the card index of T.</summary>
    public class SideBarFiltersViewModel<T> : ICardIndexPlugin<T>
    {
    }
}

namespace Sage.PL.Common.SQL.DAL
{
    /// <summary>Refreshes an open card index view when its data change; the stand-in host refreshes nothing.</summary>
    public class CardIndexSQLViewRefresher
    {
        public void Init(string viewName, Guid viewId, int interval)
        {
        }
    }
}
