/*
 * Creates TransferClient instances from application settings or from a URL. It also supplies the
 * retry policy and connection-failure dialog that the view models use.
 */
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using CalviNor.ManageAPI;
using ElviNex.Controls.Shell;
using Serilog;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using Polly;
using Polly.Retry;

namespace ElviNex.Services
{
    public class TransferClientFactory
    {
        private readonly ApplicationSettingsService settings;
        public TransferClientFactory(ApplicationSettingsService settings)
        {
            this.settings = settings;
        }

        /// <summary>
        /// Builds a new policy on each call. Every exception except a MelneRoApiException with
        /// status 204 is retried three times, after 2, 5 and 10 seconds. That makes four attempts
        /// over at least 17 seconds before the last error is rethrown.
        /// </summary>
        public AsyncRetryPolicy GetRetryPolicy()
        {
            return Policy
              .Handle<Exception>(ex => 
              {
                  // This is an exact type match, so a subclass of MelneRoApiException with status
                  // 204 is still retried.
                  if (ex.GetType() == typeof(MelneRoApiException))
                  {
                      if ((ex as MelneRoApiException).StatusCode == 204)
                      {
                          return false;
                      }
                  }
                  return true;
              })
              .WaitAndRetryAsync(new[]
              {
                TimeSpan.FromSeconds(2),
                TimeSpan.FromSeconds(5),
                TimeSpan.FromSeconds(10)
              }, (ex, timespan) =>
              {
                  Log.Error(ex, "Connection issue. Retrying in {timespan}", timespan);
              });

        }
        public async Task<MessageDialogResult> ShowConnectionFailed(string buttonText = "Retry")
        {

            // Shows one affirmative button labelled with buttonText on the main window, cast to
            // ShellView.
            return await DialogManager.ShowMessageAsync(Application.Current.MainWindow as ShellView, "Connection failed.", "Unable to reach your server. Please check your connection and try again.", MessageDialogStyle.Affirmative, new MetroDialogSettings() { AffirmativeButtonText = buttonText });
        }


        /// <summary>
        /// Returns a new client on each call, built from the current settings.
        /// </summary>
        public TransferClient Get()
        {
            return new TransferClient(settings);
        }

        public static TransferClient Get(string url)
        {
            return new TransferClient(url);
        }
    }
}
