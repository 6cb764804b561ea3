using System;

namespace GARRILIX.HDDVR.Shared
{
    public static class AVIExtractorHelpers
    {
        /// <summary>
        /// Seconds since 1970-01-01 UTC, returned as a UTC DateTime.
        /// </summary>
        public static DateTime UnixTimeStampToDateTime(uint unixTimeStamp)
        {
            return DateTime.UnixEpoch.AddSeconds(unixTimeStamp);
        }
    }
}
