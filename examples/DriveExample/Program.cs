/*
 * Checks the folder argument and adds an admin login on the drive's API server, then works through
 * SmerfDrive. It uploads the first two files of the folder as purchase invoices and lists the
 * group's files. It then downloads the first one, sets its state label to Accepted and deletes the
 * second, printing each result.
 */
using System;
using System.IO;
using System.Linq;
using Sage.PL.Puchatek.AppClient;
using Sage.PL.Puchatek.AppClient.Users;
using Sage.PL.SDrive.Defs;
using Sage.PL.SmfDrive;

namespace DriveExample
{
    /// <summary>
    /// Uploads the first two files of a folder to the drive replacement, lists, downloads, relabels and deletes them.
    /// </summary>
    internal static class Program
    {
        private class ConsoleLog : ILogRepository
        {
            public void SaveException(Exception exception) => Console.WriteLine("Błąd: " + exception.Message);
        }

        private static int Main(string[] args)
        {
            // At least two files are needed because files[0] and files[1] are indexed later;
            // otherwise the program prints its usage and returns 1.
            if (args.Length != 1 || !Directory.Exists(args[0]) || Directory.GetFiles(args[0]).Length < 2)
            {
                Console.WriteLine("Użycie: DriveExample <folder z co najmniej dwoma plikami>");
                return 1;
            }
            const string apiUrl = "http://localhost/drive/api/";
            // The id returned here is the only member given to CreateGroup below.
            int adminId = PuchatekService.Server(apiUrl).AddLogin("admin@firma.pl", "haslo", true, Permission.BasicAccess, Permission.ArchivePermission);
            var drive = new SmerfDrive("admin@firma.pl", "haslo", apiUrl, new RegistrationData { NIP = "1234567890" }, new ConsoleLog());
            Console.WriteLine($"Połączenie: {drive.CheckConnection().Success}, użytkownik {drive.LoggedUserName}");
            Console.WriteLine($"Grupa firmy: {drive.CreateGroup(new[] { adminId })}");

            // number is incremented inside the initializer. The first file gets number 1 in its
            // document number, Netto 100 and Brutto 123; the second gets 2, 200 and 246.
            int number = 0;
            foreach (var path in Directory.GetFiles(args[0]).Take(2))
            {
                var record = new SdFileRecord
                {
                    FileName = Path.GetFileName(path),
                    DocumentNumber = $"FV/{++number}/2026",
                    DocumentDate = DateTime.Today,
                    DocumentKind = (short)DocumentKind.PurchaseInvoice,
                    Version = 1,
                    Netto = 100m * number,
                    Brutto = 123m * number
                };
                Console.WriteLine($"Wysłano {record.FileName}: {drive.UploadFile(path, record)}");
            }

            var files = drive.GetAllFilesForGroup().ToList();
            files.ForEach(f => Console.WriteLine($"W archiwum: {f.FileName} {f.DocumentNumber} {f.Netto} {f.State}"));

            // Value throws if the listed file has no archive UUID; Result?.Length prints nothing
            // when Result is null.
            var download = drive.DownloadFileByGuid(files[0].ArchiveUUID.Value);
            Console.WriteLine($"Pobrano {files[0].FileName}: {download.Result?.Length} B");

            // The file is found by its generated drive name, date_kind_number_version_name. The
            // new label is the SdState prefix followed by 1, the number of Accepted, which Cast
            // reads back by number.
            drive.UpdateLabelByPrefix(files[0].GenerateSmfFileName(), "", Labels.SdState, Labels.SdState + (int)DocumentState.Accepted);
            Console.WriteLine($"Stan po zmianie etykiety: {drive.GetFile(files[0]).State}");

            Console.WriteLine($"Usunięto {files[1].FileName}: {drive.DeleteFile(files[1])}");
            // The group is listed again after the delete, so the count shows what is left.
            Console.WriteLine($"Pozostało plików: {drive.GetAllFilesForGroup().Count()}");
            return 0;
        }
    }
}
