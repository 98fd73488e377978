using Sage.PL.JPK.ViewLayer.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace Sage.PL.JPK.ViewLayer.Views
{
    /// <summary>The list of documents folders used before; OK stores it and closes the dialog.</summary>
    public partial class UsedPathsView : UserControl
    {
        public UsedPathsView() => InitializeComponent();

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            ((UsedPathsViewModel)DataContext).Save();
            Window.GetWindow(this).DialogResult = true;
        }
    }
}
