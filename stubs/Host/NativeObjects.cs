// Stand-in for the native objects of the host that the managed glue reaches through pointers: the
// active desktop window and the balance report engine with its form. They keep what they are given.
using System.Runtime.InteropServices;
using Sage.PL.FK.Api.BusinessLayer.Enums;

/// <summary>
/// The native active desktop window.
/// </summary>
public unsafe struct CWPFActiveDesktop
{
    public bool Visible;
    public void* Window;

    /// <summary>A new hidden window object in native memory.</summary>
    public static CWPFActiveDesktop* Create()
    {
        var p = (CWPFActiveDesktop*)Marshal.AllocHGlobal(sizeof(CWPFActiveDesktop));
        *p = new CWPFActiveDesktop { Window = p };
        return p;
    }

    public bool IsWindowVisible() => Visible;
    public void AdjustSize() { }
    public void ShowHideWindow(bool show) => Visible = show;
    public void* GetWindow() => Window;
}

/// <summary>
/// The form of the statement.
/// </summary>
public struct CBrwFormularz
{
    public bool FirstPage;

    public bool ShowFirstPage() => FirstPage;
}

/// <summary>
/// The native balance and income statement engine.
/// </summary>
public unsafe struct CBrwInfoCOM
{
    public _BRWTypUkladu TypUkladu;
    public fixed char NazwaUkladu[64];
    public fixed char Opis[256];
    public fixed char Symbol[32];
    public CBrwFormularz* Formularz;
    public int Flagi;
    public _BRWStrona Strona;
    public int PozABC, PozIVX, Poz123, Poz4, Poz5;
    public short PozWTym;
    public short Rok;
    public short RokId;
    public double PoczRoku, KonRoku;
    /// <summary>Results of the months 0 to 12</summary>
    public fixed double wynik[13];
    /// <summary>Accuracy of the last calculation; 0 before any</summary>
    public double Dokladnosc;
    public int WaitFlags;

    /// <summary>The engine object created last, as the native host sees it.</summary>
    public static CBrwInfoCOM* Last;

    public static CBrwInfoCOM* Create()
    {
        var p = (CBrwInfoCOM*)Marshal.AllocHGlobal(sizeof(CBrwInfoCOM));
        *p = default(CBrwInfoCOM);
        return Last = p;
    }

    public static void Free(CBrwInfoCOM* p) => Marshal.FreeHGlobal((System.IntPtr)p);

    public void SetPoczRokuInDateFormat(double value) => PoczRoku = value;
    public double GetPoczRokuInDateFormat() => PoczRoku;
    public void SetKonRokuInDateFormat(double value) => KonRoku = value;
    public double GetKonRokuInDateFormat() => KonRoku;
    public void SetRokId(short rokId) => RokId = rokId;
    public void Oblicz(double dokladnosc) => Dokladnosc = dokladnosc;
    public void Wait(int flags) => WaitFlags = flags;

    /// <summary>Clears the results; all other than 0 clears the accuracy too.</summary>
    public void Zeruj(int all)
    {
        for (int i = 0; i < 13; i++)
            wynik[i] = 0;
        if (all != 0)
            Dokladnosc = 0;
    }
}
