// Stand-in for the document drive service and its client library: an in-process replacement that
// keeps archives, logins, groups, notification settings and the company data in memory, one drive
// for each API address, and answers the client's calls from them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Sage.PL.Puchatek.AppClient.Archives;
using Sage.PL.Puchatek.AppClient.Company;
using Sage.PL.Puchatek.AppClient.Groups;
using Sage.PL.Puchatek.AppClient.Users;
using Sage.PL.Puchatek.Core;

namespace Sage.PL.Puchatek.AppClient
{
    public interface IPuchatekService
    {
        void SetApiKey(string apiKey);
        void SetAuthenticationCredentials(string login, string password);
        IOperationResult CheckConnection(bool checkCredentials);
        ArchiveResponse GetArchiveItems(ArchiveRequest request);
        IOperationResult<PutArchiveBeginResult> SendFileToArchiveBegin(PutArchiveRequest request);
        IOperationResult SendFileToArchiveEnd(PutArchiveRequest request, PutArchiveBeginResult begin);
        byte[] GetFileContent(string fileName);
        byte[] GetFileContent(Guid archiveUUID);
        bool DeleteFile(Guid archiveUUID);
        bool DeleteFile(ArchiveItem item);
        bool UpdateLabels(List<Guid> archiveIds, List<string> labels);
        Login GetLogin(int id);
        List<Login> GetAllLogins();
        LoginInfo GetLoginInfo();
        bool IsLoginUnique(string email);
        Login CreateLogin(string email, IEnumerable<Permission> permissions, IEnumerable<long> groups);
        Login EditLogin(int id, IEnumerable<Permission> permissions, IEnumerable<long> groups);
        NotificationFrequency GetNotificationFrequency();
        void SetNotificationsFrequency(NotificationFrequency frequency);
        List<GroupData> GetAllGroupsForContractor();
        GroupDetails GetGroupData(long id);
        bool ModifyGroup(long id, GroupDataPost data);
        bool CreateGroup(GroupRequest request);
        string GetRegistrationURL(RegistrationData data);
        CompanyData GetCompanyData();
    }

    public static class PuchatekService
    {
        private static readonly Dictionary<string, PuchatekServer> servers = new Dictionary<string, PuchatekServer>();

        public static IPuchatekService Create(string apiUrl, ICallbackHandler handler)
        {
            return new Client(Server(apiUrl));
        }

        /// <summary>The in-memory drive behind the address; tests and examples add accounts here.</summary>
        public static PuchatekServer Server(string apiUrl)
        {
            lock (servers)
            {
                if (!servers.TryGetValue(apiUrl ?? string.Empty, out var server))
                    servers[apiUrl ?? string.Empty] = server = new PuchatekServer(apiUrl);
                return server;
            }
        }

        private class ServiceResult<T> : IOperationResult<T>
        {
            public bool Success { get; set; }
            public string ErrorCode { get; set; }
            public string ErrorMessage { get; set; }
            public T Result { get; set; }
        }

        private class Client : IPuchatekService
        {
            private readonly PuchatekServer server;
            private string login, password;

            public Client(PuchatekServer server) { this.server = server; }

            private PuchatekServer.Account Current => server.Find(login, password);

            /// <summary>Every call past the connection check needs a known account.</summary>
            private PuchatekServer.Account Authorized()
            {
                return Current ?? throw new UnauthorizedAccessException("UNAUTHORIZED");
            }

            private static ServiceResult<T> Fail<T>(string code, string message) => new ServiceResult<T> { ErrorCode = code, ErrorMessage = message };

            private static ServiceResult<T> NotLoggedIn<T>() => Fail<T>("UNAUTHORIZED", "Nieprawidłowy login lub hasło");

            public void SetApiKey(string apiKey) { }

            public void SetAuthenticationCredentials(string login, string password)
            {
                this.login = login;
                this.password = password;
            }

            public IOperationResult CheckConnection(bool checkCredentials)
            {
                if (!Uri.IsWellFormedUriString(server.ApiUrl, UriKind.Absolute))
                    return Fail<object>("CONNECTION_ERROR", "Brak połączenia z serwerem");
                if (checkCredentials && Current == null)
                    return NotLoggedIn<object>();
                return new ServiceResult<object> { Success = true };
            }

            /// <summary>A login may use only the archives it reaches; any other is refused.</summary>
            private PuchatekServer.Archive Reached(PuchatekServer.Account account, PuchatekServer.Archive archive)
            {
                return archive == null || server.Reaches(account, archive) ? archive : throw new UnauthorizedAccessException("FORBIDDEN");
            }

