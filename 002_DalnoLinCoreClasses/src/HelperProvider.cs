/*
 * Builds and emails crash reports. SendCrashReport empties the ZIP folder under the application
 * data folder and zips the files lying directly in its Log folder. It prefixes the given text with
 * the assembly version, system details, client id and licence id. sendMail then posts the message,
 * with the archive attached, to the mail API named in the app settings. Both public methods log
 * failures instead of throwing, so a report that cannot be built or sent is lost silently.
 */
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using RestSharp;
using DalnoLin.Core.Classes;
using DalnoLin.Core.Classes.Providers.DA;
using DalnoLin.Devices;
using System;
using System.Configuration;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Mail;
using System.Text;

namespace DalnoLin.Core.Classes
{
    public class HelperProvider
    {
        #region Private methods

        /// <summary>
        /// Any exception while gathering the details yields a fixed placeholder, so the report is
        /// still sent without them.
        /// </summary>
        private static string GetOSInformation()
        {
            try
            {
                // Build current OS Info
                StringBuilder builder = new StringBuilder();
                builder.Append("Current OS Information:");
                builder.Append(Environment.NewLine + "Machine Name: " + Environment.MachineName);
                builder.Append(Environment.NewLine + "Platform: " + Environment.OSVersion.Platform.ToString());
                builder.Append(Environment.NewLine + "OS Version : " + Environment.OSVersion?.ToString());
                builder.Append(Environment.NewLine + Environment.NewLine + ".NET Framework Environment Information: {Environment.Version = " + Environment.Version?.ToString() + "}");
                builder.Append(Environment.NewLine + "Description ==> " + VersionNetFramework.GetVersionDicription());
                builder.Append(Environment.NewLine + Environment.NewLine + ".NET Framework Information From Registry:");
                builder.Append(Environment.NewLine + VersionNetFramework.GetVersionFromRegistry());
                builder.Append(Environment.NewLine + ".NET Framework 4.5 or later Information From Registry: " + VersionNetFramework.Get45or451FromRegistry());

                builder.Append(Environment.NewLine + Environment.NewLine + "Update History");
                builder.Append(Environment.NewLine + VersionNetFramework.GetUpdateHistory());

                return builder.ToString();
            }
            catch (Exception ex)
            {
                Log.Error("Anomalie dans OS Version", ex);
                return "Anomalie Version....";
            }
        }

        #endregion Private methods

        #region lib

        public static void SendCrashReport(string body, string type, string email = null)
        {
            string logPath = System.IO.Path.Combine(ServiceProvider.Branding.ApplicationDataFolder, "Log");
            string pathZIP = System.IO.Path.Combine(ServiceProvider.Branding.ApplicationDataFolder, "ZIP");
            string zipPath;
            // The configured MailFrom address is the recipient, and also the sender when no email
            // is given.
            string crashRecipient = ConfigurationManager.AppSettings["MailFrom"];

            try
            {
                // Deleting earlier archives first leaves only the new one in the ZIP folder.
                Directory.CreateDirectory(pathZIP);
                DirectoryInfo _di = new DirectoryInfo(pathZIP);
                foreach (FileInfo _fi in _di.GetFiles())
                {
                    _fi.Delete();
                }

                zipPath = System.IO.Path.Combine(pathZIP, "LogFiles_" + DateTime.Now.ToString("yyyyMMddhhmmss") + ".zip");

                // The using block closes the archive before it is attached. A missing Log folder
                // throws, which is logged, and no mail is sent.
                using (ZipArchive archive = ZipFile.Open(zipPath, ZipArchiveMode.Create))
                {
                    DirectoryInfo directory = new DirectoryInfo(logPath);
                    foreach (FileInfo _fi in directory.GetFiles())
                    {
                        ZipFileExtensions.CreateEntryFromFile(archive, _fi.FullName, _fi.Name);
                    }
                }

                // A missing licence object anywhere along the chain gives an empty licence id
                // rather than an exception.
                body = $"Version :{System.Reflection.Assembly.GetExecutingAssembly().GetName().Version?.ToString()}{Environment.NewLine}{HelperProvider.GetOSInformation()}{Environment.NewLine}Client Id{ServiceProvider.Settings.ClientId}{Environment.NewLine}Id Licence : {ServiceProvider.LicenseManager?.SoftwareManager?.SoftwareProperties?.UniqueID}{Environment.NewLine}{body}";

                // A null type gives the subject "Log file".
                sendMail(body, type ?? "Log file", string.IsNullOrWhiteSpace(email) ? crashRecipient : email, crashRecipient, zipPath);
            }
            catch (Exception ex)
            {
                Log.Error("Error send email", ex);
            }
        }

   
        #endregion lib

        /// <summary>
        /// Credentials and endpoint come from MailGunAPIKey, MailGunDomain and MailGunURL, with
        /// basic authentication under the user name "api".
        /// </summary>
        public static void sendMail(string _bodyMail, string _subject, string _mailFrom, string _mailTo, string _document = null)
        {
            string apiKey = ConfigurationManager.AppSettings["MailGunAPIKey"]; //Mailgun API Key
            string domain = ConfigurationManager.AppSettings["MailGunDomain"]; //Domain Name as in Mailgun mail Server
            var options = new RestSharp.RestClientOptions(ConfigurationManager.AppSettings["MailGunURL"])
            {
                Authenticator = new RestSharp.Authenticators.HttpBasicAuthenticator("api", apiKey)
            };

            var client = new RestSharp.RestClient(options);

            // TLS 1.2 is added to the process-wide set of enabled protocols, so protocols already
            // enabled stay on for every connection.
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;

            var request = new RestSharp.RestRequest(domain + "/messages", RestSharp.Method.Get);

            request.AddParameter("from", _mailFrom, true);
            request.AddParameter("to", _mailTo, true);
            // The recipient address is also sent as the message tag.
            request.AddParameter("o:tag", _mailTo, true);
            request.AddParameter("subject", _subject, true);

            request.AddParameter("text", _bodyMail, true);

            // The attachment is read from the given file path; without a path, the message has no
            // attachment.
            if (_document != null)
            {
                request.AddFile("attachment", _document);
            }

            try
            {
                // Exceptions are logged and not passed on, so callers cannot tell whether the mail
                // was sent.
                var response = client.Post(request);

                Log.Debug(" --- Retour Mail : " + response.Content);
            }
            catch (Exception ex)
            {
                Log.Error("Erreur lors de l'envoi de Mail", ex);
            }
        }
    }
}
