/*
 * Implements a host plug-in that shows statistics text under each controller and sensor. On
 * initialize it stores the host, creates its own subfolder, and checks a license key file there
 * through the host. Each UpdatePlugIn call runs only when the plug-in is enabled and authorized.
 * It queries the host for every controller and sensor, formats the values into text lines, and
 * swaps in a freshly built list. The Get...ExtraTextLine methods read from the last list built and
 * return empty text for any index they cannot find. SetLicense writes a new key and validates it
 * again, enabling the plug-in on success.
 */
namespace TalvaTo.Tarmac.Statistics.PlugIn;

using TalvaTo.Tarmac.PlugIns;
using System.Globalization;

public class StatisticsPlugIn : ITarmacPlugInInterface
{
	#region Private Fields

	/// <summary>
	/// Replaced as a whole by each UpdatePlugIn; it stays empty until the first update, so every
	/// getter returns empty text before then.
	/// </summary>
	private List<ControllerStatistics> ControllerStatistics { get; set; } = new List<ControllerStatistics>();
	private string Name { get; } = "Statistics";

	public ITarmacHostInterface HostInterface { get; private set; }
	public string PlugInPath { get; private set; }
	/// <summary>
	/// Starts false; only SetIsEnabled or a successful SetLicense turns it on.
	/// </summary>
	private bool IsPlugInEnabled { get; set; }
	private bool IsPlugInAuthorized { get; set; }	
	#endregion Private Fields

	#region Public Methods

	public string GetControllerExtraTextLine1(int controllerIndex)
	{
		// An index outside the last snapshot is caught and returned as empty text instead of
		// throwing into the host.
		try
		{
			return this.ControllerStatistics[controllerIndex].ControllerExtraTextLine1;
		}
		catch (Exception) { return string.Empty; }
	}

	public string GetControllerExtraTextLine2(int controllerIndex)
	{
		try
		{
			return this.ControllerStatistics[controllerIndex].ControllerExtraTextLine2;
		}
		catch (Exception) { return string.Empty; }
	}

	public List<TarmacMenuItem> GetSensorActionMenuItems(int controllerIndex, int sensorIndex)
	{
		return new List<TarmacMenuItem>();
	}

	public string GetSensorExtraTextLine1(int controllerIndex, int sensorIndex)
	{
		try
		{
			// Both indices must fall within the last snapshot; a miss on either one yields empty
			// text.
			return this.ControllerStatistics[controllerIndex].Sensors[sensorIndex].SensorExtraTextLine1;
		}
		catch (Exception) { return string.Empty; }
	}

	public string GetSensorExtraTextLine2(int controllerIndex, int sensorIndex)
	{
		try
		{
			return this.ControllerStatistics[controllerIndex].Sensors[sensorIndex].SensorExtraTextLine2;
		}
		catch (Exception) { return string.Empty; }
	}

	public string GetSensorExtraTextLine3(int controllerIndex, int sensorIndex)
	{
		try
		{
			return this.ControllerStatistics[controllerIndex].Sensors[sensorIndex].SensorExtraTextLine3;
		}
		catch (Exception) { return string.Empty; }
	}

	public string GetSensorExtraTextLine4(int controllerIndex, int sensorIndex)
	{
		try
		{
			return this.ControllerStatistics[controllerIndex].Sensors[sensorIndex].SensorExtraTextLine4;
		}
		catch (Exception) { return string.Empty; }
	}

	private bool ValidatePlugInIsAuthorized()
	{
		// A missing or unreadable key file, or an exception from the host, leaves the plug-in
		// unauthorized.
		try
		{
			string licenseKey = File.ReadAllText(Path.Combine(this.PlugInPath, "license.key"));
			return this.HostInterface.ValidateLicense(licenseKey, "Statistics");
		}
		catch (Exception) { }
		return false;
	}

	private void EnsurePlugInDirectory()
	{
		if (!Directory.Exists(this.PlugInPath))
			Directory.CreateDirectory(this.PlugInPath);
	}

	public TarmacPlugInAbility OnTarmacInitialize(ITarmacHostInterface hostInterface, string plugInPath)
	{
		this.HostInterface = hostInterface;
		// The plug-in works in its own "Statistics" subfolder of the given path, and the license
		// file lives there.
		this.PlugInPath = Path.Combine(plugInPath, this.Name);

		// Created here so that SetLicense can later write the key file into this folder.
		EnsurePlugInDirectory();
		// Authorization is decided here and is checked again only by SetLicense.
		IsPlugInAuthorized = this.ValidatePlugInIsAuthorized();

		// Declares text lines and update calls but no status bar or sensor menu, which matches the
		// empty handlers below.
		return new TarmacPlugInAbility()
		{
			Name = this.Name,
			StatusBar = false,
			SensorActionMenu = false,
			ShowSensorExtraTextLines = true,
			ShowControllerExtraTextLines = true,
			ReceiveUpdateCalls = true,
			UIDisplayChanges = true
		};
	}

	public void OnTarmacUninitialize()
	{
		//nothing to do
	}

	public void HandlePlugInSettingsMenuClick(int menuId)
	{
	}

	public void HandleSensorActionMenuClick(int controllerIndex, int sensorIndex, int menuId)
	{
	}

