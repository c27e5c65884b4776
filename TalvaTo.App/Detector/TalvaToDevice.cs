using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Xml.Linq;
using TalvaTo.App.Detector.Enums;
using TalvaTo.App.Extensions;
using TalvaTo.App.Interfaces;
using TalvaTo.App.Log;
using TalvaTo.App.Services;
using TalvaTo.App.Services.Payload;
using TalvaTo.App.Services.Settings;
using TalvaTo.App.Services.Settings.CustomControllerSettings;
using TalvaTo.WS.Types;
using static TalvaTo.App.Log.TalvaToLog;
using ItSoftware.Core.Extensions;

namespace TalvaTo.App.Detector
{
    /// <summary>
    /// This class represents a connected TalvaTo device.
    /// While gathering is running, a thread polls all inputs
    /// from the device every 15 ms.
    /// </summary>
    public class TalvaToDevice : IEquatable<TalvaToDevice>, INotifyPropertyChanged
    {
        /// <summary>
        /// The six platform names that SelectDeviceTypeByPlatform compares, by exact string
        /// equality, with the platform name decoded from the hardware information report. A decoded
        /// name with any extra character, such as a trailing NUL kept from a fixed-size array,
        /// equals none of them, and the caller's fallback type is used instead.
        /// </summary>
        private const String PLATFORM_X = "X";
        private const String PLATFORM_NG_X = "NG_X";
        private const String PLATFORM_NG = "NG";
        private const String PLATFORM_Q = "Q";
        private const String PLATFORM_M = "M";
        private const String PLATFORM_P = "P";

        /// <summary>
        /// Backing fields of the cached HID reports. UpdateHIDReports hands all of them by ref to
        /// the HID helper in one call, which is why they are fields and the public properties only
        /// read them. HardwareInformation drives DeviceType, the software ID, the button and DIY
        /// sensor counts and ProductName; the poll thread reads its own local usage report instead
        /// of these.
        /// </summary>
        private HID.Reports.GetHardwareInformationReport _hardwareInformation;
        private HID.Reports.GetHardwareInformationButtonsReport _hardwareInformationButtons;
        private HID.Reports.GetRuntimeInformationMinMaxReport _runtimeInformationMinMax;
        private HID.Reports.GetRuntimeInformationSampleUsageReport _runtimeInformationSampleUsage;
        private HID.Reports.GetRuntimeInformationStatisticsReport _runtimeInformationStatistics;
        private HID.Reports.GetRuntimeInformationUsageValuesReport _runtimeInformationUsageValues;
        private HID.Reports.GetRuntimeInformationAbsReport _runtimeInformationAbs;
        private HID.Reports.GetRuntimeMiscValuesReport _runtimeMiscValue;
        /// <summary>
        /// Logical range used to scale bar values. The maximum starts at Int32.MaxValue
        /// (2147483647) and stays there unless it is replaced through the public setters. Only the
        /// maximum is read in this class: the poll thread's mapping uses it as full scale and as
        /// the raw value shown for a pressed button.
        /// </summary>
        private UInt32 _hidLogiMinValue = 0;
        private UInt32 _hidLogiMaxValue = 2147483647u;

        /// <summary>
        /// Stays DateTime.MinValue until an UpdateHIDReports call succeeds and its uptime
        /// calculation does not throw.
        /// </summary>
        private DateTime _upSince = DateTime.MinValue;
        private String _manufacturer = null;
        private String _model = null;
        private String _serial = null;
        private String _firmware = null;
        private String _vendorId = null;
        private String _productId = null;
        private String _devicePath = null;
        private DeviceType _deviceType;
        /// <summary>
        /// Sensors and Buttons are cleared and refilled by RetrieveDeviceInformation. Their index
        /// order matters: the poll thread feeds entry i from usage value i+1 (and buttons from bit
        /// i), and SaveSettingsAsync and ApplySettings pair entries with stored settings by
        /// position.
        /// </summary>
        private ObservableCollection<TalvaToDeviceSensor> _sensors = 
            new ObservableCollection<TalvaToDeviceSensor>();
        private ObservableCollection<TalvaToDeviceButton> _buttons = 
            new ObservableCollection<TalvaToDeviceButton>();
        private double _valueBarWidth;
        /// <summary>
        /// Both constructors overwrite this with the caller's list. When an event is raised, each
        /// entry is tested for INotifyEvent, and objects that do not implement it are skipped.
        /// </summary>
        private List<Object> _notifyExecute = new List<Object>();
        /// <summary>
        /// When non-empty, GetFirmwareSoftwareID returns this string unchanged, so it also drives
        /// BitDepth, BitDepthOutput, the settings key and the firmware and bootloader queries.
        /// </summary>
        private String _firmwareSoftwareIDOverrideString = string.Empty;

        private bool _hasBetaFirmware = false;
        /// <summary>
        /// There is one flag per online query. Each is tested and set under _retrieveLock, so a
        /// second call made while a query of the same kind is running returns at once. The flag is
        /// cleared again in that query's finally block.
        /// </summary>
        private bool _isRetrievingOnlineFirmware = false;
        private bool _isRetrievingOnlineBootloader = false;
        /// <summary>
        /// Shared by the calling thread and the poll thread. StartGathering moves NotRunning to
        /// Running, Pause and Resume switch between Running and Paused, and StopGathering requests
        /// Stopping. Only the poll thread's finally block returns it to NotRunning.
        /// </summary>
        private Enums.GatheringStatus _gatheringStatus = Enums.GatheringStatus.NotRunning;
        /// <summary>
        /// Filled by the two parallel retrieval methods. Each list is cleared before its query and
        /// sorted after it, and the list instances can be swapped through the public setters.
        /// </summary>
        private List<Services.Firmware.DeviceFirmwareResult> _parallelFirmwareItems = new List<Services.Firmware.DeviceFirmwareResult>();
        private List<Services.Firmware.DeviceFirmwareResult> _parallelBootloaderItems = new List<Services.Firmware.DeviceFirmwareResult>();
        /// <summary>
        /// Guards only the test-and-set and the reset of the two retrieving flags. It is never held
        /// across an await, which C# does not allow inside a lock statement anyway.
        /// </summary>
        private readonly object _retrieveLock = new object();

        #region Public Properties
        /// <summary>
        /// Moment the device last started, computed in UpdateHIDReports as the current local time
        /// minus the reported uptime.
        /// </summary>
        public DateTime UpSince
        {
            get { return _upSince; }
            private set { _upSince = value; }
        }

        /// <summary>
        /// This property contains the input report _hardwareInformation.
        /// </summary>
        public HID.Reports.GetHardwareInformationReport HardwareInformation
        {
            get { return _hardwareInformation; }
            private set { _hardwareInformation = value; }
        }

        /// <summary>
        /// This property contains the input report _hardwareInformationButtons.
        /// </summary>
        public HID.Reports.GetHardwareInformationButtonsReport HardwareInformationButtons
        {
            get { return _hardwareInformationButtons; }
            private set { _hardwareInformationButtons = value; }
        }

        /// <summary>
        /// This property contains the input report _runtimeInformationMinMax.
        /// </summary>
        public HID.Reports.GetRuntimeInformationMinMaxReport RuntimeInformationMinMax
        {
            get { return _runtimeInformationMinMax; }
            private set { _runtimeInformationMinMax = value; }
        }

        /// <summary>
        /// This property contains the input report _runtimeInformationSampleUsage.
        /// </summary>
        public HID.Reports.GetRuntimeInformationSampleUsageReport RuntimeInformationSampleUsage
        {
            get { return _runtimeInformationSampleUsage; }
            private set { _runtimeInformationSampleUsage = value; }
        }

        /// <summary>
        /// This property contains the input report _runtimeInformationStatistics.
        /// </summary>
        public HID.Reports.GetRuntimeInformationStatisticsReport RuntimeInformationStatistics
        {
            get { return _runtimeInformationStatistics; }
            private set { _runtimeInformationStatistics = value; }
        }

        /// <summary>
        /// This property contains the input report _runtimeInformationUsageValues.
        /// </summary>
        public HID.Reports.GetRuntimeInformationUsageValuesReport RuntimeInformationUsageValues
        {
            get { return _runtimeInformationUsageValues; }
            private set { _runtimeInformationUsageValues = value; }
        }

        /// <summary>
        /// This property contains the input report _runtimeInformationAbs.
        /// </summary>
        public HID.Reports.GetRuntimeInformationAbsReport RuntimeInformationAbsReport
        {
            get { return _runtimeInformationAbs; }
            private set { _runtimeInformationAbs = value; }
        }

        /// <summary>
        /// This property contains the input report _runtimeMiscValue.
        /// </summary>
        public HID.Reports.GetRuntimeMiscValuesReport RuntimeMiscValues
        {
            get { return _runtimeMiscValue; }
            private set { _runtimeMiscValue = value; }
        }

        public uint HidLogicalMinValue
        {
            get { return _hidLogiMinValue; }
            set { _hidLogiMinValue = value; }
        }

        /// <summary>
        /// Read by the poll thread's mapping on every call, so a new maximum takes effect on the
        /// next sample.
        /// </summary>
        public uint HidLogicalMaxValue
        {
            get { return _hidLogiMaxValue; }
            set { _hidLogiMaxValue = value; }
        }

        public String Manufacturer
        {
            get { return _manufacturer; }
            private set { _manufacturer = value; }
        }

        public String Model
        {
            get { return _model; }
            private set { _model = value; }
        }

        public String Serial
        {
            get { return _serial; }
            private set { _serial = value; }
        }

        public String Firmware
        {
            get { return _firmware; }
            private set { _firmware = value; }
        }

        public String VendorID
        {
            get { return _vendorId; }
            private set { _vendorId = value; }
        }

        public String ProductID
        {
            get { return _productId; }
            private set { _productId = value; }
        }

        /// <summary>
        /// Set only by the second constructor. Every HID call in this class passes it to identify
        /// the device, and Equals compares instances by it.
        /// </summary>
        public String DevicePath
        {
            get { return _devicePath; }
            private set { _devicePath = value; }
        }

        /// <summary>
        /// Set only by DetermineDeviceTypeFromReport, so it holds the enum's default value until
        /// RetrieveDeviceInformation has read the reports successfully.
        /// </summary>
        public DeviceType DeviceType
        {
            get { return _deviceType; }
            private set { _deviceType = value; }
        }

        public ObservableCollection<TalvaToDeviceSensor> Sensors
        {
            get { return _sensors; }
            private set { _sensors = value; }
        }

        public ObservableCollection<TalvaToDeviceButton> Buttons
        {
            get { return _buttons; }
            private set { _buttons = value; }
        }

