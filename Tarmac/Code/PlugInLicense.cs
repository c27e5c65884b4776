/*
 * Represents a per-machine plug-in license as four pipe-separated fields carried inside a
 * StringPayload: hardware ID, plug-in name, e-mail and timestamp. A license is either parsed from
 * a key by the public constructor or built by CreateNew from the current machine and clock, then
 * encoded with ToLicenseKey. The hardware ID is a SHA-256 hash of the first CPU ID and MAC address
 * that WMI reports, and it is recomputed on each check.
 */
using TalvaTo.App.Log;
using TalvaTo.App.Services.Payload;
using System;
using System.Linq;
using System.Management;
using System.Security.Cryptography;
using System.Text;

namespace TalvaTo.Tarmac.Code
{
    internal class PlugInLicense
    {
        internal string LicenseKey { get; private set; } = string.Empty;

        internal bool IsValid { get; private set; }

        internal string HardwareID { get; private set; } = string.Empty;

        internal string PlugInName { get; private set; } = string.Empty;

        internal string EMail { get; private set; } = string.Empty;

        internal DateTime TimeStamp { get; private set; } = DateTime.MinValue;

        /// <summary>
        /// Recomputes the machine hash through WMI on every read and compares it with the stored
        /// one; the stored timestamp plus one year marks the end of the term.
        /// </summary>
        internal bool IsExpired
        {
            get
            {
                // is license for this machine
                if (HardwareID == GenerateHardwareId())
                {
                    // it expires in one year
                    DateTime expiresAt = TimeStamp.AddYears(1);

                    return DateTime.Now < expiresAt;
                }

                return false;
            }
        }

        /// <summary>
        /// Used only by CreateNew, which fills the fields through an object initializer.
        /// </summary>
        private PlugInLicense()
        {
        }

        internal PlugInLicense(string licenseKey)
        {
            // RemoveEmptyEntries drops empty fields, so a key with an empty e-mail yields three
            // fields and stays invalid, while a '|' inside a value yields five; neither case
            // throws, IsValid just stays false.
            try
            {
                // keep key
                this.LicenseKey = licenseKey;

                // create payload object
                StringPayload stringPayload = new(licenseKey, PayloadType.Payload);

                // split concent
                var split = stringPayload.Content.Split('|', StringSplitOptions.RemoveEmptyEntries);

                // check split length (4 fields)
                if (split.Length == 4)
                {
                    // store
                    this.HardwareID = split[0];
                    this.PlugInName = split[1];
                    this.EMail = split[2];
                    // If parsing fails here, the fields already assigned stay set while IsValid
                    // stays false, and the catch only logs a warning.
                    this.TimeStamp = DateTime.Parse(split[3]);

                    // it is valid license
                    this.IsValid = true;
                }
            }
            catch (Exception)
            {
                // log
                TalvaToLog.ApplicationLog?.LogWarning($"Failed to create license from key", string.Empty);
            }
        }

        internal string ToLicenseKey()
        {
            // The "s" format is culture-independent and is read back by DateTime.Parse in the
            // constructor, but fractional seconds are lost.
            StringPayload payload = new($"{this.HardwareID}|{this.PlugInName}|{this.EMail}|{this.TimeStamp.ToString("s")}", PayloadType.Clean);

            return payload.ToPayload();
        }

        internal string ToRequestLicenseKey()
        {
            // Appends a new GUID as a fifth field, so every call returns a different string with
            // one field more than the constructor accepts.
            StringPayload payload = new($"{this.HardwareID}|{this.PlugInName}|{this.EMail}|{this.TimeStamp.ToString("s")}|{Guid.NewGuid().ToString()}", PayloadType.Clean);

            return payload.ToPayload();
        }

        /// <summary>
        /// Stamps local time and this machine's hash; IsValid stays false because only the parsing
        /// constructor sets it.
        /// </summary>
        internal static PlugInLicense CreateNew(string email, string plugInName)
        {
            // setup
            var license = new PlugInLicense()
            {
                HardwareID = PlugInLicense.GenerateHardwareId(),
                EMail = email,
                PlugInName = plugInName,
                TimeStamp = DateTime.Now,
            };

            // create key
            license.LicenseKey = license.ToLicenseKey();

            // return license
            return license;
        }

        #region HardwareId

        private static string GenerateHardwareId()
        {
            // Missing WMI values come back as empty strings and are still hashed.
            string cpuId = GetCpuId();
            string macAddr = GetMacAddress();

            // combine cpu id + mac address
            string combined = $"{cpuId}-{macAddr}";

            // Create a deterministic hash (FixedLength 64 char SHA256)
            using var sha = SHA256.Create();
            // The 32 hash bytes become 64 lowercase hex characters once BitConverter's dashes are
            // removed.
            byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(combined));

            // Convert to hex string after transform
            var result = BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();

            return result;
        }

        private static string GetCpuId()
        {
            using var mos = new ManagementObjectSearcher("select ProcessorId from Win32_Processor");
            return mos.Get().Cast<ManagementObject>().FirstOrDefault()?["ProcessorId"]?.ToString() ?? string.Empty;
        }

        private static string GetMacAddress()
        {
            // Takes whichever matching adapter WMI lists first, skipping Manufacturer 'Microsoft',
            // so the hash depends on that enumeration order.
            using var mos = new ManagementObjectSearcher("select MACAddress from Win32_NetworkAdapter where MACAddress IS NOT NULL AND Manufacturer <> 'Microsoft'");
            return mos.Get().Cast<ManagementObject>().FirstOrDefault()?["MACAddress"]?.ToString() ?? string.Empty;
        }

        #endregion HardwareId
    }
}
