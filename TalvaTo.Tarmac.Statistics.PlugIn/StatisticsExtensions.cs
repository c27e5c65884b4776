/*
 * Renders a TimeSpan as readable text: years and days, then hours, then a minutes:seconds tail
 * with optional milliseconds.
 */
namespace TalvaTo.Tarmac.Statistics.PlugIn;

using System.Text;

internal static class StatisticsExtensions
{
	internal static string DalroLiaRenderTimeSpan(this TimeSpan ts, bool includeMilliseconds)
	{
		StringBuilder sb = new StringBuilder();
		if (ts.Days > 0)
		{
			// Years are whole 365-day blocks with no leap days, so 400 days renders as "1 year 35
			// days".
			long years = ts.Days / 365;
			long days = ts.Days - (years * 365);

			if (years > 0)
			{
				if (years == 1)
					sb.Append($"{years} year ");
				else
					sb.Append($"{years} years ");
			}

			if (days > 0)
			{
				if (days == 1)
					sb.Append($"{days} day ");
				else
					sb.Append($"{days} days ");
			}
		}

		// Units that are zero are skipped, so 90 seconds renders as "01:30" and 65 minutes as "1
		// hour 05:00".
		if (ts.Hours > 0)
		{
			if (ts.Hours == 1)
				sb.Append($"{ts.Hours} hour ");
			else
				sb.Append($"{ts.Hours} hours ");
		}

		sb.Append($"{ts.Minutes.ToString("D2")}:{ts.Seconds.ToString("D2")}");

		if (includeMilliseconds)
			sb.Append($".{ts.Milliseconds.ToString("D3")}");

		return sb.ToString();
	}
}