        public String ProductName
        {
            get 
            {
                // Builds a label from DeviceType and appends the firmware version as major.minor.
                // For example, GALSAVAN_CT_NG_DUAL_DBI with version 4 and 2 gives "DUAL NG DBI
                // 4.2". A type with no case leaves the label empty, so only " 4.2" is returned.
                String ret = String.Empty;
                switch (DeviceType)
                {
                    case DeviceType.GALSAVAN_CT_DIY:
                        ret += "DIY";
                        break;
                        
                    case DeviceType.GALSAVAN_CT_DIY_DBI:
                        ret += "DIY DBI";
                        break;
                        
                    case DeviceType.GALSAVAN_CT_NG_DIY:
                        ret += "DIY NG";
                        break;
                        
                    case DeviceType.GALSAVAN_CT_NG_DIY_DBI:
                        ret += "DIY NG DBI";
                        break;
                        
                    case DeviceType.GALSAVAN_CT_DUAL:
                        ret += "DUAL";
                        break;
                        
                    case DeviceType.GALSAVAN_CT_DUAL_DBI:
                        ret += "DUAL DBI";
                        break;
                        
                    case DeviceType.GALSAVAN_CT_DUAL_X:
                        ret += "DUAL-X";
                        break;
                        
                    case DeviceType.GALSAVAN_CT_NG_DUAL_X:
                        ret += "DUAL-X NG";
                        break;
                        
                    case DeviceType.GALSAVAN_CT_DUAL_X_DBI:
                        ret += "DUAL-X DBI";
                        break;
                        
                    case DeviceType.GALSAVAN_CT_NG_DUAL_X_DBI:
                        ret += "DUAL-X NG DBI";
                        break;
                        
                    case DeviceType.GALSAVAN_CT_NG_DUAL:
                        ret += "DUAL NG";
                        break;
                        
                    case DeviceType.GALSAVAN_CT_NG_DUAL_DBI:
                        ret += "DUAL NG DBI";
                        break;
                        
                    case DeviceType.GALSAVAN_CT_HX:
                        ret += "HX";
                        break;
                        
                    case DeviceType.GALSAVAN_CT_HX_MODERN:
                        ret += "HX MODERN";
                        break;
                        
                    case DeviceType.GALSAVAN_CT_NG_HX_MODERN:
                        ret += "HX MODERN NG";
                        break;
                        
                    case DeviceType.GALSAVAN_CT_HX_MODERN_ABS:
                        ret += "HX MODERN ABS";
                        break;
                        
                    case DeviceType.GALSAVAN_CT_NG_HX_MODERN_32B:
                        ret += "HX MODERN NG 32B";
                        break;
                        
                    case DeviceType.GALSAVAN_CT_NG_HX_MODERN_ABS:
                        ret += "HX MODERN NG ABS";
                        break;
                        
                    case DeviceType.GALSAVAN_CT_QUAD:
                        ret += "QUAD";
                        break;
                        
                    case DeviceType.GALSAVAN_CT_QUAD_DBI:
                        ret += "QUAD DBI";
                        break;
                        
                    case DeviceType.GALSAVAN_CT_QUAD_X:
                        ret += "QUAD-X";
                        break;
                        
                    case DeviceType.GALSAVAN_CT_NG_QUAD_X:
                        ret += "QUAD-X NG";
                        break;
                        
                    case DeviceType.GALSAVAN_CT_QUAD_X_DBI:
                        ret += "QUAD-X DBI";
                        break;
                        
                    case DeviceType.GALSAVAN_CT_NG_QUAD_X_DBI:
                        ret += "QUAD-X NG DBI";
                        break;
                        
                    case DeviceType.GALSAVAN_CT_NG_QUAD:
                        ret += "QUAD NG";
                        break;
                        
                    case DeviceType.GALSAVAN_CT_NG_QUAD_DBI:
                        ret += "QUAD NG DBI";
                        break;
                        
                    case DeviceType.GALSAVAN_CT_SINGLE:
                        ret += "SINGLE";
                        break;
                        
                    case DeviceType.GALSAVAN_CT_SINGLE_DBI:
                        ret += "SINGLE DBI";
                        break;
                        
                    case DeviceType.GALSAVAN_CT_SINGLE_X:
                        ret += "SINGLE-X";
                        break;
                        
                    case DeviceType.GALSAVAN_CT_NG_SINGLE_X:
                        ret += "SINGLE-X NG";
                        break;
                        
                    case DeviceType.GALSAVAN_CT_SINGLE_X_DBI:
                        ret += "SINGLE-X DBI";
                        break;
                        
                    case DeviceType.GALSAVAN_CT_NG_SINGLE:
                        ret += "SINGLE NG";
                        break;
                        
                    case DeviceType.GALSAVAN_CT_NG_SINGLE_DBI:
                        ret += "SINGLE NG DBI";
                        break;
                        
                    case DeviceType.GALSAVAN_CT_TRIPLE:
                        ret += "TRIPLE";
                        break;
                        
                    case DeviceType.GALSAVAN_CT_TRIPLE_DBI:
                        ret += "TRIPLE DBI";
                        break;
                        
                    case DeviceType.GALSAVAN_CT_TRIPLE_X:
                        ret += "TRIPLE-X";
                        break;
                        
                    case DeviceType.GALSAVAN_CT_NG_TRIPLE_X:
                        ret += "TRIPLE-X NG";
                        break;
                        
                    case DeviceType.GALSAVAN_CT_TRIPLE_X_DBI:
                        ret += "TRIPLE-X DBI";
                        break;
                        
                    case DeviceType.GALSAVAN_CT_NG_TRIPLE_X_DBI:
                        ret += "TRIPLE-X NG DBI";
                        break;
                        
                    case DeviceType.GALSAVAN_CT_NG_TRIPLE:
                        ret += "TRIPLE NG";
                        break;
                        
                    case DeviceType.GALSAVAN_CT_NG_TRIPLE_DBI:
                        ret += "TRIPLE NG DBI";
                        break;

                    case DeviceType.GALSAVAN_CT_NG_Q_HX:
                        ret += "Q-HX NG";
                        break;

                    case DeviceType.GALSAVAN_CT_NG_Q_HX_ABS:
                        ret += "Q-HX NG ABS";
                        break;

                    case DeviceType.GALSAVAN_CT_NG_Q_HX_32B:
                        ret += "Q-HX NG 32B";
                        break;

                    case DeviceType.GALSAVAN_CT_NG_Q_SINGLE:
                        ret += "Q-SINGLE NG";
                        break;

                    case DeviceType.GALSAVAN_CT_NG_Q_SINGLE_DBI:
                        ret += "Q-SINGLE NG DBI";
                        break;

                    case DeviceType.GALSAVAN_CT_NG_Q_DUAL:
                        ret += "Q-DUAL NG";
                        break;

                    case DeviceType.GALSAVAN_CT_NG_Q_DUAL_DBI:
                        ret += "Q-DUAL DBI NG";
                        break;

                    case DeviceType.GALSAVAN_CT_NG_Q_TRIPLE:
                        ret += "Q-TRIPLE NG";
                        break;

                    case DeviceType.GALSAVAN_CT_NG_Q_TRIPLE_DBI:
                        ret += "Q-TRIPLE NG DBI";
                        break;

                    case DeviceType.GALSAVAN_CT_NG_Q_QUAD:
                        ret += "Q-QUAD NG";
                        break;

                    case DeviceType.GALSAVAN_CT_NG_Q_QUAD_DBI:
                        ret += "Q-QUAD NG DBI";
                        break;

                    case DeviceType.GALSAVAN_CT_NG_M_HX:
                        ret += "M-HX NG";
                        break;

                    case DeviceType.GALSAVAN_CT_NG_P_HX:
                        ret += "P-HX NG";
                        break;

                    case DeviceType.GALSAVAN_CT_NG_M_HX_ABS:
                        ret += "M-HX NG ABS";
                        break;

                    case DeviceType.GALSAVAN_CT_NG_M_HX_32B:
                        ret += "M-HX NG 32B";
                        break;

                    case DeviceType.GALSAVAN_CT_NG_P_HX_32B:
                        ret += "P-HX NG 32B";
                        break;

                    case DeviceType.GALSAVAN_CT_NG_M_SINGLE:
                        ret += "M-SINGLE NG";
                        break;

                    case DeviceType.GALSAVAN_CT_NG_P_SINGLE:
                        ret += "P-SINGLE NG";
                        break;

                    case DeviceType.GALSAVAN_CT_NG_M_SINGLE_DBI:
                        ret += "M-SINGLE NG DBI";
                        break;

                    case DeviceType.GALSAVAN_CT_NG_P_SINGLE_DBI:
                        ret += "P-SINGLE NG DBI";
                        break;

                    case DeviceType.GALSAVAN_CT_NG_M_DUAL:
                        ret += "M-DUAL NG";
                        break;

                    case DeviceType.GALSAVAN_CT_NG_P_DUAL:
                        ret += "P-DUAL NG";
                        break;

                    case DeviceType.GALSAVAN_CT_NG_M_DUAL_DBI:
                        ret += "M-DUAL DBI NG";
                        break;

                    case DeviceType.GALSAVAN_CT_NG_P_DUAL_DBI:
                        ret += "P-DUAL DBI NG";
                        break;

                    case DeviceType.GALSAVAN_CT_NG_M_TRIPLE:
                        ret += "M-TRIPLE NG";
                        break;

                    case DeviceType.GALSAVAN_CT_NG_P_TRIPLE:
                        ret += "P-TRIPLE NG";
                        break;

                    case DeviceType.GALSAVAN_CT_NG_M_TRIPLE_DBI:
                        ret += "M-TRIPLE NG DBI";
                        break;

                    case DeviceType.GALSAVAN_CT_NG_P_TRIPLE_DBI:
                        ret += "P-TRIPLE NG DBI";
                        break;

                    case DeviceType.GALSAVAN_CT_NG_M_QUAD:
                        ret += "M-QUAD NG";
                        break;

                    case DeviceType.GALSAVAN_CT_NG_P_QUAD:
                        ret += "P-QUAD NG";
                        break;

                    case DeviceType.GALSAVAN_CT_NG_M_QUAD_DBI:
                        ret += "M-QUAD NG DBI";
                        break;

                    case DeviceType.GALSAVAN_CT_NG_P_QUAD_DBI:
                        ret += "P-QUAD NG DBI";
                        break;

                    case DeviceType.GALSAVAN_CT_UNKNOWN:
                        ret += "UNKNOWN";
                        break;
                }
                ret += String.Format(" {0}.{1}", HardwareInformation.FirmwareVersionMajor, HardwareInformation.FirmwareVersionMinor);

                return ret;
            }

            // Assigning any value stores nothing. It only raises PropertyChanged for ProductName
            // and ProductBitDepthName, so bound views re-read both after DeviceType or the reports
            // change.
            set {
                RaisePropertyChanged("ProductName");
                RaisePropertyChanged("ProductBitDepthName");
            }
        }

        public String ProductBitDepthName
        {
            get
            {
                // Joins the product label and the input bit depth, for example "HX MODERN NG 4.2 |
                // 23bit". When BitDepth finds no pattern, the text ends in "-1bit".
                return String.Format("{0} | {1}bit", ProductName, BitDepth);
            }
        }


        public bool HasBetaFirmware
        {
            get { return _hasBetaFirmware; }
            set 
            { 
                // Setting the flag notifies listeners of ProductNameWithBeta and
                // ProductBitDepthNameWithBeta, the names that depend on it. The setter raises both
                // even when the value is unchanged.
                _hasBetaFirmware = value;
                RaisePropertyChanged("ProductNameWithBeta");
                RaisePropertyChanged("ProductBitDepthNameWithBeta");
            }
        }

        public String ProductNameWithBeta
        {
            get
            {
                // Adds a second line, "Beta FW", after the product label only when HasBetaFirmware
                // is true.
                String beta = String.Empty;
                if (HasBetaFirmware)
                    beta = "\nBeta FW";
                return ProductName + beta; 
            }
        }

        public int BitDepth
        {
            get
            {
                // Bit depth is inferred from text patterns in the software ID, not from
                // DeviceType. With the IDs GetFirmwareSoftwareID builds, the HX_MODERN and
                // HX_MODERN_ABS IDs end with those names and the Q_HX IDs contain "Q_HX.", so all
                // of them give 23. None of those IDs contains "_32B", so 31 is reached only
                // through FirmwareSoftwareIDOverrideString. IndexOf must return more than 0, so a
                // match at the very start of the ID does not count.
                String softwareID = GetFirmwareSoftwareID();

                // 23Bit
                if (softwareID.IndexOf("HX_MODERN.") > 0   
                    || softwareID.IndexOf("HX_MODERN_ABS.") > 0 
                    || softwareID.EndsWith("HX_MODERN") 
                    || softwareID.EndsWith("HX_MODERN_ABS") 
                    || softwareID.EndsWith("HX")
                    || softwareID.IndexOf("Q_HX.") > 0)
                    return 23;

                // 32Bit Sensors
                if (softwareID.IndexOf("HX_MODERN_32B") > 0 
                    || softwareID.EndsWith("HX_MODERN_32B") 
                    || softwareID.IndexOf("Q_HX_32B") > 0)
                    return 31; 

                // -1 marks an ID that matched no pattern, including the empty ID returned for
                // device types GetFirmwareSoftwareID does not handle.
                return -1;
            }
        }

        public int BitDepthOutput
        {
            get
            {
                // Uses the same 23-bit patterns as BitDepth, but inside that branch a listed 32B
                // device type reports 31, because it shares its software ID with the non-32B type.
                // For example, GALSAVAN_CT_NG_HX_MODERN_32B gets "GALSAVAN_CT_NG.HX_MODERN", so
                // BitDepth is 23 while this returns 31.
                String softwareID = GetFirmwareSoftwareID();

                if (softwareID.IndexOf("HX_MODERN.") > 0 
                    || softwareID.IndexOf("HX_MODERN_ABS.") > 0
                    || softwareID.EndsWith("HX_MODERN") 
                    || softwareID.EndsWith("HX_MODERN_ABS") 
                    || softwareID.EndsWith("HX")
                    || softwareID.IndexOf("Q_HX.") > 0)
                {
                    if (DeviceType == DeviceType.GALSAVAN_CT_NG_HX_MODERN_32B
                        || DeviceType == DeviceType.GALSAVAN_CT_NG_M_HX_32B
                        || DeviceType == DeviceType.GALSAVAN_CT_NG_Q_HX_32B)
                        return 31;
                    
                    return 23;
                }

                if (softwareID.IndexOf("HX_MODERN_32B") > 0 
                    || softwareID.EndsWith("HX_MODERN_32B") 
                    || softwareID.IndexOf("Q_HX_32B") > 0)
                    return 31;

                return -1;
            }
        }

        public String ResolutionString
        {
            get
            {
                // Formats input and output depth as "input/output", for example "23/31" for
                // GALSAVAN_CT_NG_HX_MODERN_32B, or "-1/-1" when neither property finds a pattern.
                return string.Format("{0}/{1}", BitDepth, BitDepthOutput);
            }
        }

        public double ValueBarWidth
        {
            get { return _valueBarWidth; }
            set { _valueBarWidth = value; }
        }

        public List<Object> NotifyEventSubscribers
        {
            get { return _notifyExecute; }
            private set { _notifyExecute = value; }
        }

        public String FirmwareSoftwareIDOverrideString
        {
            get { return _firmwareSoftwareIDOverrideString; }
            set { _firmwareSoftwareIDOverrideString = value; }
        }

        private bool IsRetrievingOnlineFirmware
        {
            get { return _isRetrievingOnlineFirmware; }
            set { _isRetrievingOnlineFirmware = value; }
        }

        private bool IsRetrievingOnlineBootloader
        {
            get { return _isRetrievingOnlineBootloader; }
            set { _isRetrievingOnlineBootloader = value; }
        }

        public Enums.GatheringStatus GatheringStatus
        {
            get { return _gatheringStatus; }
            // The setter is public and does no transition checks itself. Pause, Resume,
            // StartGathering and StopGathering each apply their allowed transitions before writing
            // it.
            set { _gatheringStatus = value; }
        }

        /// <summary>
        /// Contain the firmwares manually loaded
        /// </summary>
        public List<Services.Firmware.DeviceFirmwareResult> ParallelFirmwares
        {
            // RetrieveFirmwareParallelAsync clears and refills the list held here, then sorts it
            // with the default comparer of DeviceFirmwareResult, so the order comes from that
            // type.
            get { return _parallelFirmwareItems; }
            set { _parallelFirmwareItems = value; }
        }
        /// <summary>
        /// Contain the bootloader firmwares manually loaded
        /// </summary>
        public List<Services.Firmware.DeviceFirmwareResult> ParallelBootloaders
        {
            get { return _parallelBootloaderItems; }
            set { _parallelBootloaderItems = value; }
        }
        
