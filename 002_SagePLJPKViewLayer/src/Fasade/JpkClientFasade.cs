/*
 * Static entry points that give callers JPK settings: GetPath returns the configured documents
 * folder, and the two Manage methods open modal settings windows.
 */
using Sage.PL.JPK.ViewLayer.Windows;
using Sage.PL.JPK.ViewLayer.ViewModels;
using Sage.PL.JPK.ApplicationLayer.Domain;

namespace Sage.PL.JPK.ViewLayer.Fasade
{
    public class JpkClientFasade
    {
        public static string GetPath()
        {
            // When no settings are stored, defaults are created and saved first, so later reads
            // find them and the path returned is the default one.
            JpkSettingsService jpkSettingsService = new JpkSettingsService();
            SendJpkSettings jpkSettings = jpkSettingsService.ReadSettings();
            if (jpkSettings == null)
            {
                jpkSettings = jpkSettingsService.GetDefaultSettings();
                jpkSettingsService.SaveSettings(jpkSettings);
            }

            return jpkSettings.DocumentsPath;
        }

        public static void ManagePath()
        {
            PathToJpkDirectoryWindow pathToJpkWindow = new PathToJpkDirectoryWindow(new JpkDirectorySettingsViewModel(new JpkSettingsService()));
            pathToJpkWindow.ShowDialog();
        }

        public static void ManageSign()
        {
            JpkSignSettingsWindow signSettingsWindow = new JpkSignSettingsWindow(new JpkSignSettingsViewModel(new JpkSettingsService()));
            signSettingsWindow.ShowDialog();
        }
    }
}
