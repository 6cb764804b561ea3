/*
 * Parses GPRMC sentences with GPRMCInfo and checks the negative signs for south and west, the fix
 * status, and the defaults left by empty or malformed text.
 */
using System;
using GARRILIX.HDDVR.Shared;
using Xunit;

namespace Tests
{
    public class GPRMCInfoTests
    {
        [Fact]
        public void South_and_west_are_negative()
        {
            // 4807.0380,S gives -(48 + 7.038/60) = -48.1173, and 235959.500 on 311220 parses to
            // 23:59:59.500 UTC.
            var info = new GPRMCInfo("$GPRMC,235959.500,A,4807.0380,S,01131.0000,W,10.0,270.0,311220,,");

            Assert.True(info.ActiveFix);
            Assert.Equal(-48.1173m, info.Latitude);
            Assert.True(info.Longitude < -11.5m);
            Assert.Equal(new DateTimeOffset(2020, 12, 31, 23, 59, 59, 500, TimeSpan.Zero), info.DateTime);
            Assert.Equal(270.0m, info.TrackAngleTrueDegrees);
        }

        [Fact]
        public void A_sentence_without_a_fix_is_not_active()
        {
            Assert.False(new GPRMCInfo("$GPRMC,120005.000,V,4807.0380,N,01131.0000,E,0.0,0.0,050321,,").ActiveFix);
        }

        /// <summary>
        /// An empty string, NUL padding alone and a sentence cut off after its time each leave
        /// every field at its default.
        /// </summary>
        [Theory]
        [InlineData("")]
        [InlineData("\0\0\0\0")]
        [InlineData("$GPRMC,120005.000")]
        public void An_empty_or_malformed_sentence_leaves_the_defaults(string sentence)
        {
            var info = new GPRMCInfo(sentence);

            Assert.False(info.ActiveFix);
            Assert.Equal(0m, info.Latitude);
            Assert.Equal(0m, info.Longitude);
            Assert.Equal(default, info.DateTime);
        }
    }
}
