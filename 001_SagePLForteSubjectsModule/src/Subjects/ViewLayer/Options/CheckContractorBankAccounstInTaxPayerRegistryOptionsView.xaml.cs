/*
 * Hosts the bank account check options; the view model becomes the DataContext before
 * InitializeComponent, so the XAML bindings find it as soon as they are created.
 */
using System.Windows.Controls;
using Sage.PL.Subjects.ApplicationLayer.Contractors.ViewModels;

namespace Sage.PL.Subjects.ViewLayer.Options
{
    /// <summary>The method of the bank account checks.</summary>
    public partial class CheckContractorBankAccounstInTaxPayerRegistryOptionsView : UserControl
    {
        public CheckContractorBankAccounstInTaxPayerRegistryOptionsView(CheckContractorBankAccounstInTaxPayerRegistryOptionsViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
