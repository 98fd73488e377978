using System;
using Sage.PL.Subjects.Interfaces.TaxPayer.DTO;

namespace Sage.PL.Subjects.Interfaces.TaxPayer.Services
{
    /// <summary>The taxpayer registry (the VAT white list); a registry that does not answer throws WebException.</summary>
    public interface ITaxPayerRegistryService
    {
        TaxPayerDataDTO SearchSubject(string nip, DateTime date);
        /// <summary>Whether the account is the NIP's on the day, asked of the web service.</summary>
        bool CheckBankAccount(string nip, string accountNo, DateTime date);
        /// <summary>Whether the account is the NIP's on the day, by the day's flat file.</summary>
        bool CheckBankAccountInFlatFile(string nip, string accountNo, DateTime date);
    }
}
