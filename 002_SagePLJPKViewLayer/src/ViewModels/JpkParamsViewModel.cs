/*
 * Holds a JPK report dialog's parameters on top of the settings base, whose constructor loads the
 * stored settings before this constructor fills the report types, the offered months and the
 * commands. DocumentsPath reads and writes the base's documentsPath field, so the base's Save
 * stores the folder edited here. Validate and IsSequenceRequired are the checks the dialog can ask
 * for.
 */
using DevExpress.Mvvm;
using Sage.PL.JPK.ApplicationLayer.Domain;
using Sage.PL.JPK.ApplicationLayer.Interface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace Sage.PL.JPK.ViewLayer.ViewModels
{
    /// <summary>Help context of the dialog: module, product line and version.</summary>
    public class HelpParams
    {
        public string ModuleCode { get; set; }
        public string ProductLine { get; set; }
        public string VersionString { get; set; }
    }

    /// <summary>
    /// Parameters of a JPK report: its type, the folder it is written to and the values the inner controls
    /// of the dialog edit.
    /// </summary>
    public class JpkParamsViewModel : BaseSettingsViewModel
    {
        /// <summary>
        /// Backing field of SelectedReportType; the constructor sets it directly, so the first
        /// selection raises no change.
        /// </summary>
        KeyValuePair<ReportType, string> selectedReportType;

        public Dictionary<ReportType, string> ReportTypes { get; private set; }

        public KeyValuePair<ReportType, string> SelectedReportType
        {
            get { return selectedReportType; }
            set { selectedReportType = value; OnPropertyChanged("SelectedReportType"); }
        }

        /// <summary>
        /// Edits the base's documentsPath field, which Load fills and Save stores, and raises the
        /// change for the bound control.
        /// </summary>
        public string DocumentsPath
        {
            get { return documentsPath; }
            set { documentsPath = value; OnPropertyChanged("DocumentsPath"); }
        }

        public ReportTypeToShow ReportTypeToShow { get; set; }
        public HelpParams HelpParams { get; set; }
        public bool IsNaturalPerson { get; set; }
        /// <summary>True after a save of valid parameters; false after cancel.</summary>
        public bool IsValid { get; set; }

        /// <summary>First month of the periods whose corrections carry a sequence number.</summary>
        public DateTime SequenceRequiredFrom { get; set; } = new DateTime(2020, 10, 1);

        /// <summary>The months offered as report periods, the latest first.</summary>
        public List<DateTime> Periods { get; private set; }
        public DateTime? StartPeriod { get; set; }
        public DateTime? EndPeriod { get; set; }
        public DateTime? Date { get; set; }
        public bool ByOperationDate { get; set; }
        public bool IsCorrection { get; set; }
        public int CorrectionNumber { get; set; }
        public bool IncludeBuffer { get; set; }
        public string InventoryNumber { get; set; }
        public TaxIdentifierType IdentifierType { get; set; }
        public string TaxOfficeCode { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public DateTime? BirthDate { get; set; }
        public string Phone { get; set; }
        public string Email { get; set; }
        public string AccountancyAccount { get; set; }
        public string BankAccountNumber { get; set; }

        public ICommand LoadSettingsCommand { get; private set; }
        public ICommand SaveSettingsCommand { get; private set; }
        public ICommand BrowseDirectoryCommand { get; private set; }

        public JpkParamsViewModel(IJpkSettingsService jpkSettingsService, ReportTypeToShow reportTypeToShow, HelpParams helpParams)
            : base(jpkSettingsService)
        {
            ReportTypeToShow = reportTypeToShow;
            HelpParams = helpParams;
            ReportTypes = new Dictionary<ReportType, string>
            {
                { ReportType.Declaration, "Deklaracja" },
                { ReportType.AdvancePayment, "Zaliczka" },
                { ReportType.Inventory, "Inwentaryzacja" },
                { ReportType.JPK_MAG, "JPK_MAG" },
                { ReportType.PSH, "Przychody sprzedaży (PSH)" },
                { ReportType.PSR, "Przychody sprzedaży (PSR)" },
                { ReportType.VATUEK, "VAT-UEK" },
                { ReportType.VATUEU, "VAT-UE" },
                { ReportType.JPK_EWP, "JPK_EWP" },
                { ReportType.JPK_ST, "JPK_ST" }
            };
            // Starts with the dictionary's first entry, so a report type is selected before the
            // user picks one.
            selectedReportType = ReportTypes.First();
            // Periods are first days of months: a day in month M gives M's first day, then M-1
            // down to M-23, 24 months in all. StartPeriod and EndPeriod both default to M.
            DateTime month = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            Periods = Enumerable.Range(0, 24).Select(i => month.AddMonths(-i)).ToList();
            StartPeriod = EndPeriod = month;

            // Load refills every base field, but only DocumentsPath announces a change here.
            // SaveSettingsCommand stores the settings only when Validate passes, and IsValid keeps
            // that outcome.
            LoadSettingsCommand = new DelegateCommand(() => { Load(); OnPropertyChanged("DocumentsPath"); });
            SaveSettingsCommand = new DelegateCommand(() => { IsValid = Validate(); if (IsValid) Save(); });
            BrowseDirectoryCommand = new DelegateCommand(OnBrowseDirectory);
        }

        void OnBrowseDirectory()
        {
            // The folder dialog opens at the current folder. On anything but OK the path stays as
            // it was; a chosen folder goes through the property, so the change is raised.
            var dialog = new System.Windows.Forms.FolderBrowserDialog { SelectedPath = DocumentsPath };
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                DocumentsPath = dialog.SelectedPath;
        }

        /// <summary>A correction of a period from SequenceRequiredFrom on is numbered.</summary>
        public bool IsSequenceRequired()
        {
            // A null StartPeriod gives false. The comparison is inclusive, so a start equal to
            // SequenceRequiredFrom gives true and one a month earlier gives false.
            return StartPeriod.HasValue && StartPeriod.Value >= SequenceRequiredFrom;
        }

        /// <summary>The report is written to a folder given by its full path, as the folder page accepts it.</summary>
        public override bool Validate()
        {
            // The empty check comes first, so ValidateDirectoryPath only sees a non-empty path.
            // With validateDirectory false the folder need not exist yet, so a rooted path such as
            // C:\JPK passes while a relative JPK fails.
            return !string.IsNullOrEmpty(documentsPath) && ValidateDirectoryPath("DocumentsPath", documentsPath, false) == null;
        }
    }
}
