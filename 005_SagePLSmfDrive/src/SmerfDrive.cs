/*
 * Connects one company, identified by its NIP, to a remote document archive through an archive
 * client. It uploads, lists, downloads, relabels and deletes files there, and manages the users
 * and the group that share those files. Document metadata travels as prefixed tag labels.
 * GetLabels encodes a record into labels, and GetFileInfoFromArchive decodes them back into
 * SmfFileInfo, using the same decimal format in both directions. smfGroupLabel, built from the
 * NIP, is shared state: it names the group, tags every upload and filters every listing.
 * Credentials must be set before CheckConnection, whose success stores LoggedUserName and raises
 * AuthorizationChanged.
 */
using Sage.PL.Puchatek.AppClient;
using Sage.PL.Puchatek.AppClient.Archives;
using Sage.PL.Puchatek.AppClient.Groups;
using Sage.PL.Puchatek.AppClient.Users;
using Sage.PL.Puchatek.Core;
using Sage.PL.SDrive.Defs;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Sage.PL.Puchatek.AppClient.Company;

namespace Sage.PL.SmfDrive
{
    /// <summary>
    /// Every instance goes through the two-argument constructor, so the archive client is created
    /// before any other member runs; the null checks in the methods guard calls against that
    /// client.
    /// </summary>
    public class SmerfDrive : IDisposable
    {
        /// <summary>
        /// Page size for SimpleRequest; GetFilesFromRequest keeps asking for the next page of this
        /// length until it has collected the total the service reports.
        /// </summary>
        private const int filesPageLength = 100;
        /// <summary>
        /// Assigned only in the two-argument constructor, together with its callback handler and
        /// API key.
        /// </summary>
        private IPuchatekService client;
        /// <summary>
        /// Set only by the five-argument constructor; the download and HasAdminRights(string) error
        /// paths call it when it is set.
        /// </summary>
        private ILogRepository exceptionRepository;
        /// <summary>
        /// Falls back to a fixed digit string when the given NIP is null or empty, so smfGroupLabel
        /// always gets a suffix.
        /// </summary>
        private string companyNIP;
        private string companyId;
        private string moduleName;
        private string apiUrl;
        public string DatasetId;
        public string ClientId;
        /// <summary>
        /// Per instance, so each drive keeps the label of its own NIP.
        /// </summary>
        public string smfGroupLabel;
        /// <summary>
        /// A writable clone of the invariant number format, so changing separators here never
        /// touches the shared invariant culture; the five-argument constructor switches it to a
        /// decimal comma with no group separator.
        /// </summary>
        private NumberFormatInfo actualDecimalFormat = (NumberFormatInfo)CultureInfo.InvariantCulture.NumberFormat.Clone();
        /// <summary>
        /// Used only when encoding SdFileRecord amounts; with the format above, 1234.5 becomes
        /// "1234,50", because the empty group separator drops the thousands mark.
        /// </summary>
        private readonly string decimalFormat = "{0:#,##0.00}";
        
        /// <summary>
        /// Login remembered by SetAuthenticationcredentials and copied into LoggedUserName only
        /// after a successful CheckConnection.
        /// </summary>
        private string userName;
        private bool communicationSuspended;

        /// <summary>
        /// Set only by the five-argument constructor; GetCurrentRegistrationUrl sends it to the
        /// service.
        /// </summary>
        private readonly RegistrationData registrationData;

        /// <summary>
        /// Chains to the two-argument constructor first, which creates the client and label from
        /// the raw NIP; regData must not be null, because its NIP is read before any check.
        /// </summary>
        public SmerfDrive(string login, string password, string apiUrl, RegistrationData regData, ILogRepository exRepo)
            : this(apiUrl, regData.NIP)
        {
            registrationData = regData;
            // The chained constructor has already stripped separators for the group label; this
            // normalizes the stored registration NIP too, e.g. "123-456-78-90" becomes
            // "1234567890".
            if (!string.IsNullOrEmpty(registrationData.NIP))
            {
                registrationData.NIP = registrationData.NIP.Replace(" ", "").Replace("-", "");
            }
            // Runs after the chained constructor, so the client exists and receives the
            // credentials.
            SetAuthenticationcredentials(login, password);
            // Amounts written into labels and parsed back from them both use this comma separator,
            // so labels round-trip only between instances built this way.
            actualDecimalFormat.NumberDecimalSeparator = ",";
            actualDecimalFormat.NumberGroupSeparator = string.Empty;
            exceptionRepository = exRepo;
        }

        /// <summary>
        /// Stores the login and hands both values to the client without contacting the server; call
        /// CheckConnection to find out whether they work.
        /// </summary>
        public void SetAuthenticationcredentials(string login, string password)
        {
            userName = login;
            if (client != null)
            {
                client.SetAuthenticationCredentials(login, password);
            }
        }

