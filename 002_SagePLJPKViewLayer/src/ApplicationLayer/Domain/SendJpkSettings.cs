using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace Sage.PL.JPK.ApplicationLayer.Domain
{
    /// <summary>Stored JPK settings: the documents folder and the folders used before, the certificate store,
    /// the sending type and the gateway.</summary>
    public class SendJpkSettings
    {
        public string DocumentsPath { get; set; }
        public List<string> DocumentsPathsArchivalList { get; set; } = new List<string>();
        public StoreLocation StoreLocation { get; set; }
        public StoreName StoreName { get; set; }
        public ControlType ControlType { get; set; }
        public GateType GateType { get; set; }
    }
}
