/*
 * Offers the choice of a Windows certificate store location and store name as two label-to-enum
 * maps for combo boxes, and writes each selection into the inherited storeLocation and storeName
 * values. The constructor builds both maps and preselects the entries that match the values the
 * base class already holds. Changing either selection also raises a change for Certificates, so
 * bound certificate lists refresh. Validate accepts any state.
 */
using Sage.PL.JPK.ApplicationLayer.Interface;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace Sage.PL.JPK.ViewLayer.ViewModels
{
    public class CertificateStoreSettingsViewModel : BaseSettingsViewModel
    {
        /// <summary>
        /// Sorted by the Polish label, so the combo lists entries in label order, not in the order
        /// they are added.
        /// </summary>
        public SortedDictionary<string, StoreLocation> StoreLocations { get; set; }
        public SortedDictionary<string, StoreName> StoreNames { get; set; }

        KeyValuePair<string, StoreLocation> selectedStoreLocation;
        public KeyValuePair<string, StoreLocation> SelectedStoreLocation
        {
            get { return selectedStoreLocation; }
            set
            {
                // Compares keys only, so setting the same label again raises no notifications and
                // leaves storeLocation untouched.
                if (selectedStoreLocation.Key != value.Key)
                {
                    selectedStoreLocation = value;
                    storeLocation = value.Value;
                    OnPropertyChanged("SelectedStoreLocation");
                    OnPropertyChanged("Certificates");
                }
            }
        }

        KeyValuePair<string, StoreName> selectedStoreName;
        public KeyValuePair<string, StoreName> SelectedStoreName
        {
            get { return selectedStoreName; }
            set
            {
                if (selectedStoreName.Key != value.Key)
                {
                    selectedStoreName = value;
                    storeName = value.Value;
                    OnPropertyChanged("SelectedStoreName");
                    OnPropertyChanged("Certificates");
                }
            }
        }

        public CertificateStoreSettingsViewModel(IJpkSettingsService jpkSettingsService) : base(jpkSettingsService)
        {
            InitCombo();
        }

        private void InitCombo()
        {
            StoreLocations = new SortedDictionary<string, StoreLocation>();
            StoreNames = new SortedDictionary<string, StoreName>();
            StoreLocations["Użytkownika"] = StoreLocation.CurrentUser;
            StoreLocations["Lokalny komputer"] = StoreLocation.LocalMachine;
            // Written to the field, bypassing the setter, so no change events fire during
            // construction. If no entry matches the stored location, FirstOrDefault gives a pair
            // with a null key.
            selectedStoreLocation = StoreLocations.FirstOrDefault(x => x.Value == storeLocation);

            StoreNames["Inne osoby"] = StoreName.AddressBook;
            StoreNames["Zaufane główne urzędy certyfikacji"] = StoreName.AuthRoot;
            StoreNames["Zaufane pośrednie urzędy certyfikacji"] = StoreName.CertificateAuthority;
            StoreNames["Osobiste"] = StoreName.My;
            StoreNames["Zaufane urzędy certyfikacji"] = StoreName.Root;
            StoreNames["Osoby zaufane"] = StoreName.TrustedPeople;
            StoreNames["Wystawcy zaufani"] = StoreName.TrustedPublisher;
            // Goes through the setter. When no entry matches, the null-key default equals the
            // unset field, so the setter sees no change and the selection stays empty.
            SelectedStoreName = StoreNames.FirstOrDefault(x => x.Value == storeName);
        }

        public override bool Validate()
        {
            return true;
        }
    }
}
