namespace TalvaTo.App.Services.Payload
{
    public enum ECRMPayloadType
    {
        Clean = PayloadType.Clean,
        Payload = PayloadType.Payload
    }

    /// <summary>
    /// StringPayload under the name the feedback, message and firmware-list code uses.
    /// </summary>
    public class CRMPayload : StringPayload
    {
        public CRMPayload(string text, ECRMPayloadType type) : base(text, (PayloadType)type)
        {
        }
    }
}
