/*
 * Builds a JPK record's tooltip from seven bound values, in order: error description, error code,
 * general error description, message, authorization type, metadata and signed metadata. The error
 * fields choose the base text, and metadata lines are appended only for UPO authorization. Unset
 * slots count as null or zero; any other value must match its cast. ConvertBack throws, so
 * bindings must be one-way.
 */
using System;
using System.Windows.Data;
using Sage.PL.JPK.ApplicationLayer.Domain;
using System.Globalization;
using System.Windows;

namespace Sage.PL.JPK.ViewLayer.Converters
{
    public class JpkRecordToTooltipConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType,
            object parameter, CultureInfo culture)
        {
            string errorDescription = values[0] != DependencyProperty.UnsetValue ? (string)values[0] : null;
            short errorCode = 0;
            if (values[1] != DependencyProperty.UnsetValue)
            {
                errorCode = (short)values[1];
            }
            string generalErrorDescription = values[2] != DependencyProperty.UnsetValue ? (string)values[2] : null;
            string message = values[3] != DependencyProperty.UnsetValue ? (string)values[3] : null;
            string result = string.Empty;

            // Example: code 12 with description "Bad NIP" and general description "See log" gives
            // "12 - Bad NIP", a newline, then "See log".
            if (!string.IsNullOrEmpty(errorDescription) && errorCode != 0)
            {
                result = string.Format("{0} - {1}", errorCode, errorDescription);
                if (!string.IsNullOrEmpty(generalErrorDescription))
                {
                    result = result + "\n" + generalErrorDescription;
                }
            }
            else if (string.IsNullOrEmpty(generalErrorDescription) && string.IsNullOrEmpty(errorDescription))
            {
                result = message;
            }
            else if (!string.IsNullOrEmpty(errorDescription))
            {
                // The code is zero here; when only the general description is set, no branch
                // matches and the text stays empty.
                result = errorDescription;
            }

            // Each non-blank metadata value adds its own labelled line, with metadata before
            // signed metadata.
            if (values[4] != DependencyProperty.UnsetValue && (AuthorizationType)values[4]==AuthorizationType.UPO)
            {
                string metadata = values[5] != DependencyProperty.UnsetValue ? (string)values[5] : null;
                string metadataSigned = values[6] != DependencyProperty.UnsetValue ? (string)values[6] : null;

                if (!string.IsNullOrWhiteSpace(metadata))
                {
                    result = string.Format("{0}\nMetadane: '{1}'", result, metadata);
                }

                if (!string.IsNullOrWhiteSpace(metadataSigned))
                {
                    result = string.Format("{0}\nPodpisane Metadane: '{1}'", result, metadataSigned);
                }
            }


            return result;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();

        }
    }
}