        /// <summary>
        /// Builds the group label from the NIP with spaces and dashes removed, e.g. "123-456" gives
        /// Labels.GroupPrefix + "123456". The label matches whatever the caller passed, even if the
        /// five-argument constructor later changes its own copy.
        /// </summary>
        public SmerfDrive(string apiUrl, string nip)
        {
            companyNIP = string.IsNullOrEmpty(nip) ? "0000000000" : nip;
            smfGroupLabel = Labels.GroupPrefix + companyNIP.Replace(" ", "").Replace("-", "");
            client = PuchatekService.Create(apiUrl, new CallbackHandler());

            client.SetApiKey("YOUR_PUCHATEK_API_KEY");

        }

        /// <summary>
        /// Asks the service on every read with the full check (true), unlike CheckConnectionToSmf;
        /// it raises no event and does not update LoggedUserName.
        /// </summary>
        public bool IsAuthorized => client.CheckConnection(true).Success;

        /// <summary>
        /// Raised with the user name after a successful CheckConnection, and with an empty string
        /// by Deauthorize.
        /// </summary>
        public event Action<string> AuthorizationChanged;

        public bool CommunicationSuspended
        {
            get { return communicationSuspended; }
            set { communicationSuspended = value; }
        }

        /// <summary>
        /// Written only on a successful CheckConnection; Deauthorize leaves it as it was.
        /// </summary>
        public string LoggedUserName { get; set; }

        public void SetServerConfiguration(string url, object serverType)
        {
            
        }

        public bool ForceAuthorization()
        {
            return true;
        }

