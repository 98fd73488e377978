/*
 * Keeps the JPK settings as one XML file, JpkSettings.xml, in ApplicationFolders.SettingsFolder,
 * serialized with XmlSerializer. ReadSettings returns null while the file does not exist.
 * GetDefaultSettings builds a fresh object without touching the file, and SaveSettings overwrites
 * the whole file.
 */
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Serialization;
using Sage.PL.JPK.ApplicationLayer.Helpers;
using Sage.PL.JPK.ApplicationLayer.Interface;

namespace Sage.PL.JPK.ApplicationLayer.Domain
{
    /// <summary>
    /// Keeps the JPK settings in an XML file in the application's settings folder.
    /// </summary>
    public class JpkSettingsService : IJpkSettingsService
    {
        private readonly ApplicationFolders applicationFolders;

        public JpkSettingsService() : this(new ApplicationFolders())
        {
        }

        public JpkSettingsService(ApplicationFolders applicationFolders)
        {
            this.applicationFolders = applicationFolders;
        }

        private string SettingsFile => Path.Combine(applicationFolders.SettingsFolder, "JpkSettings.xml");

        /// <summary>Null when no settings are stored yet.</summary>
        public SendJpkSettings ReadSettings()
        {
            if (!File.Exists(SettingsFile))
                return null;

            // A malformed file makes Deserialize throw InvalidOperationException, which reaches
            // the caller.
            using (var stream = File.OpenRead(SettingsFile))
                return (SendJpkSettings)new XmlSerializer(typeof(SendJpkSettings)).Deserialize(stream);
        }

        public SendJpkSettings GetDefaultSettings()
        {
            // The defaults use the current user's personal certificate store, periodic control and
            // the production gate; nothing is saved here.
            return new SendJpkSettings
            {
                DocumentsPath = applicationFolders.DocumentsFolder,
                StoreLocation = StoreLocation.CurrentUser,
                StoreName = StoreName.My,
                ControlType = ControlType.periodic,
                GateType = GateType.Production
            };
        }

        public void SaveSettings(SendJpkSettings settings)
        {
            // Creates the settings folder on the first save and does nothing when it already
            // exists.
            Directory.CreateDirectory(applicationFolders.SettingsFolder);
            // File.Create truncates an existing file, so the new settings object replaces
            // everything stored before.
            using (var stream = File.Create(SettingsFile))
                new XmlSerializer(typeof(SendJpkSettings)).Serialize(stream, settings);
        }
    }
}
