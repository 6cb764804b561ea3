/*
 * Reads a date from a file name string after skipping its first two characters, accepting dashed
 * yyyy-MM-dd or compact yyyyMMdd with invariant culture; GetDate tries dashed first, and each
 * Is…Series method tests one form.
 */
using System;
using System.Globalization;

namespace DordeDor.Extensions
{
    public static class FileInfoExtensions
    {
        public static DateTime? GetDate(this string filename)
        {
            filename = filename.Substring(2);
            // Example: "ab2021-03-04.txt" becomes "2021-03-04.txt", index 4 is '-', and the first
            // ten characters parse as 4 March 2021.
            if (filename[4] == '-' && DateTime.TryParseExact(filename.Substring(0, 10), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var result))
                return result;

            // Example: "ab20210304" yields "20210304", which parses as 4 March 2021.
            if (DateTime.TryParseExact(filename.Substring(0, 8), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
                return result;
            return null;
        }

        public static bool Is700Series(this string filename)
        {
            filename = filename.Substring(2);
            if (filename[4] == '-' && DateTime.TryParseExact(filename.Substring(0, 10), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out _))
                return true;

            return false;
        }

        public static bool Is800Series(this string filename)
        {
            filename = filename.Substring(2);
            // A dashed name fails here, since "2021-03-" is not yyyyMMdd.
            if (DateTime.TryParseExact(filename.Substring(0, 8), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out _))
                return true;

            return false;
        }
    }
}
