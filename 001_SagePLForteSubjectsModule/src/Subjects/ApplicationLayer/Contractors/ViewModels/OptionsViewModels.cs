/*
 * View models of the two options dialogs shown before registry checks. The VAT status options hold
 * only a day, with no change notification, so a change made in code after binding does not reach
 * the view. The bank account options raise PropertyChanged on every set, so bound controls follow
 * changes made in code.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Sage.PL.Subjects.ApplicationLayer.Contractors.ViewModels
{
    /// <summary>The day for which a contractor's VAT status is checked.</summary>
    public class CheckContractorStatusInTaxPayerRegistryOptionsViewModel
    {
        public DateTime VerificationDay { get; set; }
    }

    /// <summary>The method of the bank account checks and whether the dialog is shown again.</summary>
    public class CheckContractorBankAccounstInTaxPayerRegistryOptionsViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The web service is the default method; nothing here keeps OnlineService and FlatFile
        /// opposite to each other.
        /// </summary>
        private bool onlineService = true;
        private bool flatFile;
        private bool dontShowThisDialog;
        private bool isDontShowThisDialogVisible;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool OnlineService
        {
            get { return onlineService; }
            set { onlineService = value; OnPropertyChanged(); }
        }

        public bool FlatFile
        {
            get { return flatFile; }
            set { flatFile = value; OnPropertyChanged(); }
        }

        public bool DontShowThisDialog
        {
            get { return dontShowThisDialog; }
            set { dontShowThisDialog = value; OnPropertyChanged(); }
        }

        public bool IsDontShowThisDialogVisible
        {
            get { return isDontShowThisDialogVisible; }
            set { isDontShowThisDialogVisible = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// CallerMemberName fills in the calling property's name; the event fires even when the
        /// value did not change.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
