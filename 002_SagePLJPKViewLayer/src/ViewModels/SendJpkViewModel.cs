/*
 * Lists the *.xml files of the stored documents folder, or of the default one when none is stored,
 * as records of the given module, each keeping that folder as its Repository. DeleteCommand
 * removes the grid's focused file from disk and then from the list.
 */
using DevExpress.Mvvm;
using DevExpress.Xpf.Grid;
using Sage.PL.JPK.ApplicationLayer.Domain;
using Sage.PL.JPK.ApplicationLayer.Interface;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Input;

namespace Sage.PL.JPK.ViewLayer.ViewModels
{
    /// <summary>The JPK files of the documents folder, listed for a module.</summary>
    public class SendJpkViewModel
    {
        public string Module { get; private set; }
        public ObservableCollection<JpkReportRecord> Records { get; private set; }

        /// <summary>Deletes the file of the grid's focused record and takes it off the list.</summary>
        public ICommand DeleteCommand { get; private set; }

        public SendJpkViewModel(IJpkSettingsService jpkSettingsService, string module)
        {
            Module = module;
            Records = new ObservableCollection<JpkReportRecord>();
            string path = jpkSettingsService.ReadSettingsOrDefault().DocumentsPath;
            // A missing folder leaves the list empty instead of failing in GetFiles.
            if (Directory.Exists(path))
                foreach (string file in Directory.GetFiles(path, "*.xml"))
                    Records.Add(new JpkReportRecord { FileName = Path.GetFileName(file), Repository = path, Module = module });

            DeleteCommand = new DelegateCommand<GridControl>(OnDelete);
        }

        void OnDelete(GridControl grid)
        {
            var record = grid.GetFocusedRow() as JpkReportRecord;
            if (record == null)
                return;

            // The file is deleted before the record is removed, so a failed delete leaves the
            // record listed.
            File.Delete(Path.Combine(record.Repository, record.FileName));
            Records.Remove(record);
        }
    }
}
