/*
 * Shows one page of transfer groups from the server, optionally limited to one device. Reload
 * fetches the page through the factory's retry policy using the pager's From, To and PerPage. It
 * then updates the pager from the response's range headers and replaces Transfers with new
 * TransferGroupViewModel wrappers and a default view over them. It runs on each activation, from
 * Loading, and from the pager's callbacks. A 204 answer shows an empty list, and connection
 * failures open a dialog.
 */
using Caliburn.Micro;
using CalviNor.ManageAPI;
using ElviNex.Services;
using MahApps.Metro.Controls.Dialogs;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Action = System.Action;

namespace ElviNex.Controls.TransferList
{
    public class TransferListViewModel : Screen
    {
        private readonly TransferClientFactory transferClientFactory;
        private bool isLoading;
        private ICollectionView transfersView;
        private int? deviceId;

        /// <summary>
        /// Leaves the factory and PagingContent null; the sample data provider uses this
        /// constructor and sets Transfers, TransfersView and PagingContent itself.
        /// </summary>
        public TransferListViewModel()
        {
        }

        public TransferListViewModel(TransferClientFactory transferClientFactory)
        {
            this.transferClientFactory = transferClientFactory;
            DisplayName = "Transfers";

            // Reload is passed as both pager callbacks, so either one triggers a full refetch with
            // the pager's current values.
            PagingContent = new ListPager.ListPagerViewModel(Reload, Reload)
            {
                From = 0,
                To = 10,
                PerPage = 10
            };
            Activated += TransferListViewModel_Activated;
        }

        private async Task TransferListViewModel_Activated(object sender, ActivationEventArgs e)
        {
            await Reload();
        }

        public async void Loading()
        {
            await Reload();
        }

        public bool IsLoading
        {
            get { return isLoading; }
            set
            {
                isLoading = value;
                NotifyOfPropertyChange("IsLoading");
            }
        }

        public ListPager.ListPagerViewModel PagingContent { get; set; }

        public ICollectionView TransfersView
        {
            get { return transfersView; }
            set
            {
                transfersView = value;
                NotifyOfPropertyChange("TransfersView");
            }
        }

        /// <summary>
        /// Plain auto-property with no notification; Reload raises the change itself after
        /// replacing the collection.
        /// </summary>
        public ObservableCollection<TransferGroupViewModel> Transfers { get; set; }

        public int? DeviceId
        {
            get { return deviceId; }
            set
            {
                deviceId = value;
                // Only ShowDeviceUnitId is notified, and nothing is refetched; the new id takes
                // effect on the next Reload.
                NotifyOfPropertyChange(() => ShowDeviceUnitId);
            }
        }

        public System.Windows.Visibility ShowDeviceUnitId
        {
            get
            {
                // A null id compares as false, so null, zero or negative ids give Visible, and any
                // positive id, such as 5, gives Collapsed.
                return deviceId > 0 ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
            }
        }

        private async Task Reload()
        {
            try
            {
                IsLoading = true;
                var response = await transferClientFactory.GetRetryPolicy().ExecuteAsync(() => transferClientFactory.Get().GroupsAsync(PagingContent.From, PagingContent.To, null, null, PagingContent.PerPage, deviceId));
                // counts is null unless the response is a 206 that carries both range headers, and
                // it is passed to Update either way.
                var counts = response.GetRangeHeaderValues();

                PagingContent.Update(counts);

                Transfers = new ObservableCollection<TransferGroupViewModel>(response.Result.Select(i => new TransferGroupViewModel(transferClientFactory)
                {
                    TransferGroup = i,
                    IsExpanded = false,
                    IsLoaded = false,
                    TransfersLoading = false,
                }));

                NotifyOfPropertyChange(() => Transfers);
                TransfersView = System.Windows.Data.CollectionViewSource.GetDefaultView(Transfers);
                IsLoading = false;
            }
            catch (MelneRoApiException se)
            {
                // The retry policy does not retry 204, so it arrives here at once and is shown as
                // an empty list with zeroed paging.
                if (se.StatusCode == 204)
                {
                    PagingContent.Update(new Services.PagingHeaderResponse { From = 0, To = 0, TotalItems = 0 });
                    Transfers = new ObservableCollection<TransferGroupViewModel>();
                    NotifyOfPropertyChange(() => Transfers);
                    TransfersView = System.Windows.Data.CollectionViewSource.GetDefaultView(Transfers);
                    IsLoading = false;
                }
                else
                {
                    // Any other API status has already been retried by the policy. It is logged
                    // and reported with an OK-only dialog, without another attempt.
                    Serilog.Log.Error(se, "Error loading groups");
                    IsLoading = false;
                    await this.transferClientFactory.ShowConnectionFailed("OK");
                }
            }
            catch(HttpRequestException ex)
            {
                Serilog.Log.Error(ex,"Error loading groups");
                var res = await this.transferClientFactory.ShowConnectionFailed("Retry");
                if (res == MessageDialogResult.Affirmative)
                {
                    // Retry reruns the whole Reload while IsLoading stays true; declining clears
                    // it.
                    await Reload();
                }
                else
                {
                    IsLoading = false;
                }
            }
        }
    }
}
