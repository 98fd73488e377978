/*
 * Adapts IContractorChecksUIService to the Symfonia common interface. Each method forwards its
 * arguments to the wrapped service and turns the returned ContractorSynchronizationResult objects
 * into a tuple or into ContractorSynchronizationResultCMN items. A null result from the wrapped
 * service is handed back as null, not as an empty value.
 */
using Sage.PL.Subjects.Interfaces.Contractors.DTO;
using Sage.PL.Subjects.Interfaces.Contractors.Services;
using System;
using System.Collections.Generic;
using Symfonia.Common.Subjects.Contractors;

namespace Sage.PL.Forte.Subjects.Module.Providers
{
    public class ContractorChecksUIServiceCMN : Symfonia.Common.Subjects.Interfaces.IContractorChecksUIServiceCMN
    {
        private IContractorChecksUIService contractorChecksUIService;

        public ContractorChecksUIServiceCMN(IContractorChecksUIService contractorChecksUIService)
        {
            this.contractorChecksUIService = contractorChecksUIService;
        }

        public Tuple<bool, DateTime?> CheckContractorBankAccountInTaxPayerRegistry(int contractorId, int accountId)
        {
            var result = contractorChecksUIService.CheckContractorBankAccountInTaxPayerRegistry(contractorId, accountId);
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
            // The wrapped call's result is discarded, so the caller learns nothing about the
            // outcome.
            contractorChecksUIService.CheckContractorBankAccountsInTaxPayerRegistry(contractorId);
        }

        public IList<ContractorSynchronizationResultCMN<bool>> CheckContractorBankAccountsInTaxPayersRegistry(IList<KeyValuePair<int, string>> contractorIdAccountPairs)
        {
            var result = contractorChecksUIService.CheckContractorsBankAccountsInTaxPayersRegistry(contractorIdAccountPairs);
            if (result == null)
                return null;

            var resultCMN = new List<ContractorSynchronizationResultCMN<bool>>();
            // Builds one CMN item per result, in the same order, so an empty result list gives an
            // empty list rather than null.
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
