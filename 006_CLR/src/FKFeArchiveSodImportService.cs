/*
 * Class implementing ISodInvoiceImportService whose body declares no members.
 */
using Symfonia.PL.Common.eArchive.API.Interfaces;

public class FKFeArchiveSodImportService : ISodInvoiceImportService
{
}
