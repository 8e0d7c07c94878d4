/*
 * Registers this software with a remote API server and keeps its records there up to date, using
 * the software's properties and its templates. Each method builds a new RestClient on
 * ServiceProvider.Settings.APISite with basic authentication, blocks on the async call, parses the
 * reply as JSON and treats a retCode of "00" as success. The software methods take the identifiers
 * from their argument. The template methods read UniqueID and Name from
 * ServiceProvider.LicenseManager.SoftwareManager.SoftwareProperties, so those must be set before
 * any template call. On failure GetSoftwareInfos returns null and the other methods return false,
 * after logging the server's retMsg.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PdfSharp;
using RestSharp;
using RestSharp.Authenticators;
using DalnoLin.Core.Classes;
using DalnoLin.Core.Constantes;
using DalnoLin.Core.Modules;
using DalnoLin.Devices;
using System;
using System.ComponentModel;
using System.Net;

namespace DalnoLin.Core.Classes
{
    /// <summary>
    /// Holds no state between calls; each method creates and uses its own client and request.
    /// </summary>
    public static class WebServicesApiClient
    {
        /// <summary>
        /// Recherche les infos d'un logiciel sur le serveur d'API
        /// </summary>
        internal static SoftwareProperties GetSoftwareInfos(string uniqueID, string softwareName, string name)
        {
            SoftwareProperties softProperties = new SoftwareProperties();

            // The OR adds TLS 1.2 to the protocols already enabled rather than replacing them.
            // ServicePointManager settings are process-wide, and among these methods only this one
            // sets it.
            ServicePointManager.SecurityProtocol = ServicePointManager.SecurityProtocol | SecurityProtocolType.Tls12;
            var client = new RestClient(new RestClientOptions(ServiceProvider.Settings.APISite)
            {
                Authenticator = new HttpBasicAuthenticator("api", "<API_KEY>")
            });
            // Brackets are stripped from the identifier and the name goes through CleanString, so
            // a uniqueID of "[A1]" gives the path "api/softwares/dalnolin/A1/" followed by the
            // cleaned name.
            RestRequest request = new RestRequest("api/softwares/dalnolin/" + uniqueID.Replace("[", "").Replace("]", "") + "/" + name.CleanString());

            // GetResult blocks the calling thread until the HTTP call completes.
            var response = client.ExecuteAsync(request).GetAwaiter().GetResult();
            // Parsing into dynamic lets retCode, retMsg and outputMsg be read as properties
            // without declaring a response type.
            dynamic data = JObject.Parse(response.Content);

            string concatRetcode = data.retCode;

            string concatRetmesg = data.retMsg;
            // Only the exact string "00" counts as success; any other code, such as "0" or "01",
            // logs the server's message and the reply body.
            if (!concatRetcode.Equals("00"))
            {
                Log.Error("Erreur lors de l'appel au WebS : " + concatRetmesg);
                Log.Error("URL API --> " + ServiceProvider.Settings.APISite);
                Log.Error("Contenu --> " + response.Content);
                return null;
            }

            // outputMsg is mapped onto SoftwareProperties. UniqueID is then overwritten with the
            // caller's value, so the result keeps the bracketed form that was passed in and not
            // the stripped one used in the path.
            softProperties = data.outputMsg.ToObject<SoftwareProperties>();
            softProperties.UniqueID = uniqueID;

            return softProperties;
        }

        /// <summary>
        /// Création des infos sur un logicel sur le serveur d'API
        /// </summary>
        internal static bool CreateSoftwareInfos(SoftwareProperties _softwareProperties)
        {
            // The anonymous object's property names become the JSON keys exactly as written.
            // software_ver comes from the running assembly rather than from the properties, and
            // license_type is sent as the enum's name.
            var datas = new
            {
                unique_id = _softwareProperties.UniqueID,
                software_name = _softwareProperties.SoftwareName,
                software_ver = ApplicationInformation.ExecutingAssemblyVersion.ToString(),
                installator_name = _softwareProperties.Name,
                partner_reference = _softwareProperties.PartnerReference,
                license_type = _softwareProperties.LicenseType.ToString(),
                comments = _softwareProperties.Comments,
                email = _softwareProperties.Email,
            };
            var jsonString = JsonConvert.SerializeObject(datas);

            var client = new RestClient(new RestClientOptions(ServiceProvider.Settings.APISite)
            {
                Authenticator = new HttpBasicAuthenticator("api", "<API_KEY>")
            });
            // The POST goes to the collection path with no identifier in the URL; unique_id and
            // installator_name travel in the body.
            RestRequest request = new RestRequest("api/softwares/dalnolin");

            request.AddStringBody(jsonString, ContentType.Json);
            // A retCode other than "00" is the only failure this method reports; the HTTP status
            // is not checked.
            var response = client.ExecutePostAsync(request).GetAwaiter().GetResult();
            dynamic data = JObject.Parse(response.Content);

            string concatRetcode = data.retCode;

            string concatRetmesg = data.retMsg;
            if (!concatRetcode.Equals("00"))
            {
                Log.Error("Erreur lors de l'appel au WebS : " + concatRetmesg);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Mettre à jour les informations sur le dernier accès à l'application (ou redemarrage de l'appli)
        /// La date de mise à jour est directement sur le serveur avec le maintenant
        /// </summary>
        internal static bool UpdateLastAccessSoftwareInfos(SoftwareProperties _softwareProperties)
        {
            // The body carries only the running assembly version, sent under the key comments.
            var datas = new
            {
                comments = ApplicationInformation.ExecutingAssemblyVersion.ToString()
            };
            var jsonString = JsonConvert.SerializeObject(datas);

            var client = new RestClient(new RestClientOptions(ServiceProvider.Settings.APISite)
            {
                Authenticator = new HttpBasicAuthenticator("api", "<API_KEY>")
            });
            // The path follows the same stripping as GetSoftwareInfos and ends in
            // "/?action=last-access"; the final + "" adds nothing to the string.
            RestRequest request = new RestRequest("api/softwares/dalnolin/" + _softwareProperties.UniqueID.Replace("[", "").Replace("]", "") + "/" + _softwareProperties.Name.CleanString() + "/" + "?action=last-access" + "");

            request.AddStringBody(jsonString, ContentType.Json);
            var response = client.ExecutePostAsync(request).GetAwaiter().GetResult();

            dynamic data = JObject.Parse(response.Content);

            string concatRetcode = data.retCode;

            string concatRetmesg = data.retMsg;
            if (!concatRetcode.Equals("00"))
            {
                Log.Error("Erreur lors de l'appel au WebS : " + concatRetmesg);
                return false;
            }

            return true;
        }

        #region Actions pour les modèles
        /// <summary>
        /// Sends the template's id and both labels; the server chooses between adding and updating
        /// based on the addorupdate-template action.
        /// </summary>
        internal static bool AddOrUpdateTemplateInfos(TemplateItem _templateItem)
        {
            var datas = new
            {
                id_template = _templateItem.IdTemplate,
                label_template = _templateItem.TemplateLabel,
                shortlabel_template = _templateItem.ShortLabel,
            };
            var jsonString = JsonConvert.SerializeObject(datas);

            var client = new RestClient(new RestClientOptions(ServiceProvider.Settings.APISite)
            {
                Authenticator = new HttpBasicAuthenticator("api", "<API_KEY>")
            });
            // All three template methods post to the same path and differ only by the action query
            // value, which selects the operation on the server.
            RestRequest request = new RestRequest($"api/templates/" + ServiceProvider.LicenseManager.SoftwareManager.SoftwareProperties.UniqueID.Replace("[", "").Replace("]", "") + "/" + ServiceProvider.LicenseManager.SoftwareManager.SoftwareProperties.Name.CleanString() + "/" + $"?action=addorupdate-template");

            request.AddStringBody(jsonString, ContentType.Json);
            var response = client.ExecutePostAsync(request).GetAwaiter().GetResult();

            dynamic data = JObject.Parse(response.Content);

            string concatRetcode = data.retCode;

            string concatRetmesg = data.retMsg;
            if (!concatRetcode.Equals("00"))
            {
                Log.Error("Erreur lors de l'appel au WebS : " + concatRetmesg);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sends the same body as AddOrUpdateTemplateInfos; only the action updateusing-template
        /// differs.
        /// </summary>
        internal static bool UpdateUsingsTemplate(TemplateItem _templateItem)
        {
            var datas = new
            {
                id_template = _templateItem.IdTemplate,
                label_template = _templateItem.TemplateLabel,
                shortlabel_template = _templateItem.ShortLabel,
            };
            var jsonString = JsonConvert.SerializeObject(datas);

            var client = new RestClient(new RestClientOptions(ServiceProvider.Settings.APISite)
            {
                Authenticator = new HttpBasicAuthenticator("api", "<API_KEY>")
            });
            // The software identity comes from the global license manager, not from the template,
            // so the template is filed under the current installation.
            RestRequest request = new RestRequest($"api/templates/" + ServiceProvider.LicenseManager.SoftwareManager.SoftwareProperties.UniqueID.Replace("[", "").Replace("]", "") + "/" + ServiceProvider.LicenseManager.SoftwareManager.SoftwareProperties.Name.CleanString() + "/" + $"?action=updateusing-template");

            request.AddStringBody(jsonString, ContentType.Json);
            var response = client.ExecutePostAsync(request).GetAwaiter().GetResult();

            dynamic data = JObject.Parse(response.Content);

            string concatRetcode = data.retCode;

            string concatRetmesg = data.retMsg;
            if (!concatRetcode.Equals("00"))
            {
                Log.Error("Erreur lors de l'appel au WebS : " + concatRetmesg);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only the template id is sent, which is all the delete-template action is given to find
        /// the record.
        /// </summary>
        internal static bool DeleteTemplateInfos(TemplateItem _templateItem)
        {
            var datas = new
            {
                id_template = _templateItem.IdTemplate,
            };
            var jsonString = JsonConvert.SerializeObject(datas);

            var client = new RestClient(new RestClientOptions(ServiceProvider.Settings.APISite)
            {
                Authenticator = new HttpBasicAuthenticator("api", "<API_KEY>")
            });
            RestRequest request = new RestRequest($"api/templates/" + ServiceProvider.LicenseManager.SoftwareManager.SoftwareProperties.UniqueID.Replace("[", "").Replace("]", "") + "/" + ServiceProvider.LicenseManager.SoftwareManager.SoftwareProperties.Name.CleanString() + "/" + $"?action=delete-template");

            request.AddStringBody(jsonString, ContentType.Json);
            var response = client.ExecutePostAsync(request).GetAwaiter().GetResult();

            dynamic data = JObject.Parse(response.Content);

            string concatRetcode = data.retCode;

            string concatRetmesg = data.retMsg;
            // As in the other methods, failure is reported by returning false after logging
            // retMsg; the caller decides whether to retry.
            if (!concatRetcode.Equals("00"))
            {
                Log.Error("Erreur lors de l'appel au WebS : " + concatRetmesg);
                return false;
            }

            return true;
        }
        #endregion
    }
}
