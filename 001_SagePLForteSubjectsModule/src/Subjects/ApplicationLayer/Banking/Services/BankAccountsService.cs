using Sage.PL.Subjects.Interfaces.Banking.Services;

namespace Sage.PL.Subjects.ApplicationLayer.Banking.Services
{
    /// <summary>The contractors' bank accounts service; no job calls it yet.</summary>
    public class BankAccountsService : IBankAccountsService
    {
    }
}
