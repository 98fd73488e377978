using DevExpress.Mvvm;
using Sage.PL.JPK.ApplicationLayer.Domain;
using Sage.PL.JPK.ApplicationLayer.Interface;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Windows;

namespace Sage.PL.JPK.ViewLayer.ViewModels
{
    /// <summary>
    /// Base of the settings pages: the stored settings loaded into fields, the dialog's Save and Cancel
    /// commands, and saving the fields back.
    /// </summary>
    public abstract class BaseSettingsViewModel : INotifyPropertyChanged
    {
        private readonly IJpkSettingsService settingsService;

        protected string documentsPath;
        protected List<string> documentsPathsArchivalList;
        protected StoreLocation storeLocation;
        protected StoreName storeName;
        protected ControlType controlType;
        protected GateType gateType;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Save first, then Cancel.</summary>
        public List<UICommand> DialogCommands { get; private set; }

        protected BaseSettingsViewModel(IJpkSettingsService settingsService)
        {
            this.settingsService = settingsService;
            Load();
            DialogCommands = new List<UICommand>
            {
                new UICommand { Caption = "Zapisz", IsDefault = true, Id = MessageBoxResult.OK, Command = new DelegateCommand<CancelEventArgs>(OnSaveCommand) },
                new UICommand { Caption = "Anuluj", IsCancel = true, Id = MessageBoxResult.Cancel }
            };
        }

        /// <summary>Loads the stored settings, or the defaults when none are stored.</summary>
        protected void Load()
        {
            SendJpkSettings settings = settingsService.ReadSettingsOrDefault();
            documentsPath = settings.DocumentsPath;
            documentsPathsArchivalList = settings.DocumentsPathsArchivalList;
            storeLocation = settings.StoreLocation;
            storeName = settings.StoreName;
            controlType = settings.ControlType;
            gateType = settings.GateType;
        }

        /// <summary>The dialog stays open while the page is not valid.</summary>
        void OnSaveCommand(CancelEventArgs e)
        {
            if (Validate())
                Save();
            else
                e.Cancel = true;
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>Stores the fields; the documents folder joins the list of used folders.</summary>
        public void Save()
        {
            if (!string.IsNullOrEmpty(documentsPath) && !documentsPathsArchivalList.Contains(documentsPath))
                documentsPathsArchivalList.Add(documentsPath);

            settingsService.SaveSettings(new SendJpkSettings
            {
                DocumentsPath = documentsPath,
                DocumentsPathsArchivalList = documentsPathsArchivalList,
                StoreLocation = storeLocation,
                StoreName = storeName,
                ControlType = controlType,
                GateType = gateType
            });
        }

        public abstract bool Validate();

        /// <summary>
        /// The error text for a folder path, or null when it is a full path and, with validateDirectory, an
        /// existing folder.
        /// </summary>
        protected string ValidateDirectoryPath(string paramName, string path, bool validateDirectory)
        {
            if (path.IndexOfAny(Path.GetInvalidPathChars()) >= 0 || !Path.IsPathRooted(path))
                return "Nieprawidłowa ścieżka";
            if (validateDirectory && !Directory.Exists(path))
                return "Katalog nie istnieje";
            return null;
        }
    }
}
