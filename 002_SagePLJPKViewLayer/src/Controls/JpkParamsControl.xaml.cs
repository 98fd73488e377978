/*
 * Builds the report-parameters form for the JPK dialog and closes it on save or cancel. The
 * constructor loads settings through the view model and binds it as DataContext. RefreshLayout
 * then fills InnerItems with sub-controls picked by the selected report type. Changing the report
 * type or start period combo rebuilds the list. Save closes the form only when the view model
 * stays valid after saving, and Close and Dispose both raise Closed for the host.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Sage.PL.JPK.ApplicationLayer.Domain;
using Sage.PL.JPK.ApplicationLayer.Helpers;
using Sage.PL.JPK.ViewLayer.ViewModels;
using Sage.PL.Common.Styles.Generic.Behaviors;

namespace Sage.PL.JPK.ViewLayer.Controls
{
    public partial class JpkParamsControl : UserControl, IDisposable
    {
        private JpkParamsViewModel viewModel;
        /// <summary>
        /// Created once and then kept, so the same instance is put back into InnerItems on every
        /// rebuild for VATUEU and JPK_EWP, while every other sub-control is created new each time.
        /// </summary>
        private SelectDeclarationControl selectDeclarationControl;

        public JpkParamsViewModel ViewModel
        {
            get { return viewModel; }
            set { viewModel = value; }
        }

        public JpkParamsControl(JpkParamsViewModel viewModel)
        {
            this.ViewModel = viewModel;
            this.DataContext = viewModel;
            // Settings are loaded before InitializeComponent so the XAML bindings read the loaded
            // values when they are first created. RefreshLayout must come after
            // InitializeComponent because cbeReportType and InnerItems exist only from then on.
            viewModel.LoadSettingsCommand.Execute(null);

            InitializeComponent();
            RefreshLayout();

            HelpProvider.OnlineHelp = true;
            HelpProvider.ModuleCode = viewModel.HelpParams.ModuleCode;
            HelpProvider.ProductLine = viewModel.HelpParams.ProductLine;
            HelpProvider.ModuleVersion = viewModel.HelpParams.VersionString;
            HelpProvider.Helpfile = "Asystent.chm";
        }

        private void btnSelectPath_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.BrowseDirectoryCommand.Execute(null);
        }

        private void ComboBoxEdit_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            // Any ComboBoxEdit inside the control can raise this routed event. Only the report
            // type and start period combos lead to a rebuild.
            var comboBoxEdit = e.OriginalSource as DevExpress.Xpf.Editors.ComboBoxEdit;
            if (comboBoxEdit != null && (comboBoxEdit.Name == "cbeReportType" || comboBoxEdit.Name == "cbeStartPeriod"))
            {
                RefreshLayout();
            }
        }

        private void RefreshLayout()
        {
            // Cleared first, so a report type with no matching case, or no selection at all,
            // leaves the panel empty.
            InnerItems.Items.Clear();

            if (cbeReportType.SelectedItem == null)
            {
                return;
            }

            // The combo's items are KeyValuePair entries keyed by ReportType, and only the key is
            // used here.
            var selectedItem = (KeyValuePair<JPK.ApplicationLayer.Domain.ReportType, string>)cbeReportType.SelectedItem;
            switch (selectedItem.Key)
            {
                case JPK.ApplicationLayer.Domain.ReportType.AdvancePayment:
                    InnerItems.Items.Add(new DateTypeControl());
                    InnerItems.Items.Add(new DateControl());
                    InnerItems.Items.Add(new CorrectionControl());
                    break;
                
                case JPK.ApplicationLayer.Domain.ReportType.Inventory:
                    InnerItems.Items.Add(new DateControl());
                    InnerItems.Items.Add(new InventoryControl());
                    InnerItems.Items.Add(new CorrectionControl());
                    break;
                    
                case JPK.ApplicationLayer.Domain.ReportType.JPK_MAG:
                case JPK.ApplicationLayer.Domain.ReportType.PSH:
                case JPK.ApplicationLayer.Domain.ReportType.PSR:
                    InnerItems.Items.Add(new DatePeriodsControl());
                    InnerItems.Items.Add(new CorrectionControl());
                    InnerItems.Items.Add(new DataBufferControl());
                    break;
                    
                case JPK.ApplicationLayer.Domain.ReportType.VATUEK:
                    InnerItems.Items.Add(new DatePeriodsControl());
                    // IsSequenceRequired chooses the correction sub-control, either the sequence
                    // variant or the plain one.
                    if (viewModel.IsSequenceRequired())
                    {
                        InnerItems.Items.Add(new CorrectionSequenceControl());
                    }
                    else
                    {
                        InnerItems.Items.Add(new CorrectionControl());
                    }
                    InnerItems.Items.Add(new DataBufferControl());
                    break;

                case JPK.ApplicationLayer.Domain.ReportType.VATUEU:
                case JPK.ApplicationLayer.Domain.ReportType.JPK_EWP:
                    // Example: VATUEU for a natural person that needs a sequence gives seven items
                    // in this order: DatePeriodControl, DataBufferControl,
                    // CorrectionSequenceControl, SelectDeclarationControl, EvidenceDataControl,
                    // NaturalPersonControl, TelephoneAndEmailControl.
                    InnerItems.Items.Add(new DatePeriodControl());
                    InnerItems.Items.Add(new DataBufferControl());
                    if (viewModel.IsSequenceRequired())
                    {
                        InnerItems.Items.Add(new CorrectionSequenceControl());
                    }
                    else {
                        InnerItems.Items.Add(new CorrectionControl());
                    }
                    if (selectDeclarationControl == null)
                    {
                        selectDeclarationControl = new SelectDeclarationControl(viewModel);
                    }
                    InnerItems.Items.Add(selectDeclarationControl);
                    InnerItems.Items.Add(new EvidenceDataControl());
                    if (viewModel.IsNaturalPerson)
                    {
                        InnerItems.Items.Add(new NaturalPersonControl());
                    }
                    InnerItems.Items.Add(new TelephoneAndEmailControl());

                    break;
                    
                case JPK.ApplicationLayer.Domain.ReportType.JPK_ST:
                    InnerItems.Items.Add(new DateControl());
                    InnerItems.Items.Add(new CorrectionControl());
                    InnerItems.Items.Add(new DataBufferControl());
                    InnerItems.Items.Add(new AccountancyAccountControl());
                    InnerItems.Items.Add(new BankAccountNumberControl());
                    break;
                
                case JPK.ApplicationLayer.Domain.ReportType.Declaration:
                    InnerItems.Items.Add(new DateTypeControl());
                    InnerItems.Items.Add(new DateControl());
                    InnerItems.Items.Add(new CorrectionControl());
                    // The data buffer appears for a Declaration only when the view model shows
                    // VAT7.
                    if (viewModel.ReportTypeToShow == ReportTypeToShow.VAT7)
                    {
                        InnerItems.Items.Add(new DataBufferControl());
                    }
                    break;
            }
        }

        public event EventHandler Closed;
        public void Close()
        {
            // The view is closed first, and only after that are subscribers to Closed notified.
            ViewHelper.CloseView(this, true);

            if (this.Closed != null)
            {
                this.Closed(this, new EventArgs());
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // The view model is marked invalid before closing, so it still holds that state when
            // Closed is raised.
            viewModel.IsValid = false;
            Close();
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            viewModel.SaveSettingsCommand.Execute(null);
            // SaveSettingsCommand can leave IsValid false, and then the form stays open so the
            // user can correct the input.
            if (viewModel.IsValid)
            {
                Close();
            }
        }

        /// <summary>
        /// This guard makes Dispose raise Closed at most once, however many times Dispose is
        /// called.
        /// </summary>
        bool disposed = false;
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    if (this.Closed != null)
                    {
                        this.Closed(this, new EventArgs());
                    }
                }
                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }
}
