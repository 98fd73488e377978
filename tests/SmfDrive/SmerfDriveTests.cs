/*
 * Runs the drive client against an in-memory service created afresh for each test. DriveFixture
 * sets up a temporary folder, a server with an admin login and a drive logged in as that admin,
 * and by default creates the company group. Record builds a file record with every label field
 * filled, and Upload writes content and uploads it under such a record. The tests cover
 * authorization events, the round trip of labels, upload errors, date and label searches over many
 * files, filtering by company, download, delete, relabelling, serialization of file attributes,
 * and users, groups and company info.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Sage.PL.Puchatek.AppClient;
using Sage.PL.Puchatek.AppClient.Users;
using Sage.PL.SDrive.Defs;
using Sage.PL.SmfDrive;
using Xunit;
using FileAttributes = Sage.PL.SmfDrive.FileAttributes;

namespace Enterprise.Tests.SmfDrive
{
    /// <summary>
    /// Collects every exception passed to SaveException, so tests can count logged failures.
    /// </summary>
    public class ListLog : ILogRepository
    {
        public readonly List<Exception> Saved = new List<Exception>();
        public void SaveException(Exception exception) => Saved.Add(exception);
    }

    /// <summary>A drive on its own in-memory service, with an admin account logged in.</summary>
    public class DriveFixture : IDisposable
    {
        public const string Nip = "123-456-78-90";
        /// <summary>
        /// A fresh Guid in the URL gives each fixture its own server, so tests do not share files
        /// or logins.
        /// </summary>
        public readonly string ApiUrl = $"http://drive-{Guid.NewGuid():N}.test/api/";
        public readonly ListLog Log = new ListLog();
        public readonly PuchatekServer Server;
        public readonly SmerfDrive Drive;
        public readonly int AdminId;
        public readonly string Folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Pass false for tests that need no group or create the group themselves.
        /// </summary>
        public DriveFixture(bool createGroup = true)
        {
            Directory.CreateDirectory(Folder);
            Server = PuchatekService.Server(ApiUrl);
            Server.CompanyName = "Firma";
            Server.CompanyNIP = "1234567890";
            // The admin flag is true and the login gets basic and archive permissions. The
            // returned id is later used for group membership and admin checks.
            AdminId = Server.AddLogin("admin@firma.pl", "tajne", true, Permission.BasicAccess, Permission.ArchivePermission);
            Drive = new SmerfDrive("admin@firma.pl", "tajne", ApiUrl, new RegistrationData { NIP = Nip }, Log);
            if (createGroup)
                Drive.CreateGroup(new[] { AdminId });
        }

        /// <summary>
        /// Every label field is set so a listed file can be compared field by field. CustomLabels
        /// "A#1;B#dwa" is expected to read back as the pairs A=1 and B=dwa.
        /// </summary>
        public static SdFileRecord Record(string name, string number, short version = 1) => new SdFileRecord
        {
            FileName = name,
            DocumentNumber = number,
            DocumentDate = new DateTime(2026, 3, 14),
            DocumentKind = (short)DocumentKind.PurchaseInvoice,
            State = (int)DocumentState.Accepted,
            Version = version,
            AcceptedVersion = 1,
            ContractorName = "Kontrahent",
            ContractorNIP = "5250000000",
            Netto = 1234.5m,
            Brutto = 1518.44m,
            DocumentAqcuireDate = new DateTime(2026, 3, 15),
            CustomLabels = "A#1;B#dwa"
        };

        /// <summary>
        /// Asserts that the upload succeeded, then returns the record so tests can compare it or
        /// build its archive name.
        /// </summary>
        public SdFileRecord Upload(string name, string number, string content = "treść")
        {
            var path = Path.Combine(Folder, name);
            File.WriteAllText(path, content);
            var record = Record(name, number);
            Assert.True(Drive.UploadFile(path, record));
            return record;
        }

        /// <summary>
        /// Only the temporary folder is removed.
        /// </summary>
        public void Dispose() => Directory.Delete(Folder, true);
    }

    public class SmerfDriveConnectionTests
    {
        [Fact]
        public void CheckConnection_WithAndWithoutCredentials_RaisesAuthorizationChanged()
        {
            // No group is created, because only authorization is exercised.
            var f = new DriveFixture(false);
            var seen = new List<string>();
            // Records the user name carried by each AuthorizationChanged event.
            f.Drive.AuthorizationChanged += seen.Add;

            Assert.True(f.Drive.CheckConnectionToSmf().Success);
            // A wrong password fails and leaves no logged user and no authorization.
            Assert.False(f.Drive.CheckConnection("admin@firma.pl", "złe").Success);
            Assert.Null(f.Drive.LoggedUserName);
            Assert.False(f.Drive.IsAuthorized);

            Assert.True(f.Drive.CheckConnection("admin@firma.pl", "tajne").Success);
            Assert.True(f.Drive.IsAuthorized);
            Assert.Equal("admin@firma.pl", f.Drive.LoggedUserName);

            f.Drive.Deauthorize();
            Assert.False(f.Drive.IsAuthorized);
            // Two events only: the login on success and an empty string on Deauthorize. The failed
            // check raised none.
            Assert.Equal(new[] { "admin@firma.pl", "" }, seen);
        }
    }

    public class SmerfDriveFileTests
    {
        [Fact]
        public void Upload_ThenList_ReadsEveryLabelBack()
        {
            using (var f = new DriveFixture())
            {
                var record = f.Upload("faktura.pdf", "FV/1/2026");
                var file = f.Drive.GetAllFilesForGroup().Single();

                Assert.Equal("faktura.pdf", file.FileName);
                Assert.Equal("FV/1/2026", file.DocumentNumber);
                Assert.Equal(record.DocumentDate, file.DocumentDate);
                Assert.Equal(DocumentKind.PurchaseInvoice, file.DocumentKind);
                Assert.Equal(DocumentState.Accepted, file.State);
                Assert.Equal(1234.5m, file.Netto);
                Assert.Equal(1518.44m, file.Brutto);
                Assert.Equal(record.DocumentAqcuireDate, file.DocumentAqcuireDate);
                Assert.Equal(new Dictionary<string, string> { { "A", "1" }, { "B", "dwa" } }, file.CustomLabels);
                Assert.True(record.IsCopiedFrom(file));
                // Fresh files are newer than the day period's upper bound.
                Assert.Empty(f.Drive.GetAllFilesForGroup(7));
            }
        }

        [Fact]
        public void Upload_FailedBeginAndEnd_ThrowDriveException()
        {
            using (var f = new DriveFixture())
            {
                var path = Path.Combine(f.Folder, "a.pdf");
                File.WriteAllText(path, "abc");
                // A storage limit of 2 is below the 3-byte file, so the upload fails when it ends,
                // with PAYMENT_REQUIRED and a prefixed message.
                f.Server.StorageLimit = 2;
                var end = Assert.Throws<DriveException>(() => f.Drive.UploadFile(path, DriveFixture.Record("a.pdf", "1")));
                Assert.Equal("PAYMENT_REQUIRED", end.ErrorCode);
                Assert.StartsWith("Archiwum: ", end.Message);

                // A login without admin rights and with basic access only is refused when the
                // upload begins, with FORBIDDEN.
                f.Server.AddLogin("bez@firma.pl", "x", false, Permission.BasicAccess);
                f.Drive.SetAuthenticationcredentials("bez@firma.pl", "x");
                var begin = Assert.Throws<DriveException>(() => f.Drive.UploadFile(path, DriveFixture.Record("a.pdf", "1")));
                Assert.Equal("FORBIDDEN", begin.ErrorCode);
            }
        }

        [Fact]
        public void GetFiles_ByDatesAndLabel_OverSeveralPages()
        {
            using (var f = new DriveFixture())
            {
                // 105 uploads, so listings have to span more than one page.
                for (int i = 0; i < 105; i++)
                    f.Upload($"f{i}.pdf", $"N{i}");
                Assert.Equal(105, f.Drive.GetFiles(DateTime.MinValue, DateTime.MaxValue, null).Count());
                // The files were uploaded today, so a today-to-today range includes them all.
                Assert.Equal(105, f.Drive.GetFiles(DateTime.Today, DateTime.Today, null).Count());
                // A range starting tomorrow finds nothing.
                Assert.Empty(f.Drive.GetFiles(DateTime.Today.AddDays(1), DateTime.MaxValue, null));
                // A label search keeps only files of the company's group, over every page.
                Assert.Equal(105, f.Drive.GetFiles(DateTime.MinValue, DateTime.MaxValue, Labels.SdDocKind).Count());
                Assert.Single(f.Drive.GetFiles(DateTime.MinValue, DateTime.MaxValue, Labels.SdDocNumber + "N17"));
            }
        }

        [Fact]
        public void LabelFilter_DropsFilesOfOtherCompanies()
        {
            using (var f = new DriveFixture())
            {
                f.Upload("nasza.pdf", "X1");
                // A second drive with the same credentials but another NIP, so it uses a different
                // group label.
                var other = new SmerfDrive("admin@firma.pl", "tajne", f.ApiUrl, new RegistrationData { NIP = "999" }, f.Log);
                var path = Path.Combine(f.Folder, "obca.pdf");
                File.WriteAllText(path, "x");
                other.UploadFile(path, DriveFixture.Record("obca.pdf", "X2"));
                // Each drive keeps the label of its own NIP.
                Assert.Equal("X2", other.GetFiles(DateTime.MinValue, DateTime.MaxValue, Labels.SdDocNumber + "X").Single().DocumentNumber);
                Assert.Equal("X1", f.Drive.GetFiles(DateTime.MinValue, DateTime.MaxValue, Labels.SdDocNumber + "X").Single().DocumentNumber);
            }
        }

        [Fact]
        public void GetFile_ByTagLabel_AndDownload()
        {
            using (var f = new DriveFixture())
            {
                var record = f.Upload("a.pdf", "A1", "zawartość");
                var file = f.Drive.GetFile(new SmfFileInfo { FileName = "a.pdf", DocumentNumber = "A1", DocumentDate = record.DocumentDate, DocumentKind = (DocumentKind)record.DocumentKind, Version = 1 });
                Assert.Equal("A1", file.DocumentNumber);
                Assert.Equal("A1", f.Drive.GetFilesByTagLabel(Labels.SdDocNumber + "A1").Single().DocumentNumber);
                // An unknown label yields null, not an empty sequence.
                Assert.Null(f.Drive.GetFilesByTagLabel("brak"));

                // Downloads by the name the record generates, and the bytes decode as UTF-8 to the
                // uploaded content.
                Assert.Equal("zawartość", Encoding.UTF8.GetString(f.Drive.DownloadFile(record.GenerateSmfFileName()).Result));
                Assert.Equal("zawartość", Encoding.UTF8.GetString(f.Drive.DownloadFileByGuid(file.ArchiveUUID.Value).Result));

                var failed = f.Drive.DownloadFile("brak.pdf");
                Assert.False(failed.Success);
                Assert.Equal("DOWNLOAD_ERROR", failed.ErrorCode);
                Assert.False(f.Drive.DownloadFileByGuid(Guid.NewGuid()).Success);
                // Without a log the failure is still returned.
                Assert.False(new SmerfDrive(f.ApiUrl, DriveFixture.Nip).DownloadFile("brak.pdf").Success);
                // The two failed downloads of the logged drive are logged; the drive without a log
                // adds nothing.
                Assert.Equal(2, f.Log.Saved.Count);
            }
        }

        [Fact]
        public void Delete_ByFileIdAndName_OnlyOnSingleMatch()
        {
            using (var f = new DriveFixture())
            {
                var a = f.Upload("a.pdf", "A");
                f.Upload("b.pdf", "B");
                f.Upload("c.pdf", "C");
                var files = f.Drive.GetAllFilesForGroup().ToList();

                // Deletes by file info, by archive UUID and by an unknown name; only the unknown
                // name fails.
                Assert.True(f.Drive.DeleteFile(files.First(x => x.DocumentNumber == "B")));
                Assert.True(f.Drive.DeleteFile(files.First(x => x.DocumentNumber == "C").ArchiveUUID.Value));
                Assert.False(f.Drive.DeleteFile("brak.pdf"));
                // A second upload of the same record gives two archives of one name: nothing is deleted.
                var path = Path.Combine(f.Folder, "a.pdf");
                // a.pdf is still in the folder from the first upload, so the same record is
                // uploaded again.
                f.Drive.UploadFile(path, a);
                Assert.False(f.Drive.DeleteFile(a.GenerateSmfFileName()));
                // B and C are gone, so the first listed file is one of the two a.pdf archives.
                // Deleting it leaves one archive, so the name now matches once.
                f.Drive.DeleteFile(f.Drive.GetAllFilesForGroup().First().ArchiveUUID.Value);
                Assert.True(f.Drive.DeleteFile(a.GenerateSmfFileName()));
                Assert.Empty(f.Drive.GetAllFilesForGroup());
            }
        }

        [Fact]
        public void KindLabel_AsUploaded_StillFindsTheFileAfterARelabel()
        {
            using (var f = new DriveFixture())
            {
                var record = f.Upload("a.pdf", "A");
                // The kind label is the prefix followed by the numeric document kind.
                string kind = Labels.SdDocKind + (short)DocumentKind.PurchaseInvoice;
                Assert.NotNull(f.Drive.GetFilesByTagLabel(kind));

                Assert.True(f.Drive.UpdateLabelByPrefix(record.GenerateSmfFileName(), "", Labels.SdState, Labels.SdState + (int)DocumentState.Rejected));
                // After the state label changes, the kind label still finds exactly one file.
                Assert.Single(f.Drive.GetFilesByTagLabel(kind));
            }
        }

        [Fact]
        public void Relabel_ByIdFileAndPrefix_KeepsTheOtherLabels()
        {
            using (var f = new DriveFixture())
            {
                var record = f.Upload("a.pdf", "A");
                var file = f.Drive.GetAllFilesForGroup().Single();
                var name = record.GenerateSmfFileName();

                // Replaces only the label with the state prefix; the values and custom labels
                // compared next are unchanged.
                Assert.True(f.Drive.UpdateLabelByPrefix(name, "", Labels.SdState, Labels.SdState + (int)DocumentState.Rejected));
                var relabelled = f.Drive.GetAllFilesForGroup().Single();
                Assert.Equal(DocumentState.Rejected, relabelled.State);
                Assert.Equal(1234.5m, relabelled.Netto);
                Assert.Equal(file.CustomLabels, relabelled.CustomLabels);

                // The label list is replaced with the group label, the original name and a new
                // number, so the document number reads back as Z.
                Assert.True(f.Drive.UpdateLabelByFile(file, new List<string> { f.Drive.smfGroupLabel, Labels.SdOriginalName + "a.pdf", Labels.SdDocNumber + "Z" }));
                Assert.Equal("Z", f.Drive.GetAllFilesForGroup().Single().DocumentNumber);
                // Without the group label, the file drops out of the group listing.
                Assert.True(f.Drive.UpdateLabel(new List<Guid> { file.ArchiveUUID.Value }, new List<string> { "inna" }));
                Assert.Empty(f.Drive.GetAllFilesForGroup());
                // An unknown name fails instead of throwing.
                Assert.False(f.Drive.UpdateLabelByPrefix("brak", "", Labels.SdState, "x"));
            }
        }

        [Fact]
        public void FileAttributes_ToFileBytesAndBack()
        {
            var attributes = new FileAttributes { NIP = "1", FileName = "a.pdf", DocumentType = DocumentKind.SalesInvoice, GuidId = Guid.NewGuid() };
            var bytes = attributes.SerializeToByteArray();
            // GetContentLength matches the serialized byte length.
            Assert.Equal(bytes.Length, attributes.GetContentLength());
            Assert.Equal(attributes.GuidId, FileAttributes.DeserializeFromByteArray(bytes).GuidId);
            // SerializeToFile returns a path whose file holds the same bytes as
            // SerializeToByteArray.
            var path = attributes.SerializeToFile();
            Assert.Equal(bytes, File.ReadAllBytes(path));
            Assert.Equal(DocumentKind.SalesInvoice, FileAttributes.DeserializeFromByteArray(File.ReadAllBytes(path)).DocumentType);
            File.Delete(path);
            // Malformed input deserializes to null instead of throwing.
            Assert.Null(FileAttributes.DeserializeFromByteArray(Encoding.UTF8.GetBytes("{zły")));
        }
    }

    public class SmerfDriveUserTests
    {
        [Fact]
        public void Users_CreateEditModifyAndPermissions()
        {
            var f = new DriveFixture();
            // Login uniqueness ignores case.
            Assert.False(f.Drive.IsLoginUnique("ADMIN@firma.pl"));
            Assert.True(f.Drive.IsLoginUnique("nowy@firma.pl"));

            // The login is stored in lower case, as the lookup by id shows.
            int id = f.Drive.CreateUser("Nowy@Firma.pl", new long[0]);
            Assert.True(id > 0);
            Assert.Equal("nowy@firma.pl", f.Drive.GetAllLogins()[id]);
            // The permissions are there, the group is not yet.
            Assert.False(f.Drive.CheckPermissions(id));
            long group = f.Drive.GetAllGroups().Single().Id;
            // Adding the user to the company group makes the permission check pass. An unknown id
            // fails.
            Assert.True(f.Drive.EditUser(id, new[] { group }));
            Assert.True(f.Drive.CheckPermissions(id));
            Assert.False(f.Drive.CheckPermissions(999));

            // Modifying with no groups still leaves the permission check passing, while modifying
            // an unknown id fails.
            Assert.True(f.Drive.ModifyUser(id, new long[0]));
            Assert.True(f.Drive.CheckPermissions(id));
            Assert.False(f.Drive.ModifyUser(999, new long[0]));

            Assert.True(f.Drive.ModifyUser(f.AdminId, new[] { group }, disableArchiveNotification: true));
            Assert.True(f.Drive.HasAdminRights(f.AdminId));
            Assert.False(f.Drive.HasAdminRights(id));
            // A login passed as text is compared after trimming and ignoring case.
            Assert.True(f.Drive.HasAdminRights(" ADMIN@firma.pl "));
            Assert.False(f.Drive.HasAdminRights("nowy@firma.pl"));
            Assert.Equal(f.AdminId, f.Drive.GetCurrentUserId());
            Assert.Equal("Firma", f.Drive.GetCompanyNameForLoggedUser());
            // A login without an email stops the listing; only the logged-in user's own address
            // then falls back to its login.
            f.Server.AddLogin(null, null, false);
            Assert.False(f.Drive.HasAdminRights("inny@firma.pl"));
        }

        [Fact]
        public void CheckPermissions_NeedsGroupLabelAndPermissions()
        {
            var f = new DriveFixture();
            // A login in the group but without permissions fails the check, while the admin has
            // both and passes.
            int onlyGroup = f.Server.AddLogin("g@firma.pl", null, false);
            f.Drive.CreateGroup(new[] { onlyGroup });
            Assert.False(f.Drive.CheckPermissions(onlyGroup));
            Assert.True(f.Drive.CheckPermissions(f.AdminId));
        }

        [Fact]
        public void CreateGroup_NewThenExisting_AddsOnlyMissingMembers()
        {
            var f = new DriveFixture(false);
            // No members gives 0, and no group is created.
            Assert.Equal(0, f.Drive.CreateGroup(new int[0]));
            // A duplicated id is added once.
            long id = f.Drive.CreateGroup(new[] { f.AdminId, f.AdminId });
            Assert.True(id > 0);
            int other = f.Server.AddLogin("b@firma.pl", null, false);
            // The existing group's id is returned, and only the missing member is added, after the
            // admin.
            Assert.Equal(id, f.Drive.CreateGroup(new[] { other, f.AdminId }));
            var group = f.Drive.GetAllGroups().Single();
            Assert.Equal(f.Drive.smfGroupLabel, group.Name);
            Assert.Equal(new[] { f.AdminId, other }, group.Members.Select(m => m.Id));
        }

        [Fact]
        public void CompanyInfo_AndRegistrationUrl()
        {
            var f = new DriveFixture(false);
            var info = f.Drive.GetSmfCompanyInfo();
            Assert.Equal("1234567890", info.NIP);
            Assert.Equal("Firma", info.Name);
            // The registration URL is the API URL plus the contractor registration path with the
            // server's NIP.
            Assert.Equal(f.ApiUrl + "Registration/RegisterContractor?nip=1234567890", f.Drive.GetCurrentRegistrationUrl());
        }
    }
}
