// Stand-in for the host application's API: the import contracts and the balance report engine interface.
using Sage.PL.FK.Api.BusinessLayer.Enums;

namespace Symfonia.PL.Common.eArchive.API.Interfaces
{
    public interface ISodInvoiceImportService
    {
    }
}

namespace Sage.PL.FK.Api.Interfaces.Services
{
    public interface IKSeFInvoicesImportXmlToBufferService
    {
    }

    public interface IKSeFInvoicesImportToBufferFromAmsFileService
    {
    }
}

namespace Sage.PL.FK.Api.BusinessLayer.Enums
{
    /// <summary>Layouts of the balance and income statement</summary>
    public enum _BRWTypUkladu
    {
        BRW_BILANS = 0,
        BRW_RZIS_POROWNAWCZY = 1,
        BRW_RZIS_KALKULACYJNY = 2
    }

    /// <summary>Pages of the statement form</summary>
    public enum _BRWStrona
    {
        BRW_STRONA_BRAK = 0,
        BRW_STRONA_AKTUALNA = 1,
        BRW_STRONA_OBIE = 2
    }
}

namespace Sage.PL.FK.Api.BusinessLayer.Interfaces
{
    public interface IBRWInfoInterface
    {
        void Deinitialize();
        void StopImmediately();
        _BRWTypUkladu TypUkladu { set; }
        string NazwaUkladu { get; }
        int IleStron { get; }
        int Flagi { get; set; }
        _BRWStrona Strona { set; }
        int PozABC { get; set; }
        int PozIVX { get; set; }
        int Poz123 { get; set; }
        int Poz4 { get; set; }
        int Poz5 { get; set; }
        string Opis { get; }
        string Symbol { get; }
        int PozWTym { get; set; }
        double PoczRoku { get; set; }
        double KonRoku { get; set; }
        int Rok { get; set; }
        double Wynik(int miesiac);
        void Oblicz();
        void Zeruj(int all);
        void SetRokId(int rokId);
    }
}
