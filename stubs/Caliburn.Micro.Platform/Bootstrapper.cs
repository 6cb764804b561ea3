// Stand-in for Caliburn.Micro's WPF platform part (the Caliburn.Micro package is not served by
// NuGet here; only Caliburn.Micro.Core is). Written from ElviNex's callers: BootstrapperBase,
// IWindowManager/WindowManager, INavigationService and a dispatcher-backed platform provider.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Threading;

[assembly: XmlnsDefinition("http://www.caliburnproject.org", "Caliburn.Micro")]
[assembly: XmlnsDefinition("http://caliburnmicro.com", "Caliburn.Micro")]

namespace Caliburn.Micro
{
    /// <summary>
    /// Base for an application's bootstrapper: wires Core's IoC to the overrides and shows the
    /// root view on Application.Startup.
    /// </summary>
    public abstract class BootstrapperBase
    {
        private readonly bool useApplication;
        private bool isInitialized;

        protected BootstrapperBase(bool useApplication = true)
        {
            this.useApplication = useApplication;
        }

        /// <summary>
        /// Points Core's IoC at GetInstance/GetAllInstances/BuildUp, runs Configure() and, when
        /// useApplication is set, hooks Application.Current.Startup to OnStartup. Runs once.
        /// </summary>
        public void Initialize()
        {
            if (isInitialized)
            {
                return;
            }
            isInitialized = true;

            PlatformProvider.Current = new DispatcherPlatformProvider();
            IoC.GetInstance = GetInstance;
            IoC.GetAllInstances = GetAllInstances;
            IoC.BuildUp = BuildUp;

            Configure();

            if (useApplication && Application.Current != null)
            {
                Application.Current.Startup += OnStartup;
            }
        }

        protected virtual void Configure()
        {
        }

        protected virtual object GetInstance(Type service, string key)
        {
            return service != null && !service.IsAbstract ? Activator.CreateInstance(service) : null;
        }

        protected virtual IEnumerable<object> GetAllInstances(Type service)
        {
            return Array.Empty<object>();
        }

        protected virtual void BuildUp(object instance)
        {
        }

        protected virtual void OnStartup(object sender, StartupEventArgs e)
        {
        }

        /// <summary>
        /// Resolves TViewModel through IoC and shows it with the registered IWindowManager.
        /// Async void on purpose: a failure surfaces on the dispatcher instead of vanishing.
        /// </summary>
        protected async void DisplayRootViewFor<TViewModel>(IDictionary<string, object> settings = null)
        {
            var windowManager = IoC.Get<IWindowManager>() ?? new WindowManager();
            var rootModel = IoC.GetInstance(typeof(TViewModel), null)
                ?? throw new InvalidOperationException("No instance of " + typeof(TViewModel) + " could be resolved.");
            await windowManager.ShowWindowAsync(rootModel, null, settings);
        }
    }

    /// <summary>
    /// Shows view models in windows.
    /// </summary>
    public interface IWindowManager
    {
        Task ShowWindowAsync(object rootModel, object context = null, IDictionary<string, object> settings = null);
    }

    public class WindowManager : IWindowManager
    {
        /// <summary>
        /// Locates the model's view (wrapped in a plain Window unless it is one), binds it, sets
        /// window properties named in settings, activates the model, deactivates (closes) it when
        /// the window closes, makes the window the main window if none is shown yet, and shows it.
        /// </summary>
        public async Task ShowWindowAsync(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            var view = ViewLocator.LocateForModel(rootModel);
            var window = view as Window;
            if (window == null)
            {
                window = new Window { Content = view, SizeToContent = SizeToContent.WidthAndHeight };
                ViewModelBinder.BindTitle(window, rootModel);
            }
            ViewModelBinder.Bind(rootModel, view, context);

            if (settings != null)
            {
                foreach (var setting in settings)
                {
                    window.GetType().GetProperty(setting.Key)?.SetValue(window, setting.Value);
                }
            }

            if (rootModel is IActivate activate)
            {
                await activate.ActivateAsync(CancellationToken.None);
            }
            if (rootModel is IDeactivate deactivate)
            {
                window.Closed += async (sender, e) => await deactivate.DeactivateAsync(true, CancellationToken.None);
            }

            var application = Application.Current;
            if (application != null && (application.MainWindow == null || !application.MainWindow.IsVisible))
            {
                application.MainWindow = window;
            }
            window.Show();
        }
    }

    /// <summary>
    /// Taken by SettingsViewModel's constructor; nothing registers or calls it, so SimpleContainer
    /// passes null.
    /// </summary>
    public interface INavigationService
    {
    }

    /// <summary>
    /// Runs Core's UI-thread work (Execute, NotifyOfPropertyChange, PublishOnUIThreadAsync) on the
    /// application's dispatcher; inline when already on it or when there is no application.
    /// </summary>
    internal sealed class DispatcherPlatformProvider : DefaultPlatformProvider
    {
        private static Dispatcher Dispatcher => Application.Current?.Dispatcher;

        public override void OnUIThread(System.Action action)
        {
            var dispatcher = Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                dispatcher.Invoke(action);
            }
        }

        public override void BeginOnUIThread(System.Action action)
        {
            var dispatcher = Dispatcher;
            if (dispatcher == null)
            {
                action();
            }
            else
            {
                dispatcher.BeginInvoke(action);
            }
        }

        public override Task OnUIThreadAsync(Func<Task> action)
        {
            var dispatcher = Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                return action();
            }
            return dispatcher.InvokeAsync(action).Task.Unwrap();
        }
    }
}
