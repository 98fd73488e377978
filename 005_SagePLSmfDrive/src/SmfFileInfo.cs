/*
 * Holds the document data of a drive file as settable properties and implements IFile, so that
 * GenerateSmfFileName and SdFileRecord.IsCopiedFrom can compare it with a stored record. It has
 * two properties beyond IFile: OriginalName and FileCreationDate.
 */
using System;
using System.Collections.Generic;
using Sage.PL.SDrive.Defs;

namespace Sage.PL.SmfDrive
{
    /// <summary>
    /// A file of the drive, read from its archive's labels.
    /// </summary>
    public class SmfFileInfo : IFile
    {
        /// <summary>
        /// Null when the file has no archive identifier, and reading Value then throws.
        /// </summary>
        public Guid? ArchiveUUID { get; set; }
        public DateTime DocumentDate { get; set; }
        public DocumentKind DocumentKind { get; set; }
        public string DocumentNumber { get; set; }
        /// <summary>
        /// The last part of the name that GenerateSmfFileName builds, after the date, kind number,
        /// document number and version.
        /// </summary>
        public string FileName { get; set; }
        public string OriginalName { get; set; }
        public DateTime FileCreationDate { get; set; }
        public DocumentState State { get; set; }
        public int Version { get; set; }
        public int AcceptedVersion { get; set; }
        public string ContractorName { get; set; }
        public string ContractorNIP { get; set; }
        public decimal Netto { get; set; }
        public decimal Brutto { get; set; }
        public string EvidenceNumberFK { get; set; }
        public string EvidenceNumberExternal { get; set; }
        public string DocumentExternalLink { get; set; }
        public DateTime DocumentAqcuireDate { get; set; }
        /// <summary>
        /// May be null, and GetCustomLabelsFromDict2ListOfStrings then gives an empty list.
        /// </summary>
        public Dictionary<string, string> CustomLabels { get; set; }
    }
}
