/*
 * Checks how a recording's file name gives its date and series: an undashed date and time means
 * 800-series, a dashed one means 700-series, and a name with neither gives no date and no series.
 */
using System;
using DordeDor.Extensions;
using Xunit;

namespace Tests
{
    public class FileInfoExtensionsTests
    {
        [Fact]
        public void An_undashed_name_is_800_series()
        {
            // The date comes back at midnight; the time of day in the name is dropped.
            Assert.Equal(new DateTime(2021, 3, 5), "1_20210305-120000.avi".GetDate());
            Assert.True("1_20210305-120000.avi".Is800Series());
            Assert.False("1_20210305-120000.avi".Is700Series());
        }

        [Fact]
        public void A_dashed_name_is_700_series()
        {
            Assert.Equal(new DateTime(2021, 3, 5), "1_2021-03-05-12-00-00.avi".GetDate());
            Assert.True("1_2021-03-05-12-00-00.avi".Is700Series());
            Assert.False("1_2021-03-05-12-00-00.avi".Is800Series());
        }

        [Fact]
        public void A_name_without_a_date_is_neither()
        {
            Assert.Null("1_backup-copy.avi".GetDate());
            Assert.False("1_backup-copy.avi".Is700Series());
            Assert.False("1_backup-copy.avi".Is800Series());
        }
    }
}
