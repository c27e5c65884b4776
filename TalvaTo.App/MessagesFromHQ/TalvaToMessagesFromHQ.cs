/*
 * Keeps an observable list of messages, loads it from and saves it to an XML file, and merges
 * messages fetched from a web service. Loading clears the list and then adds one item per
 * MessageFromHQItems child of the root; saving writes the current list under a
 * TalvaToMessagesFromHQItems root. Retrieval runs asynchronously and parses the payload content
 * the same way, adding new PKs and replacing a stored item only when the incoming one is newer.
 * Errors in load, save and retrieval are logged, not thrown.
 */
using TalvaTo.App.Log;
using TalvaTo.App.Services;
using TalvaTo.App.Services.Payload;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Linq;
using ItSoftware.Core.Extensions;

namespace TalvaTo.App.MessagesFromHQ
{
    public class TalvaToMessagesFromHQ
    {
        private string _filename;

        /// <summary>
        /// With loadExisting false the list starts empty and nothing is read until LoadMessages is
        /// called.
        /// </summary>
        public TalvaToMessagesFromHQ(string filename, bool loadExisting)
        {
            SetFileName(filename);
            if (loadExisting)
            {
                LoadMessages();
            }
        }
        public string FileName
        {
            get { return _filename; }
        }
        private void SetFileName(string value)
        {
            _filename = value;
        }


        private ObservableCollection<TalvaToMessageFromHQItem> _messages = new ObservableCollection<TalvaToMessageFromHQItem>();
        public ObservableCollection<TalvaToMessageFromHQItem> Messages
        {
            get { return _messages; }
        }
        private void SetMessageSource(ObservableCollection<TalvaToMessageFromHQItem> value)
        {
            _messages = value;
        }

        public void ClearMessages()
        {
            this.Messages.Clear();
        }

        public void LoadMessages()
        {
            this.LoadMessages(this.FileName);
        }

        public void LoadMessages(string filename)
        {
            try
            {

                // Clearing comes before the existence check, so a missing file leaves the list
                // empty, and an error partway through leaves the items read so far.
                this.ClearMessages();
                if (File.Exists(filename) == false)
                {
                    return; //Don't go any further
                }

                // Only root children named MessageFromHQItems are read; the root's own name is not
                // checked.
                foreach (XElement xe in XDocument.Load(filename).Root.Elements("MessageFromHQItems"))
                {
                    this.Messages.Add(new TalvaToMessageFromHQItem(xe));
                }
            }
            catch (Exception ex)
            {
                TalvaToLog.ApplicationLog?.LogError("TalvaToMessagesFromHQ[loadmessages]", ex.ItsRenderException());
            }

        }

        public void SaveMessages()
        {
            this.SaveMessages(this.FileName);
        }
        public void SaveMessages(string filename)
        {
            try
            {
                XDocument xmlDoc = new XDocument(new XDeclaration("1.0", "utf-8", null));

                XElement rootElement = new XElement("TalvaToMessagesFromHQItems");

                xmlDoc.Add(rootElement);

                foreach (TalvaToMessageFromHQItem item in this.Messages)
                {
                    rootElement.Add(item.ToXElement());
                }

                xmlDoc.Save(filename);
            }
            catch (Exception ex)
            {
                TalvaToLog.ApplicationLog?.LogError("TalvaToMessagesFromHQ[savemessages]", ex.ItsRenderException());
            }

        }

        /// <summary>
        /// Being async void, callers cannot await it or catch its errors; every exception is logged
        /// here instead.
        /// </summary>
        public async void RetrieveMessagesFromServer()
        {
            try
            {
                CRMPayload crmPayload = new CRMPayload(await WSProxy.GetTalvaToMessageToUsersAsync(), ECRMPayloadType.Payload);
                if (string.IsNullOrEmpty(crmPayload.Content) == false)
                {
                    this.ParseMessageData(crmPayload.Content);
                }
            }
            catch (ThreadAbortException ex)
            {
                TalvaToLog.ApplicationLog?.LogError("TalvaToMessagesFromHQ[RetrieveMessagesFromServer]", ex.ItsRenderException());
            }
            catch (System.Threading.Tasks.TaskCanceledException ex)
            {
                TalvaToLog.ApplicationLog?.LogError("TalvaToMessagesFromHQ[RetrieveMessagesFromServer]", ex.ItsRenderException());
            }
            catch (Exception ex)
            {
                TalvaToLog.ApplicationLog?.LogError("TalvaToMessagesFromHQ[RetrieveMessagesFromServer]", ex.ItsRenderException());
            }
        }

        /// <summary>
        /// A new PK is appended; for a PK already in the list the stored item is replaced only when
        /// the incoming When is later, and an equal or earlier time keeps it. Errors here reach the
        /// caller's catch.
        /// </summary>
        private void ParseMessageData(string content)
        {
            foreach (XElement xe in XDocument.Parse(content).Root.Elements("MessageFromHQItems"))
            {
                TalvaToMessageFromHQItem item = new TalvaToMessageFromHQItem(xe);

                if (this.Messages.Contains(item) == false)
                {
                    this.Messages.Add(item);
                }
                else
                {
                    TalvaToMessageFromHQItem existitem = this.Messages.First(i => i.Equals(item));
                    if (item.When.CompareTo(existitem.When) > 0)
                    {
                        // Example: stored PK 7 at index 2 dated 10:00, incoming PK 7 dated 11:00
                        // is inserted at 2, pushing the old item to 3, which RemoveAt then drops,
                        // so list order is kept.
                        int existindex = this.Messages.IndexOf(existitem);
                        this.Messages.Insert(existindex, item);
                        this.Messages.RemoveAt(existindex + 1);
                    }
                }
            }

        }

    }
}
