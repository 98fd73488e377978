/*
 * Runs taxpayer-registry checks for contractors from the UI. It first asks for options through
 * modal dialogs, then calls the synchronization service. Every bank-account check goes through a
 * shared options method. When the current module code matches one of two codes, that method loads
 * the options from user settings, may skip the dialog, and saves the choices back. Status checks
 * ask for a verification day unless the caller supplies one. A cancelled dialog makes the public
 * method return null without calling the service. The verification day and the options view model
 * are static, so they carry over between calls and instances.
 */
using Sage.PL.App.Interfaces;
using Sage.PL.Common.Interfaces.UserSettings;
using Sage.PL.Subjects.ApplicationLayer.Contractors.ViewModels;
using Sage.PL.Subjects.Interfaces.Contractors.DTO;
using Sage.PL.Subjects.Interfaces.Contractors.Services;
using Sage.PL.Subjects.Interfaces.TaxPayer.DTO;
using Sage.PL.Subjects.Interfaces.UserSettingsDefinitions.Sections;
using Sage.PL.Subjects.ViewLayer.Options;
using System;
using System.Collections.Generic;

namespace Sage.PL.Forte.Subjects.Module.Services
{
    public class ContractorChecksUIService : IContractorChecksUIService
    {
        private readonly IContractorsSynchronizationService contractorsSynchronizationService;
        private readonly IShellNavigator shellNavigator;
        private readonly IApplicationInfo applicationInfo;
        private readonly IUserSettingsService userSettingsService;
        /// <summary>
        /// Set to the full current time when the type loads. Confirmed status dialogs later replace
        /// it with the chosen date, so the next dialog opens on the last chosen day.
        /// </summary>
        static DateTime _VerificationDay = DateTime.Now;
        /// <summary>
        /// Shared options for all bank-account checks. Values set in one call, whether loaded from
        /// settings or edited in the dialog, stay for later calls even when nothing is saved.
        /// </summary>
        static CheckContractorBankAccounstInTaxPayerRegistryOptionsViewModel _CheckContractorBankAccounstInTaxPayerRegistryOptionsViewModel = new CheckContractorBankAccounstInTaxPayerRegistryOptionsViewModel();

        public ContractorChecksUIService(IContractorsSynchronizationService contractorsSynchronizationService, IShellNavigator shellNavigator, IApplicationInfo applicationInfo, IUserSettingsService userSettingsService)
        {
            this.contractorsSynchronizationService = contractorsSynchronizationService;
            this.shellNavigator = shellNavigator;
            this.applicationInfo = applicationInfo;
            this.userSettingsService = userSettingsService;
        }

        private bool IsBusinessModuleContextCall()
        {
            // Compares the module code against two fixed codes, ignoring case. The result decides
            // whether the status dialog appears and whether bank-account options use saved user
            // settings.
            return (applicationInfo.ModuleCode.Equals("FKF", StringComparison.InvariantCultureIgnoreCase)
                            || applicationInfo.ModuleCode.Equals("HMF", StringComparison.InvariantCultureIgnoreCase));
        }

        private DateTime? _ConfigureCheckContractorStatusInTaxPayerRegistry()
        {
            // Outside those modules no dialog is shown, and the current date and time becomes the
            // validity moment.
            if (!IsBusinessModuleContextCall())
                return DateTime.Now;

            var viewModel = new CheckContractorStatusInTaxPayerRegistryOptionsViewModel();
            viewModel.VerificationDay = _VerificationDay;
            var view = new CheckContractorStatusInTaxPayerRegistryOptionsView(viewModel);
            // A null dialog result counts as cancel, the same as false.
            bool result = shellNavigator.ShowDialog(view, "Weryfikacja statusu podatnika", Sage.PL.App.Interfaces.Enums.WindowLayoutType.ApplicationModule).GetValueOrDefault();
            if (!result)
                return null;
            else
                return _VerificationDay = viewModel.VerificationDay.Date;        
        }

