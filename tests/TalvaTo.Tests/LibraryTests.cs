using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using TalvaTo.App.Crypt;
using TalvaTo.App.Detector;
using TalvaTo.App.Detector.Enums;
using TalvaTo.App.Extensions;
using TalvaTo.App.HID;
using TalvaTo.App.HID.Reports;
using TalvaTo.App.Log;
using TalvaTo.App.Services.Firmware;
using TalvaTo.App.Services.Op;
using TalvaTo.App.Services.Payload;
using TalvaTo.App.Services.Settings.CustomControllerSettings;
using TalvaTo.App.UpdatesReady;
using Xunit;

namespace TalvaTo.Tests
{
    public class LibraryTests
    {
        /// <summary>
        /// The defaults give "v1.2" and the "NG" suffix asserted in the firmware tests. The id
        /// joins name and minor, for example "TalvaTo Brake-2".
        /// </summary>
        internal static string FirmwareXml(string name, string friendlyName, int minor = 2) =>
            $"<firmware id=\"{name}-{minor}\" name=\"{name}\" friendlyName=\"{friendlyName}\" fileName=\"{name}.bin\" extraFileInformation=\"NG\" " +
            $"description=\"d\" versionMajor=\"1\" versionMinor=\"{minor}\" versionBuild=\"3\" versionRevision=\"4\" />";

        [Fact]
        public void PayloadsRoundTripInTheEncodingHQExpects()
        {
            string text = "<a>Blå ÆØÅ | 1</a>";
            string encoded = new StringPayload(text, PayloadType.Clean).ToPayload();

            // The wire form is the UTF-16 LE bytes, each passed through EncryptByte, then Base64.
            // The Danish letters check that non-ASCII characters survive the
            // two-bytes-per-character path.
            byte[] expected = Encoding.Unicode.GetBytes(text).Select(EncrypterDecrypter.EncryptByte).ToArray();
            Assert.Equal(Convert.ToBase64String(expected), encoded);
            Assert.Equal(text, new StringPayload(encoded, PayloadType.Payload).Content);
        }

        [Fact]
        public void EncryptByteAndDecryptByteAreInverse()
        {
            // All 256 values are covered, so each encrypt and decrypt pair must map every byte
            // back to itself.
            for (int b = 0; b < 256; b++)
            {
                Assert.Equal((byte)b, EncrypterDecrypter.DecryptByte(EncrypterDecrypter.EncryptByte((byte)b)));
                Assert.Equal((byte)b, EncrypterDecrypter.DecryptByteShort(EncrypterDecrypter.EncryptByteShort((byte)b)));
            }
        }

        [Fact]
        public void PasswordHashesAreOfTheUtf16Text()
        {
            byte[] utf16 = Encoding.Unicode.GetBytes("secret");
            // Both hashes are taken over UTF-16 bytes, not UTF-8, and returned as Base64.
            Assert.Equal(Convert.ToBase64String(System.Security.Cryptography.SHA256.HashData(utf16)), Password.HashSHA256("secret"));
            Assert.Equal(Convert.ToBase64String(System.Security.Cryptography.SHA512.HashData(utf16)), Password.HashSHA512("secret"));
        }

        [Fact]
        public void TarmacOpRoundTripsAndReadsAbsentArgumentsAsEmpty()
        {
            var op = new TarmacOp { Action = TarmacOpAction.RetrieveFirmwares, Argument1 = "id", Argument2 = "True", Argument8 = "<x/>" };
            var back = new TarmacOp(XDocument.Parse(op.ToString()));
            Assert.Equal(TarmacOpAction.RetrieveFirmwares, back.Action);
            Assert.Equal("id", back.Argument1);
            Assert.Equal("<x/>", back.Argument8);

            var sparse = new TarmacOp(XDocument.Parse("<ExecuteOp Action=\"DownloadFirmware\"><Argument1>a</Argument1></ExecuteOp>"));
            Assert.Equal(TarmacOpAction.DownloadFirmware, sparse.Action);
            // Argument elements left out of the XML read back as string.Empty, not null.
            Assert.Equal(string.Empty, sparse.Argument2);
            Assert.Equal(string.Empty, sparse.Argument8);
        }

        [Fact]
        public void DeviceFirmwareResultParsesNamesAndBetaAndSortsByName()
        {
            // "(beta)" in the friendly name marks a beta; IsBetaName is then "beta" and otherwise
            // empty.
            var beta = new DeviceFirmwareResult(FirmwareXml("TalvaTo Pedal", "TalvaTo Pedal (beta)"));
            var release = new DeviceFirmwareResult(FirmwareXml("TalvaTo Brake", "TalvaTo Brake"));
            Assert.True(beta.IsBeta);
            Assert.Equal("beta", beta.IsBetaName);
            Assert.False(release.IsBeta);
            Assert.Equal(string.Empty, release.IsBetaName);
            // "TalvaTo Brake" with extraFileInformation "NG" gives "Brake NG". Major 1 and minor 2
            // give "v1.2 NG".
            Assert.Equal("Brake NG", release.MenuName);
            Assert.Equal("Pedal", beta.CrashRecoveryName);
            Assert.Equal("v1.2 NG", beta.CrashRecoveryAdditionalInformation);
            Assert.Equal(release.ID, new DeviceFirmwareResult(release.ToString()).ID);
            // An empty string throws ArgumentNullException, not ArgumentException.
            Assert.Throws<ArgumentNullException>(() => new DeviceFirmwareResult(string.Empty));

            var list = new List<DeviceFirmwareResult> { beta, release };
            // "TalvaTo Brake" sorts before "TalvaTo Pedal" by name, regardless of the beta flag.
            list.Sort();
            Assert.Same(release, list[0]);
        }

