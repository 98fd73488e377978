/*
 * Edits the folder where documents are saved and adds a dialog for managing previously used paths.
 * The constructor puts a Save command and a used-paths command in front of the inherited dialog
 * commands. Save validates, refreshes the archival path list from stored settings and calls the
 * inherited Save, while a failed check cancels the close. Errors surface through IDataErrorInfo
 * only after Validate has run once, and the directory check is requested only during Validate
 * itself. Choosing OK in the used-paths window sets UsedPathsChanged for callers.
 */
using DevExpress.Mvvm;
using Sage.PL.JPK.ApplicationLayer.Domain;
using Sage.PL.JPK.ApplicationLayer.Interface;
using Sage.PL.JPK.ViewLayer.Views;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace Sage.PL.JPK.ViewLayer.ViewModels
{
    public class JpkDirectorySettingsViewModel : BaseSettingsViewModel, IDataErrorInfo
    {
        bool showErrors;
        bool validateDirectory;
        /// <summary>
        /// Same service the base receives; kept here for reading settings on save and for building
        /// the used-paths dialog.
        /// </summary>
        public IJpkSettingsService jpkSettingsService;
        bool usedPathsChanged;

        public string DocumentsPath
        {
            get { return documentsPath; }
            set
            {
                if (documentsPath != value)
                {
                    documentsPath = value;
                    OnPropertyChanged("DocumentsPath");
                }
            }
        }

        public bool UsedPathsChanged
        {
            get { return usedPathsChanged; }
            private set { usedPathsChanged = value; }
        }

        public ICommand BrowseFolderCommand { get; private set; }
        public UICommand UsedPathsCommand { get; private set; }

        public JpkDirectorySettingsViewModel(IJpkSettingsService jpkSettingsService) : base(jpkSettingsService)
        {
            BrowseFolderCommand = new DelegateCommand(OnBrowseFolder);
            UsedPathsCommand = new UICommand { Caption = "Używane ścieżki", IsDefault = true, Id = MessageBoxResult.None, 
                Command = new DelegateCommand<CancelEventArgs>(OnUsedPaths) };
            UICommand ok = new UICommand { Caption = "Zapisz", IsDefault = true, Id = MessageBoxResult.OK, Command = new DelegateCommand<CancelEventArgs>(OnOKCommand) };
            // Replaces the first inherited dialog command, so DialogCommands must already hold an
            // entry at index 0. The insert then places the used-paths button first and Save
            // second.
            DialogCommands[0] = ok;
            DialogCommands.Insert(0, UsedPathsCommand);
            this.jpkSettingsService = jpkSettingsService;
        }

        void OnOKCommand(CancelEventArgs obj)
        {
            if (Validate())
            {
                // Takes the archival list from freshly read settings before saving, so Save writes
                // the list as the service now returns it, including any changes made through the
                // used-paths window.
                documentsPathsArchivalList = jpkSettingsService.ReadSettingsOrDefault().DocumentsPathsArchivalList;
                Save();
                return;
            }
            // Cancelling keeps the settings dialog open so the user can see and correct the error.
            obj.Cancel = true;
        }

        void OnBrowseFolder()
        {
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
            // Preselects the current folder only when one is set; an empty or blank path leaves
            // the browser at its default location.
            if (!string.IsNullOrWhiteSpace(DocumentsPath))
            {
                dialog.SelectedPath = DocumentsPath;
            }

            // Any result other than OK leaves DocumentsPath unchanged. Assigning through the
            // property raises the change event for the bound text.
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                DocumentsPath = dialog.SelectedPath;
            }
        }

        void OnUsedPaths(CancelEventArgs obj)
        {
            IArchivalPathSettings pathSettings = new JpkArchivalPathSettings(jpkSettingsService);
            UsedPathsView view = new UsedPathsView();
            Window dialog = new Window()
            {
                Content = view,
                DataContext = new UsedPathsViewModel(pathSettings),
                Height = 300d,
                Width = 600d,
                Title = "Używane ścieżki",
                WindowStyle = WindowStyle.ToolWindow,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };

            bool? result = dialog.ShowDialog();
            // ShowDialog may return null or false; only an explicit true marks the used paths as
            // changed.
            if(result.HasValue && result.Value)
            {
                usedPathsChanged = true;
            }
            // Always cancelled, so the settings dialog stays open after the used-paths window
            // closes.
            obj.Cancel = true;
        }

        public override bool Validate()
        {
            // From now on the indexer reports errors, and the change event makes the view re-query
            // it and display them.
            showErrors = true;
            validateDirectory = true;
            OnPropertyChanged("DocumentsPath");
            // Reads the indexer while validateDirectory is still raised, so the result includes
            // the directory check.
            bool valid = (this["DocumentsPath"] == null);
            // Lowered again so that later queries from the view, such as on each edit, pass false
            // to ValidateDirectoryPath.
            validateDirectory = false;
            return valid;
        }

        #region IDataErrorInfo Members

        public string Error
        {
            get { return null; }
        }

        public string this[string paramName]
        {
            get
            {
                if (showErrors)
                {
                    if (paramName == "DocumentsPath")
                    {
                        // An empty path is rejected here before ValidateDirectoryPath is
                        // consulted. Whitespace-only text passes this test and is left to that
                        // method.
                        if (string.IsNullOrEmpty(DocumentsPath))
                        {
                            return "Lokalizacja pliku nie może być pusta";
                        }
                        return ValidateDirectoryPath(paramName, DocumentsPath, validateDirectory);
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
        }

        #endregion
    }
}
