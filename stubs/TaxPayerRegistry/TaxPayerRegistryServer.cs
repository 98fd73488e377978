// Stand-in for the taxpayer registry (the VAT white list), which can't be had here: an HttpListener server on
// 127.0.0.1 answering the subject search, the bank account check and the day's flat file from a JSON data file.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace TaxPayerRegistry
{
    /// <summary>
    /// GET /api/search/nip/{nip}?date=yyyy-MM-dd, GET /api/check/nip/{nip}/bank-account/{account}?date=yyyy-MM-dd
    /// and GET /flatfile/{yyyyMMdd}, answered from the subjects of the data file ("podmioty").
    /// </summary>
    public class TaxPayerRegistryServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly JObject data;
        private int requestNumber;

        public string Url { get; }

        public TaxPayerRegistryServer(int port, string dataFile)
        {
            data = JObject.Parse(File.ReadAllText(dataFile));
            Url = $"http://127.0.0.1:{port}/";
            listener.Prefixes.Add(Url);
            listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        private void Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (HttpListenerException)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                Answer(context);
            }
        }

        private void Answer(HttpListenerContext context)
        {
            string[] path = context.Request.Url.AbsolutePath.Trim('/').Split('/');
            JToken answer;
            // The date query parameter is never read, so every day gets the same answer from the
            // data file. The taxpayer registry itself answers as of the date given.
            if (path.Length == 4 && path[0] == "api" && path[1] == "search" && path[2] == "nip")
                answer = Result(new JObject { ["subject"] = Subject(path[3])?.DeepClone() });
            else if (path.Length == 6 && path[0] == "api" && path[1] == "check" && path[2] == "nip" && path[4] == "bank-account")
                answer = Result(new JObject { ["accountAssigned"] = Accounts(Subject(path[3])).Contains(path[5]) ? "TAK" : "NIE" });
            else if (path.Length == 2 && path[0] == "flatfile")
                answer = FlatFile(path[1]);
            else
                answer = null;

            context.Response.StatusCode = answer == null ? 404 : 200;
            context.Response.ContentType = "application/json";
            byte[] body = Encoding.UTF8.GetBytes(answer?.ToString() ?? "{}");
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        private JObject Result(JObject result)
        {
            result["requestId"] = "req-" + Interlocked.Increment(ref requestNumber);
            return new JObject { ["result"] = result };
        }

        private JObject Subject(string nip) => data["podmioty"].Cast<JObject>().FirstOrDefault(s => (string)s["nip"] == nip);

        private static string[] Accounts(JObject subject) => subject?["accountNumbers"].Select(a => (string)a).ToArray() ?? new string[0];

        /// <summary>The hashes of day + NIP + account of the active and of the exempt taxpayers.</summary>
        private JObject FlatFile(string day)
        {
            int transformations = (int)data["liczbaTransformacji"];
            JArray Hashes(string status) => new JArray(data["podmioty"].Cast<JObject>()
                .Where(s => (string)s["statusVat"] == status)
                .SelectMany(s => Accounts(s).Select(a => Hash(day + (string)s["nip"] + a, transformations))));

            return new JObject
            {
                ["naglowek"] = new JObject { ["dataGenerowaniaDanych"] = day, ["liczbaTransformacji"] = transformations },
                ["skrotyPodatnikowCzynnych"] = Hashes("Czynny"),
                ["skrotyPodatnikowZwolnionych"] = Hashes("Zwolniony")
            };
        }

        private static string Hash(string text, int transformations)
        {
            using (var sha = SHA512.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(text));
                for (int i = 1; i < transformations; i++)
                    hash = sha.ComputeHash(Encoding.UTF8.GetBytes(BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant()));
                return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