        public bool ArchiveIsEnabled(string companyId)
        {
            return true;

        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Sprawdza, czy użytkownik ma prawa do korzystania z Drive. Ma to bezpośredni wpływ na przebieg pracy (np. może stracić dostęp)
        /// </summary>
        public bool CheckPermissions(int userId)
        {
            // Returns true only when the login exists, belongs to a group whose name equals
            // smfGroupLabel exactly (case-sensitive) and holds every permission from
            // DefinePermisions. An unknown user or a missing client gives false.
            if (client != null)
            {
                var login = client.GetLogin(userId);
                if (login != null)
                {
                    var neededPermissions = DefinePermisions();
                    var labelPermited = login.Groups.Any(x => x.Name.Equals(smfGroupLabel));
                    return labelPermited && neededPermissions.All(x => login.Permissions.Contains(x));
                }
            }

            return false;
        }

        /// <summary>
        /// Uzyskuje wszystkie pliki uwidocznione dla grupy
        /// </summary>
        public IEnumerable<IFile> GetAllFilesForGroup(int? daysPeriod = null)
        {
            // Without daysPeriod the listing has no date bound; with it, To is set to midnight of
            // today minus daysPeriod + 1 days, e.g. 7 on the 10th gives the 2nd.
            if (client != null)
            {
                var req = SimpleRequest();
                if (daysPeriod != null)
                {
                    req.To = DateTime.Now.Date.AddDays(-1 * (daysPeriod.Value + 1));
                }
                return GetFilesFromRequest(req);
            }
            return new IFile[0];

        }

        /// <summary>
        /// Returns a fresh request for page 0 that searches the group area for smfGroupLabel;
        /// because it is new each time, callers such as GetFiles can change its phrase and dates
        /// freely.
        /// </summary>
        private ArchiveRequest SimpleRequest()
        {

            return new ArchiveRequest
            {
                PageLen = filesPageLength,
                Page = 0,
                Phrase = new Phrase()
                {
                    SearchVariants = new List<PhraseArea>() {
                        PhraseArea.Groups
                    },
                    Text = smfGroupLabel
                }
            };
        }

        /// <summary>
        /// Pages through results by mutating request.Page after every call, so a reused request
        /// continues from the page it reached. The loop stops on a null or empty page, or once the
        /// collected count reaches ar.Records. Items that are filtered out or have no labels do not
        /// count, so such runs end on an empty page instead. Example: Records 250 with pages of
        /// 100, 100 and 50 gives three calls.
        /// </summary>
        private IEnumerable<IFile> GetFilesFromRequest(ArchiveRequest request)
        {
            var retval = new List<IFile>();
            ArchiveResponse ar = null;
            // When the request already searched the groups area for smfGroupLabel, the server's
            // results are taken as they are; any other search, e.g. GetFiles with a custom label,
            // is filtered locally to items carrying the group label.
            var hasPredefinedLabel = request.Phrase != null && request.Phrase.Text == smfGroupLabel && request.Phrase.SearchVariants.Any(v => v == PhraseArea.Groups);
            do
            {
                ar = client.GetArchiveItems(request);
                request.Page++;
                if (ar == null || ar.Data == null || ar.Data.Length == 0)
                {
                    break;
                }
                var toProcess = hasPredefinedLabel ? ar.Data : ar.Data.Where(x => x.TagLabels.Any(y => y.Name.Equals(smfGroupLabel)));
                foreach (var archive in toProcess)
                {
                    // Archive items with no tag labels cannot be decoded into a record and are
                    // skipped.
                    if (archive.TagLabels.Any())
                    {
                        var fileInfo = GetFileInfoFromArchive(archive);
                        retval.Add(fileInfo);
                    }
                }
            }
            while (ar != null && retval.Count < ar.Records);
            return retval;
        }

        /// <summary>
        /// Decodes each field from the label with the matching prefix. Both FileName and
        /// OriginalName come from SdOriginalName. Amounts that are missing or unparseable become
        /// zero. The labels left after RemovePredefinedLabels become CustomLabels.
        /// </summary>
        private SmfFileInfo GetFileInfoFromArchive(ArchiveItem item)
        {
            var labelList = new Labels(item.TagLabels.Select(x => x.Name).ToList());
            var nettoVal = GetDecimalFromStringWithCurrentFormat(labelList.GetValueFromLabel(Labels.SdNetto));
            var bruttoVal = GetDecimalFromStringWithCurrentFormat(labelList.GetValueFromLabel(Labels.SdBrutto));
            var result = new SmfFileInfo
            {
                DocumentDate = labelList.GetValueFromLabel(Labels.SdDocDate).Cast<DateTime>(),
                DocumentKind = labelList.GetValueFromLabel(Labels.SdDocKind).Cast<DocumentKind>(),
                DocumentNumber = labelList.GetValueFromLabel(Labels.SdDocNumber),
                FileName = labelList.GetValueFromLabel(Labels.SdOriginalName),//Zmiana na oryginalna, bo muszą tak być wysyłane do SDrive.
                OriginalName = labelList.GetValueFromLabel(Labels.SdOriginalName),
                State = labelList.GetValueFromLabel(Labels.SdState).Cast<DocumentState>(),
                Version = labelList.GetValueFromLabel(Labels.SdVersion).Cast<int>(),
                AcceptedVersion = labelList.GetValueFromLabel(Labels.SdAcceptedVersion).Cast<int>(),
                FileCreationDate = item.CreationDate,
                ArchiveUUID = item.ArchiveUUID,
                ContractorName = labelList.GetValueFromLabel(Labels.SdContractorName),
                ContractorNIP = labelList.GetValueFromLabel(Labels.SdContractorNIP),
                Netto = nettoVal,
                Brutto = bruttoVal,
                EvidenceNumberFK = labelList.GetValueFromLabel(Labels.SdEvidenceNumberFK),
                EvidenceNumberExternal = labelList.GetValueFromLabel(Labels.SdEvidenceNumberExternal),
                DocumentExternalLink = labelList.GetValueFromLabel(Labels.SdDocumentExternalLink),
                DocumentAqcuireDate = labelList.GetValueFromLabel(Labels.SdDocumentAqcuireDate).Cast<DateTime>()
            };
            // An item with no labels at all gets an empty dictionary and skips ParseCustomLabels.
            result.CustomLabels = labelList.LabelsList.Any() ? ParseCustomLabels(labelList.RemovePredefinedLabels().LabelsList) : new Dictionary<string, string>();
            return result;
        }

        /// <summary>
        /// Zwraca decimal'a rzutując ciąg znaków
        /// </summary>
        private decimal GetDecimalFromStringWithCurrentFormat(string str)
        {
            // Any parse failure, including a null string from a missing label, gives zero instead
            // of an exception; with the comma format, "1234,50" gives 1234.50.
            try
            {
                return decimal.Parse(str, actualDecimalFormat);
            }
            catch
            {
                return decimal.Zero;
            }
        }

        /// <summary>
        /// Parsuje etykiety z archiwum drive na słownik kod_etykiety:wartość bez prefixu
        /// </summary>
        private Dictionary<string, string> ParseCustomLabels(List<string> labels)
        {
            // Removes every occurrence of Labels.Prefix, then splits on '#'. For example, prefix +
            // "ABC#12" becomes key "ABC" with value "12". Each label must contain a '#', or
            // reading values[1] throws. Text after a second '#' is dropped, and for duplicate keys
            // the first value wins.
            var customLabelsDict = new Dictionary<string, string>();
            labels.ForEach(x =>
            {
                var values = x.Replace(Labels.Prefix, "").Split(new[] { '#' });
                if (!customLabelsDict.ContainsKey(values[0]))
                {
                    customLabelsDict.Add(values[0], values[1]);
                }
            });
            return customLabelsDict;
        }

        /// <summary>
        /// Deleting by archive UUID is preferred; without one, the file is located by the name
        /// GenerateSmfFileName produces.
        /// </summary>
        public bool DeleteFile(IFile fileToDelete)
        {
            if (fileToDelete.ArchiveUUID.HasValue)
                return DeleteFile(fileToDelete.ArchiveUUID.Value);

            return DeleteFile(fileToDelete.GenerateSmfFileName());
        }

        public bool DeleteFile(Guid id)
        {
            if (client != null)
            {
                return client.DeleteFile(id);
            }

            return false;
        }

        /// <summary>
        /// Looks up existing items with this exact name and deletes only when exactly one matches;
        /// zero or several matches return false without deleting anything.
        /// </summary>
        public bool DeleteFile(string fileToDelete)
        {
            if (client != null)
            {
                var request = new ArchiveRequest()
                {
                    FileName = fileToDelete,
                    FileExists = true
                };
                ArchiveResponse response = client.GetArchiveItems(request);
                if (response != null && response.Data != null && response.Data.Length == 1)
                {
                    return client.DeleteFile(response.Data.FirstOrDefault());
                }
            }

            return false;
        }

        /// <summary>
        /// The lookup uses only the file name; the first match is decoded, and null is returned
        /// when there is none or no client.
        /// </summary>
        public IFile GetFile(string fileName, string label)
        {
            if (client != null)
            {
                var response = client.GetArchiveItems(new ArchiveRequest()
                {
                    FileName = fileName
                });
                if (response != null && response.Data != null && response.Data.Length > 0)
                {
                    var data = response.Data.First();
                    return GetFileInfoFromArchive(data);
                }
            }
            return null;
        }

        public IFile GetFile(IFile fileInfo)
        {
            if (fileInfo != null)
            {
                return GetFile(fileInfo.GenerateSmfFileName(), Labels.SdDocNumber + fileInfo.DocumentNumber);
            }
            return null;
        }

        /// <summary>
        /// Makes a single request without paging, so only the first page of matches is seen. Each
        /// hit is fetched again by file name through GetFile, so an entry can be null. The method
        /// returns null rather than an empty list when nothing matches.
        /// </summary>
        public List<IFile> GetFilesByTagLabel(string tagLabel)
        {
            List<IFile> retList = null;
            if (client != null)
            {
                var response = client.GetArchiveItems(new ArchiveRequest()
                {
                    Phrase = new Phrase()
                    {
                        Text = tagLabel,
                        SearchVariants = new List<PhraseArea>()
                       {
                           PhraseArea.Labels
                       }
                    }
                });
                if (response != null && response.Data != null && response.Data.Length > 0)
                {
                    retList = new List<IFile>();
                    foreach (var item in response.Data)
                    {
                        retList.Add(GetFile(item.fileName, ""));
                    }
                    return retList;
                }
            }
            return retList;
        }

        /// <summary>
        /// A non-empty label replaces the group search with a label search, which makes
        /// GetFilesFromRequest filter the results by smfGroupLabel locally. From is set only when
        /// above DateTime.MinValue. To is the day after toDate, so the whole of toDate is included,
        /// e.g. toDate on the 5th gives To at midnight on the 6th.
        /// </summary>
        public IEnumerable<IFile> GetFiles(DateTime fromDate, DateTime toDate, string label)
        {
            if (client != null)
            {
                var request = SimpleRequest();
                if (!string.IsNullOrEmpty(label))
                {
                    request.Phrase.SearchVariants.Clear();
                    request.Phrase.SearchVariants.Add(PhraseArea.Labels);
                    request.Phrase.Text = label;
                }
                if (fromDate.Date > DateTime.MinValue)
                {
                    request.From = fromDate.Date;
                }
                if (toDate.Date < DateTime.MaxValue.Date)
                {
                    request.To = toDate.Date.AddDays(1);
                }
                return GetFilesFromRequest(request);
            }
            return new IFile[0];
        }

        public void UpdateFile(string realName, IFile sdFile)
        {
        }

        /// <summary>
        /// Upload has two phases: Begin returns an upload id and gateway, and End completes the
        /// transfer with them. A failed Begin throws DriveException. A failed End also throws, with
        /// "Archiwum: " prefixed when the code is PAYMENT_REQUIRED. A successful Begin with a null
        /// Result, or a missing client, returns false.
        /// </summary>
        public bool UploadFile(string fileToUpload, SdFileRecord fileRecord)
        {
            if (client != null)
            {
                // FileInfo.Length throws when the file does not exist, and it is cast to int
                // below, so lengths above int.MaxValue do not fit in Size.
                FileInfo fileInfo = new FileInfo(fileToUpload);
                var putRequest = new PutArchiveRequest
                {
                    FilePath = fileToUpload,
                    ForceArchive = true,
                    Name = fileRecord.GenerateSmfFileName(),
                    Size = (int)fileInfo.Length,
                    Groups = new List<int>(),
                    Labels = GetLabels(fileRecord)
                };

                // No group ids are sent; group membership is expressed by the smfGroupLabel label
                // inside Labels, which is the label the rule built in CreateGroup lists.
                var putResult = client.SendFileToArchiveBegin(putRequest);
                if (putResult.Success)
                {
                    System.Diagnostics.Debug.WriteLine("PUT result: " + putResult);
                    if (putResult.Result != null)
                    {
                        System.Diagnostics.Debug.WriteLine(string.Format("upload id: {0}, gateway: {1}", putResult.Result.UploadId, putResult.Result.Gateway));
                        var endResult = client.SendFileToArchiveEnd(putRequest, putResult.Result);
                        if (!endResult.Success)
                        {
                            throw new DriveException(endResult.ErrorCode == "PAYMENT_REQUIRED" ? $"Archiwum: {endResult.ErrorMessage}" : endResult.ErrorMessage, endResult.ErrorCode);
                        }

                        return endResult.Success;
                    }
                }
                else
                {
                    throw new DriveException(putResult.ErrorMessage, putResult.ErrorCode);
                }
            }
            return false;
        }

        /// <summary>
        /// Encodes one prefixed label per field: dates as dd-MM-yyyy, amounts through decimalFormat
        /// (Netto 1234.5 gives SdNetto + "1234,50") and kind and state as their string form. An
        /// unset acquire date leaves only the prefix. The custom labels, parsed from their string
        /// form, are appended last.
        /// </summary>
        private List<string> GetLabels(SdFileRecord fileRecord)
        {
            var retList = new List<string>
            {
               smfGroupLabel,
               Labels.SdDocDate + fileRecord.DocumentDate.ToString("dd-MM-yyyy"),
               Labels.SdDocKind + fileRecord.DocumentKind,
               Labels.SdDocNumber + fileRecord.DocumentNumber,
               Labels.SdOriginalName + fileRecord.FileName,
               Labels.SdState + fileRecord.State,
               Labels.SdVersion + fileRecord.Version,
               Labels.SdAcceptedVersion + fileRecord.AcceptedVersion,
               Labels.SdContractorName + fileRecord.ContractorName,
               Labels.SdContractorNIP + fileRecord.ContractorNIP,
               Labels.SdNetto + string.Format(actualDecimalFormat, decimalFormat, fileRecord.Netto),
               Labels.SdBrutto + string.Format(actualDecimalFormat, decimalFormat, fileRecord.Brutto),
               Labels.SdEvidenceNumberFK + fileRecord.EvidenceNumberFK,
               Labels.SdEvidenceNumberExternal + fileRecord.EvidenceNumberExternal,
               Labels.SdDocumentExternalLink + fileRecord.DocumentExternalLink,
               Labels.SdDocumentAqcuireDate + (fileRecord.DocumentAqcuireDate > DateTime.MinValue ? fileRecord.DocumentAqcuireDate.ToString("dd-MM-yyyy") : string.Empty)
            };
            retList.AddRange(fileRecord.CustomLabels.GetCustomLabelsFromString());
            return retList;
        }
        /// <summary>
        /// Same label set built from a decoded IFile, which UpdateLabelByPrefix uses to rebuild all
        /// labels. Kind and state are written as numbers. Amounts use plain ToString with the comma
        /// format, so 1234.5 gives "1234,5" rather than "1234,50".
        /// </summary>
        private List<string> GetLabels(IFile file)
        {
            var retList = new List<string>
            {
               smfGroupLabel,
               Labels.SdDocDate + file.DocumentDate.ToString("dd-MM-yyyy"),
               Labels.SdDocKind + (short)file.DocumentKind,
               Labels.SdDocNumber + file.DocumentNumber,
               Labels.SdOriginalName + file.FileName,
               Labels.SdState + (int)file.State,
               Labels.SdVersion + file.Version,
               Labels.SdAcceptedVersion + file.AcceptedVersion,
               Labels.SdContractorName + file.ContractorName,
               Labels.SdContractorNIP + file.ContractorNIP,
               Labels.SdNetto + file.Netto.ToString(actualDecimalFormat),
               Labels.SdBrutto + file.Brutto.ToString(actualDecimalFormat),
               Labels.SdEvidenceNumberFK + file.EvidenceNumberFK,
               Labels.SdEvidenceNumberExternal + file.EvidenceNumberExternal,
               Labels.SdDocumentExternalLink + file.DocumentExternalLink,
               Labels.SdDocumentAqcuireDate + (file.DocumentAqcuireDate > DateTime.MinValue ? file.DocumentAqcuireDate.ToString("dd-MM-yyyy") : string.Empty)
            };
            retList.AddRange(file.CustomLabels.GetCustomLabelsFromDict2ListOfStrings());
            return retList;
        }

        /// <summary>
        /// Client exceptions never escape: they become Success false with DOWNLOAD_ERROR and the
        /// exception message, and they are logged when a repository was supplied. A missing client
        /// returns Success false with no error code.
        /// </summary>
        public OperationResult<byte[]> DownloadFile(string fileName)
        {
            OperationResult<byte[]> operationResult = new OperationResult<byte[]>
            {
                Success = false
            };

            if (client != null)
            {
                try
                {
                    byte[] fileData = client.GetFileContent(fileName);

                    // A null result from the client throws here and is reported through the catch
                    // as DOWNLOAD_ERROR.
                    System.Diagnostics.Debug.WriteLine("GET result: " + fileData.Length);
                    operationResult.Success = true;
                    operationResult.Result = fileData;
                }
                catch (Exception ex)
                {
                    operationResult.Success = false;
                    operationResult.Result = null;
                    operationResult.ErrorCode = "DOWNLOAD_ERROR";
                    operationResult.ErrorMessage = ex.Message;
                    exceptionRepository?.SaveException(ex);
                }
            }
            return operationResult;
        }

        /// <summary>
        /// Same error handling as DownloadFile, but the content is addressed by archive UUID
        /// instead of file name.
        /// </summary>
        public OperationResult<byte[]> DownloadFileByGuid(Guid archiveUUID)
        {
            OperationResult<byte[]> operationResult = new OperationResult<byte[]>
            {
                Success = false
            };

            if (client != null)
            {
                try
                {
                    byte[] fileData = client.GetFileContent(archiveUUID);
                    operationResult.Success = true;
                    operationResult.Result = fileData;
                }
                catch (Exception ex)
                {
                    operationResult.Success = false;
                    operationResult.Result = null;
                    operationResult.ErrorCode = "DOWNLOAD_ERROR";
                    operationResult.ErrorMessage = ex.Message;
                    exceptionRepository?.SaveException(ex);
                }
            }
            return operationResult;
        }

        /// <summary>
        /// Clears the client's credentials and notifies listeners with an empty name; it does
        /// nothing without a client.
        /// </summary>
        public void Deauthorize()
        {
            if (client != null)
            {
                client.SetAuthenticationCredentials(string.Empty, string.Empty);
                AuthorizationChanged?.Invoke(string.Empty);
            }
        }

        /// <summary>
        /// Sprawdza prawa administracyjne na podstawie loginId
        /// </summary>
        public bool HasAdminRights(int userId)
        {
            // Without a client this overload returns true, while the email overload returns false.
            // An unknown login, or a login whose isAdmin is null, gives false.
            if (client != null)
            {
                var login = client.GetLogin(userId);
                if (login != null)
                {
                    return login.isAdmin.GetValueOrDefault(false);
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Matches email addresses case-insensitively, with the argument trimmed; a login whose
        /// Email is null throws inside the try and so goes to the fallback.
        /// </summary>
        public bool HasAdminRights(string userEmail)
        {
            if (client != null)
            {
                Login login = null;
                try
                {
                    login = client.GetAllLogins().Where(x => x.Email.ToLower().Equals(userEmail.ToLower().Trim())).FirstOrDefault();
                }
                catch (Exception ex)
                {
                    // If listing all logins throws, the logged-in user's own login is used
                    // when it is the address asked for.
                    var loginInfo = client.GetLoginInfo();
                    // The fallback applies only when the service reports a positive login id for
                    // the current session; the exception is logged either way.
                    if (loginInfo != null && loginInfo.LoginId > 0)
                    {
                        login = client.GetLogin(loginInfo.LoginId);
                        if (login != null && !string.Equals(login.Email, userEmail.Trim(), StringComparison.OrdinalIgnoreCase))
                            login = null;
                    }
                    exceptionRepository?.SaveException(ex);
                }
                if (login != null)
                {
                    return login.isAdmin.GetValueOrDefault(false);
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Passes the archive ids and labels straight to the client; false without a client.
        /// </summary>
        public bool UpdateLabel(List<Guid> archiveIds, List<string> labels)
        {
            if (client != null)
            {
                return client.UpdateLabels(archiveIds, labels);
            }
            return false;
        }

        /// <summary>
        /// Resolves the file by its generated name to get its archive UUID; a file that is not
        /// found or has no UUID gives false.
        /// </summary>
        public bool UpdateLabelByFile(IFile fileInfo, List<string> labels)
        {
            if (client != null)
            {
                var remoteFile = GetFile(fileInfo);
                if (remoteFile != null)
                {
                    var guidList = new List<Guid>();
                    if (remoteFile.ArchiveUUID != null)
                        guidList.Add(remoteFile.ArchiveUUID.Value);

                    if (guidList.Count > 0)
                    {
                        return UpdateLabel(guidList, labels);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Rebuilds the file's full label set from its decoded fields, drops every label starting
        /// with prefix (ignoring case), appends newLabel and sends the whole list back. For
        /// example, prefix Labels.SdState with newLabel SdState + "3" swaps the state. Because the
        /// labels are rebuilt, amounts are re-formatted, and fields that failed to decode are
        /// written as their defaults.
        /// </summary>
        public bool UpdateLabelByPrefix(string fileName, string labelToSearch, string prefix, string newLabel)
        {
            if (client != null)
            {
                var remoteFile = GetFile(fileName, labelToSearch);
                if (remoteFile != null)
                {
                    if (remoteFile.ArchiveUUID != null)
                    {
                        var labels = GetLabels(remoteFile);
                        if(labels != null)
                        {
                            var toUpdate = labels.Where(s => !s.StartsWith(prefix, StringComparison.InvariantCultureIgnoreCase)).ToList();
                            toUpdate.Add(newLabel);
                            return UpdateLabel(new List<Guid> { remoteFile.ArchiveUUID.Value }, toUpdate);
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Maps login id to lowercased email; duplicate ids make ToDictionary throw.
        /// </summary>
        public Dictionary<int, string> GetAllLogins()
        {
            if (client != null)
            {
                var logins = client.GetAllLogins();
                if (logins != null)
                {
                    return logins.ToDictionary(x => x.Id, y => y.Email.ToLower());
                }
            }
            return new Dictionary<int, string>();
        }

        /// <summary>
        /// Never returns null; a null response or a missing client gives an empty list.
        /// </summary>
        public List<GroupData> GetAllGroups()
        {
            if (client != null)
            {
                var response = client.GetAllGroupsForContractor();
                if (response != null)
                {
                    return response;
                }
            }
            return new List<GroupData>();
        }

        public bool IsLoginUnique(string email)
        {
            if (client != null)
            {
                return client.IsLoginUnique(email);
            }
            return false;
        }

        internal Login CreateUser(string email, IEnumerable<Permission> permissions, IEnumerable<long> groups)
        {
            if (client != null)
            {
                return client.CreateLogin(email, permissions, groups);
            }
            return null;
        }

        /// <summary>
        /// Merges rather than replaces. Existing permissions are kept and any missing default ones
        /// are appended; the login's own list is extended in place when present. Existing groups
        /// are kept and new ids are appended without duplicates; groups must not be null.
        /// Notifications are disabled whenever asked, whatever EditLogin returned.
        /// </summary>
        public bool ModifyUser(int id, IEnumerable<long> groups, bool disableArchiveNotification = false)
        {
            if (client != null)
            {
                var toModify = client.GetAllLogins().Where(x => x.Id == id).FirstOrDefault();
                if (toModify != null && toModify.Id > 0)
                {
                    var permissions = toModify.Permissions ?? new List<Permission>();
                    var stayingPermissions = DefinePermisions().Where(x => !permissions.Contains(x)).ToList();
                    if (stayingPermissions != null && stayingPermissions.Count > 0)
                    {
                        permissions.AddRange(stayingPermissions);
                    }

                    var newGroups = new List<long>();
                    if (toModify.Groups != null)
                    {
                        newGroups.AddRange(toModify.Groups.Select(x => x.Id));
                    }

                    newGroups.AddRange(groups.Where(x => !newGroups.Contains(x)));
                    var resultFromModifying = client.EditLogin(id, permissions, newGroups);
                    if (disableArchiveNotification) DisableArchiveNotifications();

                    return resultFromModifying != null && resultFromModifying.Id > 0;
                }
            }
            return false;
        }

        /// <summary>
        /// Turns off only the Archived notification and copies the other four settings unchanged;
        /// it does nothing when the current settings are null. It takes no user id.
        /// </summary>
        public void DisableArchiveNotifications()
        {
            var currentSettings = client.GetNotificationFrequency();
            if (currentSettings != null)
            {
                var newSettings = new NotificationFrequency
                {
                    Archived = false,
                    Received = currentSettings.Received,
                    Sended = currentSettings.Sended,
                    ChangedStatuses = currentSettings.ChangedStatuses,
                    IncomingDocuments = currentSettings.IncomingDocuments
                };
                client.SetNotificationsFrequency(newSettings);
            }
        }

        /// <summary>
        /// Creates the login with the default permissions and returns its id, or 0 when creation
        /// fails or there is no client.
        /// </summary>
        public int CreateUser(string email, IEnumerable<long> groups)
        {
            var defPermissions = DefinePermisions();
            var resultObject = CreateUser(email, defPermissions, groups);
            if (resultObject != null)
            {
                return resultObject.Id;
            }
            return 0;
        }

        /// <summary>
        /// Returns a new list each call, so ModifyUser can compare against it and callers can
        /// change it without affecting one another.
        /// </summary>
        private static List<Permission> DefinePermisions()
        {
            return new List<Permission>() { Permission.BasicAccess, Permission.ArchivePermission };
        }

        internal Login EditUser(int userId, IEnumerable<Permission> permissions, IEnumerable<long> groups)
        {
            if (client != null)
            {
                return client.EditLogin(userId, permissions, groups);
            }
            return null;
        }

        /// <summary>
        /// Unlike ModifyUser, this sets the permissions to exactly the two defaults; groups may be
        /// null and are passed on as they are.
        /// </summary>
        public bool EditUser(int userId, IEnumerable<long> groups = null)
        {
            var result = EditUser(userId, DefinePermisions(), groups);
            return result != null && result.Id > 0;
        }

        /// <summary>
        /// Null or empty members return 0 without calling the service. If a group named
        /// smfGroupLabel exists, new members are appended to the old ones and the group is
        /// modified, and its id is returned even when GetGroupData gives null. Otherwise a new
        /// group is created with distinct members and a single rule for archived items carrying
        /// smfGroupLabel.
        /// </summary>
        public long CreateGroup(IEnumerable<int> members)
        {
            if (client != null)
            {
                if (members == null || members.Count() == 0)
                {
                    return 0;
                }

                var existingGroup = GetAllGroups().Where(x => x.Name.Equals(smfGroupLabel)).FirstOrDefault();
                if (existingGroup != null && existingGroup.Id > 0)
                {
                    var groupRules = client.GetGroupData(existingGroup.Id);
                    if (groupRules != null)
                    {
                        var newGroupData = new GroupDataPost() { Name = existingGroup.Name };
                        var oldMembers = existingGroup.Members.Select(x => x.Id).ToList();
                        if (oldMembers == null) oldMembers = new List<int>();
                        var stayingMembers = members.Where(x => !oldMembers.Contains(x)).ToList();
                        if (stayingMembers != null && stayingMembers.Count > 0)
                        {
                            oldMembers.AddRange(stayingMembers);
                        }

                        newGroupData.Rules = groupRules.Rules;
                        newGroupData.Members = oldMembers;
                        // The existing rules are sent back marked NoStateChange, in contrast to
                        // the Added operation used when the group is first created.
                        foreach (var rule in newGroupData.Rules)
                        {
                            rule.Operation = OperationState.NoStateChange;
                        }
                        // The result of ModifyGroup is not checked; the existing id below is
                        // returned regardless.
                        client.ModifyGroup(existingGroup.Id, newGroupData);
                    }

                    return existingGroup.Id;
                }
                var requestData = new GroupRequest()
                {
                    Members = members.Distinct().ToList(),
                    Name = smfGroupLabel,
                    Rules = new List<GroupRuleDef>() {
                        new GroupRuleDef()
                        {
                            Archived = true,
                            Labels = new List<string>(){ smfGroupLabel },
                            Contractors = new List<long>(),
                            Operation = OperationState.Added
                        }
                    }
                };
                return CreateGroup(requestData);
            }
            return 0;
        }

        /// <summary>
        /// CreateGroup on the client returns only a flag, so the new id is found by listing groups
        /// and taking the first whose name matches exactly; 0 on any failure.
        /// </summary>
        internal long CreateGroup(GroupRequest requestData)
        {
            if (client != null)
            {
                if (client.CreateGroup(requestData))
                {
                    var groups = client.GetAllGroupsForContractor();
                    if (groups != null && groups.Count > 0)
                    {
                        var createdGroup = groups.Where(x => x.Name.Equals(requestData.Name)).FirstOrDefault();
                        if (createdGroup != null)
                            return createdGroup.Id;
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Sprawdza, czy dany login i hasło pozwala na dostęp do Drive
        /// </summary>
        public OperationResult CheckConnection(string login, string password)
        {
            // Applies the credentials before checking them, so they stay set on the client even
            // when the check fails; without a client a default OperationResult is returned.
            if (client != null)
            {
                SetAuthenticationcredentials(login, password);
                return CheckConnection();
            }
            return new OperationResult();
        }

        /// <summary>
        /// Runs the full check and copies its outcome; only on success does it store userName as
        /// LoggedUserName and raise AuthorizationChanged, so a failure keeps the previous name.
        /// </summary>
        public OperationResult CheckConnection()
        {
            var res = client.CheckConnection(true);
            var retVal = new OperationResult
            {
                ErrorCode = res.ErrorCode,
                ErrorMessage = res.ErrorMessage,
                Success = res.Success
            };

            if (retVal.Success)
            {
                LoggedUserName = userName;
                AuthorizationChanged?.Invoke(userName);
            }

            return retVal;
        }

        /// <summary>
        /// Sprawdza połączenie tylko z serwerem Drive
        /// </summary>
        public OperationResult CheckConnectionToSmf()
        {
            // Passes false for a lighter check than CheckConnection; it neither raises
            // AuthorizationChanged nor updates LoggedUserName.
            if (client != null)
            {
                var res = client.CheckConnection(false);
                return new OperationResult()
                {
                    ErrorCode = res.ErrorCode,
                    ErrorMessage = res.ErrorMessage,
                    Success = res.Success
                };
            }
            return new OperationResult();
        }

        public string GetCompanyNameForLoggedUser()
        {
            // Empty string when there is no client or no login info.
            if (client != null)
            {
                var loginInfo = client.GetLoginInfo();
                if (loginInfo != null)
                {
                    return loginInfo.CompanyName;
                }
            }
            return string.Empty;
        }

        public int GetCurrentUserId()
        {
            // 0 when there is no client or no login info.
            if (client != null)
            {
                var userInfo = client.GetLoginInfo();
                if (userInfo != null)
                {
                    return userInfo.LoginId;
                }
            }
            return 0;
        }

        public string GetCurrentRegistrationUrl()
        {
            // Sends registrationData, which is null for instances built with the two-argument
            // constructor. A null URL becomes empty; otherwise the path is rewritten, e.g.
            // ".../crm_application/registration" becomes ".../Registration/RegisterContractor".
            if (client != null)
            {
                return (client.GetRegistrationURL(registrationData) ?? string.Empty).Replace("crm_application/registration", "Registration/RegisterContractor");
            }
            return string.Empty;
        }

        public CompanyInfo GetSmfCompanyInfo()
        {
            // Builds the result from the company's current NIP and name; without a client or data
            // it returns an empty CompanyInfo instead of null.
            if (client != null)
            {
                var response = client.GetCompanyData();
                if (response != null)
                {
                    return new CompanyInfo(response.CurrentData.NIP, response.CurrentData.Name);
                }
                return new CompanyInfo();
            }
            return new CompanyInfo();
        }
    }

}
