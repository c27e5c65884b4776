// Stand-in for the maker's HQ web service (see Program.cs): the SOAP endpoint and each call.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using TalvaTo.App.Crypt;
using TalvaTo.App.Services.Payload;

namespace TalvaTo.HQService
{
    public class HQServer
    {
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace Tempuri = "http://tempuri.org/";
        private readonly string _data;
        private readonly object _lock = new object();

        public HQServer(string dataFolder)
        {
            _data = dataFolder;
        }

        /// <summary>
        /// The web application answering at url (port 0 picks a free one) from dataFolder.
        /// </summary>
        public static WebApplication Create(string url, string dataFolder)
        {
            var builder = WebApplication.CreateBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls(url);
            var app = builder.Build();
            var server = new HQServer(dataFolder);
            app.Run(server.HandleAsync);
            return app;
        }

        private async Task HandleAsync(HttpContext context)
        {
            XElement call = (await XDocument.LoadAsync(context.Request.Body, LoadOptions.None, context.RequestAborted)).Root.Element(Soap + "Body").Elements().First();
            string Arg(string name) => (string)call.Element(Tempuri + name) ?? string.Empty;
            string operation = call.Name.LocalName;
            object result;
            lock (_lock)
            {
                result = operation switch
                {
                    "ExecuteOp" => ExecuteOp(Decode(Arg("payload"))),
                    "DownloadFirmware" => DownloadFirmware(Decode(Arg("payload"))),
                    "EnumerateFirmwares" => Encode(Firmwares(Arg("id"), bool.Parse(Arg("isBeta")), "firmware")),
                    "EnumerateBootloaders" => Encode(Firmwares(Arg("id"), bool.Parse(Arg("isBeta")), "bootloader")),
                    "ValidateInvalidateDiyExtraSensor" => IsDiyExtra("sensor", Arg("id")),
                    "ValidateInvalidateDiyExtraButton" => IsDiyExtra("button", Arg("id")),
                    "GetTalvaToMessageToUsers" => Messages(Arg("key")),
                    "RegisterUserFeedback" => RegisterUserFeedback(Decode(Arg("userFeedback"))),
                    "GetUserFeedbackResponse" => UserFeedbackResponse(Decode(Arg("userFeedback"))),
                    _ => null
                };
            }
            if (result == null)
            {
                context.Response.StatusCode = 404;
                return;
            }
            string value = result is bool b ? (b ? "true" : "false") : result.ToString();
            var reply = new XDocument(new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "s", Soap),
                new XElement(Soap + "Body", new XElement(Tempuri + (operation + "Response"), new XElement(Tempuri + (operation + "Result"), value)))));
            context.Response.ContentType = "text/xml; charset=utf-8";
            await context.Response.WriteAsync(reply.ToString(SaveOptions.DisableFormatting));
        }

        private static string Decode(string payload) => new StringPayload(payload, PayloadType.Payload).Content;

        private static string Encode(string text) => new StringPayload(text, PayloadType.Clean).ToPayload();

        private string DataPath(params string[] parts) => Path.Combine(new[] { _data }.Concat(parts).ToArray());

        private string ExecuteOp(string opXml)
        {
            XElement op = XDocument.Parse(opXml).Root;
            string Arg(int n) => (string)op.Element("Argument" + n) ?? string.Empty;
            switch ((string)op.Attribute("Action"))
            {
                case "SaveCustomerSettings":
                    Directory.CreateDirectory(DataPath("settings"));
                    File.WriteAllText(SettingsFile(Arg(1), Arg(2), Arg(3)), Arg(4));
                    return "OK";
                case "RetrieveCustomerSettings":
                    string file = SettingsFile(Arg(1), Arg(2), Arg(3));
                    return File.Exists(file) ? File.ReadAllText(file) : "Error";
                case "RetrieveFirmwares":
                    return Encode(Firmwares(Arg(1), bool.Parse(Arg(2)), "firmware"));
                case "RetrieveAllAvailableFirmwares":
                    return Encode(Firmwares(null, bool.Parse(Arg(1)), "firmware"));
                case "DownloadFirmware":
                    return DownloadFirmware(Arg(1));
                default:
                    return "Error";
            }
        }

        /// <summary>
        /// Settings are stored per type and the two ids, under a hash of the three.
        /// </summary>
        private string SettingsFile(string type, string id1, string id2)
        {
            byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes($"{type}\n{id1}\n{id2}"));
            return DataPath("settings", Convert.ToHexString(hash) + ".txt");
        }

        /// <summary>
        /// The listed firmwares of a kind ("firmware" or "bootloader") for a software id (null:
        /// every id), betas only when asked for; a beta's friendly name says "(beta)".
        /// </summary>
        private string Firmwares(string softwareId, bool includeBeta, string kind)
        {
            var items = XDocument.Load(DataPath("firmwares.xml")).Root.Elements("firmware")
                .Where(f => ((string)f.Attribute("kind") ?? "firmware") == kind)
                .Where(f => softwareId == null || (string)f.Attribute("softwareId") == softwareId)
                .Where(f => includeBeta || !((string)f.Attribute("friendlyName")).Contains("(beta)"));
            return new XDocument(new XElement("firmwares", items)).ToString();
        }

        /// <summary>
        /// The image of the firmware whose id the given firmware element carries: each byte
        /// through EncryptByte, then Base64; empty for an unknown id.
        /// </summary>
        private string DownloadFirmware(string firmwareXml)
        {
            string id = (string)XDocument.Parse(firmwareXml).Root.Attribute("id");
            XElement firmware = XDocument.Load(DataPath("firmwares.xml")).Root.Elements("firmware").FirstOrDefault(f => (string)f.Attribute("id") == id);
            if (firmware == null) return string.Empty;
            byte[] bytes = File.ReadAllBytes(DataPath("images", Path.GetFileName((string)firmware.Attribute("fileName"))));
            return Convert.ToBase64String(bytes.Select(EncrypterDecrypter.EncryptByte).ToArray());
        }

        private bool IsDiyExtra(string kind, string id)
        {
            string file = DataPath("diy-extras.txt");
            return File.Exists(file) && File.ReadAllLines(file).Any(line => line.Trim() == $"{kind} {id}");
        }

        /// <summary>
        /// The messages, for the key the library sends only: "TALVATOREAD_" as a payload.
        /// </summary>
        private string Messages(string key)
        {
            if (key != Encode("TALVATOREAD_")) return string.Empty;
            return Encode(File.ReadAllText(DataPath("messages.xml")));
        }

        /// <summary>
        /// Stores the feedback element under a new key above 0 and returns the key.
        /// </summary>
        private long RegisterUserFeedback(string feedbackXml)
        {
            XElement root = XDocument.Parse(feedbackXml).Root;
            Directory.CreateDirectory(DataPath("feedback"));
            long pk = Directory.GetFiles(DataPath("feedback"), "*.xml").Select(f => long.Parse(Path.GetFileNameWithoutExtension(f))).DefaultIfEmpty(0).Max() + 1;
            XElement feedback = root.Element("feedback");
            feedback.SetElementValue("PK", pk);
            new XDocument(new XElement("TalvaTo", root.Attribute("UserID"), feedback)).Save(DataPath("feedback", pk + ".xml"));
            return pk;
        }

        /// <summary>
        /// The stored feedback as a payload once HQ has written a ResponseBody into it; empty
        /// before that.
        /// </summary>
        private string UserFeedbackResponse(string feedbackXml)
        {
            string pk = (string)XDocument.Parse(feedbackXml).Root.Element("feedback").Element("PK");
            string file = DataPath("feedback", Path.GetFileName(pk) + ".xml");
            if (!File.Exists(file)) return string.Empty;
            XDocument stored = XDocument.Load(file);
            if (string.IsNullOrEmpty((string)stored.Root.Element("feedback").Element("ResponseBody"))) return string.Empty;
            return Encode(stored.ToString());
        }
    }
}
