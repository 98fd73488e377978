/*
 * Hosts the grid of sent JPK reports. It restores the grid's column layout from the settings store
 * when the control loads and saves it again when it unloads, under a name taken from the view
 * model's module. Loaded and Unloaded also initialize and release DispatcherTool with this
 * control's Dispatcher. Delete outside cell editing runs the delete command, and copying puts the
 * focused report's file name on the clipboard.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Sage.PL.JPK.ApplicationLayer.Domain;
using Sage.PL.JPK.ApplicationLayer.Helpers;
using Sage.PL.JPK.ViewLayer.ViewModels;
using DevExpress.Xpf.Grid;

namespace Sage.PL.JPK.ViewLayer.Controls
{
    /// <summary>
    /// Interaction logic for SendJpkControl.xaml
    /// </summary>
    public partial class SendJpkControl : UserControl
    {
        ///<summary>View model.</summary>
        public SendJpkViewModel ViewModel => (SendJpkViewModel)DataContext;
        /// <summary>
        /// Every instance creates its own settings service, which reads and writes the layout
        /// streams.
        /// </summary>
        ISettingsService settingsService = new SettingsService(new ApplicationFolders());

        /// <summary>Constructor.</summary>
        public SendJpkControl() => InitializeComponent();

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            RestoreGridLayout();
            DispatcherTool.Initialize(Dispatcher);
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            SaveGridLayout();
            DispatcherTool.Deinitialize();
        }

        private void tView_KeyDown(object sender, KeyEventArgs e)
        {
            if (!(sender as TableView).IsEditing && e.Key == Key.Delete)
            {
                // This check runs only when no cell is being edited, so Delete inside an editor
                // still edits the text. The grid itself is passed to the command.
                ViewModel.DeleteCommand.Execute(Grid);
            }
        }

        /// <summary>Save grid layout to the settings store.</summary>
        public void SaveGridLayout()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                Grid.SaveLayoutToStream(stream);
                settingsService.SaveSettings(GetSettingsName(), stream);
            }
        }

        /// <summary>Restore grid layout from the settings store.</summary>
        private void RestoreGridLayout()
        {
            if (settingsService.IsExist(GetSettingsName()))
            {
                MemoryStream stream = null;
                // The stream is closed only when ReadSettings returned one.
                settingsService.ReadSettings(GetSettingsName(), out stream);
                if (stream != null)
                {
                    Grid.RestoreLayoutFromStream(stream);
                    stream.Close();
                }
            }
            else if (GetModule() != "Jpk")
            {
                // This runs only when there is no saved layout and GetModule returned something
                // other than "Jpk", which happens whenever a module is set. In that case these
                // four columns start hidden.
                Grid.Columns["Repository"].Visible = false;
                Grid.Columns["Module"].Visible = false;
                Grid.Columns["TaxPayerName"].Visible = false;
                Grid.Columns["TaxPayerNip"].Visible = false;
            }
        }

        /// <summary>
        /// Example: module "hub" gives "Hu" and so "HuControl", while no view model gives
        /// "JpkControl".
        /// </summary>
        private string GetSettingsName() => string.Format("{0}Control", GetModule());

        private string GetModule()
        {
            if ((ViewModel != null) && (!string.IsNullOrEmpty(ViewModel.Module)))
            {
                // takes the first two letters of the module, the first upper-cased, like: jpk -> Jp; hub -> Hu
                char[] arrayOfModule = ViewModel.Module.ToCharArray();
                return Char.ToUpper(arrayOfModule[0]) + Char.ToLower(arrayOfModule[1]).ToString();
            }

            return "Jpk";
        }

        private void Grid_CopyingToClipboard(object sender, CopyingToClipboardEventArgs e)
        {
            var item = (sender as GridControl).GetFocusedRow() as JpkReportRecord;
            if (item != null)
            {
                Clipboard.SetText(item.FileName);
            }
            // The event is always marked handled, so the grid's own copy never runs, even when no
            // report row is focused.
            e.Handled = true;
        }
    }
}
