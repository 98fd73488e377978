/*
 * Reads contractors and their bank accounts, and records registry checks, through SQL on the
 * connection of IDatabaseManager. Every method builds its command with SubjectsSchema.Command,
 * which passes values as parameters and turns nulls into database NULLs, and disposes that command
 * itself. ContractorsRepository supplies the NIP and the accounts that
 * ContractorsSynchronizationService checks. The two check repositories each append one row per
 * answered check to KHWeryfikacjeRachunkow or KHWeryfikacjeStatusuVat, and the card index sources
 * read those tables back. Nothing here opens or commits a transaction, so each insert stands on
 * its own.
 */
using System;
using System.Collections.Generic;
using Sage.PL.Database.Interfaces;
using Sage.PL.Subjects.Interfaces.Contractors.DTO;
using Sage.PL.Subjects.Interfaces.Contractors.Repositories;
using Sage.PL.Subjects.Interfaces.TaxPayer.DTO;

namespace Sage.PL.Forte.Subjects.DAL.Repositories
{
    /// <summary>The contractors and their bank accounts, from the host's tables KH and RachunkiBankowe.</summary>
    public class ContractorsRepository : IContractorsRepository
    {
        /// <summary>
        /// Only its Connection is used; the repositories neither open nor dispose it.
        /// </summary>
        private readonly IDatabaseManager databaseManager;

        public ContractorsRepository(IDatabaseManager databaseManager)
        {
            this.databaseManager = databaseManager;
        }

        public string GetNip(int contractorId)
        {
            using (var command = SubjectsSchema.Command(databaseManager.Connection, "SELECT nip FROM KH WHERE id = @id",
                new Dictionary<string, object> { { "@id", contractorId } }))
            {
                // ExecuteScalar gives null when the contractor has no row and DBNull when the
                // column is empty; the as cast turns both, or any non-string value, into null.
                string nip = command.ExecuteScalar() as string;
                // Blank NIPs are returned as null too, so callers have one value meaning no NIP
                // and skip the registry check; e.g. a value of only spaces gives null.
                return string.IsNullOrWhiteSpace(nip) ? null : nip;
            }
        }

        public IList<BankAccount> GetBankAccounts(int contractorId)
        {
            // Stays empty when the contractor has no accounts, which
            // CheckContractorBankAccountsInTaxPayerRegistry tests with Count == 0.
            var accounts = new List<BankAccount>();
            // Rows come ordered by id, so the accounts are always checked in the same order. The
            // flag columns go through Convert.ToBoolean, which accepts bit or numeric values; a
            // NULL guid becomes Guid.Empty and a NULL whitelist date stays null.
            using (var command = SubjectsSchema.Command(databaseManager.Connection,
                "SELECT id, guid, nrRachunku, elektroniczny, aktywny, rachunekVat, bialaLista, bialaListaData FROM RachunkiBankowe WHERE idKh = @idKh ORDER BY id",
                new Dictionary<string, object> { { "@idKh", contractorId } }))
            using (var reader = command.ExecuteReader())
                while (reader.Read())
                    accounts.Add(new BankAccount
                    {
                        Id = Convert.ToInt32(reader[0]),
                        Guid = reader.IsDBNull(1) ? Guid.Empty : Guid.Parse(reader.GetString(1)),
                        AccountNo = reader.GetString(2),
                        IsElectronic = Convert.ToBoolean(reader[3]),
                        IsActive = Convert.ToBoolean(reader[4]),
                        IsVatAccount = Convert.ToBoolean(reader[5]),
                        WhiteList = Convert.ToBoolean(reader[6]),
                        WhiteListDate = reader.IsDBNull(7) ? (DateTime?)null : Convert.ToDateTime(reader[7])
                    });
            return accounts;
        }
    }

    public class ContractorsBankAccountWhiteListChecksRepository : IContractorsBankAccountWhiteListChecksRepository
    {
        private readonly IDatabaseManager databaseManager;

        public ContractorsBankAccountWhiteListChecksRepository(IDatabaseManager databaseManager)
        {
            this.databaseManager = databaseManager;
        }

        /// <summary>
        /// Writes one row per answered bank account check; validAt is the day asked about and
        /// checkTime the moment of the answer, and a null nip is stored as NULL.
        /// </summary>
        public void Add(int contractorId, string nip, string accountNo, DateTime validAt, DateTime checkTime, bool assigned, bool flatFile)
        {
            using (var command = SubjectsSchema.Command(databaseManager.Connection,
                "INSERT INTO KHWeryfikacjeRachunkow (idKh, nip, nrRachunku, dataWeryfikacji, czasSprawdzenia, przypisany, plikPlaski) " +
                "VALUES (@idKh, @nip, @nrRachunku, @dataWeryfikacji, @czasSprawdzenia, @przypisany, @plikPlaski)",
                new Dictionary<string, object>
                {
                    { "@idKh", contractorId }, { "@nip", nip }, { "@nrRachunku", accountNo }, { "@dataWeryfikacji", validAt },
                    { "@czasSprawdzenia", checkTime }, { "@przypisany", assigned }, { "@plikPlaski", flatFile }
                }))
                command.ExecuteNonQuery();
        }
    }

    public class ContractorsVatPayerStatusChecksRepository : IContractorsVatPayerStatusChecksRepository
    {
        private readonly IDatabaseManager databaseManager;

        public ContractorsVatPayerStatusChecksRepository(IDatabaseManager databaseManager)
        {
            this.databaseManager = databaseManager;
        }

        /// <summary>
        /// contractorId may be null for a NIP not tied to a contractor and is then stored as NULL;
        /// data must not be null, since its fields are read for the parameters.
        /// </summary>
        public void Add(int? contractorId, TaxPayerDataDTO data, DateTime checkTime)
        {
            using (var command = SubjectsSchema.Command(databaseManager.Connection,
                "INSERT INTO KHWeryfikacjeStatusuVat (idKh, nip, nazwa, statusVat, dataWeryfikacji, czasSprawdzenia, idZapytania) " +
                "VALUES (@idKh, @nip, @nazwa, @statusVat, @dataWeryfikacji, @czasSprawdzenia, @idZapytania)",
                new Dictionary<string, object>
                {
                    { "@idKh", contractorId }, { "@nip", data.Nip }, { "@nazwa", data.Name }, { "@statusVat", data.StatusVat },
                    { "@dataWeryfikacji", data.ValidAt }, { "@czasSprawdzenia", checkTime }, { "@idZapytania", data.RequestId }
                }))
                command.ExecuteNonQuery();
        }
    }
}
