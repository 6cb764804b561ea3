/*
 * Second step of the settings wizard, which checks that the server's storage path is readable by
 * the current user. On activation it asks the server at ServerUrl for its storage path, so the
 * owner must set ServerUrl before activating this screen. Test checks read access to that path and
 * enables Next on success. Back and Next call callbacks supplied by the owner, and only Next saves
 * the URL to the application settings. ErrorMessage drives ShowErrorMessage.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using ElviNex.Services;
using Serilog;

namespace ElviNex.Controls.Settings.PermissionsCheck
{
    public class PermissionsCheckViewModel : Screen
    {
        private readonly ApplicationSettingsService service;
        /// <summary>
        /// Owner callbacks: prev returns to the previous wizard step, and next moves on once the
        /// URL is saved.
        /// </summary>
        private readonly Func<Task> prev;
        private readonly Action next;
        private string storagePath;
        private string serverUrl;
        private string errorMessage;
        private bool canTest = true;
        /// <summary>
        /// Next stays disabled until Test finds the path readable.
        /// </summary>
        private bool canNext = false;

        public PermissionsCheckViewModel(ApplicationSettingsService service, Func<Task> prev, Action next)
        {
            this.service = service;
            this.prev = prev;
            this.next = next;
            Activated += PermissionsCheckViewModel_Activated;
        }

        private async Task PermissionsCheckViewModel_Activated(object sender, ActivationEventArgs e)
        {
            
            try
            {
                // CanTest returns to true only on a 200 response. On any other status or
                // exception, Test stays disabled.
                CanTest = false;
                // The client is built from the URL handed over by the previous step, not from the
                // saved settings.
                var client = TransferClientFactory.Get(ServerUrl);
                var resp = await client.StorageAsync();

                if (resp.StatusCode == 200)
                {
                    ErrorMessage = "";
                    StoragePath = resp.Result.Path;
                    CanTest = true;
                }
                else
                {
                    // For example, a 500 reply shows "Error: response from server = 500".
                    ErrorMessage = "Error: response from server = "+ resp.StatusCode;
                }
            }
            catch (CalviNor.ManageAPI.MelneRoApiException ex)
            {
                // The API-exception message also asks the user to check licensing and
                // configuration; the HTTP-failure message below covers only reachability.
                Log.Error(ex, "Error loading devices");
                ErrorMessage = "Could not load storage path from server. Please make sure server is on, licensed, and configured and your endpoint is correct.";
            }
            catch (System.Net.Http.HttpRequestException ex)
            {
                Log.Error(ex, "Error loading devices");
                ErrorMessage = "Could not load storage path from server. Please make sure server is on and your endpoint is correct.";
            }
        }

        public string StoragePath
        {
            get => storagePath;
            set
            {
                storagePath = value;
                NotifyOfPropertyChange(()=>StoragePath);
            }
        }

        public string ServerUrl
        {
            get => serverUrl;
            set
            {
                serverUrl = value;
                NotifyOfPropertyChange(()=>this.ServerUrl);
            }
        }

        /// <summary>
        /// A failed check does not clear CanNext. The owning wizard resets CanNext to false each
        /// time it enters this step.
        /// </summary>
        public void Test()
        {
            CanTest = false;
            bool userCanRead = ApplicationSettingsService.UserCanRead(this.StoragePath);
            


            if (userCanRead)
            {
                this.ErrorMessage = "";
                this.CanNext = true;
            } 
            else
            {
                this.ErrorMessage = "Current user does not have permissions to read from the storage path.";
            }

            CanTest = true;
        }

        public bool CanTest
        {
            get => canTest;
            set
            {
                canTest = value;
                NotifyOfPropertyChange(()=>CanTest);
            }
        }

        public async void Back()
        {
            await prev.Invoke();
        }

        public bool CanNext
        {
            get => canNext;
            set
            {
                canNext = value;
                NotifyOfPropertyChange(()=>CanNext);
            }
        }

        public void Next()
        {
            // The transfer URL is saved only here, after the permissions check has passed.
            this.service.SetTransferServerUrl(ServerUrl);
            next.Invoke();
        }

        public Visibility ShowErrorMessage => !string.IsNullOrEmpty(ErrorMessage) ? Visibility.Visible : Visibility.Collapsed;

        public string ErrorMessage
        {
            get => this.errorMessage;
            set
            {
                this.errorMessage = value;
                NotifyOfPropertyChange(()=>ErrorMessage);
                // ShowErrorMessage is derived from ErrorMessage, so both are announced together.
                NotifyOfPropertyChange(()=>this.ShowErrorMessage);
            }
        }
    }
}
