// Stand-in for the host application's database manager: an SQLite database holding the host's tables of
// contractors and their bank accounts.
using System;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace Sage.PL.Database.Interfaces
{
    public class DatabaseEventArgs : EventArgs
    {
        public string DatabaseName { get; }

        public DatabaseEventArgs(string databaseName)
        {
            DatabaseName = databaseName;
        }
    }

    public interface IDatabaseManager
    {
        event EventHandler<DatabaseEventArgs> DatabaseOpened;
        event EventHandler<DatabaseEventArgs> DatabaseClosed;

        /// <summary>The open connection of the current database; null while none is open.</summary>
        DbConnection Connection { get; }
    }

    /// <summary>Opens one SQLite database at a time, creating the host's tables when they are missing.</summary>
    public class DatabaseManager : IDatabaseManager
    {
        private const string HostSchema =
            "CREATE TABLE IF NOT EXISTS KH (id INTEGER PRIMARY KEY, guid TEXT, kod TEXT NOT NULL, nazwa TEXT, nip TEXT);" +
            "CREATE TABLE IF NOT EXISTS RachunkiBankowe (id INTEGER PRIMARY KEY, guid TEXT, idKh INTEGER NOT NULL REFERENCES KH(id), " +
            "nrRachunku TEXT NOT NULL, elektroniczny INTEGER NOT NULL DEFAULT 0, aktywny INTEGER NOT NULL DEFAULT 1, " +
            "rachunekVat INTEGER NOT NULL DEFAULT 0, bialaLista INTEGER NOT NULL DEFAULT 0, bialaListaData TEXT);";

        private string databaseName;

        /// <summary>The manager of the database opened last, for the host's common libraries.</summary>
        public static DatabaseManager Current { get; private set; }

        public event EventHandler<DatabaseEventArgs> DatabaseOpened;
        public event EventHandler<DatabaseEventArgs> DatabaseClosed;

        public DbConnection Connection { get; private set; }

        public void Open(string fileName)
        {
            Close();
            Connection = new SqliteConnection("Data Source=" + fileName);
            Connection.Open();
            using (var command = Connection.CreateCommand())
            {
                command.CommandText = HostSchema;
                command.ExecuteNonQuery();
            }
            databaseName = fileName;
            Current = this;
            DatabaseOpened?.Invoke(this, new DatabaseEventArgs(fileName));
        }

        public void Close()
        {
            if (Connection == null)
                return;
            DatabaseClosed?.Invoke(this, new DatabaseEventArgs(databaseName));
            Connection.Dispose();
            Connection = null;
        }
    }
}
