using Sage.PL.JPK.ApplicationLayer.Helpers;

namespace Sage.PL.JPK.ApplicationLayer.Domain
{
    /// <summary>Kind of JPK report chosen in the parameters dialog.</summary>
    public enum ReportType
    {
        AdvancePayment,
        Inventory,
        JPK_MAG,
        PSH,
        PSR,
        VATUEK,
        VATUEU,
        JPK_EWP,
        JPK_ST,
        Declaration
    }

    /// <summary>Declaration form the parameters dialog is opened for.</summary>
    public enum ReportTypeToShow
    {
        JPK_VAT,
        VAT7,
        VAT27,
        VATUE
    }

    /// <summary>State of a JPK file; the display text is given by EnumHelper.GetStringValue.</summary>
    public enum JpkStatus
    {
        [StringValue("")]
        None,
        [StringValue("Utworzony")]
        DocumentCreated,
        [StringValue("Błąd generowania")]
        ErrorDuringGeneratingJpk,
        [StringValue("Zweryfikowany")]
        DocumentValidated,
        [StringValue("Wysyłanie")]
        SendStarted,
        [StringValue("Błąd wysyłki")]
        SendError,
        [StringValue("Wysłany")]
        SentToClient,
        [StringValue("Przyjęty przez odbiorcę")]
        SendRecipientAccepted,
        [StringValue("Potwierdzenie odbioru")]
        ReceiveConfirmation,
        [StringValue("Zaakceptowany")]
        Accepted,
        [StringValue("Zakończony")]
        Finished,
        [StringValue("Błąd")]
        ErrorOccurred
    }

    /// <summary>How a sent file is authorised.</summary>
    public enum AuthorizationType
    {
        Signature,
        UPO
    }

    /// <summary>Action taken on a file sent through ePUAP.</summary>
    public enum JpkEpuapAction
    {
        None,
        Send,
        Download
    }

    /// <summary>Sending type; Z means none is set.</summary>
    public enum ControlType
    {
        Z,
        periodic,
        on_demand
    }

    /// <summary>Gateway the files go to; Z means none is set.</summary>
    public enum GateType
    {
        Z,
        Production,
        Test
    }
}
