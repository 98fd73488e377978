using System;

namespace Sage.PL.Subjects.Interfaces.TaxPayer.DTO
{
    /// <summary>The registry's answer for a NIP on a day; Name and StatusVat are null when it does not hold the NIP.</summary>
    public class TaxPayerDataDTO
    {
        public string Nip { get; set; }
        public DateTime ValidAt { get; set; }
        public string Name { get; set; }
        public string StatusVat { get; set; }
        /// <summary>The registry's identifier of the answer.</summary>
        public string RequestId { get; set; }
    }
}
