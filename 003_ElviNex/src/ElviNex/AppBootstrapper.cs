/*
 * Sets up Caliburn.Micro. Configure registers services and view models in a SimpleContainer, and
 * the three overrides send every lookup to that container. Startup opens the view bound to IShell.
 * The class also holds the app-wide HttpClient and its handler. ApplicationSettingsService
 * replaces that client with a new one that carries the API key header each time settings are read
 * or written.
 */
using Caliburn.Micro;
using ElviNex.Controls.AppSettings;
using ElviNex.Controls.DeviceHealthDetails;
using ElviNex.Controls.DeviceList;
using ElviNex.Controls.DeviceList.Details;
using ElviNex.Controls.ManageApiKey;
using ElviNex.Controls.RequestList;
using ElviNex.Controls.Settings;
using ElviNex.Controls.Shell;
using ElviNex.Controls.TabShell;
using ElviNex.Controls.TransferList;
using ElviNex.Services;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Security;
using System.Windows;

namespace ElviNex
{
    public class AppBootstrapper : BootstrapperBase
    {
        private SimpleContainer container;

        /// <summary>
        /// Passing true ties the bootstrapper to the running Application's startup events.
        /// Initialize calls Configure, so the container exists before any lookup.
        /// </summary>
        public AppBootstrapper() : base(true)
        {
            Initialize();
            Services.PVPlayerHelpers.IsPlayerRunning();

        }

        protected override void Configure()
        {
            container = new SimpleContainer();

            // Singletons give one shared instance, so every view model gets the same window
            // manager and event aggregator.
            container.Singleton<IWindowManager, WindowManager>();
            container.Singleton<IEventAggregator, EventAggregator>();

            container.Singleton<ServerInfoService>();

            // PerRequest makes a new instance on each resolve, so no state carries over between
            // requests.
            container.PerRequest<IShell, ShellViewModel>();
            container.PerRequest<TransferClientFactory>();
            container.PerRequest<ApplicationSettingsService>();

            container.PerRequest<ManageApiKeyViewModel>();
            container.PerRequest<DeviceListViewModel>();
            container.PerRequest<RequestListViewModel>();
            container.PerRequest<DeviceHealthDetailsViewModel>();
            container.PerRequest<TransferListViewModel>();
            container.PerRequest<TabShellViewModel>();
            container.PerRequest<SettingsViewModel>();

            container.PerRequest<AppSettingsViewModel>();
            container.PerRequest<DeviceDetailsViewModel>();
        }

        protected override object GetInstance(Type service, string key)
        {
            return container.GetInstance(service, key);
        }

        protected override IEnumerable<object> GetAllInstances(Type service)
        {
            return container.GetAllInstances(service);
        }

        protected override void BuildUp(object instance)
        {
            container.BuildUp(instance);
        }

        protected override void OnStartup(object sender, StartupEventArgs e)
        {
            // IShell resolves to ShellViewModel, which opens as the main window.
            DisplayRootViewFor<IShell>();
        }
        /// <summary>
        /// Every HttpClient made in the app reuses this one handler. The callback accepts a server
        /// certificate only when validation reported no errors.
        /// </summary>
        public static HttpMessageHandler messageHandler = new HttpClientHandler()
        {
            ServerCertificateCustomValidationCallback = (message, cert, chain, errors) =>
            { 
                return errors == SslPolicyErrors.None; 
            }
        };
        /// <summary>
        /// This field is reassigned rather than changed in place, so code that captured an earlier
        /// instance, such as TransferClient at construction, keeps the old key header.
        /// </summary>
        public static HttpClient HttpClient = new HttpClient(messageHandler);
    }
}
