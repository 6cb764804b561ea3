/*
 * Reads paging numbers from a 206 response's Content-Range and Range-Unit headers into a
 * PagingHeaderResponse.
 */
using CalviNor.ManageAPI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElviNex.Services
{
    public static class TransferClientExtensions
    {
        public const string RangeHeaderName = "Content-Range";
        public const string RangeUnitHeaderName = "Range-Unit";

        public const int StatusCodePartialContent = 206;

        public static PagingHeaderResponse GetRangeHeaderValues(this SwaggerResponse response)
        {
            if (response.StatusCode == StatusCodePartialContent 
                && response.Headers.TryGetValue(RangeHeaderName, out IEnumerable<string> ranges)
                && response.Headers.TryGetValue(RangeUnitHeaderName, out IEnumerable<string> units) ) {
                var unit = units.First();
                var range = ranges.First();
                // With unit "items" and range "items 0-9/42", removing the unit prefix leaves
                // "0-9/42", which gives From 0, To 9 and TotalItems 42. Only the first value of
                // each header is used.
                range = range.Replace(unit + " ", "");
                var divide = range.IndexOf('-');
                return new PagingHeaderResponse()
                {
                    From = int.Parse(range.Substring(0, divide)),
                    To = int.Parse(range.Substring(divide + 1, range.IndexOf('/') - divide - 1)),
                    TotalItems = int.Parse(range.Split('/')[1])
                };
            }
            // Any other status, or a missing header, gives null; malformed numbers throw from
            // int.Parse or Substring instead.
            return null;
        }

    }

    public class PagingHeaderResponse
    {
        public int From { get; set; }
        public int To { get; set; }
        public int TotalItems { get; set; }
    }

}
