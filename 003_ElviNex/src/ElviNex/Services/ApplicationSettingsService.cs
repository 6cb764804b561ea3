/*
 * Reads and writes the app settings as a JSON file under the user's local app data, and keeps the
 * shared HttpClient's API key header in step with them. GetSettings and WriteSettings do the file
 * work. The setters read the settings, change one field and write them back. GetTransferUrl moves
 * a URL left in the older user.config setting into the file. TestTransferUrl probes a server and
 * may fetch and save an API key. The static helpers check URL syntax and directory rights for the
 * current Windows user.
 */
using Newtonsoft.Json;
using CalviNor.ManageAPI;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using ElviNex.Properties;
using System.Security.Principal;
using System.Security.AccessControl;
using Serilog;
using Serilog.Core;

namespace ElviNex.Services
{
    public class ApplicationSettingsService
    {
        public string GetUserSharedDirectory()
        {           
            var path = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "WELRIVEX", "Player");
            // CreateDirectory does nothing when the folder already exists, so every caller can
            // rely on the folder being there.
            Directory.CreateDirectory(path);
            return path;
        }

        public string GetFileFullPath() { return Path.Combine(GetUserSharedDirectory(), "ralvedex_settings.json"); }

        public ApplicationSettings GetSettings()
        {
            var path = GetFileFullPath();
            if (File.Exists(path))
            {
                // An empty file or a literal null gives null here, while malformed JSON throws
                // instead of falling back to defaults.
                var returnValue = JsonConvert.DeserializeObject<ApplicationSettings>(File.ReadAllText(path));
                if (returnValue is null)
                {
                    // On this path and the missing-file path the HttpClient is left as it was, so
                    // no key header is added.
                    return new ApplicationSettings();
                }
                else
                {
                  
                    // A new client is made so that its header list holds only this key; calling
                    // Add again on the old client would append a second X-API-KEY value.
                    AppBootstrapper.HttpClient = new HttpClient(AppBootstrapper.messageHandler);
                    AppBootstrapper.HttpClient.DefaultRequestHeaders.Add("X-API-KEY", returnValue.ApiKey);
                    return returnValue;
                }
            }
            else
            {
                return new ApplicationSettings();
            }
        }

        //This function exists to try to help customer that may have upgraded from an older version that used user.config. It will 
        //migrate thir transfer url to the new settings.  If the url is found in both, default to settings.json.
        public string GetTransferUrl()
        {
            ApplicationSettings returnValue;
            if (!string.IsNullOrEmpty(Properties.Settings.Default.TransferServerUrl))
            {
                var fileName = GetFileFullPath();
                //No settings.json file so copy old setting
                if (!File.Exists(fileName))
                {
                    returnValue = new ApplicationSettings() { ApplicationUrl = Properties.Settings.Default.TransferServerUrl };
                    WriteSettings(returnValue);
                    // Clearing the old value makes later calls skip the migration.
                    Properties.Settings.Default.TransferServerUrl = "";
                    Properties.Settings.Default.Save();
                }
                else
                {
                    // When both hold a URL, the old user.config value is left as it is.
                    returnValue = (GetSettings());
                }
            }
            else
            {
                returnValue = (GetSettings());
            }

            // When no settings have been saved this returns null.
            return (returnValue.ApplicationUrl);
        }


        public void WriteSettings(ApplicationSettings settings)
        {
            var path = GetFileFullPath();
            // The whole file is overwritten, so any field left unset on the passed object is saved
            // as null or false.
            File.WriteAllText(path, JsonConvert.SerializeObject(settings));

            AppBootstrapper.HttpClient = new HttpClient(AppBootstrapper.messageHandler);
            AppBootstrapper.HttpClient.DefaultRequestHeaders.Add("X-API-KEY", settings.ApiKey);
        }

        public void SetTransferServerUrl(string url) {
            var settings = GetSettings();
            settings.ApplicationUrl = url;
            WriteSettings(settings);
            // Once the file holds the URL, the old setting is only a leftover, so it is cleared.
            if (!string.IsNullOrEmpty(Properties.Settings.Default.TransferServerUrl))
            {
                Properties.Settings.Default.TransferServerUrl = "";
                Properties.Settings.Default.Save();
            }
        }
        