        #endregion Public Properties

        /// <summary>
        /// Holds the most recently started poll thread. StopGathering only requests a stop when
        /// this thread is still alive.
        /// </summary>
        private Thread _devicePollThread = null;

        /// <summary>
        /// A public field rather than a property because the HID read calls take it by ref, which
        /// C# does not allow for properties. The helper can therefore change it, and later reads
        /// use the changed value.
        /// </summary>
        public int BufferSize = 64;

        #region Public Methods

        /// <summary>
        /// Basic constructor
        /// </summary>
        /// <param name="notifyExecute"></param>
        public TalvaToDevice(List<Object> notifyExecute)
        {
            // Leaves DevicePath, VendorID and ProductID null, so any HID call made through this
            // instance receives a null path.
            NotifyEventSubscribers = notifyExecute;
        }

        /// <summary>
        /// Basic constructor
        /// </summary>
        /// <param name="devicePath"></param>
        /// <param name="notifyExecute"></param>
        public TalvaToDevice(String devicePath, List<Object> notifyExecute)
        {
            // The caller's list is shared by reference, so subscribers added to it later are
            // still notified.
            NotifyEventSubscribers = notifyExecute;

            DevicePath = devicePath;
            try
            {
                // Each ID is the four characters after "vid_" or "pid_" in the lower-cased path. A
                // path containing "#VID_1A2B&PID_3C4D#" therefore yields VendorID "1a2b" and
                // ProductID "3c4d", while DevicePath itself keeps its original case.
                String lowerCasePath = devicePath.ToLower();
                VendorID = lowerCasePath.Substring(lowerCasePath.IndexOf("vid_") + 4, 4);
                ProductID = lowerCasePath.Substring(lowerCasePath.IndexOf("pid_") + 4, 4);
            }
            catch (Exception)
            {
                TalvaToLog.ApplicationLog?.LogDebug("Failed vendor/product-id", devicePath);
                // Any parsing exception, including one from a null path, is logged at debug level
                // and rethrown with its stack intact, so no instance is created.
                throw;
            }
        }

        public void Pause()
        {
            {
                // Only a Running gatherer is paused. The poll thread then skips device reads and
                // checks the status again every 200 ms. In any other state the call does nothing.
                if (GatheringStatus == Enums.GatheringStatus.Running)
                    GatheringStatus = Enums.GatheringStatus.Paused;
            }
        }

        public void Resume()
        {
            {
                // Only leaves Paused. The poll thread resumes reading after its current 200 ms
                // check.
                if (GatheringStatus == Enums.GatheringStatus.Paused)
                    GatheringStatus = Enums.GatheringStatus.Running;
            }
        }

        /// <summary>
        /// This method will read the device information data from the device and fill
        /// relevant properties in this class.
        /// </summary>
        /// <param name="userID">The user ID to use for calls to the webservice</param>
        public void RetrieveDeviceInformation(String userID)
        {
            // Clear buttons and sensors
            Buttons.Clear();
            // Clearing first lets repeated calls rebuild the lists instead of appending
            // duplicates. If the report read below fails, both lists stay empty.
            Sensors.Clear();
            // On failure, Manufacturer, Model and Serial keep their previous values (null on the
            // first call) and an error is logged, but the method goes on. A null Serial later
            // enters the settings key as an empty string through String.Concat.
            if (TalvaTo.App.HID.TalvaToHID.GetManufacturerModelSerial(DevicePath, out String manufacturer, out String model, out String serial))
            {
                Manufacturer = manufacturer;
                Model = model;
                Serial = serial;
            }
            else
                TalvaToLog.ApplicationLog?.LogError("retrieve device info", "HID API not supported");

            // This instance is passed so the helper can fill the logical range. A false result is
            // only logged.
            if (!TalvaTo.App.HID.TalvaToHID.GetHidLogicalMinMax(this))
                TalvaToLog.ApplicationLog?.LogError("retrieve device info", "HID API not supported");

            // Type detection, list building and the settings request happen only after the reports
            // were read successfully. Types named in none of the branches below, such as
            // GALSAVAN_CT_HX and GALSAVAN_CT_UNKNOWN, get no sensors and no buttons, yet settings
            // are still requested for them.
            if (UpdateHIDReports())
            {
                // Determine device type
                DetermineDeviceTypeFromReport();

                // Create sensors and buttons
                if (DeviceType == DeviceType.GALSAVAN_CT_HX_MODERN
                    || DeviceType == DeviceType.GALSAVAN_CT_NG_HX_MODERN_32B
                    || DeviceType == DeviceType.GALSAVAN_CT_NG_HX_MODERN
                    || DeviceType == DeviceType.GALSAVAN_CT_NG_Q_HX
                    || DeviceType == DeviceType.GALSAVAN_CT_NG_Q_HX_32B
                    || DeviceType == DeviceType.GALSAVAN_CT_NG_M_HX
                    || DeviceType == DeviceType.GALSAVAN_CT_NG_M_HX_32B
                    || DeviceType == DeviceType.GALSAVAN_CT_NG_P_HX
                    || DeviceType == DeviceType.GALSAVAN_CT_NG_P_HX_32B)
                {
                    // Each HX variant exposes a single sensor named Throttle, which the poll
                    // thread feeds from UsageValue1.
                    TalvaToDeviceSensor sensor1 = new TalvaToDeviceSensor(this);
                    sensor1.Name = "Throttle";
                    Sensors.Add(sensor1);

                    // GetCountOfButtons is evaluated on every pass of the loop condition. The
                    // count is the number of non-zero button types, so names run from "BTN 1" to
                    // "BTN n".
                    for (int i = 0; i < GetCountOfButtons(); i++)
                    {
                        TalvaToDeviceButton button = new TalvaToDeviceButton(this);
                        button.Name = String.Format("BTN {0}", (i + 1));
                        Buttons.Add(button);
                    }
                }
                else if (DeviceType == DeviceType.GALSAVAN_CT_HX_MODERN_ABS
                    || DeviceType == DeviceType.GALSAVAN_CT_NG_HX_MODERN_ABS
                    || DeviceType == DeviceType.GALSAVAN_CT_NG_Q_HX_ABS
                    || DeviceType == DeviceType.GALSAVAN_CT_NG_M_HX_ABS)
                {
                    // The ABS variants build the same layout as the branch above: one Throttle
                    // sensor plus the configured buttons.
                    TalvaToDeviceSensor sensor1 = new TalvaToDeviceSensor(this);
                    sensor1.Name = "Throttle";
                    Sensors.Add(sensor1);

                    for (int i = 0; i < GetCountOfButtons(); i++)
                    {
                        TalvaToDeviceButton button = new TalvaToDeviceButton(this);
                        button.Name = String.Format("BTN {0}", (i + 1));
                        Buttons.Add(button);
                    }
                }
                else if (DeviceType == DeviceType.GALSAVAN_CT_SINGLE ||
                    DeviceType == DeviceType.GALSAVAN_CT_NG_SINGLE ||
                    DeviceType == DeviceType.GALSAVAN_CT_NG_SINGLE_DBI ||
                    DeviceType == DeviceType.GALSAVAN_CT_SINGLE_DBI ||
                    DeviceType == DeviceType.GALSAVAN_CT_NG_SINGLE_X ||
                    DeviceType == DeviceType.GALSAVAN_CT_NG_SINGLE_X_DBI ||
                    DeviceType == DeviceType.GALSAVAN_CT_SINGLE_X ||
                    DeviceType == DeviceType.GALSAVAN_CT_SINGLE_X_DBI
                    || DeviceType == DeviceType.GALSAVAN_CT_NG_Q_SINGLE
                    || DeviceType == DeviceType.GALSAVAN_CT_NG_Q_SINGLE_DBI
                    || DeviceType == DeviceType.GALSAVAN_CT_NG_M_SINGLE
                    || DeviceType == DeviceType.GALSAVAN_CT_NG_M_SINGLE_DBI
                    || DeviceType == DeviceType.GALSAVAN_CT_NG_P_SINGLE
                    || DeviceType == DeviceType.GALSAVAN_CT_NG_P_SINGLE_DBI)
                {
                    // Single-channel types, with or without DBI, X, NG, Q, M or P, share the
                    // one-sensor layout.
                    TalvaToDeviceSensor sensor1 = new TalvaToDeviceSensor(this);
                    sensor1.Name = "Throttle";
                    Sensors.Add(sensor1);

                    for (int i = 0; i < GetCountOfButtons(); i++)
                    {
                        TalvaToDeviceButton button = new TalvaToDeviceButton(this);
                        button.Name = String.Format("BTN {0}", (i + 1));
                        Buttons.Add(button);
                    }
                }
                else if (DeviceType == DeviceType.GALSAVAN_CT_DUAL ||
                    DeviceType == DeviceType.GALSAVAN_CT_NG_DUAL ||
                    DeviceType == DeviceType.GALSAVAN_CT_NG_DUAL_DBI ||
                    DeviceType == DeviceType.GALSAVAN_CT_DUAL_DBI ||
                    DeviceType == DeviceType.GALSAVAN_CT_NG_DUAL_X ||
                    DeviceType == DeviceType.GALSAVAN_CT_NG_DUAL_X_DBI ||
                    DeviceType == DeviceType.GALSAVAN_CT_DUAL_X ||
                    DeviceType == DeviceType.GALSAVAN_CT_DUAL_X_DBI
                    || DeviceType == DeviceType.GALSAVAN_CT_NG_Q_DUAL
                    || DeviceType == DeviceType.GALSAVAN_CT_NG_Q_DUAL_DBI
                    || DeviceType == DeviceType.GALSAVAN_CT_NG_M_DUAL
                    || DeviceType == DeviceType.GALSAVAN_CT_NG_M_DUAL_DBI
                    || DeviceType == DeviceType.GALSAVAN_CT_NG_P_DUAL
                    || DeviceType == DeviceType.GALSAVAN_CT_NG_P_DUAL_DBI)
                {
                    // Two-channel layout: index 0 is Throttle and index 1 is Brake, fed from
                    // UsageValue1 and UsageValue2.
                    TalvaToDeviceSensor sensor1 = new TalvaToDeviceSensor(this);
                    sensor1.Name = "Throttle";
                    Sensors.Add(sensor1);
                    TalvaToDeviceSensor sensor2 = new TalvaToDeviceSensor(this);
                    sensor2.Name = "Brake";
                    Sensors.Add(sensor2);

                    for (int i = 0; i < GetCountOfButtons(); i++)
                    {
                        TalvaToDeviceButton button = new TalvaToDeviceButton(this);
                        button.Name = String.Format("BTN {0}", (i + 1));
                        Buttons.Add(button);
                    }
                }
                else if (DeviceType == DeviceType.GALSAVAN_CT_TRIPLE ||
                    DeviceType == DeviceType.GALSAVAN_CT_NG_TRIPLE ||
                    DeviceType == DeviceType.GALSAVAN_CT_NG_TRIPLE_DBI ||
                    DeviceType == DeviceType.GALSAVAN_CT_TRIPLE_DBI ||
                    DeviceType == DeviceType.GALSAVAN_CT_NG_TRIPLE_X ||
                    DeviceType == DeviceType.GALSAVAN_CT_NG_TRIPLE_X_DBI ||
                    DeviceType == DeviceType.GALSAVAN_CT_TRIPLE_X ||
                    DeviceType == DeviceType.GALSAVAN_CT_TRIPLE_X_DBI
                    || DeviceType == DeviceType.GALSAVAN_CT_NG_Q_TRIPLE
                    || DeviceType == DeviceType.GALSAVAN_CT_NG_Q_TRIPLE_DBI
                    || DeviceType == DeviceType.GALSAVAN_CT_NG_M_TRIPLE
                    || DeviceType == DeviceType.GALSAVAN_CT_NG_M_TRIPLE_DBI
                    || DeviceType == DeviceType.GALSAVAN_CT_NG_P_TRIPLE
                    || DeviceType == DeviceType.GALSAVAN_CT_NG_P_TRIPLE_DBI)
                {
                    // The three-channel layout adds Clutch at index 2, fed from UsageValue3.
                    TalvaToDeviceSensor sensor1 = new TalvaToDeviceSensor(this);
                    sensor1.Name = "Throttle";
                    Sensors.Add(sensor1);
                    TalvaToDeviceSensor sensor2 = new TalvaToDeviceSensor(this);
                    sensor2.Name = "Brake";
                    Sensors.Add(sensor2);
                    TalvaToDeviceSensor sensor3 = new TalvaToDeviceSensor(this);
                    sensor3.Name = "Clutch";
                    Sensors.Add(sensor3);

                    for (int i = 0; i < GetCountOfButtons(); i++)
                    {
                        TalvaToDeviceButton button = new TalvaToDeviceButton(this);
                        button.Name = String.Format("BTN {0}", (i + 1));
                        Buttons.Add(button);
                    }
                }
                else if (DeviceType == DeviceType.GALSAVAN_CT_QUAD ||
                    DeviceType == DeviceType.GALSAVAN_CT_NG_QUAD ||
                    DeviceType == DeviceType.GALSAVAN_CT_NG_QUAD_DBI ||
                    DeviceType == DeviceType.GALSAVAN_CT_QUAD_DBI ||
                    DeviceType == DeviceType.GALSAVAN_CT_NG_QUAD_X ||
                    DeviceType == DeviceType.GALSAVAN_CT_NG_QUAD_X_DBI ||
                    DeviceType == DeviceType.GALSAVAN_CT_QUAD_X ||
                    DeviceType == DeviceType.GALSAVAN_CT_QUAD_X_DBI
                    || DeviceType == DeviceType.GALSAVAN_CT_NG_Q_QUAD
                    || DeviceType == DeviceType.GALSAVAN_CT_NG_Q_QUAD_DBI
                    || DeviceType == DeviceType.GALSAVAN_CT_NG_M_QUAD
                    || DeviceType == DeviceType.GALSAVAN_CT_NG_M_QUAD_DBI
                    || DeviceType == DeviceType.GALSAVAN_CT_NG_P_QUAD
                    || DeviceType == DeviceType.GALSAVAN_CT_NG_P_QUAD_DBI)
                {
                    // The four-channel layout adds Handbrake at index 3, fed from UsageValue4. It
                    // is the largest sensor list built here.
                    TalvaToDeviceSensor sensor1 = new TalvaToDeviceSensor(this);
                    sensor1.Name = "Throttle";
                    Sensors.Add(sensor1);
                    TalvaToDeviceSensor sensor2 = new TalvaToDeviceSensor(this);
                    sensor2.Name = "Brake";
                    Sensors.Add(sensor2);
                    TalvaToDeviceSensor sensor3 = new TalvaToDeviceSensor(this);
                    sensor3.Name = "Clutch";
                    Sensors.Add(sensor3);
                    TalvaToDeviceSensor sensor4 = new TalvaToDeviceSensor(this);
                    sensor4.Name = "Handbrake";
                    Sensors.Add(sensor4);

                    for (int i = 0; i < GetCountOfButtons(); i++)
                    {
                        TalvaToDeviceButton button = new TalvaToDeviceButton(this);
                        button.Name = String.Format("BTN {0}", (i + 1));
                        Buttons.Add(button);
                    }
                }
                else if (DeviceType == DeviceType.GALSAVAN_CT_DIY ||
                    DeviceType == DeviceType.GALSAVAN_CT_NG_DIY ||
                    DeviceType == DeviceType.GALSAVAN_CT_DIY_DBI ||
                    DeviceType == DeviceType.GALSAVAN_CT_NG_DIY_DBI)
                {
                    // DIY devices always get Throttle, then one extra sensor for each of
                    // UsageType2 to UsageType4 whose value lies from 1 to 4. A value of 0 or above
                    // 4 adds none, including 5, which GetButtonsUsageType treats as the button
                    // carrier.
                    TalvaToDeviceSensor sensor1 = new TalvaToDeviceSensor(this);
                    sensor1.Name = "Throttle";
                    Sensors.Add(sensor1);

                    // id counts only sensors actually added, so names stay consecutive. With
                    // UsageType2 = 0 and UsageType3 = UsageType4 = 1, the extra sensors are
                    // "Sensor 2" and "Sensor 3".
                    int id = 2;
                    if (HardwareInformation.UsageType2 <= 4 &&
                        HardwareInformation.UsageType2 > 0)
                    {
                        TalvaToDeviceSensor sensor2 = new TalvaToDeviceSensor(this);
                        sensor2.Name = String.Format("Sensor {0}", id++);
                        Sensors.Add(sensor2);
                    }

                    if (HardwareInformation.UsageType3 <= 4 &&
                        HardwareInformation.UsageType3 > 0)
                    {
                        TalvaToDeviceSensor sensor3 = new TalvaToDeviceSensor(this);
                        sensor3.Name = String.Format("Sensor {0}", id++);
                        Sensors.Add(sensor3);
                    }

                    if (HardwareInformation.UsageType4 <= 4 &&
                        HardwareInformation.UsageType4 > 0)
                    {
                        TalvaToDeviceSensor sensor4 = new TalvaToDeviceSensor(this);
                        sensor4.Name = String.Format("Sensor {0}", id++);
                        Sensors.Add(sensor4);
                    }

                    for (int i = 0; i < GetCountOfButtons(); i++)
                    {
                        TalvaToDeviceButton button = new TalvaToDeviceButton(this);
                        button.Name = String.Format("BTN {0}", (i + 1));
                        Buttons.Add(button);
                    }
                }

                // Retrieve user settings
                RetrieveSettingsAsync(userID);
            }
        }

