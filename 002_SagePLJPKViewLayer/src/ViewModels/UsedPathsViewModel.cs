using DevExpress.Mvvm;
using Sage.PL.JPK.ApplicationLayer.Interface;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace Sage.PL.JPK.ViewLayer.ViewModels
{
    /// <summary>The documents folders used before; the chosen one can be removed from the list.</summary>
    public class UsedPathsViewModel
    {
        private readonly IArchivalPathSettings pathSettings;

        public ObservableCollection<string> Paths { get; private set; }
        public string SelectedPath { get; set; }
        public ICommand DeleteCommand { get; private set; }

        public UsedPathsViewModel(IArchivalPathSettings pathSettings)
        {
            this.pathSettings = pathSettings;
            Paths = new ObservableCollection<string>(pathSettings.GetPaths());
            DeleteCommand = new DelegateCommand(() => Paths.Remove(SelectedPath), () => SelectedPath != null);
        }

        /// <summary>Stores the list as it now stands.</summary>
        public void Save()
        {
            pathSettings.SavePaths(Paths.ToList());
        }
    }
}
