extern alias hq;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using TalvaTo.App.FeedbackToHQ;
using TalvaTo.App.Log;
using TalvaTo.App.MessagesFromHQ;
using TalvaTo.App.Services;
using TalvaTo.App.Services.Firmware;
using TalvaTo.App.Services.Settings;
using TalvaTo.App.Services.Settings.CustomControllerSettings;
using hq::TalvaTo.HQService;
using Xunit;

namespace TalvaTo.Tests
{
    /// <summary>
    /// The HQ stand-in on 127.0.0.1 with a free port and a temp data folder, reached through the
    /// library's own calls.
    /// </summary>
    public sealed class HQFixture : IDisposable
    {
        /// <summary>
        /// Each fixture gets its own folder under the temp path, so the images, firmwares.xml and
        /// messages.xml written below are the only data this HQ instance serves.
        /// </summary>
        public string DataFolder { get; } = TestHost.NewTempDirectory();
        public string Url { get; }
        /// <summary>
        /// Byte casts wrap, so the 300 bytes repeat a pattern: i = 37 gives 259, stored as 3. A
        /// known, non-constant image lets the download test compare content byte for byte.
        /// </summary>
        public byte[] Image { get; } = Enumerable.Range(0, 300).Select(i => (byte)(i * 7)).ToArray();
        private readonly WebApplication app;

        public HQFixture()
        {
            Directory.CreateDirectory(Path.Combine(DataFolder, "images"));
            File.WriteAllBytes(Path.Combine(DataFolder, "images", "pedal.bin"), Image);
            // Minor version 1 and the softwareId and fileName overrides make this entry match the
            // "TalvaTo_Pedal" query in the firmware test and point it at pedal.bin.
            var firmware = XElement.Parse(LibraryTests.FirmwareXml("TalvaTo Pedal", "TalvaTo Pedal", 1));
            firmware.SetAttributeValue("softwareId", "TalvaTo_Pedal");
            firmware.SetAttributeValue("fileName", "pedal.bin");
            new XDocument(new XElement("firmwares", firmware)).Save(Path.Combine(DataFolder, "firmwares.xml"));
            // The PK 4 and When values here are what MessagesAreRetrievedAndKept checks after a
            // round trip through the client file.
            File.WriteAllText(Path.Combine(DataFolder, "messages.xml"),
                "<TalvaToMessagesFromHQItems><MessageFromHQItems><PK>4</PK><Title>Hello</Title><Body>B</Body><When>2026-12-13 10:00:00</When></MessageFromHQItems></TalvaToMessagesFromHQItems>");

            // Port 0 lets the OS choose a free port, so fixtures never collide over a fixed one.
            app = HQServer.Create("http://127.0.0.1:0", DataFolder);
            app.StartAsync().GetAwaiter().GetResult();
            // Read after StartAsync so the address carries the port actually bound rather than 0.
            Url = app.Urls.First();
        }

        public void Dispose() => app.StopAsync().GetAwaiter().GetResult();
    }

    public class HQTests : IClassFixture<HQFixture>
    {
        private readonly HQFixture hq;

        public HQTests(HQFixture fixture)
        {
            hq = fixture;
            // WebServiceUrl is static and shared by every test in this class, so it is reset here
            // and restored by any test that changes it.
            WSProxy.WebServiceUrl = hq.Url;
        }

