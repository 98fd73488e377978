-- Tables of the contractors module, beside the host's KH and RachunkiBankowe.
CREATE TABLE IF NOT EXISTS KHWeryfikacjeRachunkow (
    id INTEGER PRIMARY KEY AUTOINCREMENT,
    idKh INTEGER NOT NULL,
    nip TEXT NOT NULL,
    nrRachunku TEXT NOT NULL,
    dataWeryfikacji DATETIME NOT NULL,
    czasSprawdzenia DATETIME NOT NULL,
    przypisany INTEGER NOT NULL,
    plikPlaski INTEGER NOT NULL
);
CREATE TABLE IF NOT EXISTS KHWeryfikacjeStatusuVat (
    id INTEGER PRIMARY KEY AUTOINCREMENT,
    idKh INTEGER NULL,
    nip TEXT NOT NULL,
    nazwa TEXT NULL,
    statusVat TEXT NULL,
    dataWeryfikacji DATETIME NOT NULL,
    czasSprawdzenia DATETIME NOT NULL,
    idZapytania TEXT NULL
);
