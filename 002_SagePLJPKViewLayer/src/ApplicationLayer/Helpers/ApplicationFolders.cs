using System;
using System.IO;

namespace Sage.PL.JPK.ApplicationLayer.Helpers
{
    /// <summary>The folders of the JPK client: its settings under the user's application data and the
    /// default documents folder under the user's documents.</summary>
    public class ApplicationFolders
    {
        public string SettingsFolder =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Sage", "JPK");

        public string DocumentsFolder =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "JPK");
    }
}
