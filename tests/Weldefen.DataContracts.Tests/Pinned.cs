using System;
using System.Globalization;
using System.Threading;

namespace Weldefen.DataContracts.Tests
{
    /// <summary>
    /// Pins the culture to the invariant one and the local time zone to Asia/Seoul (+09:00, no
    /// daylight saving time) for results that depend on them. The zone is read from TZ, as Mono
    /// does on Linux.
    /// </summary>
    static class Pinned
    {
        public static readonly TimeSpan LocalOffset = TimeSpan.FromHours(9);

        static Pinned()
        {
            System.Environment.SetEnvironmentVariable("TZ", "Asia/Seoul");
            TimeZoneInfo.ClearCachedData();
        }

        public static void CultureAndZone()
        {
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
            CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.InvariantCulture;
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;
            if (TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow) != LocalOffset)
            {
                throw new InvalidOperationException("The local time zone could not be pinned to +09:00.");
            }
        }
    }
}
