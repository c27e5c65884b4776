/*
 * Builds a message from an XML element, exposes its PK, title, body and time through privately set
 * properties that raise PropertyChanged, writes it back to XML, and treats two messages as equal
 * when their PK matches.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Xml.Linq;

namespace TalvaTo.App.MessagesFromHQ
{
    public class TalvaToMessageFromHQItem : IEquatable<TalvaToMessageFromHQItem>, INotifyPropertyChanged
    {

        #region Constructors
        /// <summary>
        /// PK, Title and When must be present, or Element returns null and reading Value throws; PK
        /// must parse as a long.
        /// </summary>
        public TalvaToMessageFromHQItem(XElement xe)
        {
            this.PK = long.Parse(xe.Element("PK").Value);
            this.Title = xe.Element("Title").Value;

            if (xe.Element("Body") != null)
            {
                this.Body = xe.Element("Body").Value;
            }
            else
            {
                // Without a Body element, binData must hold Base64 text whose bytes are UTF-16
                // little-endian (Encoding.Unicode), two bytes per character.
                this.Body = System.Text.Encoding.Unicode.GetString(System.Convert.FromBase64String(xe.Element("binData").Value));
            }

            this.When = DateTime.Parse(xe.Element("When").Value);


        }
        #endregion
        #region Private Members
        private long _PK = -1;
        private string _Title = string.Empty;
        private string _Body = string.Empty;
        private DateTime _When = DateTime.MinValue;
        #endregion
        #region Properties
        public long PK
        {
            get
            {
                return _PK;
            }
            // Setters are private, so only the constructor changes these values.
            private set
            {
                _PK = value;
                this.NotifyPropertyChanged("PK");
            }
        }
        public string Title
        {
            get
            {
                return _Title;
            }
            private set
            {
                _Title = value;
                this.NotifyPropertyChanged("Title");
            }
        }
        public string Body
        {
            get
            {
                return _Body;
            }
            private set
            {
                _Body = value;
                this.NotifyPropertyChanged("Body");
            }
        }
        public DateTime When
        {
            get
            {
                return _When;
            }
            private set
            {
                _When = value;
                this.NotifyPropertyChanged("When");
            }
        }
        #endregion
        #region Subscribers
        /// <summary>
        /// The empty delegate keeps PropertyChanged non-null, so NotifyPropertyChanged can raise it
        /// during construction with no subscribers.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        #endregion
        #region Functions
        private void NotifyPropertyChanged(string propName)
        {
            this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// Uses the element names the constructor reads and always writes Body as text, so a
        /// message that arrived as binData reloads through the Body branch.
        /// </summary>
        public XElement ToXElement()
        {
            XElement messagefromhqitem = new XElement("MessageFromHQItems");

            XElement pk = new XElement("PK");
            pk.Value = this.PK.ToString();
            messagefromhqitem.Add(pk);

            XElement title = new XElement("Title");
            title.Value = this.Title;
            messagefromhqitem.Add(title);


            XElement body = new XElement("Body");
            body.Value = this.Body;
            messagefromhqitem.Add(body);

            XElement when = new XElement("When");
            // Fractional seconds are dropped, so a reloaded When can be slightly earlier than the
            // original.
            when.Value = this.When.ToString("yyyy-MM-dd HH:mm:ss");
            messagefromhqitem.Add(when);

            return messagefromhqitem;
        }

        /// <summary>
        /// Only PK is compared, so items with equal PK but different title, body or time are equal;
        /// Contains and First rely on this when merging.
        /// </summary>
        public bool Equals(TalvaToMessageFromHQItem other)
        {
            return this.PK == other.PK;
        }
        #endregion

    }
}
