/*
 * Maps a device serial number to a DeviceType by substring tests, and maps that type to a packaged
 * image URI.
 */
using System;
using System.Linq;

namespace ElviNex.DeviceTypeImage
{
    public static class DeviceHelpers
    {
        /// <summary>
        /// Unrecognised or empty serials give an empty string; DR shares DR200's image, and
        /// Hybrid8chDVR shares PD1900's.
        /// </summary>
        public static string GetImagePath(string serial)
        {
            DeviceType? dType = DetermineFromSerialNumber(serial);
            if (dType == DeviceType.DR200)
                return @"pack://application:,,,/Resources/Images/dr-200-tr.png";
            else if (dType == DeviceType.PD1900)
                return @"pack://application:,,,/Resources/Images/dvr-900.png";
            else if (dType == DeviceType.PD1800)
                return @"pack://application:,,,/Resources/Images/dvr-8xx.png";
            else if (dType == DeviceType.BC4)
                return @"pack://application:,,,/Resources/Images/bc-4.png";
            else if (dType == DeviceType.DR)
                return @"pack://application:,,,/Resources/Images/dr-200-tr.png";
            else if (dType == DeviceType.Hybrid8chDVR)
                return @"pack://application:,,,/Resources/Images/dvr-900.png";
            else
                return "";
        }

        /// <summary>
        /// The tests run in a fixed order, and the first match wins, using case-sensitive Contains;
        /// for example, "1609S8HD100" gives PD1800 from "S8HD". Null or empty input gives null.
        /// </summary>
        public static DeviceType? DetermineFromSerialNumber(string serial) {
            if (String.IsNullOrEmpty(serial)) {
                return null;
            }
            if (serial.Contains("S8HD")) {
                return DeviceType.PD1800;
            }
            if (serial.Contains("S2DRA"))
            {
                return DeviceType.DR200;
            }
            if (serial.Contains("H6HD"))
            {
                return DeviceType.PD1900;
            }
            if (serial.Contains("S2DRB"))
            {
                return DeviceType.DR;
            }
            if (serial.Contains("H9HD"))
            {
                return DeviceType.Hybrid8chDVR;
            }
            // The BC4 test is positional: the serial must be longer than six characters, have "B4"
            // at indexes 4 and 5 (e.g. "1234B4X"), and match none of the earlier substrings.
            if (serial.Length > 6 && serial.Substring(4,2) == "B4")
                return DeviceType.BC4;
            return null;
        }


    }
}
