using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;
using Sage.PL.Subjects.Interfaces.TaxPayer.DTO;
using Sage.PL.Subjects.Interfaces.TaxPayer.Services;

namespace Sage.PL.Subjects.ApplicationLayer.TaxPayer.Services
{
    /// <summary>
    /// Client of the taxpayer registry (the VAT white list) at the address of the appSettings key
    /// TaxPayerRegistryUrl. The flat file of a day is downloaded once and kept.
    /// </summary>
    public class TaxPayerRegistryService : ITaxPayerRegistryService
    {
        public const string UrlSettingKey = "TaxPayerRegistryUrl";

        private readonly Dictionary<DateTime, FlatFile> flatFiles = new Dictionary<DateTime, FlatFile>();

        private class FlatFile
        {
            public int Transformations;
            public HashSet<string> Hashes;
        }

        private static string BaseUrl => ConfigurationManager.AppSettings[UrlSettingKey].TrimEnd('/');

        private static JObject Get(string path)
        {
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
                return JObject.Parse(client.DownloadString(BaseUrl + path));
        }

        public TaxPayerDataDTO SearchSubject(string nip, DateTime date)
        {
            var result = Get($"/api/search/nip/{Uri.EscapeDataString(nip)}?date={date:yyyy-MM-dd}")["result"];
            var data = new TaxPayerDataDTO { Nip = nip, ValidAt = date.Date, RequestId = (string)result["requestId"] };
            var subject = result["subject"] as JObject;
            if (subject != null)
            {
                data.Name = (string)subject["name"];
                data.StatusVat = (string)subject["statusVat"];
            }
            return data;
        }

        public bool CheckBankAccount(string nip, string accountNo, DateTime date)
        {
            var result = Get($"/api/check/nip/{Uri.EscapeDataString(nip)}/bank-account/{Normalize(accountNo)}?date={date:yyyy-MM-dd}")["result"];
            return (string)result["accountAssigned"] == "TAK";
        }

        /// <summary>
        /// The flat file holds, for active and exempt taxpayers, the SHA-512 (lower-case hex) of the day (yyyyMMdd),
        /// the NIP and the account number, hashed as many times in all as its header says: each time after the first
        /// from the previous digest's hex text.
        /// </summary>
        public bool CheckBankAccountInFlatFile(string nip, string accountNo, DateTime date)
        {
            if (!flatFiles.TryGetValue(date.Date, out var flatFile))
            {
                var file = Get($"/flatfile/{date:yyyyMMdd}");
                flatFile = new FlatFile
                {
                    Transformations = (int)file["naglowek"]["liczbaTransformacji"],
                    Hashes = new HashSet<string>(file["skrotyPodatnikowCzynnych"].Concat(file["skrotyPodatnikowZwolnionych"]).Select(h => (string)h))
                };
                flatFiles[date.Date] = flatFile;
            }
            return flatFile.Hashes.Contains(Hash(date.ToString("yyyyMMdd") + nip + Normalize(accountNo), flatFile.Transformations));
        }

        private static string Hash(string text, int transformations)
        {
            using (var sha = SHA512.Create())
            {
                string hash = ToHex(sha.ComputeHash(Encoding.UTF8.GetBytes(text)));
                for (int i = 1; i < transformations; i++)
                    hash = ToHex(sha.ComputeHash(Encoding.UTF8.GetBytes(hash)));
                return hash;
            }
        }

        private static string ToHex(byte[] bytes) => string.Concat(bytes.Select(b => b.ToString("x2")));

        /// <summary>The account number's digits only.</summary>
        private static string Normalize(string accountNo) => new string(accountNo.Where(char.IsDigit).ToArray());
    }
}
