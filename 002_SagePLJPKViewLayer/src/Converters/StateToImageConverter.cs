/*
 * Chooses the status icon for a JPK record from bound values: a JpkStatus, an error code and, for
 * UPO authorization, metadata and signed metadata strings. Convert first maps the status to an
 * image, reading the metadata only for validated and send-error states. The error code can then
 * replace that choice. Images load as pack URIs from the view layer assembly's Resources folder,
 * so each file name must exist there as a resource. ConvertBack throws, so bindings must be
 * one-way.
 */
using System;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.Windows;
using Sage.PL.JPK.ApplicationLayer.Domain;

namespace Sage.PL.JPK.ViewLayer.Converters
{
    public class StateToImageConverter : IMultiValueConverter
    {
        /// <summary>
        /// Expects at least five bound values: state, error code, authorization type, metadata,
        /// signed metadata; unset state falls back to None and unset code to zero.
        /// </summary>
        public object Convert(object[] values, System.Type targetType, object parameter,

System.Globalization.CultureInfo culture)
        {
            JpkStatus state = (values[0] != DependencyProperty.UnsetValue ? (JpkStatus)values[0] : JpkStatus.None);
            short errorCode = 0;
            if (values[1] != DependencyProperty.UnsetValue)
            {
                errorCode = (short)values[1];
            }

            BitmapImage image = null;
            switch (state)
            {
                case JpkStatus.DocumentValidated:
                    {
                        // A validated document shows the metadata icon only with UPO authorization
                        // and at least one non-empty metadata value. Signed metadata is checked
                        // first; otherwise the document has no icon.
                        if (values[2] != DependencyProperty.UnsetValue && (AuthorizationType)values[2] == AuthorizationType.UPO)
                        {
                            if (values[4] != DependencyProperty.UnsetValue && !string.IsNullOrEmpty((string)values[4]))
                            {
                                image = GetImage("metadata_16.png");
                            }
                            else if (values[3] != DependencyProperty.UnsetValue && !string.IsNullOrEmpty((string)values[3]))
                            {
                                image = GetImage("metadata_16.png");
                            }

                        }
                        break;
                    }
                case JpkStatus.SendRecipientAccepted:
                    {
                        image = GetImage("Validate16.png");
                        break;
                    }
                case JpkStatus.SentToClient:
                    {
                        image = GetImage("Sent32.png");
                        break;
                    }
                case JpkStatus.ReceiveConfirmation:
                    {
                        image = GetImage("new_confirm_16.png");
                        break;
                    }
                case JpkStatus.ErrorOccurred:
                    {
                        image = GetImage("error16.png");
                        break;
                    }
                case JpkStatus.ErrorDuringGeneratingJpk:
                    {
                        image = GetImage("warning16.png");
                        break;
                    }

                // Created documents share the warning icon with generation errors.
                case JpkStatus.DocumentCreated:
                    {
                        image = GetImage("warning16.png");
                        break;
                    }
                case JpkStatus.SendStarted:
                    {
                        image = GetImage("sending16.png");
                        break;
                    }
                case JpkStatus.SendError:
                    {
                        // UPO authorization together with non-empty metadata takes the first
                        // branch; any other combination goes to the else.
                        if (values[2] != DependencyProperty.UnsetValue && (AuthorizationType)values[2] == AuthorizationType.UPO
                        && values[3] != DependencyProperty.UnsetValue && !string.IsNullOrEmpty((string)values[3]))
                        {
                            if (values[4] != DependencyProperty.UnsetValue && !string.IsNullOrEmpty((string)values[4]))
                            {
                                image = GetImage("Warning16.png");
                            }
                            else
                            {
                                image = GetImage("Warning16.png");
                            }
                        }
                        else
                        {
                            image = GetImage("warning16.png");
                        }



                        break;
                    }

                // None and any other state give no icon unless the error code below overrides
                // it.
                default:
                    {
                        break;
                    }
            }

            // The error code checks run after the switch and override any state icon: code 300
            // gives the no-document image whatever the state.
            if (errorCode == 300)
            {
                image = GetImage("NoDoc.png");
            }

            // Codes of 400 or more give the warning icon, while other codes below 400 keep the
            // state's icon. For example, code 450 with SentToClient shows the warning image
            // instead of the sent image.
            if (errorCode >= 400)
            {
                image = GetImage("warning16.png");
            }

            return image;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter,

System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// Builds a new BitmapImage on each call from an absolute pack URI. For example,
        /// "error16.png" resolves to component/Resources/error16.png in the Sage.PL.JPK.ViewLayer
        /// assembly.
        /// </summary>
        private BitmapImage GetImage(string value)
        {
            return new BitmapImage(new Uri(string.Format("pack://application:,,,/Sage.PL.JPK.ViewLayer;component/Resources/{0}", value), UriKind.Absolute));
        }
    }
}
