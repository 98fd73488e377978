/*
 * Exposes a native BRW info object through IBRWInfoInterface, passing each property and method on
 * to the CBrwInfoCOM held in pCBrwInfoCOM. The constructor nulls the pointer and then calls
 * Initialize. Every member except StopImmediately dereferences the pointer without a null check,
 * so those members need a live object. Deinitialize and both Dispose paths end in DeinitBrwInfo.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using Sage.PL.FK.Api.BusinessLayer.Enums;
using Sage.PL.FK.Api.BusinessLayer.Interfaces;

namespace CLR;
 
unsafe public partial class BRWInfoWrapper : IBRWInfoInterface, IDisposable
{
    private CBrwInfoCOM* pCBrwInfoCOM;

	public BRWInfoWrapper()
	{
        pCBrwInfoCOM = null;
        Initialize();
	}

    private void ReleaseBrwInfo()
    {
        DeinitBrwInfo();
    }

	public virtual void Deinitialize()
	{
		DeinitBrwInfo();
	}

	public virtual void StopImmediately()
	{
		if (pCBrwInfoCOM != null)
		{
			// Passes a fixed flag value to the native Wait; this is the only member that does
			// nothing when the pointer is null.
			pCBrwInfoCOM->Wait(134217728);
		}
	}

	public virtual _BRWTypUkladu TypUkladu
	{
		set
		{
			pCBrwInfoCOM->TypUkladu = value;
		}
	}

	public virtual string NazwaUkladu
	{
		get
		{
			return new string(pCBrwInfoCOM->NazwaUkladu);
		}
	}

	public virtual int IleStron
	{
		get
		{
			int ileStron;

			// No form gives BRW_STRONA_BRAK; a form whose ShowFirstPage is true gives
			// BRW_STRONA_AKTUALNA; any other form gives BRW_STRONA_OBIE.
			if (pCBrwInfoCOM->Formularz != null)
			{
				if (pCBrwInfoCOM->Formularz->ShowFirstPage())
				{
					ileStron = (int)_BRWStrona.BRW_STRONA_AKTUALNA;
				}
				else
				{
					ileStron = (int)_BRWStrona.BRW_STRONA_OBIE;
				}
			}
			else
			{
				ileStron = (int)_BRWStrona.BRW_STRONA_BRAK;
			}

			return ileStron;
		}
	}

	public virtual int Flagi
	{
		set
		{
			pCBrwInfoCOM->Flagi = value;
		}
		get
		{
			return pCBrwInfoCOM->Flagi;
		}
	}

	public virtual _BRWStrona Strona
	{
		set
		{
			pCBrwInfoCOM->Strona = value;
		}
	}

	public virtual int PozABC
	{
		set
		{
			pCBrwInfoCOM->PozABC = value;
		}
		get
		{
			return pCBrwInfoCOM->PozABC;
		}
	}

	public virtual int PozIVX
	{
		set
		{
			pCBrwInfoCOM->PozIVX = value;
		}
		get
		{
			return pCBrwInfoCOM->PozIVX;
		}
	}

	public virtual int Poz123
	{
		set
		{
			pCBrwInfoCOM->Poz123 = value;
		}
		get
		{
			return pCBrwInfoCOM->Poz123;
		}
	}

	public virtual int Poz4
	{
		set
		{
			pCBrwInfoCOM->Poz4 = value;
		}
		get
		{
			return pCBrwInfoCOM->Poz4;
		}
	}
	
	public virtual int Poz5
	{
		set
		{
			pCBrwInfoCOM->Poz5 = value;
		}
		get
		{
			return pCBrwInfoCOM->Poz5;
		}
	}

	public virtual string Opis
	{
		get
		{
			return new string(pCBrwInfoCOM->Opis);
		}
	}	
	
	public virtual string Symbol
	{
		get
		{
			return new string(pCBrwInfoCOM->Symbol);
		}
	}

	public virtual int PozWTym
	{
		set
		{
			// The int is narrowed to short, so in an unchecked context 40000 is stored as -25536.
			pCBrwInfoCOM->PozWTym = (short)value;
		}
		get
		{
			return pCBrwInfoCOM->PozWTym;
		}
	}

	public virtual double PoczRoku
	{
		set
		{
			pCBrwInfoCOM->SetPoczRokuInDateFormat(value);
		}
		get
		{
			return pCBrwInfoCOM->GetPoczRokuInDateFormat();
		}
	}

	public virtual double KonRoku
	{
		set
		{
			pCBrwInfoCOM->SetKonRokuInDateFormat(value);
		}
		get
		{
			return pCBrwInfoCOM->GetKonRokuInDateFormat();
		}
	}

	public virtual int Rok
	{
		set
		{
			// Narrowed to short in the same way as PozWTym.
			pCBrwInfoCOM->Rok = (short)value;
		}
		get
		{
			return pCBrwInfoCOM->Rok;
		}
	}

	public virtual double Wynik(int miesiac)
	{
		// The month index is used directly as the offset into the native wynik array.
		return pCBrwInfoCOM->wynik[miesiac];
	}
	
	public virtual void Oblicz()
	{
		pCBrwInfoCOM->Oblicz(0.01);
	}
	
	public virtual void Zeruj(int all)
	{
		pCBrwInfoCOM->Zeruj(all);
	}

	public virtual void SetRokId(int rokId)
	{
		pCBrwInfoCOM->SetRokId((short)rokId);
	}

	[HandleProcessCorruptedStateExceptions]
	protected virtual void Dispose(bool disposing)
	{
		// Both branches end in DeinitBrwInfo, because ReleaseBrwInfo only forwards to it.
		if (disposing)
		{
			ReleaseBrwInfo();
		}
		else
		{
			DeinitBrwInfo();
		}
	}

	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}
}
