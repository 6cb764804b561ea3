/*
 * Runs the main window's screen navigation and overlay panels. Screens injected through the
 * constructor (tab shell, device details, app settings) are reused and swapped by the one-active
 * conductor. Overlay panels (create request, live view, device health, request details, about) get
 * a new view model each time and are shown by flipping a bool property that the view binds to.
 * NavigationEvent messages from the event aggregator drive both kinds by matching the requested
 * type. The server-URL editor loops through MahApps dialogs until the input is cancelled, valid
 * and reachable, then saves it and publishes ServerUrlChangedEvent.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using Microsoft.AspNetCore.SignalR.Client;
using ElviNex.Controls.About;
using ElviNex.Controls.AppSettings;
using ElviNex.Controls.CreateRequest;
using ElviNex.Controls.DeviceHealthDetails;
using ElviNex.Controls.DeviceList.Details;
using ElviNex.Controls.LiveView;
using ElviNex.Controls.ManageApiKey;
using ElviNex.Controls.RequestDetails;
using ElviNex.Controls.TabShell;
using ElviNex.Services;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using Polly;
using System.Net;
using MahApps.Metro.Controls.Dialogs;
using ElviNex.Controls.Settings;
using System.Windows.Interop;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace ElviNex.Controls.Shell
{
    public class ShellViewModel : Conductor<IScreen>.Collection.OneActive, IShell, IHandle<NavigationEvent>, IHandle<CloseCreateRequestEvent>
    {
        /// <summary>
        /// Dependencies from the container. The screen view models held here keep their state
        /// across navigations, unlike the overlay view models that HandleAsync creates per event.
        /// </summary>
        private readonly TransferClientFactory transferClientFactory;
        private readonly IEventAggregator eventAggregator;
        private readonly ApplicationSettingsService appSettings;
        private readonly SettingsViewModel settingsViewModel;
        private readonly TabShellViewModel tabShellViewModel;
        private readonly DeviceDetailsViewModel deviceDetailsViewModel;
        private readonly DeviceHealthDetailsViewModel deviceHealthDetailsViewModel;
        private readonly AppSettingsViewModel appSettingsViewModel;
        private readonly ManageApiKeyViewModel manageApiKeyViewModel;
        private readonly ServerInfoService serverInfoService;

        public ShellViewModel(
            TransferClientFactory transferClientFactory,
            IEventAggregator eventAggregator,
            ApplicationSettingsService appSettings,
            SettingsViewModel settingsViewModel,
            TabShellViewModel tabShellViewModel,
            DeviceDetailsViewModel deviceDetailsViewModel,
            DeviceHealthDetailsViewModel deviceHealthDetailsViewModel,
            AppSettingsViewModel appSettingsViewModel,
            ManageApiKeyViewModel manageApiKeyViewModel,
            ServerInfoService serverInfoService
            )
        {
            // Registered on the process-wide ServicePointManager, so it affects every HTTP request
            // that goes through it. It accepts a server certificate only when there are no SSL
            // policy errors. Each construction adds one more handler.
            ServicePointManager.ServerCertificateValidationCallback += (sender, cert, chain, error) => {
                return error == SslPolicyErrors.None;
            };

            // Adds the tab shell to the conductor's items without activating it; Loaded decides
            // which screen is shown first.
            Items.Add(tabShellViewModel);
            DisplayName = "Northwind File Transfer";
            this.transferClientFactory = transferClientFactory;
            this.eventAggregator = eventAggregator;
            this.appSettings = appSettings;
            this.settingsViewModel = settingsViewModel;
            this.tabShellViewModel = tabShellViewModel;
            this.deviceDetailsViewModel = deviceDetailsViewModel;
            this.deviceHealthDetailsViewModel = deviceHealthDetailsViewModel;
            this.appSettingsViewModel = appSettingsViewModel;
            this.manageApiKeyViewModel = manageApiKeyViewModel;
            this.serverInfoService = serverInfoService;
            // Handlers run on the thread that publishes, so UI properties set in HandleAsync rely
            // on publishers such as PublishOnUIThreadAsync.
            this.eventAggregator.SubscribeOnPublishedThread(this);
        }

        public async Task Loaded()
        {
           // The settings screen is activated first, so it, not the tab shell, is the initial
           // active item.
           await ActivateItemAsync(settingsViewModel);
        }

        /// <summary>
        /// Plain auto-property with no change notification; callers must raise
        /// NotifyOfPropertyChange after setting it, as both HandleAsync overloads do.
        /// </summary>
        public bool ShowCreateRequest { get; set; }

        public CreateRequestViewModel CreateRequestContent { get; set; }

        private RequestDetailsViewModel requestDetailsContent;
        public RequestDetailsViewModel RequestDetailsContent
        {
            get => requestDetailsContent;
            set
            {
                requestDetailsContent = value;
                NotifyOfPropertyChange(nameof(RequestDetailsContent));
            }
        }

        private bool showRequestDetails;
        public bool ShowRequestDetails
        {
            get => showRequestDetails;
            set { 
                showRequestDetails = value; 
                NotifyOfPropertyChange(nameof(ShowRequestDetails)); 
            }
        }
        private bool showAbout;
        public bool ShowAbout
        {
            get => showAbout;
            set
            {
                showAbout = value;
                NotifyOfPropertyChange(() => ShowAbout);
            }
        }

        private AboutViewModel aboutContent;
        public AboutViewModel AboutContent
        {
            get => aboutContent;
            set
            {
                aboutContent = value;
                NotifyOfPropertyChange(() => AboutContent);
            }
        }

        /// <summary>
        /// Like ShowCreateRequest, this and the next three auto-properties raise no notification on
        /// their own.
        /// </summary>
        public bool ShowDeviceHealth { get; set; }

        public DeviceHealthDetailsViewModel DeviceHealthDetailsContent { get; set; }

        public LiveViewViewModel LiveViewContent { get; set; }

        public bool ShowLiveView { get; set; }

        /// <summary>
        /// Dispatches on message.TypeToNavigateTo with an exact type match; a type with no branch
        /// is ignored. Overlay branches build a new view model, pass the item id, then show the
        /// panel. Screen branches activate the reused view model in the conductor.
        /// </summary>
        public async Task HandleAsync(NavigationEvent message, System.Threading.CancellationToken token)
        {
            if (typeof(CreateRequestViewModel) == message.TypeToNavigateTo)
            {
                CreateRequestContent = new CreateRequestViewModel(appSettings, transferClientFactory, eventAggregator, serverInfoService);
                CreateRequestContent.DeviceId = message.ItemId;
                NotifyOfPropertyChange(() => CreateRequestContent);
                ShowCreateRequest = true;
                NotifyOfPropertyChange(() => ShowCreateRequest);
            }
            else if (typeof(LiveViewViewModel) == message.TypeToNavigateTo)
            {
                LiveViewContent = new LiveViewViewModel(transferClientFactory, appSettings, eventAggregator);
                LiveViewContent.DeviceId = message.ItemId;
                NotifyOfPropertyChange(() => LiveViewContent);
                ShowLiveView = true;
                NotifyOfPropertyChange(() => ShowLiveView);
            }
            else if (typeof(DeviceHealthDetailsViewModel) == message.TypeToNavigateTo)
            {
                DeviceHealthDetailsContent = new DeviceHealthDetailsViewModel(transferClientFactory, eventAggregator);
                DeviceHealthDetailsContent.DeviceId = message.ItemId;
                NotifyOfPropertyChange(() => DeviceHealthDetailsContent);
                ShowDeviceHealth = true;
                NotifyOfPropertyChange(() => ShowDeviceHealth);
            }
            else if (typeof(RequestDetailsViewModel) == message.TypeToNavigateTo)
            {
                // These setters raise their own notifications, so no explicit
                // NotifyOfPropertyChange follows.
                RequestDetailsContent = new RequestDetailsViewModel(message.ItemValue, transferClientFactory);
                ShowRequestDetails = true;
            } 
            else if (typeof(TabShellViewModel) == message.TypeToNavigateTo)
            {
                await ActivateItemAsync(tabShellViewModel);
            }
            else if (typeof(DeviceDetailsViewModel) == message.TypeToNavigateTo)
            {
                // The device id is set before activation, so the screen already has it when it is
                // activated.
                deviceDetailsViewModel.DeviceId = message.ItemId.Value;
                await ActivateItemAsync(deviceDetailsViewModel);
            }
            else if (typeof(AppSettingsViewModel) == message.TypeToNavigateTo)
            {
                await ActivateItemAsync(appSettingsViewModel);
            }
            else if (typeof(MockEditServerUrlViewModel) == message.TypeToNavigateTo)
            {
                // The message only serves as a marker to open the URL editor dialog; no screen is
                // activated.
                await this.EditSiteUrl();
            }
            else if (typeof(ManageApiKeyViewModel) == message.TypeToNavigateTo)
            {
                var metro = Application.Current.MainWindow as MahApps.Metro.Controls.MetroWindow;

                var d = new CustomDialog();
                var view = new ManageApiKeyView();
                // The dialog gets a new view model whose close callback hides this dialog instance
                // d on the main window. The view is bound by hand with ViewModelBinder because it
                // is hosted in a CustomDialog rather than through the conductor.
                var viewModel = new ManageApiKeyViewModel(async () => await DialogManager.HideMetroDialogAsync(metro, d), appSettings);
                ViewModelBinder.Bind(viewModel, view, null);
                d.Content = view;
                d.DataContext = viewModel;
                await DialogManager.ShowMetroDialogAsync(metro, d);
            }
        }

        /// <summary>
        /// Prompts for the server URL with url pre-filled, or the saved URL when url is empty. An
        /// error message, if given, is added below the prompt. On a bad entry it calls itself with
        /// the rejected text and the reason, so the user edits what they typed.
        /// </summary>
        public async Task EditSiteUrl(string url = "", string errorMessage = "")
        {
            if(string.IsNullOrEmpty(url))
            {
                url = appSettings.GetTransferUrl();
            }
            string message = "DALTARIX Transfer Server URL:";
            if (!string.IsNullOrEmpty(errorMessage))
            {
                message += Environment.NewLine + errorMessage;
            }
            var res = await DialogManager.ShowInputAsync(Application.Current.MainWindow as MahApps.Metro.Controls.MetroWindow, "Edit Server Url", message, new MetroDialogSettings { DefaultText = url, AffirmativeButtonText = "Save" });
            // The progress dialog opens before the result is checked, so each branch below must
            // close it.
            var controller = await DialogManager.ShowProgressAsync(Application.Current.MainWindow as MahApps.Metro.Controls.MetroWindow, "Please Wait", "Verifying URL...");
            controller.SetIndeterminate();

            // Cancel (a null result) always closes; the saved address is kept as it is.
            if (res is null || ((res == appSettings.GetTransferUrl() && ApplicationSettingsService.TestIsValidUrl(url)) && (await appSettings.TestTransferUrl(url) is null)))
            {
                await controller.CloseAsync();
            }
            else
            {
                // For example, entering "abc" reopens the prompt with "abc" and "Must be a valid
                // url". This progress dialog closes only after that nested prompt has fully
                // finished.
                if (!ApplicationSettingsService.TestIsValidUrl(res))
                {
                    await this.EditSiteUrl(res, "Must be a valid url");
                    await controller.CloseAsync();
                }
                else if((await appSettings.TestTransferUrl(res)) is not null)
                {
                    await this.EditSiteUrl(res, "Unable to reach DALTARIX Transfer Server");
                    await controller.CloseAsync();
                }
                else if (res != appSettings.GetTransferUrl())
                {
                    // Order matters: the setting is saved and server info refreshed before
                    // subscribers hear of the new URL.
                    appSettings.SetTransferServerUrl(res);
                    serverInfoService.Refresh();
                    await controller.CloseAsync();
                    await eventAggregator.PublishOnUIThreadAsync(new ServerUrlChangedEvent { ServerUrl = res });
                }
                else
                {
                    // Reached when the entry is valid, reachable and equal to the saved URL, so
                    // there is nothing to save or publish.
                    await controller.CloseAsync(); 
                }
                
            }
        }

        public void ErrorLogs()
        {
            // Opens Windows Explorer on the log folder.
            var startInfo = new ProcessStartInfo
            {
                Arguments = FileLogger.GetLogFolder(),
                FileName = "explorer.exe"
            };

            Process.Start(startInfo);
        }

        public async Task Settings()
        {
            // Does nothing while SettingsViewModel is the active screen; otherwise it activates
            // the app settings screen.
            if (ActiveItem.GetType() != typeof(SettingsViewModel))
                await ActivateItemAsync(appSettingsViewModel);
        }

        public void Support()
        {
            // UseShellExecute lets the OS open the address in the default browser.
            Process.Start(new ProcessStartInfo("https://vendor.example/support") { UseShellExecute = true });
        }

        public void About()
        {
            // A new About view model is created on each call before the panel is shown.
            this.AboutContent = new AboutViewModel();
            this.ShowAbout = true;
        }

        public Task HandleAsync(CloseCreateRequestEvent message, System.Threading.CancellationToken token)
        {
            // Only hides the panel; CreateRequestContent is kept until the next create-request
            // navigation replaces it.
            this.ShowCreateRequest = false;
            this.NotifyOfPropertyChange(() => ShowCreateRequest);
            return Task.FromResult(true);
        }
    }

    /// <summary>
    /// Published on the UI thread by EditSiteUrl after a new server URL has been saved and server
    /// info refreshed.
    /// </summary>
    public class ServerUrlChangedEvent
    {
        public string ServerUrl { get; set; }
    }
}
