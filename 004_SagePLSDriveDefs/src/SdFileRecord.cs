using System;

namespace Sage.PL.SDrive.Defs
{
    /// <summary>
    /// A document file as the local repository stores it.
    /// </summary>
    public class SdFileRecord
    {
        public int Id { get; set; }
        public string FileName { get; set; }
        public DateTime DocumentDate { get; set; }
        /// <summary>
        /// the <see cref="Defs.DocumentKind"/> value of the record
        /// </summary>
        public short DocumentKind { get; set; }
        public string DocumentNumber { get; set; }
        /// <summary>
        /// the <see cref="DocumentState"/> value of the record
        /// </summary>
        public int State { get; set; }
        public short Version { get; set; }
        public short AcceptedVersion { get; set; }
        /// <summary>
        /// the <see cref="Defs.InternalState"/> value of the record
        /// </summary>
        public short InternalState { get; set; }
        public string ContractorName { get; set; }
        public string ContractorNIP { get; set; }
        public decimal Netto { get; set; }
        public decimal Brutto { get; set; }
        public string EvidenceNumberFK { get; set; }
        public string EvidenceNumberExternal { get; set; }
        public string DocumentExternalLink { get; set; }
        public DateTime DocumentAqcuireDate { get; set; }
        /// <summary>
        /// Custom labels as "code#value" entries separated by ';'
        /// </summary>
        public string CustomLabels { get; set; }

        /// <summary>
        /// True when the record describes the same document as the given file
        /// </summary>
        public bool IsCopiedFrom(IFile file)
        {
            return file != null && this.GenerateSmfFileName() == file.GenerateSmfFileName();
        }
    }
}
