using Sage.PL.Common.Interfaces.UserSettings;

namespace Sage.PL.Subjects.Interfaces.UserSettingsDefinitions.Sections
{
    public enum BankAccountVerification
    {
        WebService,
        FlatFile
    }

    /// <summary>The user's options of the bank account checks in the taxpayer registry.</summary>
    public class ContractorBankAccountsVerification : UserSettingsSection
    {
        public UserSetting<BankAccountVerification> VerificationMethod { get; } = new UserSetting<BankAccountVerification>(BankAccountVerification.WebService);
        public UserSetting<bool> DoNotShowDialogWithOptions { get; } = new UserSetting<bool>(false);
    }
}
