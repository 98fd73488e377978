/*
 * Lets the user pick how documents are sent, periodically or on demand, from a two-entry
 * enum-to-label map, and stores the pick in the inherited controlType value. The constructor
 * preselects the entry that matches the value already held. IDataErrorInfo reports a message for
 * SelectedControlType only while showErrors is set and the key is ControlType.Z. Validate itself
 * accepts any state.
 */
using DevExpress.Mvvm;
using Sage.PL.JPK.ApplicationLayer.Domain;
using Sage.PL.JPK.ApplicationLayer.Interface;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Sage.PL.JPK.ViewLayer.ViewModels
{
    public class ControlTypeSettingsViewModel : BaseSettingsViewModel, IDataErrorInfo
    {
        bool showErrors;
        public Dictionary<ControlType, string> ControlTypes { get; set; }

        KeyValuePair<ControlType, string> selectedControlType;
        public KeyValuePair<ControlType, string> SelectedControlType
        {
            get { return selectedControlType; }
            set
            {
                // Only a different key updates the stored controlType and notifies. Reassigning
                // the same key is ignored.
                if (selectedControlType.Key != value.Key)
                {
                    selectedControlType = value;
                    controlType = selectedControlType.Key;
                    OnPropertyChanged("SelectedControlType");
                }
            }
        }

        public ControlTypeSettingsViewModel(IJpkSettingsService jpkSettingsService) : base(jpkSettingsService)
        {
            ControlTypes = new Dictionary<ControlType, string>();
            ControlTypes.Add(ControlType.periodic, "Cykliczne przesyłanie dokumentów");
            ControlTypes.Add(ControlType.on_demand, "Przesyłanie na żądanie w ramach kontroli");
            // If the stored value is neither listed type, FirstOrDefault returns the default pair,
            // whose key equals the unset field's key, so the setter leaves the selection as it is.
            SelectedControlType = ControlTypes.Where(x => x.Key == controlType).FirstOrDefault();
        }

        public override bool Validate()
        {
            return true;
        }

        #region IDataErrorInfo Members

        public string Error
        {
            get { return null; }
        }

        public string this[string columnName]
        {
            get
            {
                // While showErrors is false, every column reports no error, so nothing is flagged
                // until the flag is raised.
                if (showErrors)
                {
                    if (columnName == "SelectedControlType")
                    {
                        if (selectedControlType.Key == ControlType.Z)
                        {
                            return "Ustaw typ wysyłki";
                        }
                        else
                        {
                            return null;
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
        }

        #endregion
    }
}
