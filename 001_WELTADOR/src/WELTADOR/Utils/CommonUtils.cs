/*
 * Static helpers that turn millisecond Unix timestamps into local time or text, map a unit index
 * to its name, and format a weight string with a fixed number of decimals.
 */
using System;
using System.Globalization;

namespace WELTADOR.Utils
{
    public class CommonUtils
    {
        private static readonly string[] UomDict = { "mg", "g", "kg", "t" };

        /// <summary>
        /// 毫秒时间戳转本地时间
        /// </summary>
        public static DateTime timestamp2DateTime(long timestamp)
        {
            // For example, 0 is midnight of 1970-01-01 UTC, shown in the machine's time zone.
            return DateTimeOffset.FromUnixTimeMilliseconds(timestamp).LocalDateTime;
        }

        public static string timestamp2DateTimeString(long timestamp)
        {
            return timestamp2DateTime(timestamp).ToString("yyyy-MM-dd HH:mm:ss");
        }

        /// <summary>
        /// 单位字典值转单位名称
        /// </summary>
        public static string convertUomDict(int uom)
        {
            // 0 gives "mg" and 2 gives "kg"; -1 or 4 give an empty string.
            return uom >= 0 && uom < UomDict.Length ? UomDict[uom] : "";
        }

        /// <summary>
        /// 按天平小数位数输出重量
        /// </summary>
        public static string PrintActualUnit(string weight, int decimalNum)
        {
            decimal value;
            // Parsing uses '.' as the decimal point, so text such as "12,5" fails and is returned
            // unchanged.
            if (!decimal.TryParse(weight, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                return weight;
            // "1.23456" with 2 gives "1.23", and a negative count acts as 0, so "1.26" gives "1".
            return value.ToString("F" + Math.Max(decimalNum, 0), CultureInfo.InvariantCulture);
        }
    }
}