        public void SetNotificationEmail(string notificationEmail)
        {
            var settings = GetSettings();
            settings.NotificationEmail = notificationEmail;
            // Saving an address always turns sending on; no method in this class turns it off.
            settings.SendNotificationEmail = true;
            WriteSettings(settings);
        }

        /// <summary>
        /// Returns null on success and an error text otherwise.
        /// </summary>
        public async Task<string> TestTransferUrl(string url)
        {
            if (Uri.TryCreate(url, UriKind.Absolute, out Uri uri))
            {
                try
                {
                    uri = new Uri(uri, "/api/auth/test");
                    HttpResponseMessage res = await AppBootstrapper.HttpClient.GetAsync(uri);

                    // Unauthorized means the client's current key was rejected, so the server is
                    // asked to issue one.
                    if (res.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        // The base here is the test URL, but the path starting with a slash again
                        // replaces it, giving /api/auth/auto on the same host.
                        uri = new Uri(uri, "/api/auth/auto");
                        res = await AppBootstrapper.HttpClient.GetAsync(uri);

                        if (res.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            return "No security key configued for this client application and automatic clilent app registration is disabled.";
                        }
                        else if (res.IsSuccessStatusCode)
                        {
                            // The whole response body is taken as the key. WriteSettings saves it
                            // together with the URL and rebuilds the HttpClient with the new key.
                            var apiKey = await res.Content.ReadAsStringAsync();
                            var appSettings = GetSettings();
                            appSettings.ApplicationUrl = url;
                            appSettings.ApiKey = apiKey;
                            WriteSettings(appSettings);
                            return null;
                        }
                        return "Failed to aquire security key.";
                    }

                    // A 404, or a success status whose body is exactly "1", counts as passing.
                    // This path does not save the URL.
                    if (res.StatusCode == HttpStatusCode.NotFound || (res.IsSuccessStatusCode && await res.Content.ReadAsStringAsync() == "1"))
                    {
                        return null;
                    }
                    return "Failed to connect to server.";
                }
                catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException || ex is NotSupportedException)
                {
                    // A timeout ends in TaskCanceledException, a scheme other than http or https
                    // in NotSupportedException.
                    Log.Error(ex, "Url {url} is not a valid transfer URL.", url);
                    return "Error testing connection to server.";
                }
            }
            // Reached when url is not absolute, for example "myserver/api" with no scheme.
            return "Error building Uri to connect to server.";
        }

        public static bool TestIsValidUrl(string url) {            
            // Checks syntax only; no request is made.
            return Uri.TryCreate(url, UriKind.Absolute, out _);
        }


        public static bool UserCanRead(string path)
        {
            return UserHasDirectoryAccessRights(path, FileSystemRights.Read);
        }

        /// <summary>
        /// Walks the directory's explicit and inherited ACL rules that cover any of the requested
        /// rights and name an account the current user is in a role for. A matching Deny returns
        /// false at once, and a matching Allow sets the result to true. If no rule matches, the
        /// result is false.
        /// </summary>
        public static bool UserHasDirectoryAccessRights(string path, FileSystemRights accessRights)
        {
            var isInRoleWithAccess = false;

            try
            {
                var di = new DirectoryInfo(path);
                var acl = di.GetAccessControl();
                // The first two true flags take both explicit and inherited rules; identities come
                // back as NTAccount names.
                var rules = acl.GetAccessRules(true, true, typeof(NTAccount));

                var currentUser = WindowsIdentity.GetCurrent();
                var principal = new WindowsPrincipal(currentUser);
                foreach (AuthorizationRule rule in rules)
                {
                    if (rule is FileSystemAccessRule fsAccessRule)
                    {

                        // Any overlapping bit counts, so a rule that grants only part of the
                        // requested rights still matches.
                        if ((fsAccessRule.FileSystemRights & accessRights) > 0)
                        {
                            var ntAccount = rule.IdentityReference as NTAccount;

                            if (ntAccount == null)
                            {
                                continue;
                            }

                            if (principal.IsInRole(ntAccount.Value))
                            {
                                if (fsAccessRule.AccessControlType == AccessControlType.Deny)
                                    return false;
                                isInRoleWithAccess = true;
                            }
                        }
                    }
                }
            }
            catch (UnauthorizedAccessException)
            {
                // Being unable to read the ACL counts as having no access.
                return false;
            }
            catch (InvalidOperationException)
            {
                return false;
            }

            return isInRoleWithAccess;
        }
    }
}
