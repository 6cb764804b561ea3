/*
 * Checks ElviNex rules that need no server, each through the public members the app uses. Serials
 * go through DeviceHelpers for both the type and the image URI. The pager is driven by Update,
 * NextPage and PreviousPage, with counting callbacks. The date range is read off VideoRequest, and
 * the validation is read through a ValidatedViewModel's indexer, Error and IsValid. Two private
 * forms at the end carry the EmailAddressIf attribute, one naming a real switch property and one
 * naming a missing one.
 */
using System;
using System.Threading.Tasks;
using CalviNor.ManageAPI;
using ElviNex.Controls.ListPager;
using ElviNex.DeviceTypeImage;
using ElviNex.Services;
using ElviNex.Validation;
using Xunit;

namespace Tests.ElviNex
{
    /// <summary>
    /// The rules that ElviNex's jobs rest on: a recorder's type from its serial, the pager's
    /// window, a request's date range and the conditional e-mail check of the request form.
    /// </summary>
    public class ElviNexRulesTests
    {
        /// <summary>
        /// Different types can share an image: DR200 and DR both give dr-200-tr.png, and PD1900 and
        /// Hybrid8chDVR both give dvr-900.png.
        /// </summary>
        [Theory]
        [InlineData("1609S8HD001", DeviceType.PD1800, "dvr-8xx.png")]
        [InlineData("2203S2DRA0042", DeviceType.DR200, "dr-200-tr.png")]
        [InlineData("1911H6HD0150", DeviceType.PD1900, "dvr-900.png")]
        [InlineData("2203S2DRB0001", DeviceType.DR, "dr-200-tr.png")]
        [InlineData("2001H9HD0007", DeviceType.Hybrid8chDVR, "dvr-900.png")]
        [InlineData("2101B4CX017", DeviceType.BC4, "bc-4.png")]
        // A named code wins over "B4" at characters five and six.
        [InlineData("1234B4S8HD", DeviceType.PD1800, "dvr-8xx.png")]
        public void A_serial_tells_the_type_and_its_image(string serial, DeviceType type, string image)
        {
            Assert.Equal(type, DeviceHelpers.DetermineFromSerialNumber(serial));
            Assert.Equal("pack://application:,,,/Resources/Images/" + image, DeviceHelpers.GetImagePath(serial));
        }

        /// <summary>
        /// An unknown or missing serial gives a null type, and the image path is an empty string
        /// rather than null.
        /// </summary>
        [Theory]
        [InlineData(null)]
        [InlineData("")]
        // "B4" at characters five and six counts only past six characters.
        [InlineData("1234B4")]
        [InlineData("2203X1YZ0042")]
        public void An_unknown_serial_has_no_type_and_no_image(string serial)
        {
            Assert.Null(DeviceHelpers.DetermineFromSerialNumber(serial));
            Assert.Equal("", DeviceHelpers.GetImagePath(serial));
        }

        [Fact]
        public void The_pager_steps_through_a_total_and_back()
        {
            var pages = 0;
            // The counter goes up on each next-page callback and down on each previous-page one,
            // so its value shows which callbacks the pager ran.
            var pager = new ListPagerViewModel(() => { pages++; return Task.CompletedTask; }, () => { pages--; return Task.CompletedTask; });
            pager.Update(new PagingHeaderResponse { From = 0, To = 19, TotalItems = 45 });
            // 45 items at 20 a page round up to 3 pages. The window 0..19 is shown as items 1 to
            // 20, and the last page's window is 40..45, ending at the total.
            Assert.Equal(3, pager.TotalPages);
            Assert.Equal((1, 20), (pager.FromDisplay, pager.ToDisplay));
            Assert.False(pager.CanPreviousPage);

            pager.NextPage();
            pager.NextPage();
            Assert.Equal((3, 40, 45), (pager.CurrentPage, pager.From, pager.To));
            Assert.False(pager.CanNextPage);
            // The two NextPage calls ran the next callback twice. The PreviousPage below runs the
            // other callback once, bringing the counter to 1.
            Assert.Equal(2, pages);

            pager.PreviousPage();
            Assert.Equal((2, 20, 40), (pager.CurrentPage, pager.From, pager.To));
            Assert.True(pager.CanNextPage);
            Assert.True(pager.CanPreviousPage);
            Assert.Equal(1, pages);
        }

        [Fact]
        public void An_empty_answer_leaves_one_page_shown_from_zero()
        {
            // What the request and transfer lists set on a 204.
            var pager = new ListPagerViewModel(() => Task.CompletedTask, () => Task.CompletedTask);
            pager.Update(new PagingHeaderResponse { From = 0, To = 0, TotalItems = 0 });

            // With no items the pager still counts one page, and it shows 0 to 0 rather than 1 to
            // 0.
            Assert.Equal(1, pager.TotalPages);
            Assert.Equal((0, 0), (pager.FromDisplay, pager.ToDisplay));
            Assert.False(pager.CanNextPage);
        }

        [Fact]
        public void A_request_without_a_start_or_an_end_shows_the_part_it_has()
        {
            // The request lists' date range column.
            var at = new DateTimeOffset(2024, 3, 6, 8, 0, 0, TimeSpan.Zero);
            // The expected text is the instant in local time in the short "g" format, so the
            // expectation follows the machine's time zone and culture.
            var local = new DateTimeOffset(at.LocalDateTime).ToString("g");

            // A missing part leaves its side of the " - " separator empty; the separator itself is
            // kept.
            Assert.Equal(local + " - ", new VideoRequest { DesiredStart = at }.DateRange);
            Assert.Equal(" - " + local, new VideoRequest { DesiredStop = at }.DateRange);
        }

        [Fact]
        public void The_email_is_checked_only_while_notification_is_on()
        {
            // The address is malformed, but nothing is reported while SendEmailNotification
            // differs from the true value the attribute waits for.
            var form = new RequestForm { NotificationEmail = "not an address" };
            Assert.Null(form[nameof(RequestForm.NotificationEmail)]);
            Assert.True(form.IsValid);

            form.SendEmailNotification = true;
            // The indexer gives the property's message, and Error reports the same message for the
            // whole form.
            Assert.Equal("Email is not valid.", form[nameof(RequestForm.NotificationEmail)]);
            Assert.Equal("Email is not valid.", form.Error);
            Assert.False(form.IsValid);

            form.NotificationEmail = "dispatch@example.com";
            Assert.Null(form.Error);
            Assert.True(form.IsValid);
        }

        [Fact]
        public void An_unknown_switch_property_always_fails()
        {
            // The attribute names "SendEmail", which this form lacks, so a well-formed address
            // still fails.
            var form = new MisspelledForm { NotificationEmail = "dispatch@example.com" };

            Assert.NotNull(form[nameof(MisspelledForm.NotificationEmail)]);
            Assert.False(form.IsValid);
        }

        private class RequestForm : ValidatedViewModel
        {
            [EmailAddressIf(nameof(SendEmailNotification), true, ErrorMessage = "Email is not valid.")]
            public string NotificationEmail { get; set; }

            public bool SendEmailNotification { get; set; }
        }

        private class MisspelledForm : ValidatedViewModel
        {
            [EmailAddressIf("SendEmail", true)]
            public string NotificationEmail { get; set; }
        }
    }
}
