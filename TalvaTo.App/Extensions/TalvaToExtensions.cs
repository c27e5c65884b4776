using System;

namespace TalvaTo.App.Extensions
{
    public static class TalvaToExtensions
    {
        /// <summary>
        /// The value bars run from 0 to BAR_MAXIMUM.
        /// </summary>
        public const UInt32 BAR_MAXIMUM = 1000;

        /// <summary>
        /// Maps a usage value proportionally onto the bar: 0 gives 0, the logical maximum gives
        /// BAR_MAXIMUM, and values above the maximum are held at BAR_MAXIMUM.
        /// </summary>
        public static UInt32 ConvertUsageValueToBarLinearValue(UInt32 usageValue, UInt32 logicalMaximum)
        {
            if (logicalMaximum == 0) return 0;
            UInt64 value = Math.Min(usageValue, logicalMaximum);
            return (UInt32)(value * BAR_MAXIMUM / logicalMaximum);
        }

        /// <summary>
        /// Maps a usage value onto the bar on a logarithmic scale, log(1 + value) against
        /// log(1 + maximum), so small values move the bar more than large ones.
        /// </summary>
        public static UInt32 ConvertUsageValueToBarLogarithmicValue(UInt32 usageValue, UInt32 logicalMaximum)
        {
            if (logicalMaximum == 0) return 0;
            double value = Math.Min(usageValue, logicalMaximum);
            return (UInt32)Math.Round(Math.Log(1.0 + value) / Math.Log(1.0 + logicalMaximum) * BAR_MAXIMUM);
        }
    }
}
