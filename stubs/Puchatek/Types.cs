// Stand-in for the document drive client library: the request, response and data types that the
// drive client uses.
using System;
using System.Collections.Generic;

namespace Sage.PL.Puchatek.Core
{
    public interface IOperationResult
    {
        bool Success { get; }
        string ErrorCode { get; }
        string ErrorMessage { get; }
    }

    public interface IOperationResult<T> : IOperationResult
    {
        T Result { get; }
    }
}

namespace Sage.PL.Puchatek.AppClient
{
    public interface ICallbackHandler
    {
        IDictionary<string, string> LoadConfig();
        void SaveConfig(IDictionary<string, string> config);
        List<ContractorRequest> GetAllContractors();
    }

    public class ContractorRequest
    {
    }

    public class RegistrationData
    {
        public string NIP { get; set; }
    }
}

namespace Sage.PL.Puchatek.AppClient.Archives
{
    public enum PhraseArea { Groups, Labels }

    public class Phrase
    {
        public string Text { get; set; }
        public List<PhraseArea> SearchVariants { get; set; }
    }

    public class ArchiveRequest
    {
        public int Page { get; set; }
        /// <summary>Items per page; 0 gives all matching items.</summary>
        public int PageLen { get; set; }
        public Phrase Phrase { get; set; }
        public DateTime? From { get; set; }
        public DateTime? To { get; set; }
        public string FileName { get; set; }
        public bool? FileExists { get; set; }
    }

    public class TagLabel
    {
        public string Name { get; set; }
    }

    public class ArchiveItem
    {
        public Guid? ArchiveUUID { get; set; }
        public string fileName { get; set; }
        public DateTime CreationDate { get; set; }
        public List<TagLabel> TagLabels { get; set; }
    }

    public class ArchiveResponse
    {
        public ArchiveItem[] Data { get; set; }
        /// <summary>All items matching the request, over every page.</summary>
        public int Records { get; set; }
    }

    public class PutArchiveRequest
    {
        public string FilePath { get; set; }
        public bool ForceArchive { get; set; }
        public string Name { get; set; }
        public int Size { get; set; }
        public List<int> Groups { get; set; }
        public List<string> Labels { get; set; }
    }

    public class PutArchiveBeginResult
    {
        public Guid UploadId { get; set; }
        public string Gateway { get; set; }
    }
}

namespace Sage.PL.Puchatek.AppClient.Users
{
    public enum Permission { BasicAccess, ArchivePermission }

    public class Login
    {
        public int Id { get; set; }
        public string Email { get; set; }
        public bool? isAdmin { get; set; }
        public List<Permission> Permissions { get; set; }
        public List<Groups.GroupData> Groups { get; set; }
    }

    public class LoginInfo
    {
        public int LoginId { get; set; }
        public string CompanyName { get; set; }
    }

    public class NotificationFrequency
    {
        public bool Archived { get; set; }
        public bool Received { get; set; }
        public bool Sended { get; set; }
        public bool ChangedStatuses { get; set; }
        public bool IncomingDocuments { get; set; }
    }
}

namespace Sage.PL.Puchatek.AppClient.Groups
{
    public enum OperationState { NoStateChange, Added }

    public class GroupMember
    {
        public int Id { get; set; }
    }

    public class GroupData
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public List<GroupMember> Members { get; set; }
    }

    public class GroupRuleDef
    {
        public bool Archived { get; set; }
        public List<string> Labels { get; set; }
        public List<long> Contractors { get; set; }
        public OperationState Operation { get; set; }
    }

    public class GroupDetails
    {
        public List<GroupRuleDef> Rules { get; set; }
    }

    public class GroupRequest
    {
        public string Name { get; set; }
        public List<int> Members { get; set; }
        public List<GroupRuleDef> Rules { get; set; }
    }

    public class GroupDataPost : GroupRequest
    {
    }
}

namespace Sage.PL.Puchatek.AppClient.Company
{
    public class CompanyDetails
    {
        public string NIP { get; set; }
        public string Name { get; set; }
    }

    public class CompanyData
    {
        public CompanyDetails CurrentData { get; set; }
    }
}
