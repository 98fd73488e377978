using Sage.PL.JPK.ApplicationLayer.Interface;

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
    }
}
