// Stand-in for the host application's common libraries of subjects: identifiers, bank accounts, the bank
// account picker and the contracts through which other modules call the taxpayer registry checks.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Sage.PL.Database.Interfaces;
using Symfonia.Common.Defs;
using Symfonia.Common.Subjects.BankingInfos;
using Symfonia.Common.Subjects.Contractors;

namespace Symfonia.Common.Defs
{
    /// <summary>An object's integer and Guid identity.</summary>
    public class CIdentifier : IIdentifier
    {
        public int IntId { get; }
        public Guid GuidId { get; }

        public CIdentifier(int intId, Guid guidId)
        {
            IntId = intId;
            GuidId = guidId;
        }
    }
}

namespace Symfonia.Common.Subjects.BankingInfos
{
    public interface IAccount
    {
        CIdentifier Id { get; }
        string AccountNo { get; }
        bool Electronic { get; }
        bool Active { get; }
        bool VatAccount { get; }
        bool WhiteList { get; }
        DateTime? WhiteListDate { get; }
    }

    /// <summary>A bank account of the host's table.</summary>
    public class Account : IAccount
    {
        public CIdentifier Id { get; set; }
        public string AccountNo { get; set; }
        public bool Electronic { get; set; }
        public bool Active { get; set; }
        public bool VatAccount { get; set; }
        public bool WhiteList { get; set; }
        public DateTime? WhiteListDate { get; set; }

        public override string ToString() => AccountNo;
    }
}

namespace Symfonia.Common.Subjects.UI
{
    /// <summary>Lists the owner's bank accounts from the host's database; OK gives the chosen one as SelectedAccount.</summary>
    public class AccountsLinkForm : Form
    {
        private readonly ListBox accounts = new ListBox { Dock = DockStyle.Fill };

        public object SelectedAccount => accounts.SelectedItem;

        public AccountsLinkForm(IIdentifier owner, IIdentifier selectedAccount, bool selectMode, bool editMode)
        {
            Text = selectMode ? "Wybór rachunku bankowego" : "Rachunki bankowe";
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            var cancel = new Button { Text = "Anuluj", DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom };
            AcceptButton = ok;
            CancelButton = cancel;
            Controls.Add(accounts);
            Controls.Add(ok);
            Controls.Add(cancel);

            foreach (var account in ReadAccounts(owner.IntId))
                accounts.Items.Add(account);
            accounts.SelectedItem = accounts.Items.Cast<Account>().FirstOrDefault(a => a.Id.IntId == selectedAccount?.IntId);
        }

        private static IEnumerable<Account> ReadAccounts(int ownerId)
        {
            using (var command = DatabaseManager.Current.Connection.CreateCommand())
            {
                command.CommandText = "SELECT id, guid, nrRachunku, elektroniczny, aktywny, rachunekVat, bialaLista, bialaListaData " +
                    "FROM RachunkiBankowe WHERE idKh = @idKh ORDER BY id";
                var parameter = command.CreateParameter();
                parameter.ParameterName = "@idKh";
                parameter.Value = ownerId;
                command.Parameters.Add(parameter);
                var result = new List<Account>();
                using (var reader = command.ExecuteReader())
                    while (reader.Read())
                        result.Add(new Account
                        {
                            Id = new CIdentifier(reader.GetInt32(0), reader.IsDBNull(1) ? Guid.Empty : Guid.Parse(reader.GetString(1))),
                            AccountNo = reader.GetString(2),
                            Electronic = reader.GetBoolean(3),
                            Active = reader.GetBoolean(4),
                            VatAccount = reader.GetBoolean(5),
                            WhiteList = reader.GetBoolean(6),
                            WhiteListDate = reader.IsDBNull(7) ? (DateTime?)null : DateTime.Parse(reader.GetString(7))
                        });
                return result;
            }
        }
    }
}

namespace Symfonia.Common.Subjects.Contractors
{
    /// <summary>The result of one check in the taxpayer registry, for other modules.</summary>
    public class ContractorSynchronizationResultCMN<T>
    {
        public T ResultData { get; }
        public string BankAccountNumber { get; }
        public bool AreNotCheckedTodayBankAccounts { get; }
        public DateTime? CheckTime { get; }

        public ContractorSynchronizationResultCMN(T resultData, string bankAccountNumber, bool areNotCheckedTodayBankAccounts, DateTime? checkTime)
        {
            ResultData = resultData;
            BankAccountNumber = bankAccountNumber;
            AreNotCheckedTodayBankAccounts = areNotCheckedTodayBankAccounts;
            CheckTime = checkTime;
        }
    }
}

namespace Symfonia.Common.Subjects.Interfaces
{
    /// <summary>The bank account checks in the taxpayer registry, with the options dialog.</summary>
    public interface IContractorChecksUIServiceCMN
    {
        Tuple<bool, DateTime?> CheckContractorBankAccountInTaxPayerRegistry(int contractorId, int accountId);
        void CheckContractorBankAccountsInTaxPayerRegistry(int contractorId);
        IList<ContractorSynchronizationResultCMN<bool>> CheckContractorBankAccountsInTaxPayersRegistry(IList<KeyValuePair<int, string>> contractorIdAccountPairs);
    }

    /// <summary>The bank account checks in the taxpayer registry, without dialogs.</summary>
    public interface ISynchronizationInTaxPayerRegistryServiceCMN
    {
        Tuple<bool, DateTime?> CheckContractorBankAccountInTaxPayerRegistry(int contractorId, int accountId);
        void CheckContractorBankAccountsInTaxPayerRegistry(int contractorId);
        IList<ContractorSynchronizationResultCMN<bool>> CheckContractorBankAccountsInTaxPayersRegistry(IList<KeyValuePair<int, string>> contractorIdAccountPairs);
    }
}