        /// <summary>
        /// Polls up to 100 times, 50 ms apart, so about 5 s in all. The final assert makes a
        /// timeout fail the test instead of letting it continue on stale state.
        /// </summary>
        private static async Task WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++) await Task.Delay(50);
            Assert.True(condition());
        }

        [Fact]
        public async Task MessagesAreRetrievedAndKept()
        {
            string file = Path.Combine(TestHost.NewTempDirectory(), "messages.xml");
            var messages = new TalvaToMessagesFromHQ(file, false);
            messages.RetrieveMessagesFromServer();
            await WaitFor(() => messages.Messages.Count == 1);
            Assert.Equal("Hello", messages.Messages[0].Title);

            messages.SaveMessages();
            var loaded = new TalvaToMessagesFromHQ(file, true);
            Assert.Equal(4, loaded.Messages.Single().PK);
            Assert.Equal(new DateTime(2026, 12, 13, 10, 0, 0), loaded.Messages[0].When);

            // A later version of a known message replaces it in place.
            string hqMessages = Path.Combine(hq.DataFolder, "messages.xml");
            File.WriteAllText(hqMessages, File.ReadAllText(hqMessages).Replace("Hello", "Updated").Replace("10:00:00", "12:00:00"));
            loaded.RetrieveMessagesFromServer();
            // Single() also fails if the update arrived as a second entry instead of replacing PK
            // 4.
            await WaitFor(() => loaded.Messages.Single().Title == "Updated");
        }

        [Fact]
        public async Task FeedbackGetsAKeyAndItsResponse()
        {
            string file = Path.Combine(TestHost.NewTempDirectory(), "feedback.xml");
            var feedback = new TalvaToFeedbackToHQ(file, false, "user-1");
            feedback.AddFeedback(new TalvaToFeedbackToHQItem { Title = "Brake", Body = "Drifts" });
            await WaitFor(() => feedback.Feedback.Count == 1);
            var item = feedback.Feedback[0];
            // The key comes from HQ; the client item starts without one.
            Assert.True(item.PK > 0);

            // HQ keeps each feedback as feedback/<PK>.xml, which lets the test answer it by
            // editing that file.
            string stored = Path.Combine(hq.DataFolder, "feedback", item.PK + ".xml");
            var doc = XDocument.Load(stored);
            Assert.Equal("user-1", (string)doc.Root.Attribute("UserID"));
            // The response is stored as Base64 of UTF-16 bytes; the client is expected to decode
            // it back to "Recalibrate".
            doc.Root.Element("feedback").SetElementValue("ResponseBody", Convert.ToBase64String(Encoding.Unicode.GetBytes("Recalibrate")));
            doc.Root.Element("feedback").SetElementValue("RespondedTimeStamp", "2026-12-13 11:00:00");
            doc.Save(stored);

            feedback.RetrieveFeedbackFromServer();
            // Waits on the item captured before retrieval, so the response must land in that same
            // object, not in a new one.
            await WaitFor(() => item.ResponseBody == "Recalibrate");
            Assert.Equal(new DateTime(2026, 12, 13, 11, 0, 0), item.RespondedTimeStamp);

            feedback.SaveFeedback();
            var loaded = new TalvaToFeedbackToHQ(file, true, "user-1").Feedback.Single();
            Assert.Equal((item.PK, "Drifts", "Recalibrate"), (loaded.PK, loaded.Body, loaded.ResponseBody));
        }

        [Fact]
        public async Task ControllerSettingsAreSavedAndRetrieved()
        {
            var settings = new CustomerControllerSettings();
            settings.Sensors.Add(new CustomControllerSettingsItems { Name = "Clutch" });
            Assert.True(await CustomerControllerSettings.SaveSettings(settings, SettingsType.SettingsTypeController, "fw", "user_DEVICE_SERIAL_1"));

            string xml = await CustomerControllerSettings.RetrieveSettings(SettingsType.SettingsTypeController, "fw", "user_DEVICE_SERIAL_1");
            // Exact string equality: HQ must return the saved XML unchanged.
            Assert.Equal(settings.ToXml(), xml);
            // An unknown serial answers with the VALUE_NOT_FOUND marker, not null or an exception.
            Assert.Equal(TalvaToLog.VALUE_NOT_FOUND, await CustomerControllerSettings.RetrieveSettings(SettingsType.SettingsTypeController, "fw", "unknown"));
        }

        [Fact]
        public async Task FirmwareListsAndDownloadsComeFromTheDataFolder()
        {
            // The op is serialised, wrapped as a Clean payload and encoded by hand; the reply is
            // decoded as a Payload to get the firmware list XML.
            string[] reply = await WSProxy.ExecuteAsync(new TalvaTo.App.Services.Payload.StringPayload(new TalvaTo.App.Services.Op.TarmacOp
            {
                Action = TalvaTo.App.Services.Op.TarmacOpAction.RetrieveFirmwares, Argument1 = "TalvaTo_Pedal", Argument2 = "True"
            }.ToString(), TalvaTo.App.Services.Payload.PayloadType.Clean).ToPayload(), new string[0], new string[0]);
            var all = XDocument.Parse(new TalvaTo.App.Services.Payload.StringPayload(reply[0], TalvaTo.App.Services.Payload.PayloadType.Payload).Content)
                .Root.Elements().Select(x => new DeviceFirmwareResult(x.ToString())).ToList();
            Assert.Equal(hq.Image, DeviceFirmwareResult.DownloadFirmware(all[0]));
            // A firmware HQ has no file for downloads as null rather than throwing.
            Assert.Null(DeviceFirmwareResult.DownloadFirmware(new DeviceFirmwareResult(LibraryTests.FirmwareXml("TalvaTo Unknown", "TalvaTo Unknown"))));
        }

        [Fact]
        public async Task WithNothingListeningAnOpAnswersEmpty()
        {
            // Nothing is listening on port 9 here, so the call must fail to connect.
            WSProxy.WebServiceUrl = "http://127.0.0.1:9";
            try
            {
                // A failed connection surfaces as an empty string, not an exception.
                Assert.Equal(string.Empty, await WSProxy.ExecuteOpAsync("x"));
            }
            finally
            {
                // Restored even on failure, because the other tests in this class read the same
                // static URL.
                WSProxy.WebServiceUrl = hq.Url;
            }
        }
    }
}
