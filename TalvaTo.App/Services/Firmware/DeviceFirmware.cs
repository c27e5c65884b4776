/*
 * Holds a firmware image in memory with its four-part version and file name, and writes the bytes
 * to disk either unchanged or with each byte passed through EncrypterDecrypter.EncryptByte. Both
 * writers report success as a boolean instead of throwing.
 */
using TalvaTo.App.Crypt;
using System;
using System.IO;

namespace TalvaTo.App.Services.Firmware
{
    class DeviceFirmware
    {
        #region Member Properties
        public int VersionMajor { get; set; }
        public int VersionMinor { get; set; }
        public int VersionBuild { get; set; }
        public int VersionRevision { get; set; }
        /// <summary>
        /// Raw image bytes, which both writers read in full; a null value is caught by the catch
        /// block and gives a false result.
        /// </summary>
        public byte[] Data { get; set; }
        public string FileName { get; set; }
        #endregion

        #region Member Methods
        /// <summary>
        /// Write firmware file to a specified file.
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public bool WriteToFile(string filename)
        {
            try
            {
                // File.Create replaces any existing file of that name, so the target is
                // overwritten rather than appended to.
                using (FileStream fs = File.Create(filename))
                {
                    fs.Write(Data, 0, Data.Length);
                }
                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }
        /// <summary>
        /// Write firmware file to a specified file and encrypt file.
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public bool WriteToFileAndEncrypt(string filename)
        {
            try
            {
                // Works on a copy so that Data still holds the unencrypted bytes after the call
                // and can be written again.
                byte[] encryptedData = new byte[Data.Length];
                Array.Copy(Data, encryptedData, encryptedData.Length);

                //Encrypt our firmware buffer...
                for (int i = 0; i < encryptedData.Length; i++)
                {
                    encryptedData[i] = EncrypterDecrypter.EncryptByte(encryptedData[i]);
                }

                using (FileStream fs = File.Create(filename))
                {
                    fs.Write(encryptedData, 0, encryptedData.Length);
                }
                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }
        #endregion
    }
}
