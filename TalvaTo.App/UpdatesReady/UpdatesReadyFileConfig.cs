/*
 * Represents one File entry of the update manifest as three strings. They are read from an
 * element's attributes and written back by ToXElement under the same names, so a loaded entry
 * round-trips.
 */
using System;
using System.Xml.Linq;

namespace TalvaTo.App.UpdatesReady
{
    public class UpdatesReadyFileConfig
    {
        string _filename;
        string _installcommand;
        string _directory;
        public UpdatesReadyFileConfig()
        {
        }

        public UpdatesReadyFileConfig(XElement xe)
        {
            if (xe == null)
            {
                throw new ArgumentNullException("XElement");
            }

            // If an attribute is missing, Attribute returns null and reading Value throws
            // NullReferenceException.
            this.FileName = xe.Attribute("FileName").Value;
            this.InstallCommand = xe.Attribute("InstallCommand").Value;
            this.Directory = xe.Attribute("Directory").Value;
        }

        public string FileName { get => _filename; set => _filename = value; }
        public string InstallCommand { get => _installcommand; set => _installcommand = value; }
        public string Directory { get => _directory; set => _directory = value; }

        public XElement ToXElement()
        {
            XElement xe = new XElement("File");

            // A null property writes no attribute, so an entry built with the parameterless
            // constructor cannot be read back by the XElement constructor.
            xe.SetAttributeValue("FileName", this.FileName);
            xe.SetAttributeValue("InstallCommand", this.InstallCommand);
            xe.SetAttributeValue("Directory", this.Directory);

            return xe;
        }
    }
}
