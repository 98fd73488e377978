using System;

namespace Sage.PL.Subjects.Interfaces.Contractors.DTO
{
    /// <summary>A row of the contractors card index.</summary>
    public class ContractorsCardIndexDTO
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string Nip { get; set; }
    }

    /// <summary>A row of the card index of bank account checks in the taxpayer registry.</summary>
    public class WhiteListChecksCardIndexDTO
    {
        public int Id { get; set; }
        public int ContractorId { get; set; }
        public string Nip { get; set; }
        public string AccountNo { get; set; }
        public DateTime ValidAt { get; set; }
        public DateTime CheckTime { get; set; }
        public bool Assigned { get; set; }
        public bool FlatFile { get; set; }
    }

    /// <summary>A row of the card index of VAT status checks in the taxpayer registry.</summary>
    public class VatPayerChecksCardIndexDTO
    {
        public int Id { get; set; }
        public int? ContractorId { get; set; }
        public string Nip { get; set; }
        public string Name { get; set; }
        /// <summary>Null when the registry does not hold the NIP.</summary>
        public string StatusVat { get; set; }
        public DateTime ValidAt { get; set; }
        public DateTime CheckTime { get; set; }
        public string RequestId { get; set; }
    }
}