        /// <summary>
        /// This method will update all HID input reports.
        /// </summary>
        /// <returns></returns>
        public bool UpdateHIDReports()
        {
            // ret mirrors the helper's result. UpSince is refreshed only when it is true.
            bool ret = false;

            // Create copies of the reports.
            HID.Reports.GetHardwareInformationReport hardwareInformation =
                HardwareInformation;
            HID.Reports.GetHardwareInformationButtonsReport hardwareInformationButtons =
                HardwareInformationButtons;
            HID.Reports.GetRuntimeInformationMinMaxReport runtimeInformationMinMax =
                RuntimeInformationMinMax;
            HID.Reports.GetRuntimeInformationSampleUsageReport runtimeInformationSampleUsage =
                RuntimeInformationSampleUsage;
            HID.Reports.GetRuntimeInformationStatisticsReport runtimeInformationStatistics =
                RuntimeInformationStatistics;
            HID.Reports.GetRuntimeInformationUsageValuesReport runtimeInformationUsageValues =
                RuntimeInformationUsageValues;
            HID.Reports.GetRuntimeMiscValuesReport runtimeMiscValue =
                RuntimeMiscValues;
            HID.Reports.GetRuntimeInformationAbsReport runtimeInformationAbs =
                RuntimeInformationAbsReport;

            // Update all reports.
            
            ret = HID.TalvaToHID.GetHidInputReports(DevicePath,
                ref _hardwareInformation,
                ref _hardwareInformationButtons,
                ref _runtimeInformationMinMax,
                ref _runtimeInformationSampleUsage,
                ref _runtimeInformationStatistics,
                ref _runtimeInformationUsageValues,
                ref _runtimeMiscValue,
                ref _runtimeInformationAbs,
                ref BufferSize);

            // If failed to read all inputs, use old reports.
            if (ret == false)
            {
                // The helper writes through ref straight into the backing fields. After a failed
                // call the saved values are written back, so the properties keep the reports from
                // the last successful read.
                HardwareInformation = hardwareInformation;
                HardwareInformationButtons = hardwareInformationButtons;
                RuntimeInformationMinMax = runtimeInformationMinMax;
                RuntimeInformationSampleUsage = runtimeInformationSampleUsage;
                RuntimeInformationStatistics = runtimeInformationStatistics;
                RuntimeInformationUsageValues = runtimeInformationUsageValues;
                RuntimeMiscValues = runtimeMiscValue;
                RuntimeInformationAbsReport = runtimeInformationAbs;
                return ret;
            }

            try
            {
                // UpSince is the local time now minus the device uptime, so an uptime of 90000 ms
                // gives a moment 90 seconds ago. FromMilliseconds can throw OverflowException for
                // values beyond the TimeSpan range, and Subtract throws
                // ArgumentOutOfRangeException if the result would fall before DateTime.MinValue.
                // Either exception is swallowed, UpSince keeps its old value, and the method still
                // returns true.
                UpSince = System.DateTime.Now.Subtract(TimeSpan.FromMilliseconds(RuntimeMiscValues.UpTimeInMsValue));
            }
            catch (ArgumentOutOfRangeException)
            { }
            catch (OverflowException)
            { }

            return ret;
        }

        /// <summary>
        /// This method will start a loop that gets all inputs from the device. 
        /// The DevicePath variable must be set. A check for Stopping is done once
        /// per loop since the loop also contains a sleep which makes it predictable.
        /// The loop runs in a separate thread. IMPORTANT: The GatheringStatus is set
        /// to NotRunning in the finally. 
        /// </summary>
        public void StartGathering()
        {
            {
                // Only a fully stopped gatherer starts; while Running, Paused or Stopping the call
                // does nothing. A restart right after StopGathering is therefore ignored until the
                // poll thread's finally block has set NotRunning.
                if (GatheringStatus != Enums.GatheringStatus.NotRunning)
                    return;

                // A new Thread is a foreground thread by default, so while the loop runs it keeps
                // the process alive. It ends only when GatheringStatus becomes Stopping or an
                // exception escapes the loop.
                _devicePollThread =
                    new Thread(new ParameterizedThreadStart(DevicePollThread));
                _devicePollThread.Start(this);
                // Status is set after Start. The loop only tests for Paused and Stopping, so it
                // reads the device even before this assignment runs.
                GatheringStatus = Enums.GatheringStatus.Running;
            }
        }

        /// <summary>
        /// This method will set the Stopping GatheringStatus when called.
        /// This will cause the DevicePollThread to exit.
        /// </summary>
        public void StopGathering()
        {
            {
                // There is nothing to stop when no thread was ever started, gathering has ended or
                // a stop is already pending.
                if (_devicePollThread == null ||
                    GatheringStatus == Enums.GatheringStatus.NotRunning ||
                    GatheringStatus == Enums.GatheringStatus.Stopping)
                    return;

                // This is only a request; the method does not wait. The thread sees Stopping at
                // the end of its current pass, after the 15 ms sleep or the 200 ms pause sleep,
                // and the status reads NotRunning only after its finally block. Callers that must
                // close the device, as before SendHidResetCommand, have to wait for that.
                if (_devicePollThread.IsAlive)
                    GatheringStatus = Enums.GatheringStatus.Stopping;
            }
        }

        /// <summary>
        /// Returns the number of the usage value that carries the button bits.
        /// </summary>
        /// <returns></returns>
        public int GetButtonsUsageType()
        {
            // Scans usage types 1 to 7 in order and returns the first slot holding 5, the slot
            // whose usage value the poll thread splits into button bits. With UsageType3 and
            // UsageType5 both 5, the result is 3. -1 means no slot matched, and the poll thread
            // then leaves all buttons untouched.
            if (HardwareInformation.UsageType1 == 5) return 1;
            if (HardwareInformation.UsageType2 == 5) return 2;
            if (HardwareInformation.UsageType3 == 5) return 3;
            if (HardwareInformation.UsageType4 == 5) return 4;
            if (HardwareInformation.UsageType5 == 5) return 5;
            if (HardwareInformation.UsageType6 == 5) return 6;
            if (HardwareInformation.UsageType7 == 5) return 7;
            return -1;
        }

        /// <summary>
        /// This method will send a reset HID report to the device.
        /// The DevicePath variable must be set. If device is executed, 
        /// the StopGathering methods must be called in order to close the 
        /// device correctly before trying to send a restart HID report.
        /// </summary>
        /// <param name="type">The reset type of target device.</param>
        /// <returns></returns>
        public bool SendHidResetCommand(byte type)
        {
            // Sends at once with whatever DevicePath holds. This method itself does not check
            // GatheringStatus.
            return HID.TalvaToHID.SendHidResetCommand(DevicePath, type);
        }

