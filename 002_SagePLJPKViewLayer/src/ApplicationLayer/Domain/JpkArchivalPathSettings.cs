/*
 * Stores the list of documents folders used before inside the JPK settings, through
 * IJpkSettingsService. SavePaths reads the whole settings object, replaces only the list and
 * writes everything back, so the other settings keep their stored values.
 */
using System.Collections.Generic;
using Sage.PL.JPK.ApplicationLayer.Interface;

namespace Sage.PL.JPK.ApplicationLayer.Domain
{
    /// <summary>The documents folders used before, kept in the JPK settings.</summary>
    public class JpkArchivalPathSettings : IArchivalPathSettings
    {
        private readonly IJpkSettingsService jpkSettingsService;

        public JpkArchivalPathSettings(IJpkSettingsService jpkSettingsService)
        {
            this.jpkSettingsService = jpkSettingsService;
        }

        public List<string> GetPaths()
        {
            return jpkSettingsService.ReadSettingsOrDefault().DocumentsPathsArchivalList;
        }

        public void SavePaths(List<string> paths)
        {
            var settings = jpkSettingsService.ReadSettingsOrDefault();
            settings.DocumentsPathsArchivalList = paths;
            jpkSettingsService.SaveSettings(settings);
        }
    }
}
