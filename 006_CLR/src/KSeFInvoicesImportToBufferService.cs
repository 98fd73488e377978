/*
 * Class implementing both KSeF buffer import service interfaces, with an empty body.
 */
using Symfonia.PL.Common.eArchive.API.Interfaces;
using Sage.PL.FK.Api.Interfaces.Services;

public class KSeFInvoicesImportToBufferService : IKSeFInvoicesImportXmlToBufferService, IKSeFInvoicesImportToBufferFromAmsFileService
{
}
