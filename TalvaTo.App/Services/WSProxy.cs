/*
 * Wraps calls to the generated TalvaTo web-service client so that no connection or service failure
 * reaches the caller. Each method creates a fresh client, awaits one remote operation and disposes
 * the client. Any exception is logged and replaced by a fallback value: an empty string, false or
 * -1, depending on the return type. ExecuteAsync and Execute build on ExecuteOpAsync, turning its
 * string into an array and offering a blocking form.
 */
using System;
using System.Threading.Tasks;
using ItSoftware.Core.Extensions;

namespace TalvaTo.App.Services
{
    public static class WSProxy
    {
        private static string _webserviceUrl;
        /// <summary>
        /// Static, so one value is shared across the whole process.
        /// </summary>
        public static string WebServiceUrl { get => _webserviceUrl; set => _webserviceUrl = value; }


        public static async Task<string> ExecuteOpAsync(string payload)
        {
            // The using declaration's scope is this try block, so the client is disposed when the
            // block exits after the await. An exception thrown while disposing is also caught
            // below.
            try
            {
                using ServiceReference.TalvaToClient client = new ServiceReference.TalvaToClient();
                return await client.ExecuteOpAsync(payload);
            }
            catch (Exception ex)
            {
                // If ApplicationLog is null, the failure goes unlogged but the fallback is still
                // returned.
                App.Log.TalvaToLog.ApplicationLog?.LogError("Unable To Connect To Web Service Provider !!!", ex.ItsRenderException());
            }
            // A failed call and a service reply of an empty string both end here as an empty
            // string, and callers cannot tell them apart.
            return string.Empty;
        }

        /// <summary>
        /// Sends an op payload through ExecuteOpAsync. HQ's reply is the first element; an empty
        /// reply, or no connection, gives an empty array. The names and values are extra
        /// arguments that no caller uses yet; they are not sent.
        /// </summary>
        public static async Task<string[]> ExecuteAsync(string payload, string[] names, string[] values)
        {
            string reply = await ExecuteOpAsync(payload);
            // IsNullOrEmpty makes a null reply give the empty array too. A reply of "OK" gives a
            // one-element array holding "OK".
            return string.IsNullOrEmpty(reply) ? new string[0] : new string[] { reply };
        }

        /// <summary>
        /// ExecuteAsync for callers that wait on a worker thread.
        /// </summary>
        public static string[] Execute(string payload, string[] names, string[] values)
        {
            // Running ExecuteAsync on the thread pool lets its awaits resume without the caller's
            // synchronization context while GetResult blocks. GetResult returns the array directly
            // rather than wrapping an exception in AggregateException.
            return Task.Run(() => ExecuteAsync(payload, names, values)).GetAwaiter().GetResult();
        }

        public static async Task<string> DownloadFirmwareAsync(string payload)
        {
            try
            {
                using ServiceReference.TalvaToClient client = new ServiceReference.TalvaToClient();
                return await client.DownloadFirmwareAsync(payload);
            }
            catch (Exception ex)
            {
                App.Log.TalvaToLog.ApplicationLog?.LogError("Unable To Connect To Web Service Provider !!!", ex.ItsRenderException());
            }
            return string.Empty;
        }

        public static async Task<string> EnumerateFirmwaresAsync(string id, bool isBeta)
        {
            try
            {
                using ServiceReference.TalvaToClient client = new ServiceReference.TalvaToClient();
                return await client.EnumerateFirmwaresAsync(id, isBeta);
            }
            catch (Exception ex)
            {
                App.Log.TalvaToLog.ApplicationLog?.LogError("Unable To Connect To Web Service Provider !!!", ex.ItsRenderException());
            }
            return string.Empty;
        }

        public static async Task<string> EnumerateBootloadersAsync(string id, bool isBeta)
        {
            try
            {
                using ServiceReference.TalvaToClient client = new ServiceReference.TalvaToClient();
                return await client.EnumerateBootloadersAsync(id, isBeta);
            }
            catch (Exception ex)
            {
                App.Log.TalvaToLog.ApplicationLog?.LogError("Unable To Connect To Web Service Provider !!!", ex.ItsRenderException());
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns false both for a negative answer from the service and for a failed call.
        /// </summary>
        public static async Task<bool> ValidateInvalidateDiyExtraSensorAsync(string id)
        {
            try
            {
                using ServiceReference.TalvaToClient client = new ServiceReference.TalvaToClient();
                return await client.ValidateInvalidateDiyExtraSensorAsync(id);
            }
            catch (Exception ex)
            {
                App.Log.TalvaToLog.ApplicationLog?.LogError("Unable To Connect To Web Service Provider !!!", ex.ItsRenderException());
            }
            return false;
        }

        public static async Task<bool> ValidateInvalidateDiyExtraButtonAsync(string id)
        {
            try
            {
                using ServiceReference.TalvaToClient client = new ServiceReference.TalvaToClient();
                return await client.ValidateInvalidateDiyExtraButtonAsync(id);
            }
            catch (Exception ex)
            {
                App.Log.TalvaToLog.ApplicationLog?.LogError("Unable To Connect To Web Service Provider !!!", ex.ItsRenderException());
            }
            return false;
        }

        public static async Task<string> GetTalvaToMessageToUsersAsync()
        {
            try
            {
                // Encoding.Unicode is UTF-16 little-endian and GetBytes adds no byte-order mark,
                // so the 12 characters become 24 bytes.
                Byte[] data = System.Text.Encoding.Unicode.GetBytes("TALVATOREAD_");
                // Each byte is replaced in place by the result of
                // Crypt.EncrypterDecrypter.EncryptByte, so the array stays 24 bytes long.
                for (int i = 0; i < data.Length; i++)
                {
                    data[i] = Crypt.EncrypterDecrypter.EncryptByte(data[i]);
                }

                // Base64 of 24 bytes is 32 characters with no padding, because 24 is a multiple of
                // 3. This string is the only argument sent to the service.
                string decryptMessageKey = Convert.ToBase64String(data);

                using ServiceReference.TalvaToClient client = new ServiceReference.TalvaToClient();
                return await client.GetTalvaToMessageToUsersAsync(decryptMessageKey);
            }
            catch (Exception ex)
            {
                App.Log.TalvaToLog.ApplicationLog?.LogError("Unable To Connect To Web Service Provider !!!", ex.ItsRenderException());
            }
            return string.Empty;
        }

        public static async Task<string> GetUserFeedbackResponseAsync(string userFeedback)
        {
            try
            {
                using ServiceReference.TalvaToClient client = new ServiceReference.TalvaToClient();
                return await client.GetUserFeedbackResponseAsync(userFeedback);
            }
            catch (Exception ex)
            {
                App.Log.TalvaToLog.ApplicationLog?.LogError("Unable To Connect To Web Service Provider !!!", ex.ItsRenderException());
            }
            return string.Empty;
        }

        public static async Task<Int64> RegisterUserFeedbackAsync(string userFeedback)
        {
            try
            {
                using ServiceReference.TalvaToClient client = new ServiceReference.TalvaToClient();
                return await client.RegisterUserFeedbackAsync(userFeedback);
            }
            catch (Exception ex)
            {
                App.Log.TalvaToLog.ApplicationLog?.LogError("Unable To Connect To Web Service Provider !!!", ex.ItsRenderException());
            }
            // -1 marks a failed call; otherwise the Int64 returned by the service is passed
            // through unchanged.
            return -1;
        }

    }
}
