/*
 * Tests the contractor checks against a taxpayer registry from end to end, with the services
 * joined as the module joins them. Each test gets its own temporary database file, seeded by the
 * constructor with contractors and bank accounts, and a fresh local registry server. The shared
 * synchronization service writes every check it makes into that database. The tests then read the
 * saved checks back through the card index sources. Dispose stops the registry, closes the
 * database and deletes the file, so no test sees another's data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Sage.PL.Database.Interfaces;
using Sage.PL.Forte.Subjects.DAL;
using Sage.PL.Forte.Subjects.DAL.Repositories;
using Sage.PL.Forte.Subjects.DAL.Sources;
using Sage.PL.Forte.Subjects.Module.Providers;
using Sage.PL.Forte.Subjects.Module.Services;
using Sage.PL.Subjects.ApplicationLayer.Contractors.Services;
using Sage.PL.Subjects.ApplicationLayer.TaxPayer.Services;
using TaxPayerRegistry;
using Xunit;

namespace Enterprise.Tests.SubjectsModule
{
    /// <summary>
    /// The module's services joined as the module registers them, on a host database with two contractors and
    /// the registry replacement at the address of the TaxPayerRegistryUrl setting.
    /// </summary>
    public class SubjectsModuleTests : IDisposable
    {
        /// <summary>
        /// The NIP values are registered in registry.json, which the local registry server answers
        /// from. The test expectations depend on them as given.
        /// </summary>
        private const string ActiveNip = "5260250274", ExemptNip = "7740001454";
        /// <summary>
        /// Account1 and Account2 belong to contractor 1 and ExemptAccount to contractor 2, as the
        /// constructor seeds them. The results of the checks follow from this assignment.
        /// </summary>
        private const string Account1 = "12105000861000002356814478", Account2 = "55114020040000360212345678", ExemptAccount = "80109010140000071219812874";

        /// <summary>
        /// The file is created empty by GetTempFileName. DatabaseManager opens it in the
        /// constructor, and Dispose deletes it.
        /// </summary>
        private readonly string file = Path.GetTempFileName();
        private readonly DatabaseManager database = new DatabaseManager();
        /// <summary>
        /// The tests that need no registry, or that bring their own server, dispose this one first
        /// so that its address is free.
        /// </summary>
        private readonly TaxPayerRegistryServer registry;
        /// <summary>
        /// The service is built once per test over the same database, so every check it saves lands
        /// in the rows that the assertions read.
        /// </summary>
        private readonly ContractorsSynchronizationService service;

        public SubjectsModuleTests()
        {
            // The handler must be subscribed before Open so that the schema exists before the
            // inserts below run.
            database.DatabaseOpened += (s, e) => SubjectsSchema.Apply(database.Connection);
            database.Open(file);
            // Contractor 3 is given no NIP, which gives the tests a contractor whose checks come
            // back unresolved.
            Execute("INSERT INTO KH (id, kod, nazwa, nip) VALUES (1, 'ALFA', 'Alfa', @nip1), (2, 'BETA', 'Beta', @nip2), (3, 'BEZNIP', 'Bez NIP', NULL)",
                ("@nip1", ActiveNip), ("@nip2", ExemptNip));
            // Contractor 1 gets two accounts, and only account 10 carries the white list flag and
            // date. Contractor 2 gets the single account 20.
            Execute("INSERT INTO RachunkiBankowe (id, idKh, nrRachunku, elektroniczny, rachunekVat, bialaLista, bialaListaData) VALUES " +
                "(10, 1, @a1, 1, 0, 1, '2026-12-01 00:00:00'), (11, 1, @a2, 0, 1, 0, NULL), (20, 2, @a3, 0, 0, 0, NULL)",
                ("@a1", Account1), ("@a2", Account2), ("@a3", ExemptAccount));

            // Only the port of the configured URL is used. The server binds it locally, so the
            // service's calls to that URL reach it.
            registry = new TaxPayerRegistryServer(new Uri(System.Configuration.ConfigurationManager.AppSettings["TaxPayerRegistryUrl"]).Port, "registry.json");
            service = new ContractorsSynchronizationService(new TaxPayerRegistryService(), new ContractorsRepository(database),
                new ContractorsBankAccountWhiteListChecksRepository(database), new ContractorsVatPayerStatusChecksRepository(database));
        }

        /// <summary>
        /// The database is closed before the file is deleted, because File.Delete fails while the
        /// file is still open.
        /// </summary>
        public void Dispose()
        {
            registry.Dispose();
            database.Close();
            File.Delete(file);
        }

        /// <summary>
        /// Parameters are bound by name, so the order of the tuples has no effect. Each value is
        /// sent as a parameter and never spliced into the SQL text.
        /// </summary>
        private void Execute(string sql, params (string Name, object Value)[] parameters)
        {
            using (var command = database.Connection.CreateCommand())
            {
                command.CommandText = sql;
                foreach (var (name, value) in parameters)
                {
                    var parameter = command.CreateParameter();
                    parameter.ParameterName = name;
                    parameter.Value = value;
                    command.Parameters.Add(parameter);
                }
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// This returns every saved white list check in the order the source yields it. The tests
        /// rely on that order matching the order of saving.
        /// </summary>
        private List<Sage.PL.Subjects.Interfaces.Contractors.DTO.WhiteListChecksCardIndexDTO> AccountChecks() =>
            new WhiteListChecksCardIndexQueryableSource(database).GetQueryable().ToList();

        [Fact]
        public void ContractorsRepository_ReadsNipAndBankAccounts_FromHostTables()
        {
            var repository = new ContractorsRepository(database);
            Assert.Equal(ActiveNip, repository.GetNip(1));
            Assert.Null(repository.GetNip(3));
            Assert.Null(repository.GetNip(99));

            var accounts = repository.GetBankAccounts(1);
            Assert.Equal(new[] { 10, 11 }, accounts.Select(a => a.Id));
            Assert.True(accounts[0].IsElectronic && accounts[0].IsActive && accounts[0].WhiteList);
            Assert.Equal(new DateTime(2026, 12, 1), accounts[0].WhiteListDate);
            Assert.True(accounts[1].IsVatAccount);
            Assert.Null(accounts[1].WhiteListDate);
            Assert.Equal(new[] { "ALFA", "BETA", "BEZNIP" }, new ContractorsCardIndexQueryableSource(database).GetQueryable().Select(c => c.Code));
        }

        [Fact]
        public void WebService_ChecksEveryAccountOfContractor_AndSavesEachCheck()
        {
            // The false argument picks the web service path, which the FlatFile assertion below
            // confirms. The date becomes ValidAt on each saved check.
            var result = service.CheckContractorBankAccountsInTaxPayerRegistry(1, false, new DateTime(2026, 12, 14));

            Assert.True(result.ResultData);
            Assert.False(result.AreNotCheckedTodayBankAccounts);
            Assert.NotNull(result.CheckTime);
            var checks = AccountChecks();
            Assert.Equal(new[] { Account1, Account2 }, checks.Select(c => c.AccountNo));
            Assert.All(checks, c => Assert.True(c.Assigned && !c.FlatFile && c.ContractorId == 1 && c.ValidAt == new DateTime(2026, 12, 14)));

            // The string overload takes the contractor id and a raw account number. ExemptAccount
            // belongs to contractor 2, so the check for contractor 1 fails but is still saved,
            // with Assigned false.
            Assert.False(service.CheckContractorBankAccountInTaxPayerRegistry("1", ExemptAccount, false, DateTime.Now).ResultData);
            Assert.False(AccountChecks().Last().Assigned);
        }

        [Fact]
        public void FlatFile_FindsAccountsOfActiveAndExemptTaxpayers_ByTheirHashes()
        {
            var day = new DateTime(2026, 12, 14);
            // Each call passes a contractor id and an account id. Both accounts appear in the flat
            // file because their hashes match the digests that registry.json lists.
            Assert.True(service.CheckContractorBankAccountInTaxPayerRegistry(1, 11, true, day).ResultData);
            Assert.True(service.CheckContractorBankAccountInTaxPayerRegistry(2, 20, true, day).ResultData);
            Assert.False(service.CheckContractorBankAccountInTaxPayerRegistry("2", Account1, true, day).ResultData);
            // Account 20 does not belong to contractor 1. The call therefore returns null rather
            // than a result and saves nothing, so only three flat file checks remain.
            Assert.Null(service.CheckContractorBankAccountInTaxPayerRegistry(1, 20, true, day));

            Assert.Equal(3, AccountChecks().Count(c => c.FlatFile));
            Assert.Equal(new[] { true, true, false }, AccountChecks().Select(c => c.Assigned));
        }

        [Fact]
        public void FlatFile_AsTheRegistryPublishesIt_FindsItsAccountOnly()
        {
            // sha512sum of "20261214" + ActiveNip + Account1, then sha512sum of that hex: 2 transformations.
            const string digest = "398726fd2cad66cbd3cca83b7857d9018fa14c7f702245625236394de5cb69da59d23b9d76b8ba6c55ac64ae198d79b4b3860ba9a853067f8f555397b9ad892b";
            // The registry is stopped first because TestServer.AnswerOnce listens on the same
            // configured address. It serves this one reply with a single digest among the active
            // taxpayers and none among the exempt ones.
            registry.Dispose();
            using (TestServer.AnswerOnce(System.Configuration.ConfigurationManager.AppSettings["TaxPayerRegistryUrl"], 200,
                "{\"naglowek\":{\"liczbaTransformacji\":2},\"skrotyPodatnikowCzynnych\":[\"" + digest + "\"],\"skrotyPodatnikowZwolnionych\":[]}"))
            {
                var day = new DateTime(2026, 12, 14);
                Assert.True(service.CheckContractorBankAccountInTaxPayerRegistry(1, 10, true, day).ResultData);
                // Account 11 is assigned to the same contractor on the same day. Its digest is not
                // listed, so only account 10 is found.
                Assert.False(service.CheckContractorBankAccountInTaxPayerRegistry(1, 11, true, day).ResultData);
            }
        }

        [Fact]
        public void UIService_StatusCheckWithDate_SavesTheRegistryAnswer()
        {
            // Only the synchronization service is supplied. The other three dependencies stay
            // null, because the status check with a date does not reach them.
            var uiService = new ContractorChecksUIService(service, null, null, null);

            var result = uiService.CheckContractorStatusInTaxPayerRegistry(ExemptNip, 2, new DateTime(2026, 11, 30));
            // A NIP with no contractor is still checked and saved. Its row has a null ContractorId
            // and a null StatusVat.
            uiService.CheckContractorStatusInTaxPayerRegistry("1111111111", null, new DateTime(2026, 11, 30));

            Assert.Equal("Zwolniony", result.ResultData.StatusVat);
            var checks = new VatPayerChecksCardIndexQueryableSource(database).GetQueryable().ToList();
            Assert.Equal(2, checks.Count);
            // The tuple comparison checks the contractor, the status and the date of validity in
            // one assertion.
            Assert.Equal((2, "Zwolniony", new DateTime(2026, 11, 30)), (checks[0].ContractorId.Value, checks[0].StatusVat, checks[0].ValidAt));
            Assert.NotNull(checks[0].RequestId);
            Assert.Null(checks[1].ContractorId);
            Assert.Null(checks[1].StatusVat);
        }

        [Fact]
        public void RegistryNotAnswering_LeavesChecksWithoutTimeAndSavesNothing()
        {
            // With the registry stopped, every request fails.
            registry.Dispose();

            // A status check whose CheckTime is null is expected to save nothing. The account
            // overload uses its defaults and comes back marked as not checked today.
            var status = service.GetContractorDataFromTaxPayerRegistry(ActiveNip, null);
            service.SaveInTaxPayerStatusChecksRepository(1, status);
            var account = service.CheckContractorBankAccountInTaxPayerRegistry(1, 10);

            Assert.Null(status.CheckTime);
            Assert.Empty(new VatPayerChecksCardIndexQueryableSource(database).GetQueryable());
            Assert.True(account.AreNotCheckedTodayBankAccounts);
            Assert.Null(account.CheckTime);
            Assert.Empty(AccountChecks());
        }

        [Fact]
        public void ProviderWithoutDialogs_PassesNullOn_AndMapsEachResult()
        {
            // The provider has no dialogs. It passes a null result from the service straight
            // through and maps every other result to its own shape.
            var provider = new SynchronizationInTaxPayerRegistryServiceCMN(service);

            Assert.Null(provider.CheckContractorBankAccountInTaxPayerRegistry(1, 20));
            var single = provider.CheckContractorBankAccountInTaxPayerRegistry(1, 10);
            Assert.True(single.Item1);
            Assert.NotNull(single.Item2);

            // Each pair holds a contractor id and an account number. The results keep the order of
            // the input pairs.
            var list = provider.CheckContractorBankAccountsInTaxPayersRegistry(new List<KeyValuePair<int, string>>
            {
                new KeyValuePair<int, string>(1, Account2), new KeyValuePair<int, string>(1, ExemptAccount), new KeyValuePair<int, string>(3, Account1)
            });
            Assert.Equal(new[] { Account2, ExemptAccount, Account1 }, list.Select(r => r.BankAccountNumber));
            Assert.Equal(new[] { true, false, false }, list.Select(r => r.ResultData));
            // Contractor 3, seeded without a NIP, is the only one marked as not checked today and
            // without a check time.
            Assert.Equal(new[] { false, false, true }, list.Select(r => r.AreNotCheckedTodayBankAccounts));
            Assert.Null(list[2].CheckTime);
        }
    }
}