            public ArchiveResponse GetArchiveItems(ArchiveRequest request)
            {
                var account = Authorized();
                lock (server)
                {
                    var found = server.Archives.Where(a => server.Reaches(account, a) && server.Matches(a, request)).ToList();
                    var page = request.PageLen > 0 ? found.Skip(request.Page * request.PageLen).Take(request.PageLen) : found;
                    return new ArchiveResponse { Data = page.Select(a => a.ToItem()).ToArray(), Records = found.Count };
                }
            }

            public IOperationResult<PutArchiveBeginResult> SendFileToArchiveBegin(PutArchiveRequest request)
            {
                var account = Current;
                if (account == null)
                    return NotLoggedIn<PutArchiveBeginResult>();
                if (!account.Login.Permissions.Contains(Permission.ArchivePermission))
                    return Fail<PutArchiveBeginResult>("FORBIDDEN", "Brak uprawnień do archiwum");
                if (string.IsNullOrEmpty(request.Name) || !File.Exists(request.FilePath))
                    return Fail<PutArchiveBeginResult>("BAD_REQUEST", "Brak pliku do wysłania");
                var begin = new PutArchiveBeginResult { UploadId = Guid.NewGuid(), Gateway = server.ApiUrl.TrimEnd('/') + "/upload" };
                lock (server)
                    server.Uploads.Add(begin.UploadId);
                return new ServiceResult<PutArchiveBeginResult> { Success = true, Result = begin };
            }

            public IOperationResult SendFileToArchiveEnd(PutArchiveRequest request, PutArchiveBeginResult begin)
            {
                if (Current == null)
                    return NotLoggedIn<object>();
                var content = File.ReadAllBytes(request.FilePath);
                lock (server)
                {
                    if (begin == null || !server.Uploads.Remove(begin.UploadId))
                        return Fail<object>("UPLOAD_NOT_FOUND", "Nieznany identyfikator wysyłki");
                    if (server.Archives.Sum(a => (long)a.Content.Length) + content.Length > server.StorageLimit)
                        return Fail<object>("PAYMENT_REQUIRED", "Przekroczono wykupioną pojemność");
                    server.Archives.Add(new PuchatekServer.Archive
                    {
                        Id = Guid.NewGuid(),
                        Name = request.Name,
                        Content = content,
                        CreationDate = DateTime.Now,
                        Labels = new List<string>(request.Labels ?? new List<string>())
                    });
                }
                return new ServiceResult<object> { Success = true };
            }

            public byte[] GetFileContent(string fileName) => Get(a => a.Name == fileName, fileName).Content;

            public byte[] GetFileContent(Guid archiveUUID) => Get(a => a.Id == archiveUUID, archiveUUID.ToString()).Content;

            private PuchatekServer.Archive Get(Func<PuchatekServer.Archive, bool> match, string what)
            {
                var account = Authorized();
                lock (server)
                {
                    var found = server.Archives.Where(match).ToList();
                    return found.FirstOrDefault(a => server.Reaches(account, a)) ?? Reached(account, found.FirstOrDefault())
                        ?? throw new FileNotFoundException("Nie znaleziono pliku w archiwum: " + what);
                }
            }

            public bool DeleteFile(Guid archiveUUID)
            {
                var account = Authorized();
                lock (server)
                    return server.Archives.Remove(Reached(account, server.Archives.FirstOrDefault(a => a.Id == archiveUUID)));
            }

            public bool DeleteFile(ArchiveItem item) => item?.ArchiveUUID != null && DeleteFile(item.ArchiveUUID.Value);

            public bool UpdateLabels(List<Guid> archiveIds, List<string> labels)
            {
                var account = Authorized();
                lock (server)
                {
                    var archives = server.Archives.Where(a => archiveIds.Contains(a.Id)).Select(a => Reached(account, a)).ToList();
                    archives.ForEach(a => a.Labels = new List<string>(labels));
                    return archives.Count > 0;
                }
            }

            public Login GetLogin(int id)
            {
                Authorized();
                lock (server)
                    return server.Accounts.FirstOrDefault(a => a.Login.Id == id)?.ToLogin(server);
            }

            public List<Login> GetAllLogins()
            {
                Authorized();
                lock (server)
                    return server.Accounts.Select(a => a.ToLogin(server)).ToList();
            }

