/*
 * Holds one controller's two display text lines and the text lines of each of its sensors.
 */
namespace TalvaTo.Tarmac.Statistics.PlugIn;

public class ControllerStatistics
{
	public List<SensorStatistics> Sensors { get; set; } = new List<SensorStatistics>();
	public string ControllerExtraTextLine1 { get; set; } = string.Empty;
	public string ControllerExtraTextLine2 { get; set; } = string.Empty;
}
