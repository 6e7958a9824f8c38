/*
 * Converts between DateTime and a uint count of whole seconds since the Unix epoch, ignoring
 * DateTime.Kind.
 */
using System;
namespace Configurator.FbCompiler
{
    public static class DateTimeExt
    {
        private static DateTime StartTime = new DateTime(1970, 01, 01);
        public static uint ToUnixTime(this DateTime d)
        {
            // The cast drops any fractional second.
            return (uint)((d - StartTime).TotalSeconds);
        }
        public static DateTime FromUnixTime(this uint i)
        {
            // TimeSpan takes seconds as an int, so larger values are added as two spans.
            if (i <= int.MaxValue)
            {
                return StartTime + new TimeSpan(0, 0, 0, (int)i, 0);
            }
            else
                return StartTime + (new TimeSpan(0, 0, 0, (int)i - int.MaxValue, 0)) + (new TimeSpan(0, 0, 0, int.MaxValue, 0));
        }
    }
}
