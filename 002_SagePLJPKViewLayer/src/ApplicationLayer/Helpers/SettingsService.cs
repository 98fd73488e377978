using System.IO;

namespace Sage.PL.JPK.ApplicationLayer.Helpers
{
    /// <summary>Named settings streams, such as a grid's layout.</summary>
    public interface ISettingsService
    {
        void SaveSettings(string name, MemoryStream stream);
        void ReadSettings(string name, out MemoryStream stream);
        bool IsExist(string name);
    }

    /// <summary>Keeps each named stream in a file of the settings folder.</summary>
    public class SettingsService : ISettingsService
    {
        private readonly ApplicationFolders applicationFolders;

        public SettingsService(ApplicationFolders applicationFolders)
        {
            this.applicationFolders = applicationFolders;
        }

        private string GetFileName(string name) => Path.Combine(applicationFolders.SettingsFolder, name + ".xml");

        public void SaveSettings(string name, MemoryStream stream)
        {
            Directory.CreateDirectory(applicationFolders.SettingsFolder);
            File.WriteAllBytes(GetFileName(name), stream.ToArray());
        }

        /// <summary>Gives null when nothing is stored under the name.</summary>
        public void ReadSettings(string name, out MemoryStream stream)
        {
            stream = IsExist(name) ? new MemoryStream(File.ReadAllBytes(GetFileName(name))) : null;
        }

        public bool IsExist(string name) => File.Exists(GetFileName(name));
    }
}
