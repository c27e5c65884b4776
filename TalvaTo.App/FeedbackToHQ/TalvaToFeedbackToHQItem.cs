/*
 * Represents one feedback message and its reply, and each setter raises PropertyChanged for
 * binding. ToXElement and the XElement constructor define the feedback element shared by the saved
 * file and the service envelope. Its children are PK, Title, Body, CreatedTimeStamp,
 * RespondedTimeStamp and ResponseBody. The two texts are stored as Base64 of UTF-16 bytes and
 * times as yyyy-MM-dd HH:mm:ss. LoadResponse copies a service reply into an existing item.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Xml.Linq;

namespace TalvaTo.App.FeedbackToHQ {
    public class TalvaToFeedbackToHQItem : INotifyPropertyChanged {
        #region Properties
        /// <summary>
        /// Stays -1 until AddFeedback stores the key returned by the service.
        /// </summary>
        private Int64 pk = -1;
        public Int64 PK {
            get => this.pk;
            set {
                this.pk = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("PK"));
            }
        }

        private String title = String.Empty;
        public String Title {
            get => this.title;
            set {
                this.title = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Title"));
            }
        }

        private String body = String.Empty;
        public String Body {
            get => this.body;
            set {
                this.body = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Body"));
            }
        }

        private DateTime createdTimeStamp = DateTime.Now;
        public DateTime CreatedTimeStamp {
            get => this.createdTimeStamp;
            set {
                this.createdTimeStamp = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CreatedTimeStamp"));
            }
        }

        /// <summary>
        /// DateTime.MinValue means no response. The setter also raises the event for
        /// RespondedTimeStampAsString, whose value is computed from this field.
        /// </summary>
        private DateTime respondedTimeStamp = DateTime.MinValue;
        public DateTime RespondedTimeStamp {
            get => this.respondedTimeStamp;
            set {
                this.respondedTimeStamp = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("RespondedTimeStamp"));
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("RespondedTimeStampAsString"));
            }
        }

        public String RespondedTimeStampAsString { get => (RespondedTimeStamp == DateTime.MinValue ? String.Empty : RespondedTimeStamp.ToString("yyyy-MM-dd HH:mm:ss")); }

        private String responseBody = String.Empty;
        public String ResponseBody {
            get => this.responseBody;
            set {
                this.responseBody = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ResponseBody"));
            }
        }
        #endregion
        public event PropertyChangedEventHandler PropertyChanged;

        public TalvaToFeedbackToHQItem() {
        }

        /// <summary>
        /// Expects all six child elements; a missing one throws NullReferenceException at .Value.
        /// Malformed numbers, dates or Base64 throw FormatException. Title is read as plain text,
        /// unlike Body and ResponseBody.
        /// </summary>
        public TalvaToFeedbackToHQItem(XElement xe) {
            if(xe == null) throw new ArgumentNullException("XElement is null");
            this.PK = Int64.Parse(xe.Element("PK").Value);
            this.Title = xe.Element("Title").Value;
            // An empty Body element decodes to an empty byte array and so to an empty string.
            this.Body = System.Text.Encoding.Unicode.GetString(Convert.FromBase64String(xe.Element("Body").Value));
            this.CreatedTimeStamp = DateTime.Parse(xe.Element("CreatedTimeStamp").Value);
            // The response time is read only when a non-empty response body is present. A
            // timestamp without a body leaves RespondedTimeStamp at MinValue.
            if(!String.IsNullOrEmpty(xe.Element("ResponseBody").Value)) {
                this.ResponseBody = System.Text.Encoding.Unicode.GetString(Convert.FromBase64String(xe.Element("ResponseBody").Value));
                if(!String.IsNullOrEmpty(this.ResponseBody)) {
                    if(!String.IsNullOrEmpty(xe.Element("RespondedTimeStamp").Value)) this.RespondedTimeStamp = DateTime.Parse(xe.Element("RespondedTimeStamp").Value);
                }
            }
        }

        public XElement ToXElement() {
            XElement feedback = new XElement("feedback");
            XElement pkElement = new XElement("PK");
            pkElement.Value = this.PK.ToString();
            feedback.Add(pkElement);
            XElement titleElement = new XElement("Title");
            titleElement.Value = this.Title;
            feedback.Add(titleElement);
            XElement bodyElement = new XElement("Body");
            // Text is encoded as UTF-16 little-endian bytes, then as Base64. Example: "Hi" becomes
            // the bytes 48 00 69 00 and the text SABpAA==.
            bodyElement.Value = (!String.IsNullOrEmpty(this.Body) ? Convert.ToBase64String(Encoding.Unicode.GetBytes(this.Body)) : String.Empty);
            feedback.Add(bodyElement);
            XElement createdTimeStampElement = new XElement("CreatedTimeStamp");
            // Times are kept to the second, so fractions of a second are lost on a save and
            // reload.
            createdTimeStampElement.Value = this.CreatedTimeStamp.ToString("yyyy-MM-dd HH:mm:ss");
            feedback.Add(createdTimeStampElement);
            XElement respondedTimeStampElement = new XElement("RespondedTimeStamp");
            // An unanswered item writes an empty element, which the constructor reads back as no
            // response.
            if(this.RespondedTimeStamp != DateTime.MinValue) {
                respondedTimeStampElement.Value = this.RespondedTimeStamp.ToString("yyyy-MM-dd HH:mm:ss");
            }
            feedback.Add(respondedTimeStampElement);
            XElement responseBodyElement = new XElement("ResponseBody");
            responseBodyElement.Value = (!String.IsNullOrEmpty(this.ResponseBody) ? Convert.ToBase64String(Encoding.Unicode.GetBytes(this.ResponseBody)) : String.Empty);
            feedback.Add(responseBodyElement);
            return feedback;
        }

        public void LoadResponse(String xml) {
            // Reads only the first feedback child of the reply's root; if there is none, the item
            // is left unchanged. Parse errors propagate to the caller.
            XElement xeFeedback = XDocument.Parse(xml).Root.Elements("feedback").FirstOrDefault();
            if(xeFeedback == null) return;
            this.ResponseBody = (!String.IsNullOrEmpty(xeFeedback.Element("ResponseBody")?.Value) ? System.Text.Encoding.Unicode.GetString(Convert.FromBase64String(xeFeedback.Element("ResponseBody").Value)) : String.Empty);
            // When the reply carries a body, its RespondedTimeStamp element must exist and parse.
            // An empty body clears ResponseBody but keeps any earlier timestamp.
            if(!String.IsNullOrEmpty(this.ResponseBody)) this.RespondedTimeStamp = DateTime.Parse(xeFeedback.Element("RespondedTimeStamp").Value);
        }
    }
}
