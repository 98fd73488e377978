/*
 * Lets the user choose between the production Ministry of Finance gateway and a test gateway, and
 * keeps the choice in the inherited gateType value. Selection, preselection and error reporting
 * follow the same pattern as the control-type settings. The setter compares keys, the constructor
 * looks up the stored value, and a message appears for SelectedGateType only while showErrors is
 * set and the key is GateType.Z.
 */
using DevExpress.Mvvm;
using Sage.PL.JPK.ApplicationLayer.Domain;
using Sage.PL.JPK.ApplicationLayer.Interface;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Sage.PL.JPK.ViewLayer.ViewModels
{
    public class GateTypeSettingsViewModel : BaseSettingsViewModel, System.ComponentModel.IDataErrorInfo
    {
        bool showErrors;
        public Dictionary<GateType, string> GateTypes { get; set; }

        KeyValuePair<GateType, string> selectedGateType;
        public KeyValuePair<GateType, string> SelectedGateType
        {
            get { return selectedGateType; }
            set
            {
                // Reassigning the same key is ignored, so gateType changes and the event fires
                // only on a real change.
                if (selectedGateType.Key != value.Key)
                {
                    selectedGateType = value;
                    gateType = selectedGateType.Key;
                    OnPropertyChanged("SelectedGateType");
                }
            }
        }

        public GateTypeSettingsViewModel(IJpkSettingsService jpkSettingsService) : base(jpkSettingsService)
        {
            GateTypes = new Dictionary<GateType, string>();
            GateTypes.Add(GateType.Production, "Bramka Ministerstwa Finansów");
            GateTypes.Add(GateType.Test, "Bramka testowa");
            // An unlisted stored value yields the default pair, which the setter treats as no
            // change.
            SelectedGateType = GateTypes.Where(x => x.Key == gateType).FirstOrDefault();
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
                if (showErrors)
                {
                    if (columnName == "SelectedGateType")
                    {
                        // Reads the property rather than the field; both return the same pair.
                        if (SelectedGateType.Key == GateType.Z)
                        {
                            return "Ustaw bramkę";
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
