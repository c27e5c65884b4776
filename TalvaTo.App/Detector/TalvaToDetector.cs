using ItSoftware.Core.Extensions;
using Microsoft.Win32;
using TalvaTo.App.HID;
using TalvaTo.App.Log;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Threading;
using TalvaTo.App.Detector.Enums;

namespace TalvaTo.App.Detector
{
    /// <summary>
    /// Pairs one value name under the serial-port registry key with its string data. The re-attach
    /// methods compare both fields inline rather than through Equals.
    /// </summary>
    public class TalvaToComPortData : IEquatable<TalvaToComPortData>
    {
        private string name; //Tag en der forsvinder og kommer retur med både Attach og Reset
        private string comPort; //Com-Port

        #region ctor

        public TalvaToComPortData()
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Tag
        /// Name of COM-port. I.E. \Device\VCP1
        /// </summary>
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// Com-Port
        /// </summary>
        public string ComPort
        {
            get { return comPort; }
            set { comPort = value; }
        }

        #endregion

        /// <summary>
        /// Both fields are compared with ordinal string equality, so two instances whose fields are
        /// both null are equal. A null argument gives false.
        /// </summary>
        public bool Equals(TalvaToComPortData other)
        {
            if (other == null) return false;

            return ((this.Name == other.Name) &&
                     (this.ComPort == other.ComPort));
        }
    }

    public class TalvaToDetector
    {
        /// <summary>
        /// Flags controlling what is included in the device information set built by SetupDiGetClassDevs
        /// </summary>
        [Flags]
        public enum DiGetClassFlags : uint
        {
            DIGCF_DEFAULT = 0x00000001, // only valid with DIGCF_DEVICEINTERFACE
            DIGCF_PRESENT = 0x00000002,
            DIGCF_ALLCLASSES = 0x00000004,
            DIGCF_PROFILE = 0x00000008,
            DIGCF_DEVICEINTERFACE = 0x00000010
        }

        /// <summary>
        /// Event types reported by Win32_DeviceChangeEvent
        /// </summary>
        private enum DeviceChangeType
        {
            /// <summary>
            /// These numbers are the EventType values of Win32_DeviceChangeEvent. UsbDeviceChanged
            /// casts the reported number straight to this enum, so the values must not change.
            /// </summary>
            ConfigurationChanged = 1,
            DeviceArrival = 2,
            DeviceRemoval = 3,
            Docking = 4
        }

        // ******************************************************** //

        private TalvaToDetectorState state;
        private string userID;

        /// <summary>
        /// This one watcher is reused across Start and Stop. It is only replaced when its Stop
        /// throws, and the fresh one gets its handler and query on the next Start.
        /// </summary>
        private ManagementEventWatcher deviceWatcher = new ManagementEventWatcher();

        /// <summary>
        /// Starting from a no-op delegate keeps the invocation list non-empty, and outside code
        /// holds no reference that could remove it.
        /// </summary>
        private EventHandler<TalvaToDevice> onInserted = (sender, device) => { };
        private EventHandler<TalvaToDevice> onRemoved = (sender, device) => { };

        private List<TalvaToDevice> controllers = new List<TalvaToDevice>();
        /// <summary>
        /// This list is handed by reference to every TalvaToDevice created here, so subscribers
        /// added later still reach devices found earlier.
        /// </summary>
        private List<object> notifyExecute = new List<object>();

