/*
 * Checks contractors and their bank accounts against the taxpayer registry through
 * ITaxPayerRegistryService and records the results. Public overloads resolve the NIP and account
 * number through IContractorsRepository, then send every account check through CheckBankAccount.
 * CheckBankAccount asks the web service or the flat file about the day of validAt and writes each
 * answered check at once. VAT status checks come in two steps:
 * GetContractorDataFromTaxPayerRegistry only asks, and the caller saves the answer with
 * SaveInTaxPayerStatusChecksRepository. Only WebException is caught and turned into a result
 * without CheckTime; any other exception reaches the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Sage.PL.Subjects.Interfaces.Contractors.DTO;
using Sage.PL.Subjects.Interfaces.Contractors.Repositories;
using Sage.PL.Subjects.Interfaces.Contractors.Services;
using Sage.PL.Subjects.Interfaces.TaxPayer.DTO;
using Sage.PL.Subjects.Interfaces.TaxPayer.Services;

namespace Sage.PL.Subjects.ApplicationLayer.Contractors.Services
{
    /// <summary>
    /// Checks contractors in the taxpayer registry and saves each answered check. A registry that does not
    /// answer leaves the result without a check time, and nothing is saved for it.
    /// </summary>
    public class ContractorsSynchronizationService : IContractorsSynchronizationService
    {
        private readonly ITaxPayerRegistryService taxPayerRegistryService;
        private readonly IContractorsRepository contractorsRepository;
        private readonly IContractorsBankAccountWhiteListChecksRepository bankAccountChecksRepository;
        private readonly IContractorsVatPayerStatusChecksRepository vatPayerStatusChecksRepository;

        public ContractorsSynchronizationService(ITaxPayerRegistryService taxPayerRegistryService,
            IContractorsRepository contractorsRepository,
            IContractorsBankAccountWhiteListChecksRepository bankAccountChecksRepository,
            IContractorsVatPayerStatusChecksRepository vatPayerStatusChecksRepository)
        {
            this.taxPayerRegistryService = taxPayerRegistryService;
            this.contractorsRepository = contractorsRepository;
            this.bankAccountChecksRepository = bankAccountChecksRepository;
            this.vatPayerStatusChecksRepository = vatPayerStatusChecksRepository;
        }

        /// <summary>The subject of the NIP on the day (today without one).</summary>
        public ContractorSynchronizationResult<TaxPayerDataDTO> GetContractorDataFromTaxPayerRegistry(string nip, DateTime? validAt)
        {
            var result = new ContractorSynchronizationResult<TaxPayerDataDTO>();
            try
            {
                // The time part of validAt is dropped, so the registry is asked about a whole day;
                // without validAt it is today's date.
                result.ResultData = taxPayerRegistryService.SearchSubject(nip, (validAt ?? DateTime.Now).Date);
                // Set only after SearchSubject returns, so a null CheckTime is what marks an
                // unanswered query for SaveInTaxPayerStatusChecksRepository.
                result.CheckTime = DateTime.Now;
            }
            catch (WebException)
            {
            }
            return result;
        }

        /// <summary>Saves the check only when the registry answered it.</summary>
        public void SaveInTaxPayerStatusChecksRepository(int? contractorId, ContractorSynchronizationResult<TaxPayerDataDTO> result)
        {
            // A null result or one without CheckTime is skipped; a null contractorId is saved as
            // NULL.
            if (result?.CheckTime != null)
                vatPayerStatusChecksRepository.Add(contractorId, result.ResultData, result.CheckTime.Value);
        }

        public ContractorSynchronizationResult<bool> CheckContractorBankAccountInTaxPayerRegistry(int contractorId, int accountId, bool flatFile, DateTime validAt)
        {
            string nip = contractorsRepository.GetNip(contractorId);
            // Loads all accounts of the contractor and picks the one with accountId, so an id that
            // belongs to another contractor counts as missing.
            var account = contractorsRepository.GetBankAccounts(contractorId).FirstOrDefault(a => a.Id == accountId);
            if (nip == null || account == null)
                return null;
            return CheckBankAccount(contractorId, nip, account.AccountNo, flatFile, validAt);
        }

        public ContractorSynchronizationResult<bool> CheckContractorBankAccountInTaxPayerRegistry(int contractorId, int accountId)
        {
            // Defaults to the web service and the current day.
            return CheckContractorBankAccountInTaxPayerRegistry(contractorId, accountId, false, DateTime.Now);
        }

        public ContractorSynchronizationResult<bool> CheckContractorBankAccountInTaxPayerRegistry(string contractorId, string accountNo, bool flatFile, DateTime validAt)
        {
            // Throws FormatException when contractorId is not a whole number; the account number
            // is checked as given, without looking it up among the contractor's accounts.
            int id = int.Parse(contractorId);
            string nip = contractorsRepository.GetNip(id);
            if (nip == null)
                return null;
            return CheckBankAccount(id, nip, accountNo, flatFile, validAt);
        }

        /// <summary>True when every account of the contractor is the NIP's; null for a contractor without a NIP or accounts.</summary>
        public ContractorSynchronizationResult<bool> CheckContractorBankAccountsInTaxPayerRegistry(int contractorId, bool flatFile, DateTime validAt)
        {
            string nip = contractorsRepository.GetNip(contractorId);
            var accounts = contractorsRepository.GetBankAccounts(contractorId);
            if (nip == null || accounts.Count == 0)
                return null;

            // ToList makes every account get checked and saved exactly once, before the three
            // aggregates below read the list.
            var checks = accounts.Select(a => CheckBankAccount(contractorId, nip, a.AccountNo, flatFile, validAt)).ToList();
            // An unanswered check has ResultData false, so it makes the whole result false, and
            // Max skips null check times. E.g. one account answered true at 10:00 and one failing
            // with WebException give ResultData false, CheckTime 10:00 and
            // AreNotCheckedTodayBankAccounts true; BankAccountNumber stays unset.
            return new ContractorSynchronizationResult<bool>
            {
                ResultData = checks.All(c => c.ResultData),
                CheckTime = checks.Max(c => c.CheckTime),
                AreNotCheckedTodayBankAccounts = checks.Any(c => c.AreNotCheckedTodayBankAccounts)
            };
        }

        public ContractorSynchronizationResult<bool> CheckContractorBankAccountsInTaxPayerRegistry(int contractorId)
        {
            return CheckContractorBankAccountsInTaxPayerRegistry(contractorId, false, DateTime.Now);
        }

        /// <summary>One result for each contractor and account, in order; an account of a contractor without a NIP stays unchecked.</summary>
        public IList<ContractorSynchronizationResult<bool>> CheckContractorsBankAccountsInTaxPayersRegistry(IList<KeyValuePair<int, string>> contractorIdAccountPairs, bool flatFile, DateTime validAt)
        {
            var results = new List<ContractorSynchronizationResult<bool>>();
            // Each pair holds a contractor id and an account number; the NIP is looked up again
            // for each pair, even when the same contractor repeats.
            foreach (var pair in contractorIdAccountPairs)
            {
                string nip = contractorsRepository.GetNip(pair.Key);
                results.Add(nip == null
                    ? new ContractorSynchronizationResult<bool> { BankAccountNumber = pair.Value, AreNotCheckedTodayBankAccounts = true }
                    : CheckBankAccount(pair.Key, nip, pair.Value, flatFile, validAt));
            }
            return results;
        }

        public IList<ContractorSynchronizationResult<bool>> CheckContractorsBankAccountsInTaxPayersRegistry(IList<KeyValuePair<int, string>> contractorIdAccountPairs)
        {
            return CheckContractorsBankAccountsInTaxPayersRegistry(contractorIdAccountPairs, false, DateTime.Now);
        }

        private ContractorSynchronizationResult<bool> CheckBankAccount(int contractorId, string nip, string accountNo, bool flatFile, DateTime validAt)
        {
            // The account number is set first, so even a failed check tells which account it was
            // about.
            var result = new ContractorSynchronizationResult<bool> { BankAccountNumber = accountNo };
            try
            {
                // flatFile chooses between the flat file check and the web service check; both get
                // only the date of validAt.
                result.ResultData = flatFile
                    ? taxPayerRegistryService.CheckBankAccountInFlatFile(nip, accountNo, validAt.Date)
                    : taxPayerRegistryService.CheckBankAccount(nip, accountNo, validAt.Date);
                // CheckTime is set before the insert because the insert stores it; the row is
                // written only after the registry answered.
                result.CheckTime = DateTime.Now;
                bankAccountChecksRepository.Add(contractorId, nip, accountNo, validAt.Date, result.CheckTime.Value, result.ResultData, flatFile);
            }
            catch (WebException)
            {
                // A WebException from either check leaves ResultData false and CheckTime null, and
                // nothing is saved.
                result.AreNotCheckedTodayBankAccounts = true;
            }
            return result;
        }
    }
}
