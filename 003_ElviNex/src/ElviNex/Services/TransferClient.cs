/*
 * Makes the CalviNor API client from the saved transfer URL or a given one, using
 * AppBootstrapper's HttpClient as it is at construction.
 */
using System.Net.Http;

namespace ElviNex.Services
{
    public class TransferClient : CalviNor.ManageAPI.Client
    {
        
        /// <summary>
        /// GetTransferUrl may move the old user.config URL into the settings file as a side effect.
        /// </summary>
        public TransferClient(ApplicationSettingsService settings) : base(settings.GetTransferUrl(), AppBootstrapper.HttpClient)
        {
      
           
        }

        public TransferClient(string url) : base (url, AppBootstrapper.HttpClient)
        {

        }

    }
}
