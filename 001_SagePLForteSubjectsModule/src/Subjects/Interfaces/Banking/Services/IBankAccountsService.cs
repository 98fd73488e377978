namespace Sage.PL.Subjects.Interfaces.Banking.Services
{
    /// <summary>The contractors' bank accounts service; no job calls it yet.</summary>
    public interface IBankAccountsService
    {
    }
}
