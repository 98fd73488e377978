/*
 * Permission names of the contractors module as fixed strings, exposed as instance properties that
 * always return the same literal.
 */
namespace Sage.PL.Subjects.Interfaces.Contractors.Permissions
{
    /// <summary>The names of the contractors permissions.</summary>
    public class ContractorOperations
    {
        public string ViewCardIndex => "Kontrahenci.Kartoteka";
        public string ViewContractor => "Kontrahenci.Przegladanie";
        public string EditContractor => "Kontrahenci.Edycja";
        public string ExportContractors => "Kontrahenci.Eksport";
    }
}