            public LoginInfo GetLoginInfo()
            {
                var current = Current;
                return current == null ? null : new LoginInfo { LoginId = current.Login.Id, CompanyName = server.CompanyName };
            }

            public bool IsLoginUnique(string email)
            {
                Authorized();
                lock (server)
                    return !server.Accounts.Any(a => string.Equals(a.Login.Email, email, StringComparison.OrdinalIgnoreCase));
            }

            public Login CreateLogin(string email, IEnumerable<Permission> permissions, IEnumerable<long> groups)
            {
                Authorized();
                lock (server)
                {
                    if (server.Accounts.Any(a => string.Equals(a.Login.Email, email, StringComparison.OrdinalIgnoreCase)))
                        return null;
                    var account = server.AddAccount(email, null, false, permissions);
                    server.SetGroups(account.Login.Id, groups);
                    return account.ToLogin(server);
                }
            }

            public Login EditLogin(int id, IEnumerable<Permission> permissions, IEnumerable<long> groups)
            {
                Authorized();
                lock (server)
                {
                    var account = server.Accounts.FirstOrDefault(a => a.Login.Id == id);
                    if (account == null)
                        return null;
                    account.Login.Permissions = (permissions ?? new Permission[0]).Distinct().ToList();
                    if (groups != null)
                        server.SetGroups(id, groups);
                    return account.ToLogin(server);
                }
            }

            public NotificationFrequency GetNotificationFrequency() => Authorized().Notifications;

            public void SetNotificationsFrequency(NotificationFrequency frequency) => Authorized().Notifications = frequency;

            public List<GroupData> GetAllGroupsForContractor()
            {
                Authorized();
                lock (server)
                    return server.Groups.Select(g => server.ToGroupData(g)).ToList();
            }

            public GroupDetails GetGroupData(long id)
            {
                Authorized();
                lock (server)
                {
                    var group = server.Groups.FirstOrDefault(g => g.Id == id);
                    return group == null ? null : new GroupDetails
                    {
                        Rules = group.Rules.Select(r => new GroupRuleDef { Archived = r.Archived, Labels = new List<string>(r.Labels), Contractors = new List<long>(r.Contractors) }).ToList()
                    };
                }
            }

            public bool ModifyGroup(long id, GroupDataPost data)
            {
                Authorized();
                lock (server)
                {
                    var group = server.Groups.FirstOrDefault(g => g.Id == id);
                    if (group == null)
                        return false;
                    group.Name = data.Name ?? group.Name;
                    group.Members = new List<int>(data.Members ?? group.Members);
                    // A rule marked Added is added, NoStateChange keeps the rule as it is.
                    group.Rules.AddRange((data.Rules ?? new List<GroupRuleDef>()).Where(r => r.Operation == OperationState.Added));
                    return true;
                }
            }

            public bool CreateGroup(GroupRequest request)
            {
                Authorized();
                lock (server)
                {
                    if (string.IsNullOrEmpty(request.Name) || server.Groups.Any(g => g.Name == request.Name))
                        return false;
                    server.Groups.Add(new PuchatekServer.Group
                    {
                        Id = server.Groups.Count == 0 ? 1 : server.Groups.Max(g => g.Id) + 1,
                        Name = request.Name,
                        Members = new List<int>(request.Members ?? new List<int>()),
                        Rules = new List<GroupRuleDef>(request.Rules ?? new List<GroupRuleDef>())
                    });
                    return true;
                }
            }

            public string GetRegistrationURL(RegistrationData data)
            {
                return $"{server.ApiUrl?.TrimEnd('/')}/crm_application/registration?nip={Uri.EscapeDataString(data?.NIP ?? string.Empty)}";
            }

            public CompanyData GetCompanyData()
            {
                Authorized();
                return new CompanyData { CurrentData = new CompanyDetails { NIP = server.CompanyNIP, Name = server.CompanyName } };
            }
        }
    }

    /// <summary>
    /// The state of one in-memory drive.
    /// </summary>
    public class PuchatekServer
    {
        public string ApiUrl { get; }
        public string CompanyName { get; set; }
        public string CompanyNIP { get; set; }
        /// <summary>Bytes the company may keep; an upload past it is refused as PAYMENT_REQUIRED.</summary>
        public long StorageLimit { get; set; } = long.MaxValue;

        internal readonly List<Archive> Archives = new List<Archive>();
        internal readonly List<Account> Accounts = new List<Account>();
        internal readonly List<Group> Groups = new List<Group>();
        internal readonly HashSet<Guid> Uploads = new HashSet<Guid>();