        [DllImport("setupapi.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr SetupDiGetClassDevs(ref Guid ClassGuid, [MarshalAs(UnmanagedType.LPTStr)] string enumerator, IntPtr hwndParent, uint flags);

        /// <summary>
        /// Pack = 1 places DevicePath right after the 4-byte Size, where the native detail record
        /// keeps its path. ByValTStr with SizeConst 256 holds at most 255 characters plus the
        /// terminator.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Auto)]
        private struct DeviceInterfaceDetailData
        {
            public int Size;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string DevicePath;
        }

        /// <summary>
        /// The Size fields of this struct and of Device must be set to Marshal.SizeOf before the
        /// SetupAPI calls, which check them.
        /// </summary>
        private struct DeviceInterfaceData
        {
            public int Size;
            public Guid InterfaceClassGuid;
            public int Flags;
            private UIntPtr reserved;
        }

        private struct Device
        {
            public uint Size;
            public Guid ClassGuid;
            public uint DevInst;
            public IntPtr Reserved;
        }

        [DllImport("setupapi.dll", EntryPoint = "SetupDiEnumDeviceInfo", SetLastError = true)]
        private static extern bool Hid_SetupDiEnumDeviceInfo(IntPtr devicelist, uint infoindex, ref Device deviceinfo);

        [DllImport("setupapi.dll", EntryPoint = "SetupDiEnumDeviceInterfaces", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool Hid_SetupDiEnumDeviceInterfaces(IntPtr devicelist, ref Device deviceinfo, ref Guid hidguid, uint current, ref DeviceInterfaceData data);

        [DllImport("setupapi.dll", EntryPoint = "SetupDiGetDeviceInterfaceDetail", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool Hid_SetupDiGetDeviceInterfaceDetail(IntPtr devicelist, ref DeviceInterfaceData data, ref DeviceInterfaceDetailData detail, uint size, ref uint set, ref Device deviceinfo);

        [DllImport("Kernel32", EntryPoint = "CloseHandle", ExactSpelling = true, SetLastError = true)]
        private static extern bool Hid_CloseHandle(IntPtr accessdata);

        [DllImport("setupapi.dll", EntryPoint = "SetupDiDestroyDeviceInfoList", SetLastError = true)]
        private static extern bool Hid_SetupDiDestroyDeviceInfoList(IntPtr devicelist);

        public TalvaToDetectorState State
        {
            get { return state; }
            private set { state = value; }
        }

        public List<TalvaToDevice> Controllers
        {
            get { return controllers; }
            private set { controllers = value; }
        }

        public List<object> NotifyExecute
        {
            get { return notifyExecute; }
            set { notifyExecute = value; }
        }

        /// <summary>
        /// UserID läsa in för att lagra på enheten 
        /// </summary>
        public string UserID
        {
            get { return userID; }
            set { userID = value; }
        }

        #region Event Handlers

        /// <summary>
        /// Each accessor reads the current delegate, builds the combined or reduced one, and stores
        /// it only if the field still holds what was read. Otherwise it retries. Delegates are
        /// immutable, so concurrent subscribers cannot lose each other's handlers without a lock.
        /// </summary>
        public event EventHandler<TalvaToDevice> OnInserted
        {
            add
            {
                EventHandler<TalvaToDevice> handler;
                do
                {
                    handler = this.onInserted;
                    EventHandler<TalvaToDevice> newValue = (EventHandler<TalvaToDevice>)Delegate.Combine(handler, value);
                    if (System.Threading.Interlocked.
                            CompareExchange(ref this.onInserted, newValue, handler) == handler)
                        break;
                } while (true);
            }
            remove
            {
                EventHandler<TalvaToDevice> handler;
                do
                {
                    handler = this.onInserted;
                    EventHandler<TalvaToDevice> newValue = (EventHandler<TalvaToDevice>)Delegate.Remove(handler, value);
                    if (System.Threading.Interlocked.
                        CompareExchange(ref this.onInserted, newValue, handler) == handler)
                        break;
                } while (true);
            }
        }

        public event EventHandler<TalvaToDevice> OnRemoved
        {
            add
            {
                EventHandler<TalvaToDevice> handler;
                do
                {
                    handler = this.onRemoved;
                    EventHandler<TalvaToDevice> newValue = (EventHandler<TalvaToDevice>)Delegate.Combine(handler, value);
                    if (System.Threading.Interlocked.
                            CompareExchange(ref this.onRemoved, newValue, handler) == handler)
                        break;
                } while (true);
            }
            remove
            {
                EventHandler<TalvaToDevice> handler;
                do
                {
                    handler = this.onRemoved;
                    EventHandler<TalvaToDevice> newValue = (EventHandler<TalvaToDevice>)Delegate.Remove(handler, value);
                    if (System.Threading.Interlocked.
                        CompareExchange(ref this.onRemoved, newValue, handler) == handler)
                        break;
                } while (true);
            }
        }

        #endregion

        /// <summary>
        /// The first scan runs as an arrival before the watcher starts, so devices already plugged
        /// in are reported once. State becomes Running only after the watcher has started.
        /// </summary>
        public void Start()
        {
            if (this.State == TalvaToDetectorState.NotRunning)
            {
                this.UpdateDetector(DeviceChangeType.DeviceArrival);

                var insertQuery = new WqlEventQuery(TalvaTo.Language.SetKey("1aae0b4de6509b60"));

                deviceWatcher.EventArrived += new EventArrivedEventHandler(UsbDeviceChanged);
                deviceWatcher.Query = insertQuery;

                deviceWatcher.Start();

                this.State = TalvaToDetectorState.Running;
            }
        }

        public void Stop()
        {
            if (this.State == TalvaToDetectorState.Running)
            {
                // A new delegate instance removes the one added in Start, because delegate
                // equality compares target and method.
                deviceWatcher.EventArrived -= new EventArrivedEventHandler(UsbDeviceChanged);
                try
                {
                    // When Stop throws, the watcher is replaced, so the next Start does not reuse
                    // it.
                    deviceWatcher.Stop();
                }
                catch (Exception ex)
                {
                    TalvaToLog.ApplicationLog?.LogWarning(TalvaTo.Language.SetKey("1aae0b4de7504df6"), ex.ItsRenderException());
                    deviceWatcher = new ManagementEventWatcher();
                }

                this.State = TalvaToDetectorState.NotRunning;

                // The loop walks a ToList copy, because removing from Controllers while
                // enumerating it would throw. Each device is removed before onRemoved is raised
                // for it.
                foreach (var device in Controllers.ToList())
                {
                    Controllers.Remove(device);

                    this.onRemoved?.Invoke(this, device);
                }
            }
        }

        private void UsbDeviceChanged(object sender, EventArrivedEventArgs e)
        {
            // A number outside 1 to 4 yields an undefined DeviceChangeType. UpdateDetector then
            // enumerates but neither adds nor removes, as it also does for ConfigurationChanged
            // and Docking.
            DeviceChangeType devType = (DeviceChangeType)Convert.ToInt16(e.NewEvent.Properties[TalvaTo.Language.SetKey("1aae0b4de650da6d")].Value);

            this.UpdateDetector(devType);
        }

        /// <summary>
        /// For DeviceArrival, this adds matching devices not yet listed. For DeviceRemoval, it
        /// removes listed devices whose path is no longer present. Every change type enumerates all
        /// present HID interfaces.
        /// </summary>
        private void UpdateDetector(DeviceChangeType devType)
        {
            TalvaToDevice controller;
            //Get a handle to the HID class
            Guid guid = TalvaToHID.GUID_DEVINTERFACE_HID;
            IntPtr deviceInfo = SetupDiGetClassDevs(ref guid, null, IntPtr.Zero, (uint)(DiGetClassFlags.DIGCF_DEVICEINTERFACE | DiGetClassFlags.DIGCF_PRESENT));
            // -1 is INVALID_HANDLE_VALUE. On that failure the controller list is left unchanged.
            if (deviceInfo.ToInt64() == -1) return;

            uint memberIndex, index;
            List<TalvaToDevice> active = new List<TalvaToDevice>();
            try
            {
                Device device = new Device();
                device.Size = (uint)Marshal.SizeOf(device);

                memberIndex = 0;
                // SetupDiEnumDeviceInfo returns false past the last index, which ends the scan.
                // The index is increased before the body, so the next call moves on even if this
                // device is skipped.
                while (Hid_SetupDiEnumDeviceInfo(deviceInfo, memberIndex, ref device))
                {
                    memberIndex++;

                    DeviceInterfaceData deviceInterfaceData = new DeviceInterfaceData();
                    deviceInterfaceData.Size = Marshal.SizeOf(deviceInterfaceData);

                    index = 0;
                    while (Hid_SetupDiEnumDeviceInterfaces(deviceInfo, ref device, ref guid, index, ref deviceInterfaceData))
                    {
                        index++;

                        // Flag value 1 is SPINT_ACTIVE, so only active interfaces are opened.
                        if ((deviceInterfaceData.Flags & 1) > 0)
                        {
                            DeviceInterfaceDetailData detailData = new DeviceInterfaceDetailData();
                            // Size is the size of the native header only, not of this struct: 8 on
                            // 64-bit, and 4 plus one character on 32-bit, for example 6 with
                            // 2-byte characters.
                            if (IntPtr.Size == 8) // for 64 bit operating systems
                                detailData.Size = 8;
                            else
                                detailData.Size = 4 + Marshal.SystemDefaultCharSize; // for 32 bit systems

                            UInt32 uiRet = 0;

                            // When the detail read fails, this interface is skipped without
                            // logging.
                            if (Hid_SetupDiGetDeviceInterfaceDetail(deviceInfo, ref deviceInterfaceData, ref detailData, 256, ref uiRet, ref device))
                            {
                                try
                                {
                                    // The constructor parses the vendor and product IDs from the
                                    // path and may throw. The catch below logs that and moves on
                                    // to the next interface.
                                    controller = new TalvaToDevice(detailData.DevicePath, this.NotifyExecute);

                                    if (IsTalvaToDevice(controller))
                                    {
                                        // Contains uses TalvaToDevice.Equals, which compares
                                        // device paths. A freshly built object therefore matches a
                                        // listed one with the same path and is not added twice.
                                        if (!Controllers.Contains(controller) && devType == DeviceChangeType.DeviceArrival)
                                        {
                                            controller.RetrieveDeviceInformation(this.UserID);

                                            // The type is read again once after a second. The
                                            // device is added even if that second read also leaves
                                            // it NOTFOUND, and the wait blocks the thread handling
                                            // the event.
                                            if (controller.DeviceType == DeviceType.NOTFOUND)
                                            {
                                                System.Threading.Thread.Sleep(1000);

                                                controller.RetrieveDeviceInformation(this.UserID);
                                            }

                                            //Add Controller to list
                                            Controllers.Add(controller);

                                            this.onInserted?.Invoke(this, controller);
                                        }

                                        // During a removal scan, every matching device still
                                        // present goes into active, whether or not it is listed.
                                        if (devType == DeviceChangeType.DeviceRemoval)
                                        {
                                            active.Add(controller);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    TalvaToLog.ApplicationLog?.LogError(TalvaTo.Language.SetKey("1aae0b4de6509b56"), ex.ItsRenderException());
                                }
                            }
                        }
                    }
                }

                // A listed controller stays only if its path is among the present devices. If the
                // scan finds none, every controller is removed.
                if (devType == DeviceChangeType.DeviceRemoval)
                {
                    List<TalvaToDevice> remove = new List<TalvaToDevice>();
                    foreach (TalvaToDevice ctrl in Controllers)
                    {
                        if (!active.Contains(ctrl))
                        {
                            remove.Add(ctrl);
                        }
                    }

                    // Removal is done in a second pass, so Controllers is not changed while it is
                    // being enumerated.
                    foreach (TalvaToDevice ctrl in remove)
                    {
                        Controllers.Remove(ctrl);

                        this.onRemoved?.Invoke(this, ctrl);
                    }
                }
            }
            finally
            {
                // The device information list is destroyed on every exit after a valid handle,
                // including when a step above throws.
                Hid_SetupDiDestroyDeviceInfoList(deviceInfo);
            }
        }

        public static bool IsTalvaToDevice(TalvaToDevice ctrl)
        {
            if (ctrl == null) return false;

            if (IsTalvaToVendorID(ctrl.VendorID) && IsTalvaToProductID(ctrl.ProductID)) return true;

            return false;
        }

        public static bool IsTalvaToVendorID(string vendorID)
        {
            if (string.IsNullOrEmpty(vendorID)) return false;

            // The vendor ID is compared upper-cased, so the lower-cased ID parsed from the path
            // still matches.
            if (vendorID.ToUpper() == TalvaTo.Language.SetKey("1aae0b4de65005ca")) return true;

            return false;
        }

        public static bool IsTalvaToProductID(string productID)
        {
            if (string.IsNullOrEmpty(productID)) return false;
            // Product IDs are compared exactly, including case, against six values. The
            // constructor supplies them lower-cased.
            if (productID == TalvaTo.Language.SetKey("1aae0b4de65005f1") || productID == TalvaTo.Language.SetKey("1aae0b4de6500504") || productID == TalvaTo.Language.SetKey("1aae0b4de650050f") || productID == TalvaTo.Language.SetKey("1aae0b4de65005de") || productID == TalvaTo.Language.SetKey("1aae0b4de65005dd") || productID == TalvaTo.Language.SetKey("1aae0b4de65005dc")) return true;

            return false;
        }

        /// <summary>
        /// Detect TalvaTo COM-port on Reset when ReAttach
        /// </summary>
        /// <returns>TalvaToComPortData or Null. Null means not detected</returns>
        public static TalvaToComPortData ResetDeviceAndDetectComNameOnReAttach(TalvaToDevice device, int millisecondsToWait)
        {
            // A null device throws before the try block, so that exception reaches the caller,
            // unlike the failures logged below.
            if (device == null) throw new ArgumentNullException(TalvaTo.Language.SetKey("1c6a699d54cdb94b"));

            // This takes a snapshot of the registry values, sends reset type 2, then checks every
            // 300 ms for a name and value pair missing from the snapshot. With millisecondsToWait
            // 1000 the checks fall at 300, 600, 900 and 1200 ms, so the wait can exceed the limit
            // by up to 300 ms.
            try
            {
                string[] originalComList = null;

                List<TalvaToComPortData> deviceListOriginal = new List<TalvaToComPortData>();

                #region First Build a List of ALL Available Registry Keys

                // Without the key, no snapshot is taken and no check finds anything, so the method
                // returns null after the wait. The reset is still sent.
                if (IsSERIALCOMM == true)
                {
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey(TalvaTo.Language.SetKey("1aae0b4de65f111e")))
                    {
                        originalComList = key.GetValueNames();
                    }

                    foreach (string message in originalComList)
                    {
                        TalvaToComPortData deviceData = new TalvaToComPortData();
                        using (RegistryKey keyOriginal = Registry.LocalMachine.OpenSubKey(TalvaTo.Language.SetKey("1aae0b4de65f111e")))
                        {
                            // Only string values are recorded. A repeated name and value pair is
                            // stored once.
                            if (keyOriginal.GetValue(message) is string rkValue0)
                            {
                                deviceData.Name = message;
                                deviceData.ComPort = rkValue0;

                                if (deviceListOriginal.Exists(tag => tag.Name == message && tag.ComPort == rkValue0) == false)
                                {
                                    deviceListOriginal.Add(deviceData);
                                }
                            }
                        }
                    }
                }

                #endregion


                // Reset device
                device.SendHidResetCommand(2);

                #region Then Look for a match in the Original List

                // Empty
                string[] comList = null;
                bool newDeviceDetected = false;

                TalvaToComPortData detectedComPort = new TalvaToComPortData();

                int millisecondsWaited = 0;
                do
                {
                    // The sleep comes before each check, so even a wait of 0 gives one check after
                    // 300 ms.
                    System.Threading.Thread.Sleep(300);

                    if (IsSERIALCOMM == true)
                    {
                        // Get the list of serial port names.
                        using (RegistryKey key = Registry.LocalMachine.OpenSubKey(TalvaTo.Language.SetKey("1aae0b4de65f111e")))
                        {
                            comList = key.GetValueNames();
                        }

                        // Look for new ports in the system.
                        foreach (string message in comList)
                        {
                            TalvaToComPortData deviceData = new TalvaToComPortData();
                            using (RegistryKey keyComList = Registry.LocalMachine.OpenSubKey(TalvaTo.Language.SetKey("1aae0b4de65f111e")))
                            {
                                if (keyComList.GetValue(message) is string rkValue1)
                                {
                                    deviceData.Name = message;
                                    deviceData.ComPort = rkValue1;

                                    // A pair counts as new when that exact name and value were
                                    // absent, so a known name whose value changed also counts.
                                    // When several are new, the last one enumerated wins.
                                    if (deviceListOriginal.Exists(tag => tag.Name == message && tag.ComPort == rkValue1) == false)
                                    {
                                        newDeviceDetected = true;
                                        detectedComPort = deviceData;
                                    }
                                }
                            }
                        }
                    }

                    millisecondsWaited += 300;
                } while (millisecondsWaited < millisecondsToWait && newDeviceDetected == false);

                if (newDeviceDetected == true)
                {
                    return detectedComPort;
                }

                #endregion
            }
            catch (Exception ex)
            {
                // Any exception, including one from the reset, is logged and gives null.
                TalvaToLog.ApplicationLog?.LogError(TalvaTo.Language.SetKey("1c6a699d54cdb95a"), ex.ItsRenderException());
            }

            return null;
        }

        public static bool IsSERIALCOMM
        {
            get
            {
                // The key is opened read-only on every call and closed at once, so the result
                // reflects the registry at that moment.
                RegistryKey key = Registry.LocalMachine.OpenSubKey(TalvaTo.Language.SetKey("1aae0b4de65f111e"));
                if (key == null) return false;
                key.Close();
                return true;
            }
        }

        /// <summary>
        /// Detect TalvaTo COM-port on SendHidStateChangeCommand(TalvaToStateChangeCommand.New) when ReAttach
        /// </summary>
        /// <returns>TalvaToComPortData or Null. Null means not detected</returns>
        public static TalvaToComPortData DetectComNameOnReAttach(int millisecondsToWait)
        {
            // Detection works as in ResetDeviceAndDetectComNameOnReAttach, without a reset. The
            // snapshot is taken here, so a port that appeared before this call is in the snapshot
            // and is never reported.
            try
            {
                #region First Build a List of ALL Available Registry Keys

                string[] originalComList = null;

                List<TalvaToComPortData> deviceListOriginal = new List<TalvaToComPortData>();

                if (IsSERIALCOMM == true)
                {
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey(TalvaTo.Language.SetKey("1aae0b4de65f111e")))
                    {
                        originalComList = key.GetValueNames();
                    }

                    foreach (string message in originalComList)
                    {
                        TalvaToComPortData deviceData = new TalvaToComPortData();
                        using (RegistryKey keyOriginal = Registry.LocalMachine.OpenSubKey(TalvaTo.Language.SetKey("1aae0b4de65f111e")))
                        {
                            if (keyOriginal.GetValue(message) is string rkValue0)
                            {
                                deviceData.Name = message;
                                deviceData.ComPort = rkValue0;

                                if (deviceListOriginal.Exists(tag => tag.Name == message && tag.ComPort == rkValue0) == false)
                                {
                                    deviceListOriginal.Add(deviceData);
                                }
                            }
                        }
                    }
                }

                #endregion

                #region Then Look for a match in the Original List

                // Empty
                string[] comList = null;
                bool newDeviceDetected = false;

                TalvaToComPortData detectedComPort = new TalvaToComPortData();

                int millisecondsWaited = 0;
                do
                {
                    System.Threading.Thread.Sleep(300);

                    if (IsSERIALCOMM == true)
                    {
                        // Get the list of serial port names.
                        using (RegistryKey key = Registry.LocalMachine.OpenSubKey(TalvaTo.Language.SetKey("1aae0b4de65f111e")))
                        {
                            comList = key.GetValueNames();
                        }

                        // Look for new ports in the system.
                        foreach (string message in comList)
                        {
                            TalvaToComPortData deviceData = new TalvaToComPortData();
                            using (RegistryKey keyComList = Registry.LocalMachine.OpenSubKey(TalvaTo.Language.SetKey("1aae0b4de65f111e")))
                            {
                                if (keyComList.GetValue(message) is string rkValue1)
                                {
                                    deviceData.Name = message;
                                    deviceData.ComPort = rkValue1;

                                    if (deviceListOriginal.Exists(tag => tag.Name == message && tag.ComPort == rkValue1) == false)
                                    {
                                        newDeviceDetected = true;
                                        detectedComPort = deviceData;
                                    }
                                }
                            }
                        }
                    }

                    millisecondsWaited += 300;
                } while (millisecondsWaited < millisecondsToWait && newDeviceDetected == false);

                if (newDeviceDetected == true)
                {
                    return detectedComPort;
                }

                #endregion
            }
            catch (Exception ex)
            {
                TalvaToLog.ApplicationLog?.LogError(TalvaTo.Language.SetKey("1c6a699d54cdb9b4"), ex.ItsRenderException());
            }

            return null;
        }
    }
}
