/*
 * Dialog bound to the JPK directory view model, which becomes DataContext before the markup loads;
 * SettingsWindow handles its buttons.
 */
using Sage.PL.JPK.ViewLayer.ViewModels;

namespace Sage.PL.JPK.ViewLayer.Windows
{
    /// <summary>The documents folder of the JPK files.</summary>
    public partial class PathToJpkDirectoryWindow : SettingsWindow
    {
        public PathToJpkDirectoryWindow(JpkDirectorySettingsViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
