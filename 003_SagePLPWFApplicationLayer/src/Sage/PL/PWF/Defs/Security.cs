namespace Sage.PL.PWF.Defs
{
    /// <summary>
    /// Kinds of workplaces of the document exchange
    /// </summary>
    public enum SeatTypes
    {
        None = 0,
        SiteConsole = 1,
        SmfSender = 2,
        SmfReceiver = 3
    }

    /// <summary>
    /// Configuration of the application
    /// </summary>
    public class ConfigInfo
    {
        public SDriveConfig SDriveConfig { get; set; }
    }

    /// <summary>
    /// Drive settings of the configuration
    /// </summary>
    public class SDriveConfig
    {
        public SDriveCompany Company { get; set; }
        public string SmfSenderUser { get; set; }
        public string SmfSenderPassword { get; set; }
        public string SmfReceiverUser { get; set; }
        public string SmfReceiverPassword { get; set; }
        public string LoggedUser { get; set; }
        public bool IsUserLogged { get; set; }
    }

    /// <summary>
    /// Company the drive is configured for
    /// </summary>
    public class SDriveCompany
    {
        public string CompanyName { get; set; }
    }

    /// <summary>
    /// Answers whether the drive is configured and whether the user may use it
    /// </summary>
    public interface ISecurityService
    {
        bool IsSdInitialised();
        bool IsSdConfigured();
        bool IsSdConfigured(bool checkPassword);
        bool IsPasswordEntered();
        bool CheckPermisions(bool useCache = false);
        bool CheckPermisions(bool useCache, string userEmail = null);
        string GetUser();
        string GetFirm();
        bool IsLoggedIn();
        void Clear();
    }
}
