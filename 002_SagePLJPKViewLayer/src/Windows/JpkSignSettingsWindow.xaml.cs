/*
 * Dialog bound to the signing settings view model, which becomes DataContext before the markup
 * loads; SettingsWindow handles its buttons.
 */
using Sage.PL.JPK.ViewLayer.ViewModels;

namespace Sage.PL.JPK.ViewLayer.Windows
{
    /// <summary>The certificate store of the signing certificate.</summary>
    public partial class JpkSignSettingsWindow : SettingsWindow
    {
        public JpkSignSettingsWindow(JpkSignSettingsViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
