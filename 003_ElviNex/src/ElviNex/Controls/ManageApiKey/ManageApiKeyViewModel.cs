/*
 * Edits, inside a dialog, the API key kept in application settings. The current key is read at
 * construction. TryToGetKey asks the server for a key and Test sends the entered key in the
 * X-API-KEY header; either one, on success, sets CanSave and clears ShowErrorMessage, and any edit
 * of the text clears CanSave again. CanSave and ShowErrorMessage are plain properties, so each
 * change is followed by an explicit notification. Save and Cancel both finish through the
 * hideDialog callback given by the caller.
 */
using Caliburn.Micro;
using ElviNex.Services;
using Serilog;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;

namespace ElviNex.Controls.ManageApiKey
{
    public class ManageApiKeyViewModel : Screen
    {
        /// <summary>
        /// Supplied by the code that opened the dialog, and awaited by both Save and Cancel to
        /// close it.
        /// </summary>
        private readonly Func<Task> hideDialog;
        private readonly ApplicationSettingsService applicationSettingsService;

        public ManageApiKeyViewModel(Func<Task> hideDialog, ApplicationSettingsService applicationSettingsService)
        {
            this.hideDialog = hideDialog;
            this.applicationSettingsService = applicationSettingsService;

            var settings = applicationSettingsService.GetSettings();
            this.SecurityKey = settings.ApiKey;
        }

        public string SecurityKey { get; set; }
        public bool CanSave { get; set; }

        public bool ShowErrorMessage { get; set; }

        public async void TryToGetKey()
        {
            try
            {
                var settings = this.applicationSettingsService.GetSettings();
                Uri uri = new Uri(settings.ApplicationUrl + "/api/auth/auto");
                HttpRequestMessage req = new HttpRequestMessage(HttpMethod.Get, uri);
                HttpResponseMessage res = await AppBootstrapper.HttpClient.SendAsync(req);
                // On failure nothing changes and no error is shown; a server that cannot be reached
                // is only logged.
                if (res.IsSuccessStatusCode)
                {
                    this.SecurityKey = await res.Content.ReadAsStringAsync();
                    // Published first: the box's TextChanged clears CanSave before it is set.
                    NotifyOfPropertyChange(() => SecurityKey);
                    this.CanSave = true;
                    this.ShowErrorMessage = false;

                    NotifyOfPropertyChange(() => CanSave);
                    NotifyOfPropertyChange(() => ShowErrorMessage);
                    return;
                }
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is UriFormatException || ex is TaskCanceledException || ex is NotSupportedException)
            {
                Log.Error(ex, "Unable to get a security key.");
            }
        }

        /// <summary>
        /// After any edit the key must be fetched or tested again before CanSave is set.
        /// </summary>
        public void TextChangedEventHandler()
        {
            this.CanSave = false;
            NotifyOfPropertyChange(() => CanSave);
        }

        public async void Test()
        {
            var settings = applicationSettingsService.GetSettings();

            HttpResponseMessage res;
            try
            {
                // Built from the same settings URL as TryToGetKey, with the test path appended as
                // text.
                Uri uri = new Uri(settings.ApplicationUrl + "/api/auth/test");
                HttpRequestMessage req = new HttpRequestMessage(HttpMethod.Get, uri);
                req.Headers.Add("X-API-KEY", SecurityKey);
                res = await AppBootstrapper.HttpClient.SendAsync(req);
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is UriFormatException || ex is TaskCanceledException || ex is NotSupportedException)
            {
                Log.Error(ex, "Unable to test the security key.");
                res = null;
            }
            // Only 401, or a server that cannot be reached, counts as a failed test; any other
            // status, including server errors, enables Save.
            if (res is null || res.StatusCode == System.Net.HttpStatusCode.Unauthorized)
            {
                this.CanSave = false;
                this.ShowErrorMessage = true;

                NotifyOfPropertyChange(() => CanSave);
                NotifyOfPropertyChange(() => ShowErrorMessage);
                return;
            }
            this.CanSave = true;
            this.ShowErrorMessage = false;

            NotifyOfPropertyChange(() => CanSave);
            NotifyOfPropertyChange(() => ShowErrorMessage);
        }

        public async void SaveApiKey()
        {
            // Reads the current settings and replaces only ApiKey, so the other fields are written
            // back as they were read.
            var settings = applicationSettingsService.GetSettings();
            settings.ApiKey = SecurityKey;
            applicationSettingsService.WriteSettings(settings);
            await hideDialog();
        }

        public async void CancelApiKey()
        {
            await hideDialog();
        }
    }
}
