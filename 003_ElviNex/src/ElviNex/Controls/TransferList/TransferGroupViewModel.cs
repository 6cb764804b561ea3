/*
 * Wraps one server TransferGroup for display and loads that group's transfers the first time it is
 * expanded. Expanded runs ExpandedInternal, which fetches the items through the factory's retry
 * policy, copies them into TransferItemDisplay objects and builds a collection view over them. A
 * connection failure offers a Retry dialog that repeats the load. The open actions use the
 * selected or first item's path, shell-executing it for BC4 serials and handing it to
 * PVPlayerClient for all others. TransferItemDisplay adds a storage path that is checked to stay
 * under its storage location, plus local time and size text.
 */
using Caliburn.Micro;
using ElviNex.Services;
using CalviNor.ManageAPI;
using ElviNex.DeviceTypeImage;
using ElviNex.Services.PVPlayerPipeClient;
using Serilog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using ElviNex.Controls;
using Polly;
using Polly.Retry;

namespace ElviNex.Controls.TransferList
{
    /// <summary>
    /// This is the viewmodel/wrapper for a TransferGroup
    /// It has more information that is for display purposes
    /// </summary>
    public class TransferGroupViewModel : PropertyChangedBase
    {


        private readonly TransferClientFactory transferClientFactory;

        public TransferGroupViewModel(TransferClientFactory transferClientFactory)
        {
            this.transferClientFactory = transferClientFactory;
        }

        public SolidColorBrush ItemColor
        {
            get
            {
                // Only groups without a RequestId get a group colour. Any group with a RequestId,
                // or with a Group other than "Alarm" or "StopArm", falls through to green. A new
                // brush is built on every read.
                if (string.IsNullOrEmpty(TransferGroup?.RequestId)) {
                    switch (TransferGroup?.Group)
                    {
                        case "Alarm":
                            return new SolidColorBrush(Colors.Red);
                        case "StopArm":
                            return new SolidColorBrush(Colors.Orange);
                    }
                }
                return new SolidColorBrush(Colors.Green);
            }
        }
        /// <summary>
        /// Request groups show "Request" instead of their Group name. Neither this property nor
        /// ItemColor raises its own change notification; setting TransferGroup notifies only
        /// TransferGroup.
        /// </summary>
        public string TransferType { 
            get => string.IsNullOrEmpty(TransferGroup?.RequestId)? TransferGroup?.Group : "Request";
        }

        private TransferGroup transferGroup;
        public TransferGroup TransferGroup
        {
            get { return transferGroup; }
            set
            {
                transferGroup = value;
                NotifyOfPropertyChange(nameof(TransferGroup));
            }
        }
        /// <summary>
        /// Stays null until the first successful load. ExpandedInternal treats null as "not
        /// loaded", so assigning a value beforehand suppresses the fetch.
        /// </summary>
        private ICollection<TransferItemDisplay> transfers;
        public ICollection<TransferItemDisplay> Transfers
        {
            get { return transfers; }
            set
            {
                transfers = value;
                NotifyOfPropertyChange(nameof(Transfers));
            }
        }

        private bool transfersLoading = false;
        public bool TransfersLoading
        {
            get { return transfersLoading; }
            set
            {
                transfersLoading = value;
                NotifyOfPropertyChange(nameof(TransfersLoading));
            }
        }

        private bool isLoaded = false;
        public bool IsLoaded {
            get { return isLoaded; }
            set
            {
                isLoaded = value;
                NotifyOfPropertyChange(nameof(IsLoaded));
            }
        }

        private bool isExpanded = false;
        public bool IsExpanded
        {
            get { return isExpanded; }
            set
            {
                isExpanded = value;
                NotifyOfPropertyChange(nameof(IsExpanded));
            }
        }


        private ICollectionView transfersView;
        public ICollectionView TransfersView {
            get
            {
                return transfersView;
            }
            set
            {
                transfersView = value;
                NotifyOfPropertyChange(nameof(TransfersView));
            }
        }

