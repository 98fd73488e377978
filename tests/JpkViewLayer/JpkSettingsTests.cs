/*
 * Tests JPK settings persistence, with each test using its own empty application data folder.
 * GetPath writes the default settings on first use and later returns the stored documents path.
 * JpkSettingsService must read back every field it saved. SettingsService keeps layout streams
 * under separate names and gives a null stream for a name never saved.
 */
using System;
using System.IO;
using System.Text;
using Sage.PL.JPK.ApplicationLayer.Domain;
using Sage.PL.JPK.ApplicationLayer.Helpers;
using Sage.PL.JPK.ViewLayer.Fasade;
using Xunit;

namespace Enterprise.Tests.JpkViewLayer
{
    /// <summary>Each test gets an empty application data folder (XDG_CONFIG_HOME under Mono).</summary>
    public class JpkSettingsTests : IDisposable
    {
        /// <summary>
        /// A new GUID per instance gives every test its own folder, since xUnit builds a new class
        /// instance for each test.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The previous value is captured at construction, so Dispose can put it back even if it
        /// was unset.
        /// </summary>
        private readonly string previous = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

        public JpkSettingsTests()
        {
            // This is set before any service is built, so every service in the test resolves its
            // folders under the fresh directory.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", previous);
            // The folder exists only if a test wrote something, so its absence is normal.
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
        }

        [Fact]
        public void GetPath_OnEmptyFolder_SavesDefaults_ThenReadsStoredSettings()
        {
            var service = new JpkSettingsService();
            // An empty folder gives null settings. GetPath then saves the defaults, after which
            // ReadSettings finds them.
            Assert.Null(service.ReadSettings());

            Assert.Equal(service.GetDefaultSettings().DocumentsPath, JpkClientFasade.GetPath());
            Assert.NotNull(service.ReadSettings());

            var settings = service.ReadSettings();
            settings.DocumentsPath = "/srv/jpk";
            service.SaveSettings(settings);
            Assert.Equal("/srv/jpk", JpkClientFasade.GetPath());
        }

        [Fact]
        public void JpkSettingsService_RoundTripsEverySetting()
        {
            var service = new JpkSettingsService(new ApplicationFolders());
            var settings = new SendJpkSettings
            {
                DocumentsPath = "/srv/jpk",
                StoreLocation = System.Security.Cryptography.X509Certificates.StoreLocation.LocalMachine,
                StoreName = System.Security.Cryptography.X509Certificates.StoreName.Root,
                ControlType = ControlType.on_demand,
                GateType = GateType.Test
            };
            settings.DocumentsPathsArchivalList.Add("/srv/old");
            service.SaveSettings(settings);

            // A new service instance reads the values, so they come from storage and not from the
            // object saved above.
            var read = new JpkSettingsService().ReadSettings();
            Assert.Equal("/srv/jpk", read.DocumentsPath);
            Assert.Equal(new[] { "/srv/old" }, read.DocumentsPathsArchivalList);
            Assert.Equal(settings.StoreLocation, read.StoreLocation);
            Assert.Equal(settings.StoreName, read.StoreName);
            Assert.Equal(ControlType.on_demand, read.ControlType);
            Assert.Equal(GateType.Test, read.GateType);
        }

        [Fact]
        public void SettingsService_KeepsNamedStreams_AndGivesNullForMissingName()
        {
            var service = new SettingsService(new ApplicationFolders());
            Assert.False(service.IsExist("JpControl"));
            // A missing name gives null through the out parameter and does not throw.
            service.ReadSettings("JpControl", out MemoryStream missing);
            Assert.Null(missing);

            service.SaveSettings("JpControl", new MemoryStream(Encoding.UTF8.GetBytes("<Layout />")));
            Assert.True(service.IsExist("JpControl"));
            // Existence is checked per name, so saving "JpControl" does not make any other name
            // exist.
            Assert.False(service.IsExist("HuControl"));
            service.ReadSettings("JpControl", out MemoryStream stream);
            Assert.Equal("<Layout />", Encoding.UTF8.GetString(stream.ToArray()));
        }
    }
}
