using System;
using System.Collections.Generic;
using Sage.PL.Subjects.Interfaces.Contractors.DTO;
using Sage.PL.Subjects.Interfaces.TaxPayer.DTO;

namespace Sage.PL.Subjects.Interfaces.Contractors.Repositories
{
    /// <summary>The contractors of the host's tables.</summary>
    public interface IContractorsRepository
    {
        /// <summary>Null when the contractor does not exist or has no NIP.</summary>
        string GetNip(int contractorId);
        IList<BankAccount> GetBankAccounts(int contractorId);
    }

    /// <summary>The bank account checks in the taxpayer registry.</summary>
    public interface IContractorsBankAccountWhiteListChecksRepository
    {
        void Add(int contractorId, string nip, string accountNo, DateTime validAt, DateTime checkTime, bool assigned, bool flatFile);
    }

    /// <summary>The VAT status checks in the taxpayer registry.</summary>
    public interface IContractorsVatPayerStatusChecksRepository
    {
        void Add(int? contractorId, TaxPayerDataDTO data, DateTime checkTime);
    }
}
