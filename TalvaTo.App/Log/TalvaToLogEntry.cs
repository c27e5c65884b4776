using System.Xml.Linq;

namespace TalvaTo.App.Log
{
    public class TalvaToLogEntry
    {
        #region Constructors
        public TalvaToLogEntry()
        {

        }

        public TalvaToLogEntry(XElement xe)
        {
            // Each attribute must be present, or Attribute returns null and the constructor
            // throws. The type must be an exact TalvaToLogType member name, as ToXElement
            // writes it.
            Type = (TalvaToLogType)System.Enum.Parse(typeof(TalvaToLogType), xe.Attribute("type").Value);
            Title = xe.Attribute("title").Value;
            Text = xe.Value;
            When = System.DateTime.Parse(xe.Attribute("when").Value);
        }
        #endregion

        #region Private Members
        private TalvaToLogType _type;
        private string _title;
        private string _text;
        private System.DateTime _when;
        #endregion

        #region Properties


        public TalvaToLogType Type
        {
            get
            {
                return _type;
            }
            set
            {
                _type = value;

            }
        }
        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                _title = value;

            }
        }
        public string Text
        {
            get
            {
                return _text;
            }
            set
            {
                _text = value;

            }
        }
        public System.DateTime When
        {
            get
            {
                return _when;
            }
            set
            {
                _when = value;

            }
        }
        #endregion

        #region Functions
        public XElement ToXElement()
        {
            XElement xe = new XElement("logentry");
            xe.SetAttributeValue("type", this.Type.ToString());
            xe.SetAttributeValue("title", this.Title);
            // Year first, on a 24-hour clock, so DateTime.Parse reads it back in any culture.
            // Fractional seconds and time zone are not kept.
            xe.SetAttributeValue("when", this.When.ToString("yyyy-MM-dd HH:mm:ss"));
            // Text is stored as a CDATA section, and the constructor reads it back through
            // xe.Value.
            xe.Add(new XCData(this.Text));

            return xe;
        }

        #endregion
    }
}