	public string GetStatusBarText()
	{
		return string.Empty;
	}

	public TarmacDialogResult ShowSettingsDialog(int controllerIndex, object xamlRoot)
	{
		return new TarmacDialogResult() { Success = true, ResultType = TarmacDialogResultType.Nop, Message = string.Empty };
	}

	public void LoadSettings()
	{
	}

	public bool GetIsEnabled()
	{
		return this.IsPlugInEnabled;
	}

	public void SetIsEnabled(bool status)
	{
		this.IsPlugInEnabled = status;
	}

	public bool GetIsAuthorized()
	{
		return this.IsPlugInAuthorized;
	}

	public void UpdatePlugIn()
	{
		//ALWAYS check these first before execution continues
		if (!IsPlugInEnabled || !IsPlugInAuthorized) return;

		// Two decimals for resolution and efficiency; the ".00" is stripped later, so 12.00 shows
		// as "12" while 11.50 stays.
		var culture = new CultureInfo("en-US");
		culture.NumberFormat.NumberDecimalDigits = 2;

		// Zero decimals, so raw calibration and current readings show as whole numbers grouped in
		// this culture's style.
		var noCulture = new CultureInfo("nb-NO");
		noCulture.NumberFormat.NumberDecimalDigits = 0;

		// The list is built separately and assigned only at the end, so an exception partway
		// through keeps the previous snapshot.
		var statistics = new List<ControllerStatistics>();		

		int controllerCount = this.HostInterface.GetControllerCount();
		for (int c = 0; c < controllerCount; c++)
		{
			var ctrlStats = new ControllerStatistics();
			ctrlStats.ControllerExtraTextLine1 = "Up Time: " + this.HostInterface.GetControllerUpTime(c).DalroLiaRenderTimeSpan(false);
			ctrlStats.ControllerExtraTextLine2 = $"Resolution: IN: {this.HostInterface.GetControllerInBitDepth(c)}-bit, OUT: {this.HostInterface.GetControllerOutBitDepth(c)}-bit";

			int sensorCount = this.HostInterface.GetSensorCount(c);
			for (int s = 0; s < sensorCount; s++)
			{
				var sensorStats = new SensorStatistics();
				sensorStats.SensorExtraTextLine1 = $"Calibrated [{this.HostInterface.GetSensorCalibrationMinValue(c, s).ToString("N", noCulture.NumberFormat)}, {this.HostInterface.GetSensorCalibrationMaxValue(c,s).ToString("N", noCulture.NumberFormat)}] | {this.HostInterface.GetSensorCurrentValue(c, s).ToString("N", noCulture.NumberFormat)}";
				sensorStats.SensorExtraTextLine2 = $"PGA: {this.HostInterface.GetSensorPGA(c, s)} | Rate: S:{this.HostInterface.GetSensorRate(c, s)}Hz, H:{this.HostInterface.GetSensorHidRate(c, s)}Hz";
				sensorStats.SensorExtraTextLine3 = "Effective Resolution: " + this.CalculateEffectiveResolution(c,s).ToString("N", culture.NumberFormat).Replace(".00","") + "-bit";
				sensorStats.SensorExtraTextLine4 = "Efficiency: " + this.CalculateEfficiency(c,s).ToString("N", culture.NumberFormat).Replace(".00","") + "%";
				ctrlStats.Sensors.Add(sensorStats);
			}

			statistics.Add(ctrlStats);
		}

		this.ControllerStatistics = statistics;
	}

	/// <summary>
	/// Returns log2 of the calibrated span, that is, how many bits the span covers: min 0 and max
	/// 4096 give 12.
	/// </summary>
	private double CalculateEffectiveResolution(int controllerIndex, int sensorIndex)
	{
		int sensorMin = this.HostInterface.GetSensorCalibrationMinValue (controllerIndex, sensorIndex);
		int sensorMax = this.HostInterface.GetSensorCalibrationMaxValue (controllerIndex, sensorIndex);

		double calibrateRange = sensorMax - sensorMin;
		// An empty or inverted span, as before calibration, has no resolution to show.
		if (calibrateRange <= 0)
			return 0;

		return Math.Log (calibrateRange) / Math.Log (2);
	}


	/// <summary>
	/// Gives effective bits as a percentage of the controller's output bit depth, capped at 100: 12
	/// effective bits of 16 gives 75.
	/// </summary>
	private double CalculateEfficiency(int controllerIndex, int sensorIndex)
	{
		int nativeResolution = HostInterface.GetControllerOutBitDepth (controllerIndex);

		double effectiveResolution = CalculateEffectiveResolution (controllerIndex, sensorIndex);

		if (effectiveResolution > nativeResolution)
			return 100.0;
		else
			return (effectiveResolution / nativeResolution) * 100;
	}

	#endregion Public Methods

	/// <summary>
	/// Overwrites the key file and validates it again; success also enables the plug-in, while
	/// failure leaves the enabled flag unchanged.
	/// </summary>
	public void SetLicense(string licenseKey)
	{
		File.WriteAllText(Path.Combine(PlugInPath, "license.key"), licenseKey);
		this.IsPlugInAuthorized = this.ValidatePlugInIsAuthorized();
		if (this.IsPlugInAuthorized)
			this.IsPlugInEnabled = true;
	}
}
