/*
 * Contracts between the contractors views and the registry checks.
 * IContractorsSynchronizationService performs and saves checks with explicit options.
 * IContractorChecksUIService offers the same checks without those options, which it gathers from
 * the user. Results carry the answer, the time of the answer and a flag for accounts that could
 * not be checked.
 */
using System;
using System.Collections.Generic;
using Sage.PL.Subjects.Interfaces.Contractors.DTO;
using Sage.PL.Subjects.Interfaces.TaxPayer.DTO;

namespace Sage.PL.Subjects.Interfaces.Contractors.Services
{
    /// <summary>
    /// Checks of contractors in the taxpayer registry, by its web service or by its flat file, each check
    /// saved. A check of an account or a contractor that is not found gives null.
    /// </summary>
    public interface IContractorsSynchronizationService
    {
        ContractorSynchronizationResult<TaxPayerDataDTO> GetContractorDataFromTaxPayerRegistry(string nip, DateTime? validAt);
        /// <summary>
        /// Kept apart from the query so the caller decides whether the answer is saved;
        /// ContractorsSynchronizationService writes only answered checks.
        /// </summary>
        void SaveInTaxPayerStatusChecksRepository(int? contractorId, ContractorSynchronizationResult<TaxPayerDataDTO> result);

        ContractorSynchronizationResult<bool> CheckContractorBankAccountInTaxPayerRegistry(int contractorId, int accountId, bool flatFile, DateTime validAt);
        /// <summary>
        /// In ContractorsSynchronizationService the overloads without flatFile and validAt use the
        /// web service and the current day.
        /// </summary>
        ContractorSynchronizationResult<bool> CheckContractorBankAccountInTaxPayerRegistry(int contractorId, int accountId);
        /// <summary>
        /// Takes the contractor id as text and the account number itself, not an account id.
        /// </summary>
        ContractorSynchronizationResult<bool> CheckContractorBankAccountInTaxPayerRegistry(string contractorId, string accountNo, bool flatFile, DateTime validAt);
        ContractorSynchronizationResult<bool> CheckContractorBankAccountsInTaxPayerRegistry(int contractorId, bool flatFile, DateTime validAt);
        ContractorSynchronizationResult<bool> CheckContractorBankAccountsInTaxPayerRegistry(int contractorId);
        /// <summary>
        /// Gives one result per pair, in the order of the pairs.
        /// </summary>
        IList<ContractorSynchronizationResult<bool>> CheckContractorsBankAccountsInTaxPayersRegistry(IList<KeyValuePair<int, string>> contractorIdAccountPairs, bool flatFile, DateTime validAt);
        IList<ContractorSynchronizationResult<bool>> CheckContractorsBankAccountsInTaxPayersRegistry(IList<KeyValuePair<int, string>> contractorIdAccountPairs);
    }

    /// <summary>The registry checks with their options dialogs; null when the user cancels.</summary>
    public interface IContractorChecksUIService
    {
        ContractorSynchronizationResult<TaxPayerDataDTO> CheckContractorStatusInTaxPayerRegistry(string nip, int? contractorId, DateTime? validAt);
        ContractorSynchronizationResult<bool> CheckContractorBankAccountsInTaxPayerRegistry(int contractorId);
        ContractorSynchronizationResult<bool> CheckContractorBankAccountInTaxPayerRegistry(int contractorId, int accountId);
        ContractorSynchronizationResult<bool> CheckContractorBankAccountInTaxPayerRegistry(string contractorId, string accountNo);
        IList<ContractorSynchronizationResult<bool>> CheckContractorsBankAccountsInTaxPayersRegistry(IList<KeyValuePair<int, string>> contractorIdAccountPairs);
        bool ConfigureCheckContractorBankAccountInTaxPayerRegistry();
    }
}
