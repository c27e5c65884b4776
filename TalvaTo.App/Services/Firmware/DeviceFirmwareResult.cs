/*
 * Describes one firmware release as read from the attributes of a single XML element, derives
 * display strings from them, and can write itself back to XML. DownloadFirmware sends that XML
 * inside a DownloadFirmware TarmacOp over WSProxy and turns the Base64 reply into bytes by running
 * each byte through DecryptByte. Instances sort by Name.
 */
using TalvaTo.App.Services.Op;
using TalvaTo.App.Services.Payload;
using System;
using System.Xml.Linq;

namespace TalvaTo.App.Services.Firmware
{
    public class DeviceFirmwareResult : IComparable<DeviceFirmwareResult>
    {
        #region Member Properties
        public string ID { get; set; }
        public string Name { get; set; }
        public string FriendlyName { get; set; }
        public string FileName { get; set; }
        public string ExtraFileInformation { get; set; }
        public string CrashRecoveryName { get; set; }
        public string CrashRecoveryAdditionalInformation { get; set; }
        public string MenuName { get; set; }
        public int VersionMajor { get; set; }
        public int VersionMinor { get; set; }
        public int VersionBuild { get; set; }
        public int VersionRevision { get; set; }
        public bool IsBeta { get; set; }
        public string IsBetaName { get; set; }
        public string Description { get; set; }
        #endregion

        #region Initialization
        public DeviceFirmwareResult(string xml)
        {
            if (string.IsNullOrEmpty(xml))
            {
                throw new ArgumentNullException("xml");
            }

            // Requires a root element carrying all ten attributes read below. If one is missing,
            // Attribute returns null and the .Value access throws; a non-integer version makes
            // int.Parse throw.
            XDocument xdoc = XDocument.Parse(xml);
            this.ID = xdoc.Root.Attribute("id").Value;
            this.Name = xdoc.Root.Attribute("name").Value;
            this.FriendlyName = xdoc.Root.Attribute("friendlyName").Value;
            this.FileName = xdoc.Root.Attribute("fileName").Value;
            this.ExtraFileInformation = xdoc.Root.Attribute("extraFileInformation").Value;
            this.Description = xdoc.Root.Attribute("description").Value;
            this.VersionMajor = int.Parse(xdoc.Root.Attribute("versionMajor").Value);
            this.VersionMinor = int.Parse(xdoc.Root.Attribute("versionMinor").Value);
            this.VersionBuild = int.Parse(xdoc.Root.Attribute("versionBuild").Value);
            this.VersionRevision = int.Parse(xdoc.Root.Attribute("versionRevision").Value);

            // Removes every occurrence of TalvaTo from the friendly name and appends the extra
            // information. For example, friendlyName "TalvaTo Widget (beta)" with
            // extraFileInformation "rev2" gives "Widget (beta) rev2"; an empty extra value leaves
            // a trailing space.
            this.MenuName = $"{FriendlyName.Replace("TalvaTo", string.Empty).Trim()} {ExtraFileInformation}";

            this.CrashRecoveryName = Name.Replace("TalvaTo", string.Empty).Trim() ?? "";
            this.CrashRecoveryAdditionalInformation = $"v{VersionMajor}.{VersionMinor} {ExtraFileInformation}";

            // Beta status comes only from the literal, case-sensitive "(beta)" in the friendly
            // name; no attribute for it is read or written.
            if (this.FriendlyName.Contains("(beta)"))
            {
                this.IsBeta = true;
                this.IsBetaName = "beta";
            }
            else
            {
                this.IsBeta = false;
                this.IsBetaName = string.Empty;
            }
        }
        #endregion

        #region Xml
        /// <summary>
        /// Writes back only the ten source attributes, not the derived menu, crash-recovery or beta
        /// values, which the constructor recomputes when this XML is parsed again.
        /// SetAttributeValue drops any attribute whose value is null, and the constructor would
        /// then fail to parse that output.
        /// </summary>
        public override string ToString()
        {
            XDocument xdoc = new XDocument(new XDeclaration("1.0", "utf-8", null));
            XElement xmlElement = new XElement("firmware");
            xdoc.Add(xmlElement);

            xmlElement.SetAttributeValue("id", this.ID);
            xmlElement.SetAttributeValue("name", this.Name);
            xmlElement.SetAttributeValue("friendlyName", this.FriendlyName);
            xmlElement.SetAttributeValue("fileName", this.FileName);
            xmlElement.SetAttributeValue("description", this.Description);
            xmlElement.SetAttributeValue("versionMajor", this.VersionMajor);
            xmlElement.SetAttributeValue("versionMinor", this.VersionMinor);
            xmlElement.SetAttributeValue("versionBuild", this.VersionBuild);
            xmlElement.SetAttributeValue("versionRevision", this.VersionRevision);
            xmlElement.SetAttributeValue("extraFileInformation", this.ExtraFileInformation);

            return xdoc.ToString();
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Downloads firmware from firmware update server.
        /// </summary>
        /// <param name="firmwareResult">Firmware information.</param>
        /// <returns>Byte array of firmware.</returns>
        public static byte[] DownloadFirmware(DeviceFirmwareResult firmwareResult)
        {
            string argument = firmwareResult.ToString();

            TarmacOp op = new TarmacOp();
            op.Action = TarmacOpAction.DownloadFirmware;
            op.Argument1 = argument;
            
            StringPayload stringPayload = new StringPayload(op.ToString(), PayloadType.Clean);
            // Only the first element of the reply is used. It must be valid Base64, or
            // Convert.FromBase64String throws, since nothing here catches exceptions.
            string[] data = WSProxy.Execute(stringPayload.ToPayload(), new string[0], new string[0]);
            if (data == null || data.Length == 0) { return null; }

            // Decode
            Byte[] bytes = Convert.FromBase64String(data[0]);
            // Decrypts in place, byte by byte, reusing the decoded buffer as the result.
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Crypt.EncrypterDecrypter.DecryptByte(bytes[i]);
            }

            return bytes;
        }
        public int CompareTo(DeviceFirmwareResult other)
        {
            // Compares Name with culture-sensitive string comparison. A null other sorts first
            // because string.CompareTo(null) returns a positive value, while a null Name on this
            // instance throws.
            return Name.CompareTo(other?.Name);
        }
        #endregion
    }
}
