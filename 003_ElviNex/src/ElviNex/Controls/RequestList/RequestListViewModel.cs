/*
 * Loads one page of video requests from the transfer server and gives them to the view as a
 * collection plus its default collection view, filtered by an optional device and a show-completed
 * flag. Every refresh goes through Reload: on activation, on either pager callback, on the
 * checkbox change, on Load, on Loading, and when a create-request screen closes with a new
 * request. Reload runs the API call under the factory's retry policy and passes the response's
 * range headers to the pager before it replaces the collections. Navigation to the create and
 * details screens is done by publishing a NavigationEvent on the event aggregator.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using Caliburn.Micro;
using MahApps.Metro.Controls.Dialogs;
using CalviNor.ManageAPI;
using ElviNex.Controls.CreateRequest;
using ElviNex.Controls.ListPager;
using ElviNex.Controls.RequestDetails;
using ElviNex.Controls.Settings;
using ElviNex.Controls.TabShell;
using ElviNex.Services;
using Polly;
using Serilog;

namespace ElviNex.Controls.RequestList
{
    /// <summary>
    /// HandleAsync receives CloseCreateRequestEvent only because the main constructor subscribes
    /// this instance to the aggregator.
    /// </summary>
    public class RequestListViewModel : Screen, IHandle<CloseCreateRequestEvent>
    {
        private readonly TransferClientFactory transferClientFactory;
        private readonly IEventAggregator eventAggregator;
        private readonly ServerInfoService serverInfoService;
        /// <summary>
        /// A null value means the list is not tied to one device; the value is sent as the device
        /// filter on every fetch.
        /// </summary>
        private int? deviceId;
        private ObservableCollection<VideoRequest> requests;
        private ICollectionView requestsView;
        private bool _showCompleted = true;
        private bool _isEnabled;
        public override string DisplayName { get; set; } = "Requests";

        public int? DeviceId
        {
            get => deviceId;
            set
            {
                deviceId = value;
                // Only the derived DeviceColumnVisibility is announced, so the device column shows
                // when no device filter is set and hides once one is.
                NotifyOfPropertyChange(()=>DeviceColumnVisibility);
            }
        }

        public Visibility DeviceColumnVisibility => !DeviceId.HasValue ? Visibility.Visible : Visibility.Collapsed;

        /// <summary>
        /// Every dependency and PagingContent stay null here; TransferEmailSupported covers the
        /// null service by returning true.
        /// </summary>
        public RequestListViewModel()
        {
        }

        public RequestListViewModel(TransferClientFactory transferClientFactory, IEventAggregator eventAggregator, ServerInfoService serverInfoService)
        {
            this.transferClientFactory = transferClientFactory;
            this.eventAggregator = eventAggregator;
            this.serverInfoService = serverInfoService;
            // The first fetch asks for items 0 to 20, and both pager callbacks are Reload, so any
            // page change fetches again.
            PagingContent = new ListPagerViewModel(Reload, Reload){ From = 0, To = 20 };
            eventAggregator.SubscribeOnPublishedThread(this);

            // Reload runs each time the screen is activated, not only the first time.
            Activated += RequestListViewModel_Activated;
        }

        private async Task RequestListViewModel_Activated(object sender, ActivationEventArgs e)
        {
            await Reload();
        }

        public bool ShowCompleted
        {
            get => _showCompleted;
            set
            {
                _showCompleted = value; 
                NotifyOfPropertyChange(()=>ShowCompleted);
            }
        }

        public ListPagerViewModel PagingContent { get; set; }

        public ObservableCollection<VideoRequest> Requests
        {
            get => requests;
            set
            {
                requests = value;
                NotifyOfPropertyChange(()=>Requests);
            }
        }

        public ICollectionView RequestsView
        {
            get { return requestsView; }
            set
            {
                requestsView = value;
                NotifyOfPropertyChange(() => RequestsView);
            }
        }

        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                if (value.Equals(_isEnabled)) return;

                 _isEnabled = value;
                NotifyOfPropertyChange(()=>IsEnabled);
            }
        }

        /// <summary>
        /// After a 204 reset, the pager sits at 0..0 with a total of 0, so To is 0 and PerPage is
        /// greater than 0. The range is then moved back to 0..19, so a filter change fetches a real
        /// first page instead of the empty one. A null total counts as 0.
        /// </summary>
        public async void IsCheckedChanged()
        {
            if (PagingContent.To == 0 && PagingContent.PerPage > PagingContent.TotalCount.GetValueOrDefault())
            {
                PagingContent.From = 0;
                PagingContent.To = 19;
            }
            await Reload();
        }

        public async void CreateRequest()
        {
            await eventAggregator.PublishOnUIThreadAsync(new NavigationEvent { TypeToNavigateTo = typeof(CreateRequestViewModel) });
        }

        
        public async void RequestSelect(VideoRequest request)
        {
            await eventAggregator.PublishOnUIThreadAsync(new NavigationEvent { TypeToNavigateTo = typeof(RequestDetailsViewModel), ItemValue = request });
        }

        private bool isLoading;

        public bool IsLoading
        {
            get => isLoading;
            set
            {
                isLoading = value;
                NotifyOfPropertyChange();
            }
        }

        public async void Loading()
        {
            await Reload();
        }

        
        /// <summary>
        /// IsLoading is set to false on every exit except the Retry path, which leaves it true and
        /// hands control to the nested Reload.
        /// </summary>
        private async Task Reload()
        {
            try
            {
                IsLoading = true;
                // Get() is called inside the lambda, so each retry attempt asks the factory for a
                // client. Paging, device and completed filters are read at the moment of the call.
                var response = await transferClientFactory.GetRetryPolicy().ExecuteAsync(() =>
                    transferClientFactory.Get().VideoRequestAllAsync(PagingContent.From, PagingContent.To, default,
                        default, PagingContent.PerPage, deviceId, ShowCompleted)
                );

                // A null result body is treated as an empty page.
                var requests = response.Result ?? new List<VideoRequest>();
                var counts = response.GetRangeHeaderValues();

                PagingContent.Update(counts);

                // A new collection and a new default view replace the old ones, so the bindings
                // pick up the whole page through the property notifications.
                Requests = new ObservableCollection<VideoRequest>(requests);
                RequestsView = CollectionViewSource.GetDefaultView(Requests);
                IsLoading = false;
            }
            catch (HttpRequestException ex)
            {
                Log.Error(ex, "Error loading requests");

                // Reload runs again only when the user picks Retry.
                var res = await transferClientFactory.ShowConnectionFailed("Retry");

                if (res == MessageDialogResult.Affirmative)
                {
                    // Each Retry nests one more Reload inside this catch. The flag stays true
                    // until a nested call succeeds or the user declines.
                    await Reload();
                }
                else
                {
                    IsLoading = false;
                }
            }
            catch (MelneRoApiException se)
            {
                switch (se.StatusCode)
                {
                    // 204 means no requests match. The pager is reset to 0..0 with a total of 0,
                    // and the list is cleared. Other API statuses are logged and reported, and
                    // loading ends.
                    case 204:
                        PagingContent.Update(new PagingHeaderResponse{From = 0, To = 0, TotalItems = 0});

                        Requests = new ObservableCollection<VideoRequest>();
                        RequestsView = CollectionViewSource.GetDefaultView(Requests);
                        IsLoading = false;
                        break;
                    default:
                        Log.Error(se, "Error loading requests");
                        // The flag is cleared before the dialog opens, so the view leaves its
                        // loading state while the error is shown.
                        IsLoading = false;
                        await transferClientFactory.ShowConnectionFailed("OK");
                        break;
                }
            }
        }

        /// <summary>
        /// Setting DeviceId first also refreshes the device column's visibility before the fetch.
        /// </summary>
        public async Task Load(int deviceId)
        {
            DeviceId = deviceId;
            await Reload();
        }

        public async Task HandleAsync(CloseCreateRequestEvent message, CancellationToken cancellationToken)
        {
            // Reloads only when a request was actually created and the event is for this list's
            // device or this list shows all devices. For example, a list for device 5 ignores a
            // request created for device 7.
            if ((message.DeviceId == this.DeviceId || this.DeviceId==null) && message.CreatedRequest != null)
                await Reload();
        }

        public bool TransferEmailSupported
        {
            get
            {
                if (serverInfoService == null) return true;
                return serverInfoService.TransferEmailSupported;
            }
        }
    }
}
