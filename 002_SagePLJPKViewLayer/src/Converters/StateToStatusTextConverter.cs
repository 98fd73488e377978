/*
 * Builds the status text shown for a JPK record from a WPF multi-binding that supplies a status,
 * an authorization type, two strings and an ePUAP action. Most statuses map to their enum string
 * value; Accepted and Finished can return fixed texts when the authorization is UPO.
 */
using Sage.PL.JPK.ApplicationLayer.Domain;
using Sage.PL.JPK.ApplicationLayer.Helpers;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Sage.PL.JPK.ViewLayer.Converters
{
    public class StateToStatusTextConverter: IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // An unresolved binding slot becomes None, so the default branch returns that enum's
            // string; any other value must be a boxed JpkStatus.
            JpkStatus status = values[0] != DependencyProperty.UnsetValue ? (JpkStatus)values[0] : JpkStatus.None;
            switch (status)
            {
                case JpkStatus.Accepted:
                    // Slot 4 is checked before slot 3, so a non-empty slot 4 wins even when both
                    // are set.
                    if (values[2] != DependencyProperty.UnsetValue && (AuthorizationType)values[2] == AuthorizationType.UPO)
                    {
                        if (values[4] != DependencyProperty.UnsetValue && !String.IsNullOrEmpty((string)values[4]))
                        {
                            return "Metadane podpisane";
                        }
                        if ((values[3] != DependencyProperty.UnsetValue && !String.IsNullOrEmpty((string)values[3])))
                        {
                            return "Metadane wygenerowane";
                        }
                    }
                    return EnumHelper.GetStringValue(status);
                case JpkStatus.Finished:
                    if (values[2] != DependencyProperty.UnsetValue && (AuthorizationType)values[2] == AuthorizationType.UPO)
                    {
                        // Under UPO, only the Send action gives the fixed text; any other or unset
                        // action gives the enum text.
                        if (values[5] != DependencyProperty.UnsetValue && (JpkEpuapAction) values[5] == JpkEpuapAction.Send)
                        {
                            return "Niewygenerowane";
                        }
                        else
                        {
                            return EnumHelper.GetStringValue(status);
                        }
                    }
                    return EnumHelper.GetStringValue(status);
                default:
                    return EnumHelper.GetStringValue(status);
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // The conversion is one-way only.
            throw new NotSupportedException();
        }
    }
}