        private CheckContractorBankAccounstInTaxPayerRegistryOptionsViewModel _ConfigureCheckContractorBankAccountInTaxPayerRegistry(bool configure = false)
        {

            Category userSettings = null;
            ContractorBankAccountsVerification contractorBankAccountsVerificationUserSettings = null;

            // The opt-out checkbox is shown only in the matched modules, and settings are loaded
            // and saved only there.
            bool isDontShowThisDialogVisible = IsBusinessModuleContextCall();

            if (isDontShowThisDialogVisible)
            {
                userSettings = userSettingsService.GetApplicationUserSettings();
                if (userSettings != null)
                {
                    contractorBankAccountsVerificationUserSettings = userSettings.GetSection<ContractorBankAccountsVerification>();
                    if (contractorBankAccountsVerificationUserSettings != null)
                    {
                        // Maps the stored method to the two view-model flags. WebService sets
                        // OnlineService, FlatFile sets FlatFile, and any other value clears both.
                        _CheckContractorBankAccounstInTaxPayerRegistryOptionsViewModel.OnlineService = contractorBankAccountsVerificationUserSettings.VerificationMethod == BankAccountVerification.WebService;
                        _CheckContractorBankAccounstInTaxPayerRegistryOptionsViewModel.FlatFile = contractorBankAccountsVerificationUserSettings.VerificationMethod == BankAccountVerification.FlatFile;
                        _CheckContractorBankAccounstInTaxPayerRegistryOptionsViewModel.DontShowThisDialog = contractorBankAccountsVerificationUserSettings.DoNotShowDialogWithOptions;
                    }

                }
            }

            _CheckContractorBankAccounstInTaxPayerRegistryOptionsViewModel.IsDontShowThisDialogVisible = isDontShowThisDialogVisible;
            // With configure false and DontShowThisDialog set, the dialog is skipped and the
            // current options are returned unchanged.
            if (configure || !_CheckContractorBankAccounstInTaxPayerRegistryOptionsViewModel.DontShowThisDialog)
            {
                CheckContractorBankAccounstInTaxPayerRegistryOptionsView view = new CheckContractorBankAccounstInTaxPayerRegistryOptionsView(_CheckContractorBankAccounstInTaxPayerRegistryOptionsViewModel);
                bool result = shellNavigator.ShowDialog(view, "Weryfikacja rachunków bankowych kontrahenta", Sage.PL.App.Interfaces.Enums.WindowLayoutType.ApplicationModule).GetValueOrDefault();
                // Cancel returns null, and every public caller then skips the check and returns
                // null.
                if (!result)
                    return null;

                // Saves only when the settings section was loaded. Elsewhere the edits live only
                // in the static view model.
                if (contractorBankAccountsVerificationUserSettings != null)
                {
                    // Any state other than OnlineService is saved as FlatFile.
                    contractorBankAccountsVerificationUserSettings.VerificationMethod.Value = _CheckContractorBankAccounstInTaxPayerRegistryOptionsViewModel.OnlineService ? BankAccountVerification.WebService : BankAccountVerification.FlatFile;
                    contractorBankAccountsVerificationUserSettings.DoNotShowDialogWithOptions.Value = _CheckContractorBankAccounstInTaxPayerRegistryOptionsViewModel.DontShowThisDialog;    
                    userSettingsService.Save(userSettings);
                }

            }
            return _CheckContractorBankAccounstInTaxPayerRegistryOptionsViewModel;
        }

        public ContractorSynchronizationResult<TaxPayerDataDTO> CheckContractorStatusInTaxPayerRegistry(string nip, int? contractorId, DateTime? validAt)
        {
            // A supplied validAt skips the dialog entirely.
            if (!validAt.HasValue)
                validAt = _ConfigureCheckContractorStatusInTaxPayerRegistry();

            ContractorSynchronizationResult<TaxPayerDataDTO> result = null;
            
            if (validAt.HasValue)
            {
                result = contractorsSynchronizationService.GetContractorDataFromTaxPayerRegistry(nip, validAt);
                // Records the fetched result against contractorId, which may be null, before
                // returning it.
                contractorsSynchronizationService.SaveInTaxPayerStatusChecksRepository(contractorId, result);
            }
            return result;
        }

        public ContractorSynchronizationResult<bool> CheckContractorBankAccountsInTaxPayerRegistry(int contractorId)
        {
            ContractorSynchronizationResult<bool> result = null;

            var options = _ConfigureCheckContractorBankAccountInTaxPayerRegistry();
            // Each bank-account check passes the FlatFile flag and the current time. A null
            // options result leaves the result null.
            if (options != null)
                result = contractorsSynchronizationService.CheckContractorBankAccountsInTaxPayerRegistry(contractorId, options.FlatFile, DateTime.Now);
            return result;
        }

        public ContractorSynchronizationResult<bool> CheckContractorBankAccountInTaxPayerRegistry(int contractorId, int accountId)
        {
            ContractorSynchronizationResult<bool> result = null;

            var options = _ConfigureCheckContractorBankAccountInTaxPayerRegistry();
            if (options != null)
                result = contractorsSynchronizationService.CheckContractorBankAccountInTaxPayerRegistry(contractorId, accountId, options.FlatFile, DateTime.Now);
            return result;
        }

        public ContractorSynchronizationResult<bool> CheckContractorBankAccountInTaxPayerRegistry(string contractorId, string accountNo)
        {
            ContractorSynchronizationResult<bool> result = null;

            var options = _ConfigureCheckContractorBankAccountInTaxPayerRegistry();
            if (options != null)
                result = contractorsSynchronizationService.CheckContractorBankAccountInTaxPayerRegistry(contractorId, accountNo, options.FlatFile, DateTime.Now);
            return result;
        }

        public IList<ContractorSynchronizationResult<bool>> CheckContractorsBankAccountsInTaxPayersRegistry(IList<KeyValuePair<int, string>> contractorIdAccountPairs)
        {
            IList<ContractorSynchronizationResult<bool>> result = null;

            var options = _ConfigureCheckContractorBankAccountInTaxPayerRegistry();
            if (options != null)
                result = contractorsSynchronizationService.CheckContractorsBankAccountsInTaxPayersRegistry(contractorIdAccountPairs, options.FlatFile, DateTime.Now);
            return result;
        }

        public bool ConfigureCheckContractorBankAccountInTaxPayerRegistry()
        {
            // Passes true so the dialog appears even after the user has opted out. Returns true
            // only when the user confirms.
            var options = _ConfigureCheckContractorBankAccountInTaxPayerRegistry(true);
            return options != null;
        }
    }
}
