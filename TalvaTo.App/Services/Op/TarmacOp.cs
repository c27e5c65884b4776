/*
 * Represents an operation request as an action plus up to eight string arguments, and converts it
 * to and from an ExecuteOp XML document. ToString produces the text that callers wrap in a Clean
 * StringPayload for WSProxy, and the XDocument constructor reads such a document back. Unused
 * arguments stay as empty strings.
 */
using System;
using System.Threading.Tasks;
using System.Xml.Linq;
using TalvaTo.App.Services.Payload;

namespace TalvaTo.App.Services.Op
{
    public class TarmacOp
    {
        #region Member Variables
        /// <summary>
        /// NotSet is the default, so an op sent without an assigned Action serializes with
        /// Action="NotSet".
        /// </summary>
        public TarmacOpAction Action { get; set; } = TarmacOpAction.NotSet;
        /// <summary>
        /// Arguments default to empty because ToString assigns each one to XElement.Value, which
        /// rejects null.
        /// </summary>
        public string Argument1 { get; set; } = string.Empty;
        public string Argument2 { get; set; } = string.Empty;
        public string Argument3 { get; set; } = string.Empty;
        public string Argument4 { get; set; } = string.Empty;
        public string Argument5 { get; set; } = string.Empty;
        public string Argument6 { get; set; } = string.Empty;
        public string Argument7 { get; set; } = string.Empty;
        public string Argument8 { get; set; } = string.Empty;
        #endregion

        #region Initialization
        public TarmacOp()
        {

        }
        public TarmacOp(XDocument xd)
        {
            // A null document is rejected before any parsing, and the exception carries no
            // parameter name.
            if(xd == null) { throw new ArgumentNullException(); }
            DeserializeFromXml(xd);
        }
        #endregion

        #region Xml
        private void DeserializeFromXml(XDocument xd)
        {
            // Enum.Parse is case-sensitive here and throws on a name not in TarmacOpAction or when
            // the Action attribute is missing; it also accepts a numeric string.
            Action = (TarmacOpAction)Enum.Parse(typeof(TarmacOpAction), xd.Root.Attribute("Action").Value);

            // Argument1 is mandatory: without that element the .Value access throws, while
            // Argument2 to Argument8 fall back to empty when absent.
            Argument1 = xd.Root.Element("Argument1").Value;
            Argument2 = (xd.Root.Element("Argument2") == null ? string.Empty : xd.Root.Element("Argument2").Value);
            Argument3 = (xd.Root.Element("Argument3") == null ? string.Empty : xd.Root.Element("Argument3").Value);
            Argument4 = (xd.Root.Element("Argument4") == null ? string.Empty : xd.Root.Element("Argument4").Value);
            Argument5 = (xd.Root.Element("Argument5") == null ? string.Empty : xd.Root.Element("Argument5").Value);
            Argument6 = (xd.Root.Element("Argument6") == null ? string.Empty : xd.Root.Element("Argument6").Value);
            Argument7 = (xd.Root.Element("Argument7") == null ? string.Empty : xd.Root.Element("Argument7").Value);
            Argument8 = (xd.Root.Element("Argument8") == null ? string.Empty : xd.Root.Element("Argument8").Value);
        }
        public override string ToString()
        {
            XDocument xdoc = new XDocument(new XDeclaration("1.0", "utf-8", null));
            XElement xmlElement = new XElement("ExecuteOp");
            xdoc.Add(xmlElement);

            // The enum name is written rather than its number, matching what DeserializeFromXml
            // parses.
            xmlElement.SetAttributeValue("Action", Action.ToString());

            // All eight argument elements are always written, even when empty, so the reader's
            // fallbacks for missing elements only matter for XML built elsewhere.
            XElement xmlArgument1 = new XElement("Argument1");
            xmlArgument1.Value = Argument1;
            xmlElement.Add(xmlArgument1);

            XElement xmlArgument2 = new XElement("Argument2");
            xmlArgument2.Value = Argument2;
            xmlElement.Add(xmlArgument2);

            XElement xmlArgument3 = new XElement("Argument3");
            xmlArgument3.Value = Argument3;
            xmlElement.Add(xmlArgument3);

            XElement xmlArgument4 = new XElement("Argument4");
            xmlArgument4.Value = Argument4;
            xmlElement.Add(xmlArgument4);

            XElement xmlArgument5 = new XElement("Argument5");
            xmlArgument5.Value = Argument5;
            xmlElement.Add(xmlArgument5);

            XElement xmlArgument6 = new XElement("Argument6");
            xmlArgument6.Value = Argument6;
            xmlElement.Add(xmlArgument6);

            XElement xmlArgument7 = new XElement("Argument7");
            xmlArgument7.Value = Argument7;
            xmlElement.Add(xmlArgument7);

            XElement xmlArgument8 = new XElement("Argument8");
            xmlArgument8.Value = Argument8;
            xmlElement.Add(xmlArgument8);

            return xdoc.ToString();
        }
        #endregion

        #region Call
        /// <summary>
        /// Sends the op to HQ as a Clean StringPayload and returns the text of the reply; empty
        /// when HQ could not be reached.
        /// </summary>
        public static async Task<string> CallAsync(TarmacOp op)
        {
            // Awaits WSProxy.ExecuteOpAsync and passes its reply through unchanged, unlike
            // DownloadFirmware, which uses the synchronous WSProxy.Execute.
            return await WSProxy.ExecuteOpAsync(new StringPayload(op.ToString(), PayloadType.Clean).ToPayload());
        }
        #endregion
    }
}
