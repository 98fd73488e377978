using Sage.PL.JPK.ApplicationLayer.Interface;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace Sage.PL.JPK.ViewLayer.ViewModels
{
    /// <summary>
    /// Signing settings: the certificate store that the signing certificate is taken from.
    /// </summary>
    public class JpkSignSettingsViewModel : CertificateStoreSettingsViewModel
    {
        public JpkSignSettingsViewModel(IJpkSettingsService jpkSettingsService) : base(jpkSettingsService)
        {
        }

        /// <summary>The certificates of the chosen store, opened read-only.</summary>
        public List<X509Certificate2> Certificates
        {
            get
            {
                using (X509Store store = new X509Store(storeName, storeLocation))
                {
                    store.Open(OpenFlags.ReadOnly);
                    return store.Certificates.Cast<X509Certificate2>().ToList();
                }
            }
        }
    }
}
