/*
 * Runs the API client against the in-process server from TransferServerFixture, each test reading
 * or writing through Client in the way its comment names. RequestList copies the request list's
 * loop: the pager calls StartReload, which keeps the running Reload in Loading for the test to
 * await. Reload asks for the pager's window and feeds the reported range back into the pager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CalviNor.ManageAPI;
using ElviNex.Controls.ListPager;
using ElviNex.Services;
using Xunit;

namespace Tests.ElviNex
{
    /// <summary>
    /// ElviNex's jobs through its API client against the stand-in server, each called as the view
    /// model that does the job calls it.
    /// </summary>
    public class ManageApiClientTests : IClassFixture<TransferServerFixture>
    {
        private readonly TransferServerFixture server;

        /// <summary>
        /// xUnit builds the fixture once for the class and passes the same instance to each test,
        /// so a request created by one test stays on the server for the rest.
        /// </summary>
        public ManageApiClientTests(TransferServerFixture server)
        {
            this.server = server;
        }

        [Fact]
        public async Task The_device_list_reads_status_and_health()
        {
            // DeviceListViewModel and CreateRequestViewModel.LoadDevices
            var devices = (await server.NewClient().DevicesAllAsync()).Result;

            // Devices 1 and 2 are Enabled in the fixture data and come back in that order; device
            // 3 is Disabled.
            Assert.Equal(new[] { "2203S2DRA0042", "1911H6HD0150" }, devices.Where(d => d.Status == DeviceStatus.Enabled).Select(d => d.Serial));
            Assert.True(devices.Single(d => d.Id == 3).IsDisabled);
            Assert.Equal(DeviceHealthStatus.Error, devices.Single(d => d.Id == 2).DeviceHealthStatus);
            Assert.Equal(new int?[] { 1, 2 }, devices.Single(d => d.Id == 1).CameraList.Select(c => c.CameraNumber));
        }

        [Fact]
        public async Task A_device_read_alone_carries_its_health_events()
        {
            // DeviceHealthDetailsViewModel
            var device = (await server.NewClient().DevicesAsync(2)).Result;

            // Device 2 holds one health event with one log message in the fixture data.
            var healthEvent = Assert.Single(device.DeviceHealthEvents);
            Assert.Equal(Code.CAMERA_LOST, healthEvent.EventCode);
            Assert.Equal("Camera 2 video signal lost", Assert.Single(healthEvent.HealthLogMessages).ParsedLogMessage);
            Assert.Equal(1, device.HealthEventLogMessageCount);
        }

#pragma warning disable xUnit1031 // blocking on the call is what the app does and what is tested
        [Fact]
        public void Server_info_can_be_waited_for_on_a_busy_ui_thread()
        {
            // ServerInfoService blocks on the call from the UI thread. A continuation that came back
            // to that thread would never run: this context drops it, so the wait would time out.
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(new BusyUiThreadContext());
            try
            {
                // The call starts with the dropping context current. The Wait can only succeed if
                // none of the call's continuations is posted back to that context.
                var res = server.NewClient().ServerInfoAsync();
                Assert.True(res.Wait(TimeSpan.FromSeconds(10)), "the call waited for the UI thread");
                // The first Result is the task's and the second is the response's body; 2.6.0 is
                // the serverVersion in the fixture data.
                Assert.Equal(new Version(2, 6, 0), res.Result.Result.Version);
                Assert.True(res.Result.Result.Version >= new Version(2, 5, 1));
            }
            finally
            {
                // Restored in finally, so the dropping context does not stay on the thread for
                // whatever runs there next.
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }
#pragma warning restore xUnit1031

        [Fact]
        public async Task Pages_of_requests_move_the_pager_to_the_end_and_back()
        {
            // RequestListViewModel.Reload, called back by the pager's NextPage and PreviousPage.
            var list = new RequestList(server.NewClient(), 1, perPage: 2);

            // Device 1's three requests at two a page make two pages, listed newest first: r3 and
            // r2, then r1.
            await list.Reload();
            Assert.Equal(new[] { "r3", "r2" }, list.Shown.Select(r => r.Id));
            Assert.Equal((1, 2, 3), (list.Pager.FromDisplay, list.Pager.ToDisplay, list.Pager.TotalCount));
            Assert.True(list.Pager.CanNextPage);

            list.Pager.NextPage();
            // NextPage ran StartReload, which put the running Reload in Loading; awaiting it
            // brings Shown and the pager up to date.
            await list.Loading;
            Assert.Equal(new[] { "r1" }, list.Shown.Select(r => r.Id));
            Assert.Equal((3, 3, 3), (list.Pager.FromDisplay, list.Pager.ToDisplay, list.Pager.TotalCount));
            Assert.False(list.Pager.CanNextPage);
            Assert.True(list.Shown.Single().IsComplete);

            list.Pager.PreviousPage();
            await list.Loading;
            Assert.Equal(new[] { "r3", "r2" }, list.Shown.Select(r => r.Id));
            Assert.False(list.Pager.CanPreviousPage);
        }

        [Fact]
        public async Task An_empty_list_is_a_204_exception()
        {
            // RequestListViewModel and TransferListViewModel catch it to show an empty list.
            var ex = await Assert.ThrowsAsync<MelneRoApiException>(() =>
                server.NewClient().VideoRequestAllAsync(0, 20, default, default, 20, 3, true));

            // Device 3 has no requests. The server answers 204, and the client throws instead of
            // returning an empty list.
            Assert.Equal(204, ex.StatusCode);
        }

        [Fact]
        public async Task A_created_request_is_listed_pending_on_the_whole_first_page()
        {
            // CreateRequestViewModel.Create, then the request list reloads its window.
            var client = server.NewClient();
            // The count is taken first, so the checks hold whatever requests device 2 already has
            // on the shared server.
            var list = new RequestList(client, 2, perPage: 20);
            await list.Reload();
            var before = list.Shown.Count;

            var from = new DateTime(2024, 3, 6, 8, 0, 0, DateTimeKind.Local);
            var ret = await client.VideoRequestAsync(new CreateRequestModel
            {
                Cameras = new List<int> { 2 },
                DesiredStart = from,
                DesiredStop = from.AddMinutes(5),
                DeviceId = 2,
                Requestor = "tester",
                SendEmailTo = "tester@example.com"
            });
            Assert.Equal(200, ret.StatusCode);
            await list.Reload();

            Assert.Equal(before + 1, list.Shown.Count);
            // The new request still fits on the single 20-item page, so the window runs from 1 to
            // the new count.
            Assert.Equal((1, before + 1, before + 1), (list.Pager.FromDisplay, list.Pager.ToDisplay, list.Pager.TotalCount));
            var request = list.Shown.First();
            Assert.Equal(ret.Result.Id, request.Id);
            Assert.Equal(new DateTimeOffset(from), request.DesiredStart);
            // Camera 2 of device 2 is named Door in the fixture data, and the list shows the name,
            // not the number.
            Assert.Equal("Door", request.Cameras);
            Assert.Equal("tester@example.com", request.SendEmailTo);
            Assert.False(request.IsComplete);
        }

        [Fact]
        public async Task A_group_expands_into_its_own_transfers()
        {
            // TransferListViewModel.Reload lists the groups; TransferGroupViewModel expands one.
            var client = server.NewClient();
            var groups = (await client.GroupsAsync(0, 10, null, null, 10, 1)).Result;
            // The data's two date forms, 20240305-0900 and 240304-22, parse to the 09:00 and 22:00
            // GroupDates asserted here, latest first.
            Assert.Equal(new DateTime(2024, 3, 5, 9, 0, 0), groups.First().GroupDate);
            Assert.Equal(new DateTime(2024, 3, 4, 22, 0, 0), groups.Last().GroupDate);

            var stopArm = groups.Single(g => g.Group == "StopArm");
            // The group's own device, date, group name and request id select its transfers;
            // StopArm has no request id in the data.
            var transfers = (await client.TransfersAsync(stopArm.DeviceId, stopArm.Date, stopArm.Group, stopArm.RequestId)).Result;

            // StopArm holds one file, so ItemCount and the transfer count are both 1, and its
            // serial comes from device 1.
            Assert.Equal(stopArm.ItemCount, transfers.Count);
            Assert.Equal("1_20240305-091500.avi", transfers.Single().Filename);
            Assert.Equal("2203S2DRA0042", transfers.Single().DeviceSerial);
        }

        /// <summary>
        /// A device's request list as RequestListViewModel fills it: its pager starts at 0..20 and
        /// calls Reload back, which asks for the pager's window and updates it from the answer.
        /// </summary>
        private sealed class RequestList
        {
            private readonly Client client;
            private readonly int deviceId;

            public RequestList(Client client, int deviceId, int perPage)
            {
                this.client = client;
                this.deviceId = deviceId;
                // Both callbacks reload. Reload reads From and To after the pager has already
                // moved them, as the second page's r1 shows, so one method serves both directions.
                Pager = new ListPagerViewModel(StartReload, StartReload) { From = 0, To = 20, PerPage = perPage };
            }

            public ListPagerViewModel Pager { get; }

            public ICollection<VideoRequest> Shown { get; private set; }

            public Task Loading { get; private set; }

            /// <summary>
            /// Keeping the task in Loading lets the test await a reload that the pager started.
            /// </summary>
            private Task StartReload() => Loading = Reload();

            public async Task Reload()
            {
                var response = await client.VideoRequestAllAsync(Pager.From, Pager.To, default, default, Pager.PerPage, deviceId, true);
                Shown = response.Result;
                // The pager's From, To and total come from the range the answer reports, not from
                // the window that was asked for.
                Pager.Update(response.GetRangeHeaderValues());
            }
        }

        private sealed class BusyUiThreadContext : SynchronizationContext
        {
            /// <summary>
            /// Posted and sent callbacks are dropped without running, like a UI thread that never
            /// gets to them.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state) { }

            public override void Send(SendOrPostCallback d, object state) { }
        }
    }
}
