/*
 * Holds an update manifest made of a software ID, a four-part version and a list of file entries,
 * and converts it to and from XML. The filename constructor reads these from the root's attributes
 * and from the File children of its Files elements, handing each File to UpdatesReadyFileConfig.
 * ToXDocument writes the same shape back under an UpdatesReady root.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace TalvaTo.App.UpdatesReady
{
    public class UpdatesReadyConfig
    {
        string _softwareid;
        int _major;
        int _minor;
        int _build;
        int _revision;
        /// <summary>
        /// Created with the object, so Files is never null, even after the parameterless
        /// constructor. Entries are added to or removed from this list directly, since Files has no
        /// setter.
        /// </summary>
        List<UpdatesReadyFileConfig> _files = new List<UpdatesReadyFileConfig>();

        public UpdatesReadyConfig()
        {
        }

        public UpdatesReadyConfig(string filename)
        {
            if (string.IsNullOrEmpty(filename))
            {
                // An empty string is rejected the same way as null.
                throw new ArgumentNullException("Filename");
            }

            // The root element's name is not checked. A missing attribute makes Value throw
            // NullReferenceException, and a non-numeric version number makes int.Parse throw
            // FormatException.
            XDocument doc = XDocument.Load(filename);
            this.SoftwareID = doc.Root.Attribute("SoftwareID").Value;
            this.Major = int.Parse(doc.Root.Attribute("Major").Value);
            this.Minor = int.Parse(doc.Root.Attribute("Minor").Value);
            this.Build = int.Parse(doc.Root.Attribute("Build").Value);
            this.Revision = int.Parse(doc.Root.Attribute("Revision").Value);

            // Collects File children under every Files child of the root. If there are none, Files
            // stays empty.
            foreach (XElement xe in doc.Root.Elements("Files").Elements("File"))
            {
                this.Files.Add(new UpdatesReadyFileConfig(xe));
            }
        }

        public string SoftwareID { get => _softwareid; set => _softwareid = value; }
        public int Major { get => _major; set => _major = value; }
        public int Minor { get => _minor; set => _minor = value; }
        public int Build { get => _build; set => _build = value; }
        public int Revision { get => _revision; set => _revision = value; }
        public List<UpdatesReadyFileConfig> Files { get => _files; }

        public XDocument ToXDocument()
        {
            XDocument doc = new XDocument(new XDeclaration("1.0", "utf-8", null));

            XElement xe_UpdatesReady = new XElement("UpdatesReady");
            doc.Add(xe_UpdatesReady);

            // SetAttributeValue with a null value writes no attribute, so a null SoftwareID gives
            // a document that the loading constructor cannot read back.
            xe_UpdatesReady.SetAttributeValue("SoftwareID", this.SoftwareID);
            xe_UpdatesReady.SetAttributeValue("Major", this.Major.ToString());
            xe_UpdatesReady.SetAttributeValue("Minor", this.Minor.ToString());
            xe_UpdatesReady.SetAttributeValue("Build", this.Build.ToString());
            xe_UpdatesReady.SetAttributeValue("Revision", this.Revision.ToString());

            XElement xe_Files = new XElement("Files");
            xe_UpdatesReady.Add(xe_Files);

            foreach (UpdatesReadyFileConfig file in this.Files)
            {
                xe_Files.Add(file.ToXElement());
            }

            return doc;
        }
    }
}