        /// <summary>
        /// This method asynchronously retrieves the settings for this device from the webservice.
        /// </summary>
        /// <param name="userID"></param>
        public async void RetrieveSettingsAsync(String userID)
        {
            // As an async void method its callers cannot await it or observe a failure, so every
            // exception, including those from the web service call, is caught and logged below.
            try
            {
                // Retrieve settings for the device.
                String deviceFirmwareSoftwareID =
                    GetFirmwareSoftwareID();
                // The storage key joins userID, DEVICE_SERIAL and Serial. SaveSettingsAsync builds
                // the same key, so saved settings are found again for the same user, device serial
                // and software ID.
                String hidSerial = String.Concat(userID, DEVICE_SERIAL, Serial);

                // Retrieve settings from database.
                String content =
                    await CustomerControllerSettings.RetrieveSettings(SettingsType.SettingsTypeController, deviceFirmwareSoftwareID, hidSerial);

                // Only content that is not blank and differs from VALUE_NOT_FOUND is applied.
                // ApplySettings catches its own errors, so subscribers are notified even when the
                // stored text could not be parsed. When nothing is stored, no notification is
                // sent.
                if (content != VALUE_NOT_FOUND && !String.IsNullOrEmpty(content) && !String.IsNullOrWhiteSpace(content))
                {
                    ApplySettings(content);
                    // Only subscribers implementing INotifyEvent are called. The as cast turns any
                    // other object into null, and the ?. call then skips it.
                    foreach (Object subscriber in NotifyEventSubscribers)
                    {
                        (subscriber as INotifyEvent)?.HandleNotifyEvent(Interfaces.NotifyEventType.NotifyRetrieveSettingsAsyncCompleted, this, null);
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs failures of the key lookup, the web service call, ApplySettings' caller
                // chain or a subscriber's handler. The method never rethrows.
                TalvaToLog.ApplicationLog?.LogError("retrieve settings", ex.ItsRenderException());
            }
        }

        /// <summary>
        /// This method asynchronously stores the settings for the device to the webservice.
        /// </summary>
        public async void SaveSettingsAsync(String userID)
        {
            try
            {
                // Retrieve settings for the device.
                String deviceFirmwareSoftwareID =
                        GetFirmwareSoftwareID();
                // Same key as RetrieveSettingsAsync, so what is saved here is what a later
                // retrieval for this user and device finds.
                String hidSerial = String.Concat(userID, DEVICE_SERIAL, Serial);

                CustomControllerSettingsItems settings;
                // Settings are built from the current Sensors and Buttons in list order.
                // ApplySettings later matches them back by position, not by ID.
                CustomerControllerSettings customController = new CustomerControllerSettings();

                // IDs are 1-based and follow list order. They restart at 1 for the buttons.
                int id = 1;
                foreach (var sensor in Sensors)
                {
                    settings = new CustomControllerSettingsItems();

                    settings.ID = id++;
                    settings.Name = sensor.Name;
                    settings.ValueBarType = sensor.ValueBarType;

                    if (!String.IsNullOrEmpty(sensor.ValueBarColor) && !String.IsNullOrWhiteSpace(sensor.ValueBarColor))
                    {
                        // Colours are normalised to #AARRGGBB, the form they are read back in. For
                        // example, opaque red is stored as #FFFF0000. Blank colour strings are skipped,
                        // and their setting is left unset.
                        Color clr = (Color)ColorConverter.ConvertFromString(sensor.ValueBarColor);
                        settings.ValueBarColor = String.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", clr.A, clr.R, clr.G, clr.B);
                    }

                    // The marker, background, foreground and colour-background colours follow the
                    // same rule. An unparseable colour string makes ConvertFromString throw, the
                    // catch below logs it, and nothing is saved.
                    if (!String.IsNullOrEmpty(sensor.ValueBarMarkerColor) && !String.IsNullOrWhiteSpace(sensor.ValueBarMarkerColor))
                    {
                        Color clr = (Color)ColorConverter.ConvertFromString(sensor.ValueBarMarkerColor);
                        settings.ValueBarMarkerColor = String.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", clr.A, clr.R, clr.G, clr.B);
                    }

                    if (!String.IsNullOrEmpty(sensor.ValueBarBgColor) && !String.IsNullOrWhiteSpace(sensor.ValueBarBgColor))
                    {
                        Color clr = (Color)ColorConverter.ConvertFromString(sensor.ValueBarBgColor);
                        settings.ValueBarBgColor = String.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", clr.A, clr.R, clr.G, clr.B);
                    }

                    if (!String.IsNullOrEmpty(sensor.ValueBarFgColor) && !String.IsNullOrWhiteSpace(sensor.ValueBarFgColor))
                    {
                        Color clr = (Color)ColorConverter.ConvertFromString(sensor.ValueBarFgColor);
                        settings.ValueBarFgColor = String.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", clr.A, clr.R, clr.G, clr.B);
                    }

                    if (!String.IsNullOrEmpty(sensor.ValueBarColorBgColor) && !String.IsNullOrWhiteSpace(sensor.ValueBarColorBgColor))
                    {
                        Color clr = (Color)ColorConverter.ConvertFromString(sensor.ValueBarColorBgColor);
                        settings.ValueBarColorBgColor = String.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", clr.A, clr.R, clr.G, clr.B);
                    }

                    customController.Sensors.Add(settings);
                }

                id = 1;
                foreach (var button in Buttons)
                {
                    settings = new CustomControllerSettingsItems();

                    settings.ID = id++;
                    settings.Name = button.Name;
                    // Buttons are stored with the same fields and colour rules as sensors, in
                    // their own list.
                    settings.ValueBarType = button.ValueBarType;

                    if (!String.IsNullOrEmpty(button.ValueBarColor) && !String.IsNullOrWhiteSpace(button.ValueBarColor))
                    {
                        Color clr = (Color)ColorConverter.ConvertFromString(button.ValueBarColor);
                        settings.ValueBarColor = String.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", clr.A, clr.R, clr.G, clr.B);
                    }

                    if (!String.IsNullOrEmpty(button.ValueBarMarkerColor) && !String.IsNullOrWhiteSpace(button.ValueBarMarkerColor))
                    {
                        Color clr = (Color)ColorConverter.ConvertFromString(button.ValueBarMarkerColor);
                        settings.ValueBarMarkerColor = String.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", clr.A, clr.R, clr.G, clr.B);
                    }

                    if (!String.IsNullOrEmpty(button.ValueBarBgColor) && !String.IsNullOrWhiteSpace(button.ValueBarBgColor))
                    {
                        Color clr = (Color)ColorConverter.ConvertFromString(button.ValueBarBgColor);
                        settings.ValueBarBgColor = String.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", clr.A, clr.R, clr.G, clr.B);
                    }

                    if (!String.IsNullOrEmpty(button.ValueBarFgColor) && !String.IsNullOrWhiteSpace(button.ValueBarFgColor))
                    {
                        Color clr = (Color)ColorConverter.ConvertFromString(button.ValueBarFgColor);
                        settings.ValueBarFgColor = String.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", clr.A, clr.R, clr.G, clr.B);
                    }

                    if (!String.IsNullOrEmpty(button.ValueBarColorBgColor) && !String.IsNullOrWhiteSpace(button.ValueBarColorBgColor))
                    {
                        Color clr = (Color)ColorConverter.ConvertFromString(button.ValueBarColorBgColor);
                        settings.ValueBarColorBgColor = String.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", clr.A, clr.R, clr.G, clr.B);
                    }

                    customController.Buttons.Add(settings);
                }

                // Store settings to database.
                await CustomerControllerSettings.SaveSettings(customController, SettingsType.SettingsTypeController, deviceFirmwareSoftwareID, hidSerial);
            }
            catch (Exception ex)
            {
                // Any failure, including a colour that cannot be parsed, is logged, and the save
                // is dropped without a retry.
                TalvaToLog.ApplicationLog?.LogError("save settings", ex.ItsRenderException());
            }
        }

        /// <summary>
        /// This method can be used to get combined software ID
        /// from the hardware information HID report.
        /// </summary>
        /// <returns>String (GALSAVAN_XX_XXX.ORG_NAME.PLATFORM_NAME)</returns>
        public String GetFirmwareSoftwareID()
        {
            // Some devices do not set the software id in the
            // hardware information HID report, thus we need
            // to use override value.
            if (!String.IsNullOrEmpty(FirmwareSoftwareIDOverrideString))
                return FirmwareSoftwareIDOverrideString;

            // The platform name.
            String platformName = Encoding.ASCII.GetString(
                HardwareInformation.CopyPlatformNameToManagedArray());

            // Checks run from top to bottom, and the first matching DeviceType decides. Several
            // types share one ID: GALSAVAN_CT_NG_HX_MODERN and its 32B variant both get
            // "GALSAVAN_CT_NG.HX_MODERN", and the Q_HX and M_HX types share theirs too, which is
            // why BitDepthOutput consults DeviceType as well.
            if (DeviceType == DeviceType.GALSAVAN_CT_HX_MODERN)
                return "GALSAVAN_CT_NG." + platformName + ".HX_MODERN";

            if (DeviceType == DeviceType.GALSAVAN_CT_NG_HX_MODERN)
                return "GALSAVAN_CT_NG.HX_MODERN";

            if (DeviceType == DeviceType.GALSAVAN_CT_NG_HX_MODERN_32B)
                return "GALSAVAN_CT_NG.HX_MODERN";


            if (DeviceType == DeviceType.GALSAVAN_CT_NG_Q_HX)
                return "GALSAVAN_CT_NG.CDREAM128.PSM2_16.16.8CH_8WAY_PS.CHIP1_Q_HX.DIY_NODBI";


            if (DeviceType == DeviceType.GALSAVAN_CT_NG_Q_HX_32B)
                return "GALSAVAN_CT_NG.CDREAM128.PSM2_16.16.8CH_8WAY_PS.CHIP1_Q_HX.DIY_NODBI";


            if (DeviceType == DeviceType.GALSAVAN_CT_NG_M_HX)
                return "GALSAVAN_CT_NG.CDREAM128.PSM2_16.16.M_HX.DIY_MCU";


            if (DeviceType == DeviceType.GALSAVAN_CT_NG_M_HX_32B)
                return "GALSAVAN_CT_NG.CDREAM128.PSM2_16.16.M_HX.DIY_MCU";



            if (DeviceType == DeviceType.GALSAVAN_CT_NG_P_HX)
                return "GALSAVAN_CT_NG.CDREAM128.PSM2_16.16.P_HX.DIY_MCU";


            if (DeviceType == DeviceType.GALSAVAN_CT_NG_P_HX_32B)
                return "GALSAVAN_CT_NG.CDREAM128.PSM2_16.16.P_HX.DIY_MCU";

            // Like HX_MODERN, the ABS variant embeds the platform name, so platform "X" gives
            // "GALSAVAN_CT_NG.X.HX_MODERN_ABS".
            if (DeviceType == DeviceType.GALSAVAN_CT_HX_MODERN_ABS)
                return "GALSAVAN_CT_NG." + platformName + ".HX_MODERN_ABS";

            if (DeviceType == DeviceType.GALSAVAN_CT_NG_HX_MODERN_ABS)
                return "GALSAVAN_CT_NG.HX_MODERN_ABS";



            if (DeviceType == DeviceType.GALSAVAN_CT_NG_Q_HX_ABS)
                return "GALSAVAN_CT_NG.CDREAM128.PSM2_16.16.8CH_8WAY_PS.CHIP1_Q_HX.FLASH_FW_DBI";



            if (DeviceType == DeviceType.GALSAVAN_CT_NG_M_HX_ABS)
                return "GALSAVAN_CT_NG.CDREAM128.PSM2_16.16.M_HX.DIY_MCU";



            if (DeviceType == DeviceType.GALSAVAN_CT_SINGLE ||
                DeviceType == DeviceType.GALSAVAN_CT_SINGLE_DBI ||
                DeviceType == DeviceType.GALSAVAN_CT_SINGLE_X ||
                DeviceType == DeviceType.GALSAVAN_CT_SINGLE_X_DBI)
            {
                // For the original channel families, FirmwareTypeMajor picks the suffix: 65 gives
                // DIY_NODBI and 66 gives DIY_DBI, with the platform name in the middle. For
                // example, GALSAVAN_CT_SINGLE_X on platform "X" with major 65 yields
                // "GALSAVAN_CT.X.SINGLE.DIY_NODBI". Any other major falls out of the chain to the
                // empty result.
                if (HardwareInformation.FirmwareTypeMajor == 65)
                    return "GALSAVAN_CT." + platformName + ".SINGLE.DIY_NODBI";
                if (HardwareInformation.FirmwareTypeMajor == 66)
                    return "GALSAVAN_CT." + platformName + ".SINGLE.DIY_DBI";
            }
            else if (DeviceType == DeviceType.GALSAVAN_CT_NG_SINGLE_X ||
                DeviceType == DeviceType.GALSAVAN_CT_NG_SINGLE_X_DBI)
            {
                // The NG X families use fixed IDs with no platform name. Major 65 selects the XBOX
                // form and 66 the WIN form.
                if (HardwareInformation.FirmwareTypeMajor == 65)
                    return "GALSAVAN_CT_NG.PCB_SINGLE.PSM_12.12.XBOX.DIY_NODBI";
                if (HardwareInformation.FirmwareTypeMajor == 66)
                    return "GALSAVAN_CT_NG.PCB_SINGLE.PSM_12.12.WIN.DIY_DBI";
            }
            else if (DeviceType == DeviceType.GALSAVAN_CT_NG_Q_SINGLE ||
                DeviceType == DeviceType.GALSAVAN_CT_NG_Q_SINGLE_DBI)
            {
                // The Q, M and P families below follow the same 65/66 choice, each with its own
                // fixed pair of IDs.
                if (HardwareInformation.FirmwareTypeMajor == 65)
                    return "GALSAVAN_CT_NG.CDREAM128.PSM2_16.16.SINGLE.CHIP1_Q_SINGLE.DIY_NODBI";
                if (HardwareInformation.FirmwareTypeMajor == 66)
                    return "GALSAVAN_CT_NG.CDREAM128.PSM2_16.16.CHIP1_Q_SINGLE.DIY_DBI";
            }
            else if (DeviceType == DeviceType.GALSAVAN_CT_NG_M_SINGLE ||
                DeviceType == DeviceType.GALSAVAN_CT_NG_M_SINGLE_DBI)
            {
                if (HardwareInformation.FirmwareTypeMajor == 65)
                    return "GALSAVAN_CT_NG.CDREAM128.PSM2_16.16.SINGLE.M_SINGLE.DIY_NODBI"; 
                                                                                        
                if (HardwareInformation.FirmwareTypeMajor == 66)
                    return "GALSAVAN_CT_NG.CDREAM128.PSM2_16.16.CHIP1_M_SINGLE.DIY_DBI";
            }
            else if (DeviceType == DeviceType.GALSAVAN_CT_NG_P_SINGLE ||
            DeviceType == DeviceType.GALSAVAN_CT_NG_P_SINGLE_DBI)
            {
                if (HardwareInformation.FirmwareTypeMajor == 65)
                    return "GALSAVAN_CT_NG.CDREAM128.PSM2_16.16.SINGLE.P_SINGLE.DIY_NODBI";
                if (HardwareInformation.FirmwareTypeMajor == 66)
                    return "GALSAVAN_CT_NG.CDREAM128.PSM2_16.16.CHIP1_P_SINGLE.DIY_DBI";
            }
            else if (DeviceType == DeviceType.GALSAVAN_CT_DUAL ||
                DeviceType == DeviceType.GALSAVAN_CT_DUAL_DBI ||
                DeviceType == DeviceType.GALSAVAN_CT_DUAL_X ||
                DeviceType == DeviceType.GALSAVAN_CT_DUAL_X_DBI)
            {
                // Traced for a dual device: GALSAVAN_CT_DUAL_X_DBI on platform "X" with major 66
                // yields "GALSAVAN_CT.X.DUAL.DIY_DBI".
                if (HardwareInformation.FirmwareTypeMajor == 65)
                    return "GALSAVAN_CT." + platformName + ".DUAL.DIY_NODBI";
                if (HardwareInformation.FirmwareTypeMajor == 66)
                    return "GALSAVAN_CT." + platformName + ".DUAL.DIY_DBI";
            }
            else if (DeviceType == DeviceType.GALSAVAN_CT_NG_DUAL_X ||
                DeviceType == DeviceType.GALSAVAN_CT_NG_DUAL_X_DBI)
            {
                if (HardwareInformation.FirmwareTypeMajor == 65)
                    return "GALSAVAN_CT_NG.PCB_DUAL.PSM_12.12.XBOX.DIY_NODBI";
                if (HardwareInformation.FirmwareTypeMajor == 66)
                    return "GALSAVAN_CT_NG.PCB_DUAL.PSM_12.12.WIN.DIY_DBI";
            }
            else if (DeviceType == DeviceType.GALSAVAN_CT_NG_Q_DUAL ||
                DeviceType == DeviceType.GALSAVAN_CT_NG_Q_DUAL_DBI)
            {
                if (HardwareInformation.FirmwareTypeMajor == 65)
                    return "GALSAVAN_CT_NG.CDREAM128.PSM2_16.16.DUAL.CHIP1_Q_DUAL.DIY_NODBI";
                if (HardwareInformation.FirmwareTypeMajor == 66)
                    return "GALSAVAN_CT_NG.CDREAM128.PSM2_16.16.WIN.CHIP1_Q_DUAL.DIY_DBI";
            }
            else if (DeviceType == DeviceType.GALSAVAN_CT_NG_M_DUAL ||
                DeviceType == DeviceType.GALSAVAN_CT_NG_M_DUAL_DBI)
            {
                if (HardwareInformation.FirmwareTypeMajor == 65)
                    return "GALSAVAN_CT_NG.CDREAM128.PSM2_16.16.M_DUAL.DIY_NODBI";
                if (HardwareInformation.FirmwareTypeMajor == 66)
                    return "GALSAVAN_CT_NG.CDREAM128.PSM2_16.16.M_DUAL.DIY_DBI";
            }
            else if (DeviceType == DeviceType.GALSAVAN_CT_NG_P_DUAL ||
                DeviceType == DeviceType.GALSAVAN_CT_NG_P_DUAL_DBI)
            {
                if (HardwareInformation.FirmwareTypeMajor == 65)
                    return "GALSAVAN_CT_NG.CDREAM128.PSM2_16.16.P_DUAL.DIY_NODBI";
                if (HardwareInformation.FirmwareTypeMajor == 66)
                    return "GALSAVAN_CT_NG.CDREAM128.PSM2_16.16.P_DUAL.DIY_DBI";
            }
            else if (DeviceType == DeviceType.GALSAVAN_CT_TRIPLE ||
                DeviceType == DeviceType.GALSAVAN_CT_TRIPLE_DBI ||
                DeviceType == DeviceType.GALSAVAN_CT_TRIPLE_X ||
                DeviceType == DeviceType.GALSAVAN_CT_TRIPLE_X_DBI)
            {
                if (HardwareInformation.FirmwareTypeMajor == 65)
                    return "GALSAVAN_CT." + platformName + ".TRIPLE.DIY_NODBI";
                if (HardwareInformation.FirmwareTypeMajor == 66)
                    return "GALSAVAN_CT." + platformName + ".TRIPLE.DIY_DBI";
            }
            else if (DeviceType == DeviceType.GALSAVAN_CT_NG_TRIPLE_X ||
                DeviceType == DeviceType.GALSAVAN_CT_NG_TRIPLE_X_DBI)
            {
                if (HardwareInformation.FirmwareTypeMajor == 65)
                    return "GALSAVAN_CT_NG.PCB_TRIPLE.PSM_12.12.XBOX.DIY_NODBI";
                if (HardwareInformation.FirmwareTypeMajor == 66)
                    return "GALSAVAN_CT_NG.PCB_TRIPLE.PSM_12.12.WIN.DIY_DBI";
            }
            else if (DeviceType == DeviceType.GALSAVAN_CT_NG_Q_TRIPLE ||
                DeviceType == DeviceType.GALSAVAN_CT_NG_Q_TRIPLE_DBI)
            {
                if (HardwareInformation.FirmwareTypeMajor == 65)
                    return "GALSAVAN_CT_NG.CDREAM128.PSM2_16.16.TRIPLE.CHIP1_Q_TRIPLE.DIY_NODBI";
                if (HardwareInformation.FirmwareTypeMajor == 66)
                    return "GALSAVAN_CT_NG.CDREAM128.PSM2_16.16.WIN.CHIP1_Q_TRIPLE.DIY_DBI";
            }
            else if (DeviceType == DeviceType.GALSAVAN_CT_NG_M_TRIPLE ||
                DeviceType == DeviceType.GALSAVAN_CT_NG_M_TRIPLE_DBI)
            {
                if (HardwareInformation.FirmwareTypeMajor == 65)
                    return "GALSAVAN_CT_NG.CDREAM128.PSM2_16.16.M_TRIPLE.DIY_NODBI";
                if (HardwareInformation.FirmwareTypeMajor == 66)
                    return "GALSAVAN_CT_NG.CDREAM128.PSM2_16.16.M_TRIPLE.DIY_DBI";
            }
            else if (DeviceType == DeviceType.GALSAVAN_CT_NG_P_TRIPLE ||
                DeviceType == DeviceType.GALSAVAN_CT_NG_P_TRIPLE_DBI)
            {
                if (HardwareInformation.FirmwareTypeMajor == 65)
                    return "GALSAVAN_CT_NG.CDREAM128.PSM2_16.16.P_TRIPLE.DIY_NODBI";
                if (HardwareInformation.FirmwareTypeMajor == 66)
                    return "GALSAVAN_CT_NG.CDREAM128.PSM2_16.16.P_TRIPLE.DIY_DBI";
            }
            else if (DeviceType == DeviceType.GALSAVAN_CT_QUAD ||
                DeviceType == DeviceType.GALSAVAN_CT_QUAD_DBI ||
                DeviceType == DeviceType.GALSAVAN_CT_QUAD_X ||
                DeviceType == DeviceType.GALSAVAN_CT_QUAD_X_DBI)
            {
                if (HardwareInformation.FirmwareTypeMajor == 65)
                    return "GALSAVAN_CT." + platformName + ".QUAD.DIY_NODBI";
                if (HardwareInformation.FirmwareTypeMajor == 66)
                    return "GALSAVAN_CT." + platformName + ".QUAD.DIY_DBI";
            }
            else if (DeviceType == DeviceType.GALSAVAN_CT_NG_QUAD_X ||
                DeviceType == DeviceType.GALSAVAN_CT_NG_QUAD_X_DBI)
            {
                if (HardwareInformation.FirmwareTypeMajor == 65)
                    return "GALSAVAN_CT_NG.PCB_QUAD.PSM_12.12.XBOX.DIY_NODBI";
                if (HardwareInformation.FirmwareTypeMajor == 66)
                    return "GALSAVAN_CT_NG.PCB_QUAD.PSM_12.12.WIN.DIY_DBI";
            }
            else if (DeviceType == DeviceType.GALSAVAN_CT_NG_Q_QUAD ||
                DeviceType == DeviceType.GALSAVAN_CT_NG_Q_QUAD_DBI)
            {
                if (HardwareInformation.FirmwareTypeMajor == 65)
                    return "GALSAVAN_CT_NG.CDREAM128.PSM2_16.16.QUAD.CHIP1_Q_QUAD.DIY_NODBI";
                if (HardwareInformation.FirmwareTypeMajor == 66)
                    return "GALSAVAN_CT_NG.CDREAM128.PSM2_16.16.WIN.CHIP1_Q_QUAD.DIY_DBI";
            }
            else if (DeviceType == DeviceType.GALSAVAN_CT_NG_M_QUAD ||
                DeviceType == DeviceType.GALSAVAN_CT_NG_M_QUAD_DBI)
            {
                if (HardwareInformation.FirmwareTypeMajor == 65)
                    return "GALSAVAN_CT_NG.CDREAM128.PSM2_16.16.M_QUAD.DIY_NODBI";
                if (HardwareInformation.FirmwareTypeMajor == 66)
                    return "GALSAVAN_CT_NG.CDREAM128.PSM2_16.16.M_QUAD.DIY_DBI";
            }
            else if (DeviceType == DeviceType.GALSAVAN_CT_NG_P_QUAD ||
                DeviceType == DeviceType.GALSAVAN_CT_NG_P_QUAD_DBI)
            {
                if (HardwareInformation.FirmwareTypeMajor == 65)
                    return "GALSAVAN_CT_NG.CDREAM128.PSM2_16.16.P_QUAD.DIY_NODBI";
                if (HardwareInformation.FirmwareTypeMajor == 66)
                    return "GALSAVAN_CT_NG.CDREAM128.PSM2_16.16.P_QUAD.DIY_DBI";
            }
            // DIY
            else if (DeviceType == DeviceType.GALSAVAN_CT_DIY ||
                DeviceType == DeviceType.GALSAVAN_CT_DIY_DBI)
            {
                // The DIY ID includes the channel count from FirmwareSubTypeMajor. For example, a
                // sub type of 4 on platform P gives "GALSAVAN_CT.P.4CH.DIY_NODBI".
                if (HardwareInformation.FirmwareTypeMajor == 65)
                    return String.Format(
                        "GALSAVAN_CT.{0}.{1}CH.DIY_NODBI",
                        platformName,
                        HardwareInformation.FirmwareSubTypeMajor);
                if (HardwareInformation.FirmwareTypeMajor == 66)
                    return String.Format(
                        "GALSAVAN_CT.{0}.{1}CH.DIY_DBI",
                        platformName,
                        HardwareInformation.FirmwareSubTypeMajor);
            }
            else if (DeviceType == DeviceType.GALSAVAN_CT_NG_DIY)
                return "GALSAVAN_CT_NG.CDREAM128.PSM2_16.16.WIN.DIY_NODBI";
            else if (DeviceType == DeviceType.GALSAVAN_CT_NG_DIY_DBI)
                return "GALSAVAN_CT_NG.CDREAM128.PSM2_16.16.WIN.DIY_DBI";
            else if (DeviceType == DeviceType.GALSAVAN_CT_NG_SINGLE_DBI)
                return "GALSAVAN_CT_NG.CDREAM128.PSM2_16.16.WIN.DIY_DBI";
            else if (DeviceType == DeviceType.GALSAVAN_CT_NG_DUAL_DBI)
                return "GALSAVAN_CT_NG.CDREAM128.PSM2_16.16.WIN.DIY_DBI";
            else if (DeviceType == DeviceType.GALSAVAN_CT_NG_TRIPLE_DBI)
                return "GALSAVAN_CT_NG.CDREAM128.PSM2_16.16.WIN.DIY_DBI";
            else if (DeviceType == DeviceType.GALSAVAN_CT_NG_QUAD_DBI)
                return "GALSAVAN_CT_NG.CDREAM128.PSM2_16.16.WIN.DIY_DBI";
            else if (DeviceType == DeviceType.GALSAVAN_CT_NG_SINGLE)
                return "GALSAVAN_CT_NG.CDREAM128.PSM2_16.16.XBOX.DIY_NODBI";
            else if (DeviceType == DeviceType.GALSAVAN_CT_NG_DUAL)
                return "GALSAVAN_CT_NG.CDREAM128.PSM2_16.16.XBOX.DIY_NODBI";
            else if (DeviceType == DeviceType.GALSAVAN_CT_NG_TRIPLE)
                return "GALSAVAN_CT_NG.CDREAM128.PSM2_16.16.XBOX.DIY_NODBI";
            else if (DeviceType == DeviceType.GALSAVAN_CT_NG_QUAD)
                return "GALSAVAN_CT_NG.CDREAM128.PSM2_16.16.XBOX.DIY_NODBI";

            // Return empty string
            return String.Empty;
        }

        /// <summary>
        /// This method can be used to get combined software ID for the
        /// bootloader from the hardware information HID report.
        /// </summary>
        /// <returns>String (BTL_PLATFORM_NAME)</returns>
        public String GetBootloaderSoftwareID()
        {
            // The bootloader ID is "BTL_" plus the decoded platform name, for example "BTL_Q" for
            // platform "Q". It depends on neither DeviceType nor FirmwareSoftwareIDOverrideString.
            String platformName = Encoding.ASCII.GetString(
                HardwareInformation.CopyPlatformNameToManagedArray());

            return "BTL_" + platformName;
        }

        public Boolean IsDIY()
        {
            // Reads the report directly rather than DeviceType. It is true exactly for the
            // major/minor pairs 65/89 and 66/89, the same pairs DetermineDeviceTypeFromReport maps
            // to the DIY types, so it gives the same answer before the type has been determined.
            if (HardwareInformation.FirmwareTypeMajor == 65 ||
                HardwareInformation.FirmwareTypeMajor == 66)
            {
                if (HardwareInformation.FirmwareTypeMinor == 89)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Online manually retrieves the firmware from WS
        /// </summary>
        public async void RetrieveFirmwareParallelAsync(Boolean isBeta)
        {
            // The flag is tested and set under the lock, so overlapping calls cannot both start a
            // query. A call that finds a query running returns without notifying anyone. The lock
            // is released before the await.
            lock (_retrieveLock)
            {
                if (IsRetrievingOnlineFirmware == true)
                {
                    return;
                }
                IsRetrievingOnlineFirmware = true;
            }
            try
            {
                // The list is emptied before the request, so readers see an empty list until
                // results arrive. It stays empty or partly filled if the request or the parsing
                // fails.
                this.ParallelFirmwares.Clear();
                var payload = await WSProxy
                    .EnumerateFirmwaresAsync(this.GetFirmwareSoftwareID(), isBeta);
                // The web service reply is unwrapped through CRMPayload. An empty result skips
                // both parsing and the notification, leaving the list empty.
                var content = new CRMPayload(payload, ECRMPayloadType.Payload).Content;
                if (!String.IsNullOrEmpty(content))
                {
                    // Each child of the XML root named with the firmware key becomes one
                    // DeviceFirmwareResult, built from that element's XML text. Malformed XML
                    // throws, and the catch logs it.
                    foreach (var item in XDocument.Parse(content)
                        .Root.Elements(FirmwareInfoContractHashTable.FirmwareInfoContractFirmwareKey))
                    {
                        this.ParallelFirmwares.Add(new Services.Firmware.DeviceFirmwareResult(item.ToString()));
                    }
                    //Always sort the list
                    this.ParallelFirmwares.Sort();

                    // Subscribers are told only after the list is complete and sorted, and only
                    // when content was present.
                    foreach (Object subscriber in NotifyEventSubscribers)
                    {
                        (subscriber as INotifyEvent)?.HandleNotifyEvent(Interfaces.NotifyEventType.NotifyRetrieveParallelFirmwareAsyncCompleted, this, null);
                    }
                }
            }
            catch (Exception ex)
            {
                TalvaToLog.ApplicationLog?.LogError("retrieve firmware", ex.ItsRenderException());
            }
            finally
            {
                // Runs after success and failure alike, so a failed query never blocks later
                // calls.
                lock (_retrieveLock)
                {
                    IsRetrievingOnlineFirmware = false;
                }
            }
        }
        /// <summary>
        /// Online manually retrieves the bootloader firmware from WS
        /// </summary>
        public async void RetrieveBootloaderParallelAsync(Boolean isBeta)
        {
            // Shares _retrieveLock with the firmware query but uses its own flag, so a firmware
            // query and a bootloader query can run at the same time. A second bootloader call made
            // during one returns at once.
            lock (_retrieveLock)
            {
                if (IsRetrievingOnlineBootloader == true)
                {
                    return;
                }
                IsRetrievingOnlineBootloader = true;
            }
            try
            {
                this.ParallelBootloaders.Clear();
                var payload = await WSProxy
                    .EnumerateBootloadersAsync(this.GetFirmwareSoftwareID(), isBeta);
                var content = new CRMPayload(payload, ECRMPayloadType.Payload).Content;
                // Unlike the firmware variant, there is no empty check here. Empty content makes
                // the parse throw, the catch logs it, and no notification is sent.
                foreach (var item in XDocument.Parse(content)
                    .Root.Elements(FirmwareInfoContractHashTable.FirmwareInfoContractFirmwareKey))
                {
                    this.ParallelBootloaders.Add(new Services.Firmware.DeviceFirmwareResult(item.ToString()));
                }
                //Always sort the list
                this.ParallelBootloaders.Sort();

                // Subscribers are notified whenever the content parsed, even if it held no
                // firmware elements and the list is empty.
                foreach (Object subscriber in NotifyEventSubscribers)
                {
                    (subscriber as INotifyEvent)?.HandleNotifyEvent(Interfaces.NotifyEventType.NotifyRetrieveParallelBootloaderAsyncCompleted, this, null);
                }
            }
            catch (Exception ex)
            {
                TalvaToLog.ApplicationLog?.LogError("retrieve bootloader", ex.ItsRenderException());
            }
            finally
            {
                // Cleared on every exit so later bootloader queries can start.
                lock (_retrieveLock)
                {
                    IsRetrievingOnlineBootloader = false;
                }
            }
        }
        #endregion Public Methods

        /// <summary>
        /// Counts the buttons configured in the hardware information buttons report.
        /// </summary>
        private int GetCountOfButtons()
        {
            // Counts non-zero entries among the 32 button types, not their positions: with types 1
            // to 4 set and the rest 0, the result is 4. Because at most 32 buttons are created,
            // the poll thread's mask 2^i never exceeds 2^31, which fits a UInt32.
            var report = HardwareInformationButtons;
            var buttonTypes = new[]
            {
                report.ButtonType1, report.ButtonType2, report.ButtonType3, report.ButtonType4,
                report.ButtonType5, report.ButtonType6, report.ButtonType7, report.ButtonType8,
                report.ButtonType9, report.ButtonType10, report.ButtonType11, report.ButtonType12,
                report.ButtonType13, report.ButtonType14, report.ButtonType15, report.ButtonType16,
                report.ButtonType17, report.ButtonType18, report.ButtonType19, report.ButtonType20,
                report.ButtonType21, report.ButtonType22, report.ButtonType23, report.ButtonType24,
                report.ButtonType25, report.ButtonType26, report.ButtonType27, report.ButtonType28,
                report.ButtonType29, report.ButtonType30, report.ButtonType31, report.ButtonType32
            };

            return buttonTypes.Count(buttonType => buttonType != 0);
        }

        /// <summary>
        /// Determines the device type from the firmware type and platform name
        /// of the hardware information report.
        /// </summary>
        /// <returns>True if the device type is known.</returns>
        private bool DetermineDeviceTypeFromReport()
        {
            // Starts at GALSAVAN_CT_UNKNOWN, and a major/minor pair not listed below leaves it
            // there. The pair selects a family, where the channel and DIY families come in a 65
            // and a 66 form. SelectDeviceTypeByPlatform then picks the platform variant.
            DeviceType type = DeviceType.GALSAVAN_CT_UNKNOWN;
            String platformName = Encoding.ASCII.GetString(
                HardwareInformation.CopyPlatformNameToManagedArray());
            var typeMajor = HardwareInformation.FirmwareTypeMajor;
            var typeMinor = HardwareInformation.FirmwareTypeMinor;

            if (typeMajor == 72 && typeMinor == 88)
            {
                // For pair 72/88, a firmware version major of 3 or lower gives GALSAVAN_CT_HX on
                // every platform. From 4 on, the platform picks the modern variant, with
                // GALSAVAN_CT_HX_MODERN for X and for any unlisted name.
                if (HardwareInformation.FirmwareVersionMajor <= 3)
                    type = DeviceType.GALSAVAN_CT_HX;
                else
                    type = SelectDeviceTypeByPlatform(platformName, DeviceType.GALSAVAN_CT_HX_MODERN,
                        ng: DeviceType.GALSAVAN_CT_NG_HX_MODERN,
                        q: DeviceType.GALSAVAN_CT_NG_Q_HX,
                        m: DeviceType.GALSAVAN_CT_NG_M_HX,
                        p: DeviceType.GALSAVAN_CT_NG_P_HX);
            }
            else if (typeMajor == 72 && typeMinor == 89)
            {
                // No P variant is passed, so an ABS device on platform P, X or any other unlisted
                // name becomes GALSAVAN_CT_HX_MODERN_ABS.
                type = SelectDeviceTypeByPlatform(platformName, DeviceType.GALSAVAN_CT_HX_MODERN_ABS,
                    ng: DeviceType.GALSAVAN_CT_NG_HX_MODERN_ABS,
                    q: DeviceType.GALSAVAN_CT_NG_Q_HX_ABS,
                    m: DeviceType.GALSAVAN_CT_NG_M_HX_ABS);
            }
            else if (typeMajor == 72 && typeMinor == 90)
            {
                // The 32B pair has no generic type, so outside NG, Q, M and P it stays
                // GALSAVAN_CT_UNKNOWN.
                type = SelectDeviceTypeByPlatform(platformName, DeviceType.GALSAVAN_CT_UNKNOWN,
                    ng: DeviceType.GALSAVAN_CT_NG_HX_MODERN_32B,
                    q: DeviceType.GALSAVAN_CT_NG_Q_HX_32B,
                    m: DeviceType.GALSAVAN_CT_NG_M_HX_32B,
                    p: DeviceType.GALSAVAN_CT_NG_P_HX_32B);
            }
            else if (typeMajor == 65 && typeMinor == 83)
            {
                // Positional arguments fill x, ngX, ng, q, m and p in that order. Here platform
                // "X" gives GALSAVAN_CT_SINGLE_X, "NG_X" gives GALSAVAN_CT_NG_SINGLE_X and "Q"
                // gives GALSAVAN_CT_NG_Q_SINGLE, while other names fall back to
                // GALSAVAN_CT_SINGLE.
                type = SelectDeviceTypeByPlatform(platformName, DeviceType.GALSAVAN_CT_SINGLE,
                    DeviceType.GALSAVAN_CT_SINGLE_X, DeviceType.GALSAVAN_CT_NG_SINGLE_X,
                    DeviceType.GALSAVAN_CT_NG_SINGLE, DeviceType.GALSAVAN_CT_NG_Q_SINGLE,
                    DeviceType.GALSAVAN_CT_NG_M_SINGLE, DeviceType.GALSAVAN_CT_NG_P_SINGLE);
            }
            else if (typeMajor == 65 && typeMinor == 68)
            {
                type = SelectDeviceTypeByPlatform(platformName, DeviceType.GALSAVAN_CT_DUAL,
                    DeviceType.GALSAVAN_CT_DUAL_X, DeviceType.GALSAVAN_CT_NG_DUAL_X,
                    DeviceType.GALSAVAN_CT_NG_DUAL, DeviceType.GALSAVAN_CT_NG_Q_DUAL,
                    DeviceType.GALSAVAN_CT_NG_M_DUAL, DeviceType.GALSAVAN_CT_NG_P_DUAL);
            }
            else if (typeMajor == 65 && typeMinor == 84)
            {
                type = SelectDeviceTypeByPlatform(platformName, DeviceType.GALSAVAN_CT_TRIPLE,
                    DeviceType.GALSAVAN_CT_TRIPLE_X, DeviceType.GALSAVAN_CT_NG_TRIPLE_X,
                    DeviceType.GALSAVAN_CT_NG_TRIPLE, DeviceType.GALSAVAN_CT_NG_Q_TRIPLE,
                    DeviceType.GALSAVAN_CT_NG_M_TRIPLE, DeviceType.GALSAVAN_CT_NG_P_TRIPLE);
            }
            else if (typeMajor == 65 && typeMinor == 81)
            {
                type = SelectDeviceTypeByPlatform(platformName, DeviceType.GALSAVAN_CT_QUAD,
                    DeviceType.GALSAVAN_CT_QUAD_X, DeviceType.GALSAVAN_CT_NG_QUAD_X,
                    DeviceType.GALSAVAN_CT_NG_QUAD, DeviceType.GALSAVAN_CT_NG_Q_QUAD,
                    DeviceType.GALSAVAN_CT_NG_M_QUAD, DeviceType.GALSAVAN_CT_NG_P_QUAD);
            }
            else if (typeMajor == 65 && typeMinor == 89)
            {
                // DIY only distinguishes the NG platform. Every other name, including Q, M and P,
                // falls back to GALSAVAN_CT_DIY.
                type = SelectDeviceTypeByPlatform(platformName, DeviceType.GALSAVAN_CT_DIY,
                    ng: DeviceType.GALSAVAN_CT_NG_DIY);
            }
            else if (typeMajor == 66 && typeMinor == 83)
            {
                // The 66 pairs mirror the 65 pairs above with the DBI types. For example, 66/68 on
                // platform "Q" gives GALSAVAN_CT_NG_Q_DUAL_DBI.
                type = SelectDeviceTypeByPlatform(platformName, DeviceType.GALSAVAN_CT_SINGLE_DBI,
                    DeviceType.GALSAVAN_CT_SINGLE_X_DBI, DeviceType.GALSAVAN_CT_NG_SINGLE_X_DBI,
                    DeviceType.GALSAVAN_CT_NG_SINGLE_DBI, DeviceType.GALSAVAN_CT_NG_Q_SINGLE_DBI,
                    DeviceType.GALSAVAN_CT_NG_M_SINGLE_DBI, DeviceType.GALSAVAN_CT_NG_P_SINGLE_DBI);
            }
            else if (typeMajor == 66 && typeMinor == 68)
            {
                type = SelectDeviceTypeByPlatform(platformName, DeviceType.GALSAVAN_CT_DUAL_DBI,
                    DeviceType.GALSAVAN_CT_DUAL_X_DBI, DeviceType.GALSAVAN_CT_NG_DUAL_X_DBI,
                    DeviceType.GALSAVAN_CT_NG_DUAL_DBI, DeviceType.GALSAVAN_CT_NG_Q_DUAL_DBI,
                    DeviceType.GALSAVAN_CT_NG_M_DUAL_DBI, DeviceType.GALSAVAN_CT_NG_P_DUAL_DBI);
            }
            else if (typeMajor == 66 && typeMinor == 84)
            {
                type = SelectDeviceTypeByPlatform(platformName, DeviceType.GALSAVAN_CT_TRIPLE_DBI,
                    DeviceType.GALSAVAN_CT_TRIPLE_X_DBI, DeviceType.GALSAVAN_CT_NG_TRIPLE_X_DBI,
                    DeviceType.GALSAVAN_CT_NG_TRIPLE_DBI, DeviceType.GALSAVAN_CT_NG_Q_TRIPLE_DBI,
                    DeviceType.GALSAVAN_CT_NG_M_TRIPLE_DBI, DeviceType.GALSAVAN_CT_NG_P_TRIPLE_DBI);
            }
            else if (typeMajor == 66 && typeMinor == 81)
            {
                type = SelectDeviceTypeByPlatform(platformName, DeviceType.GALSAVAN_CT_QUAD_DBI,
                    DeviceType.GALSAVAN_CT_QUAD_X_DBI, DeviceType.GALSAVAN_CT_NG_QUAD_X_DBI,
                    DeviceType.GALSAVAN_CT_NG_QUAD_DBI, DeviceType.GALSAVAN_CT_NG_Q_QUAD_DBI,
                    DeviceType.GALSAVAN_CT_NG_M_QUAD_DBI, DeviceType.GALSAVAN_CT_NG_P_QUAD_DBI);
            }
            else if (typeMajor == 66 && typeMinor == 89)
            {
                type = SelectDeviceTypeByPlatform(platformName, DeviceType.GALSAVAN_CT_DIY_DBI,
                    ng: DeviceType.GALSAVAN_CT_NG_DIY_DBI);
            }

            // DeviceType is assigned even when the type is unknown, so a re-read replaces any
            // earlier type.
            DeviceType = type;
            // The result compares the enum's numeric value with 0. RetrieveDeviceInformation
            // ignores it and relies on its own branch tests instead.
            return (int)type != 0;
        }

        /// <summary>
        /// Picks the device type variant that belongs to the given platform name.
        /// </summary>
        private static DeviceType SelectDeviceTypeByPlatform(String platformName, DeviceType fallback,
            DeviceType? x = null, DeviceType? ngX = null, DeviceType? ng = null,
            DeviceType? q = null, DeviceType? m = null, DeviceType? p = null)
        {
            // Tests run in the order X, NG_X, NG, Q, M, P and use exact string equality. A variant
            // left null skips its platform, and a name matching none returns fallback.
            if (x.HasValue && platformName == PLATFORM_X)
                return x.Value;
            if (ngX.HasValue && platformName == PLATFORM_NG_X)
                return ngX.Value;
            if (ng.HasValue && platformName == PLATFORM_NG)
                return ng.Value;
            if (q.HasValue && platformName == PLATFORM_Q)
                return q.Value;
            if (m.HasValue && platformName == PLATFORM_M)
                return m.Value;
            if (p.HasValue && platformName == PLATFORM_P)
                return p.Value;
            return fallback;
        }

        private static void DevicePollThread(Object state)
        {
            // state is the TalvaToDevice passed by StartGathering. All device access below goes
            // through that reference.
            TalvaToDevice device = state as TalvaToDevice;

            if (device == null)
                return;

            try
            {
                // map turns a raw value into a bar value with the linear or the logarithmic
                // conversion, scaled by HidLogicalMaxValue. The bar type is passed on each call,
                // so a type changed through settings applies from the next sample.
                Func<UInt32, Enums.ValueBarType, UInt32> map =
                    (rawData, type) =>
                    {
                        if (type == Enums.ValueBarType.Linear)
                            return TalvaToExtensions
                                .ConvertUsageValueToBarLinearValue(rawData,
                                    device.HidLogicalMaxValue);
                        else
                            return TalvaToExtensions
                                .ConvertUsageValueToBarLogarithmicValue(rawData,
                                    device.HidLogicalMaxValue);
                    };

                UInt32 value, bitMask;
                // The button carrier slot is looked up once, when the thread starts. A later
                // change to HardwareInformation takes effect only after gathering is restarted.
                int usageType = device.GetButtonsUsageType();

                // One report instance is reused for every read. Values are copied out only after a
                // successful read, so a failed read leaves sensors and buttons at their previous
                // values.
                HID.Reports.GetRuntimeInformationUsageValuesReport usageReport
                    = new HID.Reports.GetRuntimeInformationUsageValuesReport();

                do
                {
                    // Check if gathering is paused
                    if (device.GatheringStatus == Enums.GatheringStatus.Paused)
                    {
                        // While paused, the loop sleeps 200 ms without touching the device.
                        // continue in a do-while jumps to the while test, so a Stopping request
                        // made during the pause is seen right after that sleep.
                        Thread.Sleep(200);
                        continue;
                    }

                    // Reads one usage-values report per pass. BufferSize is passed by ref, so the
                    // helper may adjust it.
                    if (HID.TalvaToHID.GetHidInputReport(device.DevicePath,
                        ref usageReport,
                        ref device.BufferSize))
                    {
                        // Sensor i takes usage value i+1: ValueBarValue gets the mapped bar value
                        // and SensorValue the raw reading. Only indices 0 to 6 have cases, so any
                        // sensor beyond the seventh is left unchanged.
                        for (int i = 0; i < device.Sensors.Count; i++)
                        {
                            switch (i)
                            {
                                case 0:
                                    value = map(
                                        usageReport.UsageValue1,
                                        device.Sensors[i].ValueBarType);
                                    device.Sensors[i].ValueBarValue = value;
                                    device.Sensors[i].SensorValue =
                                        usageReport.UsageValue1;
                                    break;
                                case 1:
                                    value = map(
                                        usageReport.UsageValue2,
                                        device.Sensors[i].ValueBarType);
                                    device.Sensors[i].ValueBarValue = value;
                                    device.Sensors[i].SensorValue =
                                        usageReport.UsageValue2;
                                    break;
                                case 2:
                                    value = map(
                                        usageReport.UsageValue3,
                                        device.Sensors[i].ValueBarType);
                                    device.Sensors[i].ValueBarValue = value;
                                    device.Sensors[i].SensorValue =
                                        usageReport.UsageValue3;
                                    break;
                                case 3:
                                    value = map(
                                        usageReport.UsageValue4,
                                        device.Sensors[i].ValueBarType);
                                    device.Sensors[i].ValueBarValue = value;
                                    device.Sensors[i].SensorValue =
                                        usageReport.UsageValue4;
                                    break;
                                case 4:
                                    value = map(
                                        usageReport.UsageValue5,
                                        device.Sensors[i].ValueBarType);
                                    device.Sensors[i].ValueBarValue = value;
                                    device.Sensors[i].SensorValue =
                                        usageReport.UsageValue5;
                                    break;
                                case 5:
                                    value = map(
                                        usageReport.UsageValue6,
                                        device.Sensors[i].ValueBarType);
                                    device.Sensors[i].ValueBarValue = value;
                                    device.Sensors[i].SensorValue =
                                        usageReport.UsageValue6;
                                    break;
                                case 6:
                                    value = map(
                                        usageReport.UsageValue7,
                                        device.Sensors[i].ValueBarType);
                                    device.Sensors[i].ValueBarValue = value;
                                    device.Sensors[i].SensorValue =
                                        usageReport.UsageValue7;
                                    break;
                            }
                        }

                        // In case the usage type is valid, calculate the button values
                        if (usageType != -1)
                        {
                            // Button i is pressed when bit i of the carrier usage value is set.
                            // For example, a carrier value of 10 (binary 1010) sets bits 1 and 3,
                            // so BTN 2 and BTN 4 show full scale and the others show 0.
                            for (int i = 0; i < device.Buttons.Count; i++)
                            {
                                bitMask = Convert.ToUInt32(Math.Pow(2, i));
                                // A pressed button shows HidLogicalMaxValue passed through its own
                                // bar mapping, which is a full bar of its chosen type. It is
                                // computed per button because each button can have a different
                                // ValueBarType.
                                var valueBarValue = map(
                                    device.HidLogicalMaxValue,
                                    device.Buttons[i].ValueBarType);
                                switch (usageType)
                                {
                                    case 1:
                                        value = (usageReport.UsageValue1 & bitMask) > 0 ? valueBarValue : 0;
                                        device.Buttons[i].ValueBarValue = value;
                                        break;
                                    case 2:
                                        value = (usageReport.UsageValue2 & bitMask) > 0 ? valueBarValue : 0;
                                        device.Buttons[i].ValueBarValue = value;
                                        break;
                                    case 3:
                                        value = (usageReport.UsageValue3 & bitMask) > 0 ? valueBarValue : 0;
                                        device.Buttons[i].ValueBarValue = value;
                                        break;
                                    case 4:
                                        value = (usageReport.UsageValue4 & bitMask) > 0 ? valueBarValue : 0;
                                        device.Buttons[i].ValueBarValue = value;
                                        break;
                                    case 5:
                                        value = (usageReport.UsageValue5 & bitMask) > 0 ? valueBarValue : 0;
                                        device.Buttons[i].ValueBarValue = value;
                                        break;
                                    case 6:
                                        value = (usageReport.UsageValue6 & bitMask) > 0 ? valueBarValue : 0;
                                        device.Buttons[i].ValueBarValue = value;
                                        break;
                                    case 7:
                                        value = (usageReport.UsageValue7 & bitMask) > 0 ? valueBarValue : 0;
                                        device.Buttons[i].ValueBarValue = value;
                                        break;
                                }
                            }
                        }
                    }

                    // The sleep between reads sets the poll rate, so each pass lasts 15 ms plus
                    // the time the read takes.
                    Thread.Sleep(15);
                } while (device.GatheringStatus != Enums.GatheringStatus.Stopping);

                // Leaving through return still runs the finally block, which resets the status.
                return;
            }
            catch (ThreadAbortException ex)
            {
                // Each catch logs the exception and lets the thread end; the three exception types
                // are handled in the same way.
                TalvaToLog.ApplicationLog?.LogError("device poll thread", ex.ItsRenderException());
            }
            catch (TaskCanceledException ex)
            {
                TalvaToLog.ApplicationLog?.LogError("device poll thread", ex.ItsRenderException());
            }
            catch (Exception ex)
            {
                TalvaToLog.ApplicationLog?.LogError("device poll thread", ex.ItsRenderException());
            }
            finally
            {
                // Runs on every exit, so after a stop or an error GatheringStatus is NotRunning
                // and StartGathering can start a new thread.
                device.GatheringStatus = Enums.GatheringStatus.NotRunning;
            }
        }

        private void ApplySettings(String settings)
        {
            try
            {
                // The stored text is parsed by the CustomerControllerSettings constructor. A parse
                // error is caught below, and nothing is applied.
                CustomerControllerSettings custom =
                    new CustomerControllerSettings(settings);

                for (int i = 0; i < Sensors.Count; i++)
                {
                    // Entries are matched by position, and the loop stops at the shorter of the
                    // two lists. Extra stored entries are ignored, and extra sensors keep their
                    // defaults.
                    if (custom.Sensors.Count <= i)
                        break;

                    // Accept user names.
                    if (!String.IsNullOrEmpty(custom.Sensors[i].Name))
                        Sensors[i].Name = custom.Sensors[i].Name;

                    // Displaying
                    Sensors[i].ValueBarType = custom.Sensors[i].ValueBarType;

                    // ValueBarType is always copied, while names and colours are copied only when
                    // the stored string is non-empty, so blank stored values keep the current
                    // ones.
                    if (!String.IsNullOrEmpty(custom.Sensors[i].ValueBarColor))
                        Sensors[i].ValueBarColor = custom.Sensors[i].ValueBarColor;

                    if (!String.IsNullOrEmpty(custom.Sensors[i].ValueBarMarkerColor))
                        Sensors[i].ValueBarMarkerColor = custom.Sensors[i].ValueBarMarkerColor;

                    if (!String.IsNullOrEmpty(custom.Sensors[i].ValueBarBgColor))
                        Sensors[i].ValueBarBgColor = custom.Sensors[i].ValueBarBgColor;

                    if (!String.IsNullOrEmpty(custom.Sensors[i].ValueBarColorBgColor))
                        Sensors[i].ValueBarColorBgColor = custom.Sensors[i].ValueBarColorBgColor;

                    if (!String.IsNullOrEmpty(custom.Sensors[i].ValueBarFgColor))
                        Sensors[i].ValueBarFgColor = custom.Sensors[i].ValueBarFgColor;
                }

                // Buttons follow the same positional rules as sensors.
                for (int i = 0; i < Buttons.Count; i++)
                {
                    if (custom.Buttons.Count <= i)
                        break;

                    // Accept user names.
                    if (!String.IsNullOrEmpty(custom.Buttons[i].Name))
                        Buttons[i].Name = custom.Buttons[i].Name;

                    // Displaying
                    Buttons[i].ValueBarType = custom.Buttons[i].ValueBarType;

                    if (!String.IsNullOrEmpty(custom.Buttons[i].ValueBarColor))
                        Buttons[i].ValueBarColor = custom.Buttons[i].ValueBarColor;

                    if (!String.IsNullOrEmpty(custom.Buttons[i].ValueBarMarkerColor))
                        Buttons[i].ValueBarMarkerColor = custom.Buttons[i].ValueBarMarkerColor;

                    if (!String.IsNullOrEmpty(custom.Buttons[i].ValueBarBgColor))
                        Buttons[i].ValueBarBgColor = custom.Buttons[i].ValueBarBgColor;

                    if (!String.IsNullOrEmpty(custom.Buttons[i].ValueBarColorBgColor))
                        Buttons[i].ValueBarColorBgColor = custom.Buttons[i].ValueBarColorBgColor;

                    if (!String.IsNullOrEmpty(custom.Buttons[i].ValueBarFgColor))
                        Buttons[i].ValueBarFgColor = custom.Buttons[i].ValueBarFgColor;
                }

            }
            catch (Exception ex)
            {
                // An exception part-way through leaves the earlier entries already updated. It is
                // logged and not rethrown, so RetrieveSettingsAsync still notifies subscribers.
                TalvaToLog.ApplicationLog?.LogError("apply controller settings", ex.ItsRenderException());
            }
        }

		/// <summary>
		/// Initialised with an empty delegate so RaisePropertyChanged can invoke the event without
		/// a null check, even when no handler is attached.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged = delegate { };
        private void RaisePropertyChanged(String propertyName)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public bool Equals(TalvaToDevice other)
        {
            // Two instances are equal when their DevicePath strings are equal, using an ordinal,
            // case-sensitive comparison, whatever their other state.
            // EqualityComparer<TalvaToDevice>.Default, used by List<T>.Contains and IndexOf, calls
            // this method.
            return this.DevicePath == other.DevicePath;
        }
    }
}
