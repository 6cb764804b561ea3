/*
 * Presents one video request and the files transferred for it. Its completion state comes straight
 * from the request: ShowRequestComplete, ShowRequestPending and ShowNoFilesTransferred read
 * IsComplete and the Transfers count. Loaded fetches the transfer records only when the request
 * reports at least one transfer, maps them to display rows and exposes them both as Transfers and
 * as a collection view. OpenFolder and OpenInPlayer both act on the storage directory of the first
 * row, and OpenInPlayerVisible depends on that row's device serial.
 */
using Caliburn.Micro;
using MahApps.Metro.Controls.Dialogs;
using CalviNor.ManageAPI;
using ElviNex.Controls.TransferList;
using ElviNex.DeviceTypeImage;
using ElviNex.Services;
using Serilog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;

namespace ElviNex.Controls.RequestDetails
{
    public class RequestDetailsViewModel : PropertyChangedBase
    {
        private readonly VideoRequest request;
        private readonly TransferClientFactory transferclientFactory;
        /// <summary>
        /// Starts as Visibility.Visible, the enum's zero value, until LoadedInternal sets it.
        /// </summary>
        private Visibility showTransfersLoading;
        private ICollectionView transfersView;

        public VideoRequest Request
        {
            get
            {
                return request;
            }
        }

        public ICollection<TransferItemDisplay> Transfers { get; set; }

        public Visibility ShowTransfersLoading
        {
            get
            {
                return showTransfersLoading;
            }
            set
            {
                showTransfersLoading = value;
                NotifyOfPropertyChange(() => ShowTransfersLoading);
            }
        }

        /// <summary>
        /// Stays false when the request has no transfers, because loading is skipped then.
        /// </summary>
        public bool IsTransfersLoaded { get; set; }

        /// <summary>
        /// Computed from the read-only request, so it needs no change notification.
        /// </summary>
        public Visibility ShowRequestComplete
        {
            get
            {
                if (request.IsComplete)
                    return Visibility.Visible;
                return Visibility.Hidden;
            }
        }

        public Visibility ShowNoFilesTransferred
        {
            get
            {
                // A complete request with Transfers at 0 shows this message; a pending request
                // with 0 transfers does not.
                if (Request.IsComplete && Request.Transfers == 0)
                {
                    return Visibility.Visible;
                }
                return Visibility.Hidden;
            }
        }

        public Visibility ShowRequestPending
        {
            get
            {
                if (request.IsComplete)
                {
                    return Visibility.Hidden;
                }
                return Visibility.Visible;
            }
        }

        public ICollectionView TransfersView
        {
            get => transfersView;
            set
            {
                transfersView = value;
                NotifyOfPropertyChange(() => TransfersView);
            }
        }

        public void OpenFolder()
        {
            // Only the first row is used, and with no rows or an empty directory nothing opens.
            string directory = Transfers?.FirstOrDefault()?.StorageDirectory;

            if (!string.IsNullOrEmpty(directory))
            {
                // UseShellExecute lets the operating system shell open the directory with its
                // default handler.
                _ = Process.Start(new ProcessStartInfo(directory) { UseShellExecute = true });
            }
        }

        public bool OpenInPlayerVisible
        {
            get
            {
                // With no rows the button is hidden; otherwise it is hidden only when the first
                // row's serial is classified as BC4. Because the value is computed, LoadedInternal
                // raises its change explicitly after loading.
                return (this.Transfers?.FirstOrDefault()) switch
                {
                    { } row => DeviceHelpers.DetermineFromSerialNumber(row.DeviceSerial) != DeviceType.BC4,
                    _ => false
                };
            }
        }

        public void OpenInPlayer()
        {
            string directory = Transfers?.FirstOrDefault()?.StorageDirectory;

            if (!string.IsNullOrEmpty(directory))
            {
                Services.PVPlayerPipeClient.PVPlayerClient.OpenFolderInPlayer(directory);
            }
        }

        public RequestDetailsViewModel(VideoRequest request, TransferClientFactory transferclientFactory)
        {
            this.request = request;
            this.transferclientFactory = transferclientFactory;
        }

        private async Task LoadedInternal()
        {
            try
            {
                ShowTransfersLoading = Visibility.Visible;

                if (request.Transfers > 0)
                {
                    // Only the request id is passed, as the last argument, and the call goes
                    // through the factory's retry policy.
                    var resp = await transferclientFactory.GetRetryPolicy().ExecuteAsync(() => transferclientFactory.Get().TransfersAsync(null, null, null, this.request.Id));
                    // Copies each API record into a TransferItemDisplay row field by field,
                    // building a new list on every load.
                    this.Transfers = resp.Result.Select(i => new TransferItemDisplay
                    {
                        Id = i.Id,
                        Filename = i.Filename,
                        Completed = i.Completed,
                        ContentLength = i.ContentLength,
                        DeviceId = i.DeviceId,
                        DeviceSerial = i.DeviceSerial,
                        StorageLocationPath = i.StorageLocationPath,
                        StorageLocationId = i.StorageLocationId,
                        TransferTimeSeconds = i.TransferTimeSeconds,
                        DeviceUnitId = i.DeviceUnitId
                    }).ToList();
                    NotifyOfPropertyChange(() => this.Transfers);
                    // The default view lets the bound grid sort and filter this same list.
                    this.TransfersView = CollectionViewSource.GetDefaultView(this.Transfers);

                    NotifyOfPropertyChange(() => this.OpenInPlayerVisible);
                    this.IsTransfersLoaded = true;
                    NotifyOfPropertyChange(() => this.IsTransfersLoaded);
                }

                // Also reached when the request has no transfers, so in that case the indicator
                // shows only briefly.
                ShowTransfersLoading = Visibility.Hidden;
            }
            catch (HttpRequestException ex)
            {
                Log.Error(ex, "Error loading device");
                // Retry loads again; closing the dialog ends the load and hides the indicator.
                MessageDialogResult res = await transferclientFactory.ShowConnectionFailed("Retry");
                if (res == MessageDialogResult.Affirmative)
                {
                    await LoadedInternal();
                }
                else
                {
                    ShowTransfersLoading = Visibility.Hidden;
                }
            }
        }

        public async void Loaded()
        {
            await LoadedInternal();
        }
    }
}
