/*
 * Keeps one user's feedback items in an observable list that is mirrored to an XML file and
 * exchanged with a remote service through WSProxy. AddFeedback registers a new item with the
 * service and adds it locally only once a positive key comes back. RetrieveFeedbackFromServer
 * later asks for responses to items still unanswered. SaveFeedback and LoadFeedback write and read
 * the whole list at FileName. Every method catches and logs its exceptions instead of throwing, so
 * callers learn of failures only from the log.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Linq;
using ItSoftware.Core.Extensions;
using TalvaTo.App.Log;
using TalvaTo.App.Services;
using TalvaTo.App.Services.Payload;

namespace TalvaTo.App.FeedbackToHQ {
    public class TalvaToFeedbackToHQ {
        #region Properties
        #region FileName
        private String fileName;
        public String FileName {
            get => this.fileName;
            private set => this.fileName = value;
        }
        #endregion
        #region UserID
        private String userID;
        public String UserID {
            get => this.userID;
            private set => this.userID = value;
        }
        #endregion

        private ObservableCollection<TalvaToFeedbackToHQItem> feedback = new ObservableCollection<TalvaToFeedbackToHQItem>();
        public ObservableCollection<TalvaToFeedbackToHQItem> Feedback {
            get => this.feedback;
            private set => this.feedback = value;
        }
        #endregion

        /// <summary>
        /// With loadExisting set, the list is filled from filename at once. A missing or unreadable
        /// file leaves it empty.
        /// </summary>
        public TalvaToFeedbackToHQ(String filename, Boolean loadExisting, String userID) {
            this.FileName = filename;
            this.UserID = userID;
            if(loadExisting) this.LoadFeedback();
        }

        /// <summary>
        /// This is async void, so callers cannot await it or tell when the item reaches Feedback.
        /// The item is added only after the service answers. Until then, or if registration fails,
        /// it is not in the list and SaveFeedback will not write it.
        /// </summary>
        public async void AddFeedback(TalvaToFeedbackToHQItem item) {
            try {
                // Same envelope as the saved file: a TalvaTo root carrying UserID, with one
                // feedback element. The server receives the same shape it would read from disk.
                XDocument xmlDoc = new XDocument(new XDeclaration("1.0", "unicode", null));
                XElement rootElement = new XElement("TalvaTo");
                rootElement.SetAttributeValue("UserID", this.UserID);
                xmlDoc.Add(rootElement);
                rootElement.Add(item.ToXElement());
                Int64 pk = await WSProxy.RegisterUserFeedbackAsync(new CRMPayload(xmlDoc.ToString(), ECRMPayloadType.Clean).ToPayload());
                // A key of zero or less counts as not registered, and the item is dropped without
                // a log entry.
                if(pk > 0) {
                    item.PK = pk;
                    this.Feedback.Add(item);
                }
            }
            catch(Exception ex) {
                TalvaToLog.ApplicationLog?.LogError("AddFeedback()", ex.ItsRenderException());
            }
        }

        /// <summary>
        /// Empties only the in-memory list; the file stays as it is until SaveFeedback runs.
        /// </summary>
        public void ClearFeedback() {
            this.Feedback.Clear();
        }

        public void LoadFeedback() {
            this.LoadFeedback(this.FileName);
        }

        public void LoadFeedback(String filename) {
            try {
                // Clearing runs before the file check, so a missing file also empties the list. An
                // error partway through leaves only the items read before it.
                this.ClearFeedback();
                if(!System.IO.File.Exists(filename)) return;
                XDocument xmlDoc = XDocument.Load(filename);
                // Only child elements named "feedback" are read. A root other than TalvaTo is not
                // rejected, and one bad item aborts the rest through the catch.
                foreach(XElement xelem in xmlDoc.Root.Elements("feedback")) {
                    this.Feedback.Add(new TalvaToFeedbackToHQItem(xelem));
                }
            }
            catch(Exception ex) {
                TalvaToLog.ApplicationLog?.LogError("LoadFeedback()", ex.ItsRenderException());
                return;
            }
        }

        public void SaveFeedback() {
            this.SaveFeedback(this.FileName);
        }

        /// <summary>
        /// Rewrites the whole file from the current list, using the same TalvaTo envelope with
        /// UserID that requests use.
        /// </summary>
        public void SaveFeedback(String filename) {
            try {
                XDocument xmlDoc = new XDocument(new XDeclaration("1.0", "unicode", null));
                XElement rootElement = new XElement("TalvaTo");
                rootElement.SetAttributeValue("UserID", this.UserID);
                xmlDoc.Add(rootElement);
                foreach(TalvaToFeedbackToHQItem item in this.Feedback) {
                    rootElement.Add(item.ToXElement());
                }
                xmlDoc.Save(filename);
            }
            catch(Exception ex) {
                TalvaToLog.ApplicationLog?.LogError("SaveFeedback()", ex.ItsRenderException());
                return;
            }
        }

        public async void RetrieveFeedbackFromServer() {
            try {
                // Iterates a ToList snapshot because each await lets other code run, and that code
                // may change Feedback. Enumerating the live collection would then throw. Requests
                // go out one at a time, and any exception ends the pass for the remaining items.
                foreach(TalvaToFeedbackToHQItem item in this.Feedback.ToList()) {
                    // DateTime.MinValue marks an item that has no response yet.
                    if(item.RespondedTimeStamp == DateTime.MinValue) {
                        XDocument xmlDoc = new XDocument(new XDeclaration("1.0", "unicode", null));
                        XElement rootElement = new XElement("TalvaTo");
                        rootElement.SetAttributeValue("UserID", this.UserID);
                        xmlDoc.Add(rootElement);
                        rootElement.Add(item.ToXElement());
                        var result = new CRMPayload(await WSProxy.GetUserFeedbackResponseAsync(new CRMPayload(xmlDoc.ToString(), ECRMPayloadType.Clean).ToPayload()), ECRMPayloadType.Payload);
                        // An empty reply leaves the item unchanged, so it is asked again on the
                        // next pass. Responses loaded here are not written to disk until
                        // SaveFeedback runs.
                        if(!String.IsNullOrEmpty(result.Content)) item.LoadResponse(result.Content);
                    }
                }
            }
            catch(System.Threading.ThreadAbortException tae) {
                TalvaToLog.ApplicationLog?.LogError("RetrieveFeedbackFromServer()", tae.ItsRenderException());
            }
            catch(System.Threading.Tasks.TaskCanceledException tce) {
                TalvaToLog.ApplicationLog?.LogError("RetrieveFeedbackFromServer()", tce.ItsRenderException());
            }
            catch(Exception ex) {
                TalvaToLog.ApplicationLog?.LogError("RetrieveFeedbackFromServer()", ex.ItsRenderException());
            }
        }
    }
}
