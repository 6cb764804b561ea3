/*
 * Supplies a hand-built TransferListViewModel as the data for a WPF DataSourceProvider, without
 * contacting any server. GenerateSampleData fills in three transfer groups, a default collection
 * view over them and a pager. BeginQuery passes that object straight to OnQueryFinished, so each
 * query builds a fresh copy and returns it synchronously. The groups are created with a null
 * TransferClientFactory, so none of them can load transfers from a server.
 */
using Newtonsoft.Json;
using CalviNor.ManageAPI;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Windows.Data;
using System.Text.Json.Serialization;
using System.Windows.Automation.Provider;
using System.Collections.ObjectModel;
using ElviNex.Controls;
using ElviNex.Controls.ListPager;

namespace ElviNex.Controls.TransferList
{
    class SampleTransferListViewModelDataProvider : DataSourceProvider
    {
        private TransferListViewModel GenerateSampleData()
        {
            // Uses the parameterless TransferListViewModel constructor, which sets no factory,
            // display name, pager or Activated handler, so the view and pager are filled in below
            // by hand. Each group is either marked TransfersLoading or already given Transfers, so
            // ExpandedInternal's guard skips the fetch and never reaches the null factory.
            var result = new TransferListViewModel() { Transfers = new System.Collections.ObjectModel.ObservableCollection<TransferGroupViewModel>()
            {
                new TransferGroupViewModel(null)
                {
                    // This group has RequestId "23", so TransferType shows "Request" and ItemColor
                    // is green. The next group has no RequestId and group "StopArm", so it is
                    // orange. The third is an "Alarm" without a RequestId, so it is red.
                    TransferGroup = new TransferGroup()
                    {
                        Date = "2018-10-20",
                        DeviceId = 1,
                        DeviceSerial = "1609S8HD100",
                        Group = "Alarm",
                        ItemCount = 6,
                        RequestId = "23",
      DeviceUnitId = "GARRILIX 10"
                    },
                    IsExpanded = false,
                    TransfersLoading = true
                },
                new TransferGroupViewModel(null) {
                    TransferGroup = new TransferGroup()
                    {
                        Date = "2018-10-20",
                        DeviceId = 1,
                        DeviceSerial = "1609S8HD100",
                        Group = "StopArm",
                        ItemCount = 6,
       DeviceUnitId = "GARRILIX 10"
                    },
                    IsExpanded = false,
                    TransfersLoading = true,
                },
                new TransferGroupViewModel(null) {
                    TransferGroup = new TransferGroup()
                    {
                        Date = "2018-10-22",
                        DeviceId = 1,
                        DeviceSerial = "1609S8HD100",
                        Group = "Alarm",
                        ItemCount = 4,
     DeviceUnitId = "GARRILIX 10"
                    },
                    IsExpanded = true,
                    TransfersLoading = false,
                    IsLoaded = true,
                    Transfers = new List<TransferItemDisplay>()
                    {
                        new TransferItemDisplay()
                        {
                          // All four items share serial "1609S8HD100", which contains "S8HD".
                          // DetermineFromSerialNumber therefore returns PD1800 rather than BC4,
                          // and this group's OpenInPlayerVisible is true.
                          Id = 234,
                          Completed = DateTime.UtcNow.AddDays(-1),
                          DeviceId = 1,
                          DeviceSerial = "1609S8HD100",
                          ContentLength = 123244242,
                          Filename = "1_GARRILIX10_20201023-234423.avi",
                                TransferTimeSeconds = 234
                            },
                            new TransferItemDisplay()
                            {
                                Id = 234,
                                Completed = DateTime.UtcNow.AddDays(-1),
                                DeviceId = 1,
                                DeviceSerial = "1609S8HD100",
                                ContentLength = 123244242,
                                Filename = "2_GARRILIX10_20201023-234423.avi",
                                TransferTimeSeconds = 234
                            },
                            new TransferItemDisplay()
                            {
                                Id = 234,
                                Completed = DateTime.UtcNow.AddDays(-1),
                                DeviceId = 1,
                                DeviceSerial = "1609S8HD100",
                                ContentLength = 123244242,
                                Filename = "3_GARRILIX10_20201023-234423.avi",
                                TransferTimeSeconds = 234
                            },
                        new TransferItemDisplay()
                        {
                          Id = 234,
                          Completed = DateTime.UtcNow.AddDays(-1),
                          DeviceId = 1,
                          DeviceSerial = "1609S8HD100",
                          ContentLength = 123244242,
                          Filename = "4_GARRILIX10_20201023-234423.avi",
                                TransferTimeSeconds = 234
                            }
                        }
                    } }
            };
            // GetDefaultView returns the shared default view for the Transfers collection, the
            // same object that a binding to that collection would use.
            result.TransfersView = CollectionViewSource.GetDefaultView(result.Transfers);

            // Both pager callbacks are null here, whereas the real constructor passes Reload for
            // each; From, To and TotalCount are fixed display values.
            result.PagingContent = new ListPagerViewModel(null, null)
            {
                From = 0,
                To = 49,
                TotalCount = 1
            };

            return result;
        }
        /// <summary>
        /// Sealed override of the DataSourceProvider hook. Calling OnQueryFinished before returning
        /// sets Data and raises its change notification on the calling thread, with no background
        /// work.
        /// </summary>
        protected sealed override void BeginQuery()
        {
            base.OnQueryFinished(GenerateSampleData());
        }
    }
}
