using System;

namespace Sage.PL.Subjects.Interfaces.Contractors.DTO
{
    /// <summary>A contractor's bank account.</summary>
    public class BankAccount
    {
        public int Id { get; set; }
        public Guid Guid { get; set; }
        public string AccountNo { get; set; }
        public bool IsElectronic { get; set; }
        public bool IsActive { get; set; }
        public bool IsVatAccount { get; set; }
        /// <summary>Whether the account was found on the taxpayer registry's white list, and when.</summary>
        public bool WhiteList { get; set; }
        public DateTime? WhiteListDate { get; set; }
    }
}
