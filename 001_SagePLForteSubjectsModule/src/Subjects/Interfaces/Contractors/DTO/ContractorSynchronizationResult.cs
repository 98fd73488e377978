using System;

namespace Sage.PL.Subjects.Interfaces.Contractors.DTO
{
    /// <summary>
    /// The result of a check in the taxpayer registry. CheckTime is null when the registry gave no answer, so
    /// nothing was checked.
    /// </summary>
    public class ContractorSynchronizationResult<T>
    {
        public T ResultData { get; set; }
        public DateTime? CheckTime { get; set; }
        /// <summary>The checked account, for a bank account check.</summary>
        public string BankAccountNumber { get; set; }
        /// <summary>True when an account of the check got no answer and so stays unchecked today.</summary>
        public bool AreNotCheckedTodayBankAccounts { get; set; }
    }
}
