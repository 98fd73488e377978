/*
 * Hosts the day of the VAT status check; the DataContext is set before InitializeComponent, so the
 * XAML bindings resolve against the view model from the start.
 */
using System.Windows.Controls;
using Sage.PL.Subjects.ApplicationLayer.Contractors.ViewModels;

namespace Sage.PL.Subjects.ViewLayer.Options
{
    /// <summary>The day of the VAT status check.</summary>
    public partial class CheckContractorStatusInTaxPayerRegistryOptionsView : UserControl
    {
        public CheckContractorStatusInTaxPayerRegistryOptionsView(CheckContractorStatusInTaxPayerRegistryOptionsViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
