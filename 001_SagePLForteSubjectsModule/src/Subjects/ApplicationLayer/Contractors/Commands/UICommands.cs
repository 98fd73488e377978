/*
 * Declares the routed commands of the contractors card index and of the two registry check card
 * indexes as shared static instances. Views bind menu items and buttons to these objects, and
 * command bindings handle them by reference, so each command must stay a single instance. The
 * first constructor argument is the text shown in menus, the second the command's name and the
 * third the owning class.
 */
using System.Windows.Input;

namespace Sage.PL.Subjects.ApplicationLayer.Contractors.Commands
{
    /// <summary>The commands of the contractors card index.</summary>
    public static class ContractorsUICommands
    {
        /// <summary>
        /// nameof keeps each command's name equal to its field, even after a rename.
        /// </summary>
        public static readonly RoutedUICommand NewContractor = new RoutedUICommand("Nowy kontrahent", nameof(NewContractor), typeof(ContractorsUICommands));
        public static readonly RoutedUICommand ViewContractor = new RoutedUICommand("Przeglądaj", nameof(ViewContractor), typeof(ContractorsUICommands));
        public static readonly RoutedUICommand EditContractor = new RoutedUICommand("Edytuj", nameof(EditContractor), typeof(ContractorsUICommands));
        public static readonly RoutedUICommand CopyContractorToClipboard = new RoutedUICommand("Kopiuj do schowka", nameof(CopyContractorToClipboard), typeof(ContractorsUICommands));
        public static readonly RoutedUICommand PrintProduct = new RoutedUICommand("Wydruki", nameof(PrintProduct), typeof(ContractorsUICommands));
        public static readonly RoutedUICommand SelectAllContractors = new RoutedUICommand("Zaznacz wszystkie", nameof(SelectAllContractors), typeof(ContractorsUICommands));
        public static readonly RoutedUICommand ReverseSelection = new RoutedUICommand("Odwróć selekcję", nameof(ReverseSelection), typeof(ContractorsUICommands));
        /// <summary>Stands for the separators of the menus; nothing handles it.</summary>
        public static readonly RoutedUICommand Separator = new RoutedUICommand("-", nameof(Separator), typeof(ContractorsUICommands));
    }

    /// <summary>The commands of the card index of bank account checks.</summary>
    public static class WhiteListChecksUICommands
    {
        /// <summary>
        /// Distinct from VatPayerChecksUICommands.Print and ContractorsUICommands.PrintProduct
        /// despite the same text, since routed commands are matched by instance, not by text.
        /// </summary>
        public static readonly RoutedUICommand Print = new RoutedUICommand("Wydruki", nameof(Print), typeof(WhiteListChecksUICommands));
        public static readonly RoutedUICommand ExportToExcel = new RoutedUICommand("Eksport do Excela", nameof(ExportToExcel), typeof(WhiteListChecksUICommands));
    }

    /// <summary>The commands of the card index of VAT status checks.</summary>
    public static class VatPayerChecksUICommands
    {
        public static readonly RoutedUICommand Print = new RoutedUICommand("Wydruki", nameof(Print), typeof(VatPayerChecksUICommands));
        public static readonly RoutedUICommand ExportToExcel = new RoutedUICommand("Eksport do Excela", nameof(ExportToExcel), typeof(VatPayerChecksUICommands));
    }
}
