/*
 * Adapts IContractorsSynchronizationService to the Symfonia common interface with the same
 * conversions as ContractorChecksUIServiceCMN. It calls the synchronization service directly
 * rather than going through ContractorChecksUIService, so none of that class's option dialogs or
 * saved settings are involved. A null result from the wrapped service is returned as null, and the
 * single-contractor method returns nothing.
 */
using Sage.PL.Subjects.Interfaces.Contractors.DTO;
using Sage.PL.Subjects.Interfaces.Contractors.Services;
using System;
using System.Collections.Generic;
using Symfonia.Common.Subjects.Contractors;

namespace Sage.PL.Forte.Subjects.Module.Providers
{
    public class SynchronizationInTaxPayerRegistryServiceCMN : Symfonia.Common.Subjects.Interfaces.ISynchronizationInTaxPayerRegistryServiceCMN
    {
        private IContractorsSynchronizationService contractorsSynchronizationService;
        
        public SynchronizationInTaxPayerRegistryServiceCMN(IContractorsSynchronizationService contractorsSynchronizationService)
        {
            this.contractorsSynchronizationService = contractorsSynchronizationService;
        }

        public Tuple<bool, DateTime?> CheckContractorBankAccountInTaxPayerRegistry(int contractorId, int accountId)
        {
            var result = contractorsSynchronizationService.CheckContractorBankAccountInTaxPayerRegistry(contractorId, accountId);
            if (result == null)
                return null;

            // ResultData becomes Item1 and CheckTime becomes Item2.
            return new Tuple<bool, DateTime?>(
                result.ResultData,
                result.CheckTime
                );
        }

        public void CheckContractorBankAccountsInTaxPayerRegistry(int contractorId)
        {
            // The service's return value is dropped, so the caller gets no result.
            contractorsSynchronizationService.CheckContractorBankAccountsInTaxPayerRegistry(contractorId);  
        }

        public IList<ContractorSynchronizationResultCMN<bool>> CheckContractorBankAccountsInTaxPayersRegistry(IList<KeyValuePair<int, string>> contractorIdAccountPairs)
        {
            var result = contractorsSynchronizationService.CheckContractorsBankAccountsInTaxPayersRegistry(contractorIdAccountPairs);
            if (result == null)
                return null;

            var resultCMN = new List<ContractorSynchronizationResultCMN<bool>>();
            // Builds one CMN item per result, in the same order; an empty input list gives an
            // empty output list.
            foreach (var item in result)
            {
                resultCMN.Add(new ContractorSynchronizationResultCMN<bool>(
                    item.ResultData,
                    item.BankAccountNumber,
                    item.AreNotCheckedTodayBankAccounts,
                    item.CheckTime
                    ));
            }
            return resultCMN;
        }
    }
}