        internal PuchatekServer(string apiUrl) { ApiUrl = apiUrl; }

        /// <summary>Adds an account that can log in with the password; gives its login id.</summary>
        public int AddLogin(string email, string password, bool isAdmin, params Permission[] permissions)
        {
            lock (this)
                return AddAccount(email, password, isAdmin, permissions).Login.Id;
        }

        internal Account AddAccount(string email, string password, bool isAdmin, IEnumerable<Permission> permissions)
        {
            var account = new Account
            {
                Password = password,
                Login = new Login { Id = Accounts.Count + 1, Email = email, isAdmin = isAdmin, Permissions = (permissions ?? new Permission[0]).ToList() }
            };
            Accounts.Add(account);
            return account;
        }

        internal Account Find(string login, string password)
        {
            lock (this)
                return Accounts.FirstOrDefault(a => a.Password != null && a.Password == password
                    && string.Equals(a.Login.Email, login, StringComparison.OrdinalIgnoreCase));
        }

        internal void SetGroups(int loginId, IEnumerable<long> groups)
        {
            var ids = (groups ?? new long[0]).ToList();
            foreach (var group in Groups)
            {
                group.Members.Remove(loginId);
                if (ids.Contains(group.Id))
                    group.Members.Add(loginId);
            }
        }

        internal GroupData ToGroupData(Group g)
        {
            return new GroupData
            {
                Id = g.Id,
                Name = g.Name,
                Members = g.Members.Select(m => new GroupMember { Id = m }).ToList()
            };
        }

        /// <summary>
        /// A login reaches an archive when it is an administrator, or when it has BasicAccess and is a member of a
        /// group whose labels the archive carries.
        /// </summary>
        internal bool Reaches(Account account, Archive a)
        {
            return account.Login.isAdmin == true || account.Login.Permissions.Contains(Permission.BasicAccess)
                && Groups.Any(g => g.Members.Contains(account.Login.Id) && g.Covers(a));
        }

        /// <summary>
        /// Whether the archive answers the request; a group search finds the group by its whole name.
        /// </summary>
        internal bool Matches(Archive a, ArchiveRequest request)
        {
            if (request.FileName != null && a.Name != request.FileName)
                return false;
            if (request.From.HasValue && a.CreationDate < request.From.Value)
                return false;
            if (request.To.HasValue && a.CreationDate >= request.To.Value)
                return false;
            var phrase = request.Phrase;
            if (phrase == null || string.IsNullOrEmpty(phrase.Text))
                return true;
            var variants = phrase.SearchVariants ?? new List<PhraseArea>();
            bool inLabels = variants.Contains(PhraseArea.Labels)
                && a.Labels.Any(l => l.IndexOf(phrase.Text, StringComparison.OrdinalIgnoreCase) >= 0);
            bool inGroups = variants.Contains(PhraseArea.Groups)
                && Groups.Any(g => string.Equals(g.Name, phrase.Text, StringComparison.OrdinalIgnoreCase) && g.Covers(a));
            return inLabels || inGroups;
        }

        internal class Archive
        {
            public Guid Id;
            public string Name;
            public byte[] Content;
            public DateTime CreationDate;
            public List<string> Labels;

            public ArchiveItem ToItem() => new ArchiveItem
            {
                ArchiveUUID = Id,
                fileName = Name,
                CreationDate = CreationDate,
                TagLabels = Labels.Select(l => new TagLabel { Name = l }).ToList()
            };
        }

        internal class Account
        {
            public string Password;
            public Login Login;
            public NotificationFrequency Notifications = new NotificationFrequency { Archived = true, Received = true, Sended = true, ChangedStatuses = true, IncomingDocuments = true };

            public Login ToLogin(PuchatekServer server) => new Login
            {
                Id = Login.Id,
                Email = Login.Email,
                isAdmin = Login.isAdmin,
                Permissions = new List<Permission>(Login.Permissions),
                Groups = server.Groups.Where(g => g.Members.Contains(Login.Id)).Select(server.ToGroupData).ToList()
            };
        }

        internal class Group
        {
            public long Id;
            public string Name;
            public List<int> Members;
            public List<GroupRuleDef> Rules;

            /// <summary>The archive is in the group when it carries a label of one of the group's rules.</summary>
            public bool Covers(Archive a) => Rules.Any(r => r.Labels.Any(a.Labels.Contains));
        }
    }
}
