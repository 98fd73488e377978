/*
 * Card index sources over the contractors table and the two check tables: each subclass passes its
 * fixed SELECT to SqlCardIndexSource and maps one reader row to a DTO. GetQueryable runs that
 * query on every call, reads all rows into memory and only then wraps them with AsQueryable. Any
 * filtering or sorting done on the queryable therefore happens in memory over that snapshot, not
 * in SQL. Row order is that of each query's ORDER BY.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Sage.PL.Common.Interfaces.CardIndex;
using Sage.PL.Database.Interfaces;
using Sage.PL.Subjects.Interfaces.Contractors.DTO;

namespace Sage.PL.Forte.Subjects.DAL.Sources
{
    /// <summary>A card index source reading its rows with one query.</summary>
    public abstract class SqlCardIndexSource<T> : ICardIndexQueryableSource<T>
    {
        private readonly IDatabaseManager databaseManager;
        private readonly string sql;

        protected SqlCardIndexSource(IDatabaseManager databaseManager, string sql)
        {
            this.databaseManager = databaseManager;
            this.sql = sql;
        }

        /// <summary>
        /// Called once per row while the reader is positioned on it; implementations read by column
        /// position, so they must follow the column order of the SELECT.
        /// </summary>
        protected abstract T Read(DbDataReader reader);

        public IQueryable<T> GetQueryable()
        {
            var rows = new List<T>();
            // The command and reader are disposed before the list is returned, so the queryable
            // holds no open reader.
            using (var command = SubjectsSchema.Command(databaseManager.Connection, sql))
            using (var reader = command.ExecuteReader())
                while (reader.Read())
                    rows.Add(Read(reader));
            return rows.AsQueryable();
        }
    }

    public class ContractorsCardIndexQueryableSource : SqlCardIndexSource<ContractorsCardIndexDTO>
    {
        public ContractorsCardIndexQueryableSource(IDatabaseManager databaseManager)
            : base(databaseManager, "SELECT id, kod, nazwa, nip FROM KH ORDER BY kod")
        {
        }

        /// <summary>
        /// kod is read as always present, while nazwa and nip may be NULL and map to null.
        /// </summary>
        protected override ContractorsCardIndexDTO Read(DbDataReader reader) => new ContractorsCardIndexDTO
        {
            Id = Convert.ToInt32(reader[0]),
            Code = reader.GetString(1),
            Name = reader.IsDBNull(2) ? null : reader.GetString(2),
            Nip = reader.IsDBNull(3) ? null : reader.GetString(3)
        };
    }

    public class WhiteListChecksCardIndexQueryableSource : SqlCardIndexSource<WhiteListChecksCardIndexDTO>
    {
        public WhiteListChecksCardIndexQueryableSource(IDatabaseManager databaseManager)
            : base(databaseManager, "SELECT id, idKh, nip, nrRachunku, dataWeryfikacji, czasSprawdzenia, przypisany, plikPlaski FROM KHWeryfikacjeRachunkow ORDER BY id")
        {
        }

        /// <summary>
        /// Reads back the rows written by ContractorsBankAccountWhiteListChecksRepository.Add, in
        /// the same column order; idKh, nip and nrRachunku are read as never NULL.
        /// </summary>
        protected override WhiteListChecksCardIndexDTO Read(DbDataReader reader) => new WhiteListChecksCardIndexDTO
        {
            Id = Convert.ToInt32(reader[0]),
            ContractorId = Convert.ToInt32(reader[1]),
            Nip = reader.GetString(2),
            AccountNo = reader.GetString(3),
            ValidAt = Convert.ToDateTime(reader[4]),
            CheckTime = Convert.ToDateTime(reader[5]),
            Assigned = Convert.ToBoolean(reader[6]),
            FlatFile = Convert.ToBoolean(reader[7])
        };
    }

    public class VatPayerChecksCardIndexQueryableSource : SqlCardIndexSource<VatPayerChecksCardIndexDTO>
    {
        public VatPayerChecksCardIndexQueryableSource(IDatabaseManager databaseManager)
            : base(databaseManager, "SELECT id, idKh, nip, nazwa, statusVat, dataWeryfikacji, czasSprawdzenia, idZapytania FROM KHWeryfikacjeStatusuVat ORDER BY id")
        {
        }

        /// <summary>
        /// idKh may be NULL here, matching the nullable contractor id that
        /// ContractorsVatPayerStatusChecksRepository.Add accepts; name, status and request id may
        /// be NULL too.
        /// </summary>
        protected override VatPayerChecksCardIndexDTO Read(DbDataReader reader) => new VatPayerChecksCardIndexDTO
        {
            Id = Convert.ToInt32(reader[0]),
            ContractorId = reader.IsDBNull(1) ? (int?)null : Convert.ToInt32(reader[1]),
            Nip = reader.GetString(2),
            Name = reader.IsDBNull(3) ? null : reader.GetString(3),
            StatusVat = reader.IsDBNull(4) ? null : reader.GetString(4),
            ValidAt = Convert.ToDateTime(reader[5]),
            CheckTime = Convert.ToDateTime(reader[6]),
            RequestId = reader.IsDBNull(7) ? null : reader.GetString(7)
        };
    }
}
