/*
 * Holds the four display text lines for one sensor; each starts empty until an update fills it.
 */
namespace TalvaTo.Tarmac.Statistics.PlugIn;

public class SensorStatistics
{
	public string SensorExtraTextLine1 { get; set; } = string.Empty;
	public string SensorExtraTextLine2 { get; set; } = string.Empty;
	public string SensorExtraTextLine3 { get; set; } = string.Empty;
	public string SensorExtraTextLine4 { get; set; } = string.Empty;
}
