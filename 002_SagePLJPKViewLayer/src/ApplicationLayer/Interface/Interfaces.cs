using System.Collections.Generic;
using Sage.PL.JPK.ApplicationLayer.Domain;

namespace Sage.PL.JPK.ApplicationLayer.Interface
{
    public interface IJpkSettingsService
    {
        SendJpkSettings ReadSettings();
        SendJpkSettings GetDefaultSettings();
        void SaveSettings(SendJpkSettings settings);
    }

    public static class JpkSettingsServiceExtensions
    {
        /// <summary>The stored settings, or the defaults when none are stored yet.</summary>
        public static SendJpkSettings ReadSettingsOrDefault(this IJpkSettingsService service)
        {
            return service.ReadSettings() ?? service.GetDefaultSettings();
        }
    }

    /// <summary>The documents folders used before.</summary>
    public interface IArchivalPathSettings
    {
        List<string> GetPaths();
        void SavePaths(List<string> paths);
    }

    /// <summary>Kind of the taxpayer's identifier.</summary>
    public enum TaxIdentifierType
    {
        NIP,
        PESEL
    }
}
