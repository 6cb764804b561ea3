/*
 * Produces a ready-filled RequestListViewModel as the result of a WPF DataSourceProvider query, so
 * a view bound to it shows two requests without calling any service. The query completes at once
 * inside BeginQuery.
 */
using CalviNor.ManageAPI;
using System;
using System.Collections.ObjectModel;
using System.Windows.Data;

namespace ElviNex.Controls.RequestList
{
    class SampleCreateRequestViewModelDataProvider : DataSourceProvider
    {
        private RequestListViewModel GenerateSampleData()
        {
            var model = new RequestListViewModel()
            {
                Requests = new ObservableCollection<VideoRequest>
                {
                    new()
                    {
                        // The first request has a Completed time and two transfers, and the second
                        // has neither, giving one finished row and one open row. All dates are
                        // relative to the current UTC time.
                        Id = "1",
                        Cameras = "1,2",
                        Created = DateTime.UtcNow.AddDays(-10),
                        DesiredStart = DateTime.UtcNow.AddDays(-6),
                        DesiredStop = DateTime.UtcNow.AddDays(-6).AddMinutes(10),
                        Completed = DateTime.UtcNow,
                        Transfers = 2,
                        DeviceId = 1,
                        DeviceUnitId = "GARRILIX 1",
                        DeviceSerial = "1609S8HD100",
                        Requestor = "Sam Tester"
                    },
                    new()
                    {
                        Id = "2",
                        Cameras = "1,2,3,4,5",
                        Created = DateTime.UtcNow.AddDays(-10),
                        DesiredStart = DateTime.UtcNow.AddDays(-2),
                        DesiredStop = DateTime.UtcNow.AddDays(-2).AddMinutes(10),
                        DeviceId = 1,
                        DeviceUnitId = "GARRILIX 2",
                        DeviceSerial = "1610S8HD100",
                        Requestor = "Pat Tester"
                    }
                },
                DeviceId = 1
            };
            // RequestsView is set after the initializer because the default view must wrap the
            // Requests collection that the initializer created.
            model.RequestsView = CollectionViewSource.GetDefaultView(model.Requests);
            // The pager is built with null dependencies and shows items 0 to 49 of a total of 2.
            model.PagingContent = new Controls.ListPager.ListPagerViewModel(null, null)
            {
                From = 0,
                To = 49,
                TotalCount = 2
            };
            return model;
        }

        /// <summary>
        /// Sealed override that finishes the query synchronously with the sample model.
        /// </summary>
        protected override sealed void BeginQuery()
        {
            OnQueryFinished(GenerateSampleData());
        }
    }
}