        [Fact]
        public void CustomerControllerSettingsAlwaysWrite32ButtonsAndRenumber()
        {
            var settings = new CustomerControllerSettings();
            // IDs 7 and 9 are not kept: a round trip renumbers from 1, and the single button is
            // padded to 32 with empty names.
            settings.Sensors.Add(new CustomControllerSettingsItems { ID = 7, Name = "Brake", ValueBarType = ValueBarType.Logarithmic, ValueBarColor = "#FF0000FF" });
            settings.Buttons.Add(new CustomControllerSettingsItems { ID = 9, Name = "Shift" });

            var back = new CustomerControllerSettings(settings.ToXml());

            Assert.Equal(1, back.Sensors.Single().ID);
            Assert.Equal("Brake", back.Sensors[0].Name);
            Assert.Equal(ValueBarType.Logarithmic, back.Sensors[0].ValueBarType);
            Assert.Equal("#FF0000FF", back.Sensors[0].ValueBarColor);
            Assert.Equal(32, back.Buttons.Count);
            Assert.Equal(Enumerable.Range(1, 32), back.Buttons.Select(b => b.ID));
            Assert.Equal("Shift", back.Buttons[0].Name);
            Assert.Equal(string.Empty, back.Buttons[31].Name);
            Assert.Throws<ArgumentNullException>(() => new CustomerControllerSettings(null));
        }

        [Fact]
        public void LogEntriesAreWrittenToTheFileAndReadBack()
        {
            string file = Path.Combine(TestHost.NewTempDirectory(), "log.xml");
            // With false the log starts empty even if the file exists (checked at the end); true
            // loads it.
            var log = new TalvaToLog(file, "Test", false);
            // Entries reach the file without a save call. The "<1>" text checks that XML
            // characters are escaped and read back intact.
            log.LogError("title", "text <1>");
            log.LogDebug("debug", string.Empty);

            var loaded = new TalvaToLog(file, "Test", true).Entries;
            Assert.Equal(new[] { TalvaToLogType.Error, TalvaToLogType.Debug }, loaded.Select(e => e.Type));
            Assert.Equal("text <1>", loaded[0].Text);
            Assert.Equal(DateTime.Now.Date, loaded[0].When.Date);
            Assert.Empty(new TalvaToLog(file, "Test", false).Entries);
        }

        [Fact]
        public void UpdatesReadyConfigSavesAndLoads()
        {
            var config = new UpdatesReadyConfig { SoftwareID = "Tarmac", Major = 1, Minor = 2, Build = 3, Revision = 4 };
            config.Files.Add(new UpdatesReadyFileConfig { FileName = "a.dll", InstallCommand = "copy", Directory = "bin" });
            string file = Path.Combine(TestHost.NewTempDirectory(), "updates.xml");
            config.ToXDocument().Save(file);

            var back = new UpdatesReadyConfig(file);
            Assert.Equal(("Tarmac", 1, 2, 3, 4), (back.SoftwareID, back.Major, back.Minor, back.Build, back.Revision));
            Assert.Equal("copy", back.Files.Single().InstallCommand);
            // An empty path throws ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => new UpdatesReadyConfig(string.Empty));
        }

        [Theory]
        [InlineData("GALSAVAN_CT_NG.HX_MODERN", 23, 23)]
        [InlineData("GALSAVAN_CT_NG.CDREAM128.CHIP1_Q_HX.DIY_NODBI", 23, 23)]
        [InlineData("GALSAVAN_CT_NG.HX_MODERN_32B", 31, 31)]
        [InlineData("GALSAVAN_CT.NG.SINGLE.DIY_NODBI", -1, -1)]
        public void DeviceBitDepthFollowsTheSoftwareId(string softwareId, int bitDepth, int bitDepthOutput)
        {
            // The override string is what GetFirmwareSoftwareID returns, and the bit depths follow
            // from it.
            var device = new TalvaToDevice(new List<object>()) { FirmwareSoftwareIDOverrideString = softwareId };
            Assert.Equal(softwareId, device.GetFirmwareSoftwareID());
            Assert.Equal(bitDepth, device.BitDepth);
            Assert.Equal(bitDepthOutput, device.BitDepthOutput);
            // ResolutionString is "in/out", for example "23/23" or "-1/-1".
            Assert.Equal($"{bitDepth}/{bitDepthOutput}", device.ResolutionString);
        }
    }
}
