using System;
using System.Collections.Generic;

namespace Sage.PL.SDrive.Defs
{
    /// <summary>
    /// A document file as the drive describes it by its labels.
    /// </summary>
    public interface IFile
    {
        Guid? ArchiveUUID { get; }
        DateTime DocumentDate { get; }
        DocumentKind DocumentKind { get; }
        string DocumentNumber { get; }
        string FileName { get; }
        DocumentState State { get; }
        int Version { get; }
        int AcceptedVersion { get; }
        string ContractorName { get; }
        string ContractorNIP { get; }
        decimal Netto { get; }
        decimal Brutto { get; }
        string EvidenceNumberFK { get; }
        string EvidenceNumberExternal { get; }
        string DocumentExternalLink { get; }
        DateTime DocumentAqcuireDate { get; }
        /// <summary>
        /// Labels beyond the fixed set, code to value
        /// </summary>
        Dictionary<string, string> CustomLabels { get; }
    }
}
