/*
 * Holds two lists of settings items, sensors and buttons, which are read from and written to XML
 * and are loaded from or saved through a remote operation as Base64 of UTF-16 text. Parse fills
 * the lists from the XML, and ToXml writes them back, renumbering IDs from 1 and padding buttons
 * to 32 entries. RetrieveSettings returns either the decoded XML or the string "Error", so callers
 * must check for "Error" before passing the result to the XML constructor. SaveSettings serializes
 * through ToXml, so it also renumbers the caller's items.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using ItSoftware.Core.Extensions;
using TalvaTo.App.Log;
using TalvaTo.App.Services.Op;

namespace TalvaTo.App.Services.Settings.CustomControllerSettings
{
    public class CustomerControllerSettings
    {
        private List<CustomControllerSettingsItems> _Sensors = new List<CustomControllerSettingsItems>();
        private List<CustomControllerSettingsItems> _Buttons = new List<CustomControllerSettingsItems>();

        public CustomerControllerSettings()
        {
        }

        public CustomerControllerSettings(string xml)
        {
            if (xml == null)
                throw new ArgumentNullException("xml");

            // Parse adds to the lists that the field initializers created, and those run before
            // this body, so the lists are never null here.
            Parse(xml);
        }

        void Parse(string inputXml)
        {
            XDocument doc = XDocument.Parse(inputXml);

            // Only direct children of the root are read, and the root's own name is not checked;
            // with no matching children, the list stays empty.
            foreach (var el in doc.Root.Elements("Sensors"))
            {
                Sensors.Add(new CustomControllerSettingsItems(el));
            }

            foreach (var el in doc.Root.Elements("Buttons"))
            {
                Buttons.Add(new CustomControllerSettingsItems(el));
            }
        }

        public List<CustomControllerSettingsItems> Sensors
        {
            get
            {
                return _Sensors;
            }
            set
            {
                _Sensors = value;
            }
        }

        public List<CustomControllerSettingsItems> Buttons
        {
            get
            {
                return _Buttons;
            }
            set
            {
                _Buttons = value;
            }
        }

        public string ToXml()
        {
            var xdoc = new XDocument(new XDeclaration("1.0", "utf-8", null));
            var root = new XElement("CustomerControllerSettings");
            xdoc.Add(root);

            for (int i = 0; i < Sensors.Count; i++)
            {
                // IDs are overwritten with list position, so any ID read from XML is lost. For
                // example, three sensors become IDs 1, 2 and 3, and the stored items themselves
                // change.
                Sensors[i].ID = i+1;
                root.Add(Sensors[i].ToXElement("Sensors"));
            }

            // With 5 buttons, IDs 1 to 5 come from the list and 27 default items take IDs 6 to 32.
            // List entries past the 32nd are not written.
            for (int i = 0; i < 32; i++) // Buttons
            {
                if (Buttons.Count > i)
                {
                    Buttons[i].ID = i + 1;
                    root.Add(Buttons[i].ToXElement("Buttons"));
                }
                else
                {
                    var but = new CustomControllerSettingsItems() { ID = i + 1 };
                    root.Add(but.ToXElement("Buttons"));
                }
            }

            return xdoc.ToString();
        }

        public static async Task<string> RetrieveSettings(SettingsType type, string typeID1, string typeID2)
        {
            try
            {
                string result = await TarmacOp.CallAsync(new TarmacOp()
                {
                    Action = TarmacOpAction.RetrieveCustomerSettings,
                    Argument1 = Convert.ToInt32(type).ToString(),
                    Argument2 = typeID1,
                    Argument3 = typeID2,
                    Argument4 = string.Empty
                });

                if (result == "Error")
                {
                    return result;
                }

                // Malformed Base64 throws a FormatException, which the catch below turns into
                // "Error".
                return Encoding.Unicode.GetString(Convert.FromBase64String(result));
            }
            catch (Exception ex)
            {
                // The null-conditional skips logging when no application log exists, and the
                // method still returns "Error".
                TalvaToLog.ApplicationLog?.LogError("RetrieveSettings", ex.ItsRenderException());
            }

            return "Error";
        }

        public static async Task<bool> SaveSettings(CustomerControllerSettings settings, SettingsType type, string typeID1, string typeID2)
        {
            string xml = settings.ToXml();
            // This encoding mirrors the decoding in RetrieveSettings, so saved text reads back
            // unchanged.
            string base64 = Convert.ToBase64String(Encoding.Unicode.GetBytes(xml));

            // Unlike RetrieveSettings, this method has no catch, so exceptions from the call reach
            // the caller.
            var result = await TarmacOp.CallAsync(new TarmacOp()
            {
                Action = TarmacOpAction.SaveCustomerSettings,
                Argument1 = Convert.ToInt32(type).ToString(),
                Argument2 = typeID1,
                Argument3 = typeID2,
                Argument4 = base64
            });

            // Only the exact reply "OK" counts as success.
            if (result == "OK")
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