        /// <summary>
        /// Declared async void so it can be bound as a view action. Exceptions that
        /// ExpandedInternal does not catch leave through this method.
        /// </summary>
        public async void Expanded()
        {
            await ExpandedInternal();
        }
        /// <summary>
        /// Acts only when the action came from a DataGrid with exactly one selected row, and takes
        /// the item from that row container's DataContext.
        /// </summary>
        public void OpenRow(UIElement row, ActionExecutionContext context) {
            if (context.Source != null) { 
                if (context.Source is System.Windows.Controls.DataGrid dataGrid)
                {
                    if (dataGrid.SelectedItems != null && dataGrid.SelectedItems.Count == 1) { 
                        var dataGridRow = dataGrid.ItemContainerGenerator.ContainerFromItem(dataGrid.SelectedItem) as System.Windows.Controls.DataGridRow;
                        var transferItem = (TransferItemDisplay)dataGridRow.DataContext;

                        // Check if serial indicates BC4 device
                        var dType = DeviceHelpers.DetermineFromSerialNumber(transferItem.DeviceSerial);
                        // For a BC4 serial, the file's full path is shell-executed, so it opens in
                        // whatever the system associates with it. Every other serial, including
                        // unrecognised ones, sends the file path (not its folder) to the player.
                        if (dType == DeviceType.BC4) { 
                            // If so, open explorer
                            Process.Start(new ProcessStartInfo()
                            {
                                UseShellExecute = true,
                                FileName = transferItem.StoragePath
                            });
                        }
                        else {
                            PVPlayerClient.OpenFolderInPlayer(transferItem.StoragePath);
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Shell-executes the directory of the first item only, which opens that folder. Nothing
        /// happens when there are no items or the path is empty, and StoragePath's containment
        /// check can throw from here.
        /// </summary>
        public void OpenFolder() {
            var path = Transfers?.FirstOrDefault()?.StorageDirectory;
            if (!string.IsNullOrEmpty(path)) {
                Process.Start(new ProcessStartInfo()
                {
                    UseShellExecute = true,
                    FileName = path
                });
            }
        }

        /// <summary>
        /// Computed from the first item only: false when there are no items or the serial is BC4,
        /// and true otherwise, including unknown serials. It has no backing field, so
        /// ExpandedInternal raises its notification once Transfers is set.
        /// </summary>
        public bool OpenInPlayerVisible {
            get {
                var item = Transfers?.FirstOrDefault();
                if (item != null)
                {
                    // Check if serial indicates BC4 device
                    var dType = DeviceHelpers.DetermineFromSerialNumber(item.DeviceSerial);
                    if (dType == DeviceType.BC4)
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public void OpenInPlayer()
        {
            var path = Transfers?.FirstOrDefault()?.StorageDirectory;
            if (!string.IsNullOrEmpty(path))
            {
                PVPlayerClient.OpenFolderInPlayer(path);
            }
        }

        private async Task ExpandedInternal()
        {
            try { 
                // Loads at most once at a time and only until it succeeds. After success Transfers
                // is non-null, and during a load TransfersLoading is true, so repeated expansions
                // do nothing.
                if (Transfers == null && !TransfersLoading) {
                    TransfersLoading = true;
                    // The factory's policy retries any failure except a 204 MelneRoApiException up
                    // to three times, waiting 2, 5 and 10 seconds. After that, the last exception
                    // reaches the catch below. A new client is created for each attempt.
                    var res = await transferClientFactory.GetRetryPolicy().ExecuteAsync(() =>
                        transferClientFactory.Get().TransfersAsync(
                        TransferGroup.DeviceId,
                        TransferGroup.Date,
                        TransferGroup.Group,
                        TransferGroup.RequestId
                        ));
                    // Copies each server item field by field into a TransferItemDisplay and
                    // materialises the result as a List.
                    Transfers = res.Result.Select(i =>
       new TransferItemDisplay()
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
       }
                        ).ToList();
                    TransfersView = CollectionViewSource.GetDefaultView(Transfers);
                    IsLoaded = true;
                    NotifyOfPropertyChange(() => OpenInPlayerVisible);

                    TransfersLoading = false;
                }
            }
            catch (HttpRequestException ex)
            {
                Log.Error(ex, "Error loading transfers");
                // Reset before the dialog so that, if the user picks Retry, the recursive call
                // passes the guard again; Transfers is still null on this path.
                TransfersLoading = false;
                
                // Prompt connection Failed
                MahApps.Metro.Controls.Dialogs.MessageDialogResult res = await transferClientFactory.ShowConnectionFailed("Retry");

                // If Retry, then reattempt Execute
                if (res == MahApps.Metro.Controls.Dialogs.MessageDialogResult.Affirmative)
                {
                    // Each Retry starts a complete new load, including the policy's own retries.
                    // Declining leaves the group unloaded, so a later expansion tries again.
                    await ExpandedInternal();
                }
            }
        }
    }

    public class TransferItemDisplay : CalviNor.ManageAPI.TransferItem
    {
        public string StoragePath
        {
            get
            {
                // Builds location\{DeviceUnitId or DeviceId}_{DeviceSerial}\Filename. For example,
                // with location "D:\store", no DeviceUnitId, DeviceId 1, serial "1609S8HD100" and
                // file "a.avi", the result is "D:\store\1_1609S8HD100\a.avi". Path.Combine throws
                // ArgumentNullException when StorageLocationPath or Filename is null.
                var fullPath = Path.GetFullPath(
                    Path.Combine(
                        StorageLocationPath,
                        $"{DeviceUnitId ?? DeviceId.ToString()}_{DeviceSerial}", 
                        Filename
                    )
                );
                // An empty location falls back to ".", the current directory, which is also the
                // directory GetFullPath resolves the combined relative path against, so both sides
                // stay comparable.
                var basePath = Path.GetFullPath(string.IsNullOrEmpty(StorageLocationPath) ? "." : StorageLocationPath);
                // The trailing separator keeps a sibling such as "D:\store2\x" from counting as
                // inside "D:\store".
                if (!Path.EndsInDirectorySeparator(basePath))
                {
                    basePath += Path.DirectorySeparatorChar;
                }
                // GetFullPath has already resolved any ".." segments, and a rooted Filename
                // replaces the earlier parts in Path.Combine. In either case, a result outside the
                // location is refused. The comparison ignores case.
                if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
                {
                    throw new InvalidOperationException("The transfer file path lies outside its storage location.");
                }
                return fullPath;
            }
        }
        /// <summary>
        /// The per-device folder that holds the file; throws whenever StoragePath does.
        /// </summary>
        public string StorageDirectory => Path.GetDirectoryName(StoragePath);
        public DateTime? CompletedLocal {
            get
            {
                // Converts the value's UTC time to local time.
                if (!Completed.HasValue) return null;
                else return TimeZoneInfo.ConvertTimeFromUtc(Completed.Value.UtcDateTime, TimeZoneInfo.Local);
            }
        }

        /// <summary>
        /// Empty text when ContentLength is null; otherwise the formatting is left to
        /// PrettyPrintBytes.
        /// </summary>
        public string FileSizePrettyPrint => ContentLength?.PrettyPrintBytes() ?? "";
    }
}
