using System.ServiceModel;
using System.Threading.Tasks;
using TalvaTo.App.Services;

namespace ServiceReference
{
    /// <summary>
    /// The HQ web service's contract (SOAP 1.1, wrapped messages in the tempuri.org namespace).
    /// </summary>
    [ServiceContract(Namespace = "http://tempuri.org/", Name = "ITalvaTo")]
    public interface ITalvaTo
    {
        [OperationContract]
        Task<string> ExecuteOpAsync(string payload);

        [OperationContract]
        Task<string> DownloadFirmwareAsync(string payload);

        [OperationContract]
        Task<string> EnumerateFirmwaresAsync(string id, bool isBeta);

        [OperationContract]
        Task<string> EnumerateBootloadersAsync(string id, bool isBeta);

        [OperationContract]
        Task<bool> ValidateInvalidateDiyExtraSensorAsync(string id);

        [OperationContract]
        Task<bool> ValidateInvalidateDiyExtraButtonAsync(string id);

        [OperationContract]
        Task<string> GetTalvaToMessageToUsersAsync(string key);

        [OperationContract]
        Task<string> GetUserFeedbackResponseAsync(string userFeedback);

        [OperationContract]
        Task<long> RegisterUserFeedbackAsync(string userFeedback);
    }

    /// <summary>
    /// The WCF client of the HQ web service, at the address in WSProxy.WebServiceUrl.
    /// </summary>
    public class TalvaToClient : ClientBase<ITalvaTo>, ITalvaTo
    {
        /// <summary>
        /// The binding and address are read from WSProxy.WebServiceUrl once, here. A later change
        /// to the URL needs a new client.
        /// </summary>
        public TalvaToClient()
            : base(CreateBinding(WSProxy.WebServiceUrl), new EndpointAddress(WSProxy.WebServiceUrl))
        {
        }

        private static BasicHttpBinding CreateBinding(string url)
        {
            // Only a URL that starts with the lowercase "https:" gets transport security. Any
            // other URL is sent without security.
            var binding = new BasicHttpBinding(url != null && url.StartsWith("https:") ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None);
            // Firmware images travel in one message.
            binding.MaxReceivedMessageSize = int.MaxValue;
            // Without this, string content over the default quota of 8192 characters would fail to
            // deserialize.
            binding.ReaderQuotas.MaxStringContentLength = int.MaxValue;
            return binding;
        }

        /// <summary>
        /// Each member forwards to the channel. Faults and timeouts surface as exceptions from the
        /// returned task.
        /// </summary>
        public Task<string> ExecuteOpAsync(string payload) => Channel.ExecuteOpAsync(payload);
        public Task<string> DownloadFirmwareAsync(string payload) => Channel.DownloadFirmwareAsync(payload);
        public Task<string> EnumerateFirmwaresAsync(string id, bool isBeta) => Channel.EnumerateFirmwaresAsync(id, isBeta);
        public Task<string> EnumerateBootloadersAsync(string id, bool isBeta) => Channel.EnumerateBootloadersAsync(id, isBeta);
        public Task<bool> ValidateInvalidateDiyExtraSensorAsync(string id) => Channel.ValidateInvalidateDiyExtraSensorAsync(id);
        public Task<bool> ValidateInvalidateDiyExtraButtonAsync(string id) => Channel.ValidateInvalidateDiyExtraButtonAsync(id);
        public Task<string> GetTalvaToMessageToUsersAsync(string key) => Channel.GetTalvaToMessageToUsersAsync(key);
        public Task<string> GetUserFeedbackResponseAsync(string userFeedback) => Channel.GetUserFeedbackResponseAsync(userFeedback);
        public Task<long> RegisterUserFeedbackAsync(string userFeedback) => Channel.RegisterUserFeedbackAsync(userFeedback);
    }
}
