using System;
using System.Xml.Linq;

namespace TalvaTo.App.Log
{
    public class TalvaToLogEntry
    {
        #region Members
        public TalvaToLogType Type { get; set; }
        public string Title { get; set; }
        public string Text { get; set; }
        public DateTime When { get; set; }
        #endregion

        #region Initialization
        public TalvaToLogEntry() { }
        public TalvaToLogEntry(XElement xe)
        {
            this.Type = (TalvaToLogType)Enum.Parse(typeof(TalvaToLogType), xe.Attribute("Type").Value, false);
            this.Title = xe.Attribute("Title").Value;
            this.Text = xe.Value;
            this.When = DateTime.Parse(xe.Attribute("When").Value);
        }
        #endregion

        #region Xml
        public XElement ToXElement()
        {
            XElement xe = new XElement("LogEntry");

            xe.SetAttributeValue("Type", this.Type);
            xe.SetAttributeValue("Title", this.Title);
            xe.SetAttributeValue("When", this.When.ToString("s"));
            xe.Add(new XCData(this.Text));

            return xe;
        }
        #endregion
    }
}
