/*
 * Formats a byte count in binary units and drops the remainder, so 1536 gives "1 KB"; a negative
 * value prints as bytes.
 */
using Serilog;

namespace ElviNex.Services;

public static class LongExtensions
{
    public static string PrettyPrintBytes(this long len)
    {
        if (len < 1024)
            return $"{len} B";
        if (len < 1048576)
            return $"{len >> 10} KB";
        if (len < 1073741824)
            return $"{len >> 20} MB";
        return $"{len >> 30} GB";
    }
}
