using System;
using System.Collections.Generic;
using System.Linq;

namespace Sage.PL.SDrive.Defs
{
    /// <summary>
    /// Labels of a drive archive: the fixed prefixes and the look-up of their values
    /// </summary>
    public class Labels
    {
        public const string GroupPrefix = "SMF_";
        /// <summary>
        /// Prefix of the custom labels, written as Prefix + "code#value"
        /// </summary>
        public const string Prefix = "SD_CL:";
        public const string SdDocDate = "SD_DOCDATE:";
        public const string SdDocKind = "SD_DOCKIND:";
        public const string SdDocNumber = "SD_DOCNUMBER:";
        public const string SdOriginalName = "SD_ORIGINALNAME:";
        public const string SdState = "SD_STATE:";
        public const string SdVersion = "SD_VERSION:";
        public const string SdAcceptedVersion = "SD_ACCEPTEDVERSION:";
        public const string SdContractorName = "SD_CONTRACTORNAME:";
        public const string SdContractorNIP = "SD_CONTRACTORNIP:";
        public const string SdNetto = "SD_NETTO:";
        public const string SdBrutto = "SD_BRUTTO:";
        public const string SdEvidenceNumberFK = "SD_EVIDENCENUMBERFK:";
        public const string SdEvidenceNumberExternal = "SD_EVIDENCENUMBEREXTERNAL:";
        public const string SdDocumentExternalLink = "SD_DOCUMENTEXTERNALLINK:";
        public const string SdDocumentAqcuireDate = "SD_DOCUMENTAQCUIREDATE:";

        private static readonly string[] predefined = { GroupPrefix, SdDocDate, SdDocKind, SdDocNumber, SdOriginalName, SdState, SdVersion,
            SdAcceptedVersion, SdContractorName, SdContractorNIP, SdNetto, SdBrutto, SdEvidenceNumberFK, SdEvidenceNumberExternal,
            SdDocumentExternalLink, SdDocumentAqcuireDate };

        public List<string> LabelsList { get; private set; }

        public Labels(List<string> labels)
        {
            this.LabelsList = labels ?? new List<string>();
        }

        /// <summary>
        /// The text after the prefix of the first label that has it, empty when none has it
        /// </summary>
        public string GetValueFromLabel(string prefix)
        {
            var label = this.LabelsList.FirstOrDefault(x => x.StartsWith(prefix, StringComparison.Ordinal));
            return label == null ? string.Empty : label.Substring(prefix.Length);
        }

        /// <summary>
        /// The labels without the group label and the fixed ones
        /// </summary>
        public Labels RemovePredefinedLabels()
        {
            return new Labels(this.LabelsList.Where(x => !predefined.Any(p => x.StartsWith(p, StringComparison.Ordinal))).ToList());
        }
    }
}
