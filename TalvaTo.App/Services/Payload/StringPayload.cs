using System;
using System.Text;
using TalvaTo.App.Crypt;

namespace TalvaTo.App.Services.Payload
{
    /// <summary>
    /// Clean: the text given is plain. Payload: the text given is already encoded.
    /// </summary>
    public enum PayloadType
    {
        Clean,
        Payload
    }

    /// <summary>
    /// A text as it travels to and from HQ: its UTF-16 bytes, each through
    /// EncrypterDecrypter.EncryptByte, then Base64.
    /// </summary>
    public class StringPayload
    {
        /// <summary>
        /// The plain text.
        /// </summary>
        public string Content { get; private set; }

        public StringPayload(string text, PayloadType type)
        {
            Content = type == PayloadType.Clean ? text : Decode(text);
        }

        /// <summary>
        /// The encoded text.
        /// </summary>
        public string ToPayload()
        {
            byte[] data = Encoding.Unicode.GetBytes(Content ?? string.Empty);
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = EncrypterDecrypter.EncryptByte(data[i]);
            }
            return Convert.ToBase64String(data);
        }

        private static string Decode(string payload)
        {
            byte[] data = Convert.FromBase64String(payload ?? string.Empty);
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = EncrypterDecrypter.DecryptByte(data[i]);
            }
            return Encoding.Unicode.GetString(data);
        }
    }
}
