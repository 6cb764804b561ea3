/*
 * First step of the settings wizard, where the user enters and checks the transfer server URL.
 * Activation loads the saved URL into the text field. Test runs Validate, which first checks the
 * format locally and then asks the settings service to test the server. Only a null reply counts
 * as success and enables Next. Any text edit disables Next again, so Next can only follow a
 * successful test of the current text. Next calls the owner's callback.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using ElviNex.Services;

namespace ElviNex.Controls.Settings.ServerUrl
{
    public class ServerUrlViewModel : Screen
    {
        private readonly ApplicationSettingsService settingsService;
        private readonly Func<Task> next;
        private string errorMessage;
        private bool canTest = true;
        private bool canNext = false;

        private string serverUrl;

        public ServerUrlViewModel(ApplicationSettingsService settingsService, Func<Task> next)
        {
            Activated += ServerUrlViewModel_Activated;
            this.settingsService = settingsService;
            this.next = next;
        }

        private async Task ServerUrlViewModel_Activated(object sender, ActivationEventArgs e)
        {
            // The saved value is reloaded on every activation, including a return through Back.
            this.ServerUrl = settingsService.GetTransferUrl();
        }

        public async Task Validate()
        {
            // The format check runs before any network call, so a malformed URL never reaches
            // TestTransferUrl.
            var isValid = ApplicationSettingsService.TestIsValidUrl(this.ServerUrl);
            if (!isValid)
            {
                ErrorMessage =
                    "Url is not in a valid format. Please use a format such as https://192.168.10.1:5004";
            }
            else
            {
                // A returned string is shown as the error. Only null enables Next; an empty string
                // hides the message but leaves Next disabled.
                this.ErrorMessage = await settingsService.TestTransferUrl(this.ServerUrl);
                if (this.ErrorMessage == null)
                {
                    CanNext = true;
                }
            }

            // The ErrorMessage setter does not announce ShowErrorMessage, so it is raised here
            // after both branches.
            NotifyOfPropertyChange(()=>this.ShowErrorMessage);
        }

        public async void Test()
        {
            // Test stays disabled while Validate is awaited, so it cannot start a second check.
            CanTest = false;
            await this.Validate();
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
        /// Any text change disables Next until the new text passes Test.
        /// </summary>
        public void TextChangedEventHandler()
        {
            this.CanNext = false;
        }
    }
}
