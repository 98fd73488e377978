namespace Sage.PL.SDrive.Defs
{
    /// <summary>
    /// Kind of a document
    /// </summary>
    public enum DocumentKind : short
    {
        Unknown = 0,
        PurchaseInvoice = 1,
        SalesInvoice = 2,
        Other = 3
    }

    /// <summary>
    /// State of a document in the drive
    /// </summary>
    public enum DocumentState
    {
        New = 0,
        Accepted = 1,
        Rejected = 2
    }

    /// <summary>
    /// State of a file record in the local repository
    /// </summary>
    public enum InternalState : short
    {
        None = 0,
        Sent = 1,
        AcceptedInState = 2
    }
}
