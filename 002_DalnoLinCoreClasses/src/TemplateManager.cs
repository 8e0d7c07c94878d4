/*
 * Keeps the local template library in line with the list published on the site. The constructor
 * runs ResetTemplates, so creating a manager reads every JSON file under the description folder
 * and also fetches the remote list. The remote list is filtered by partner visibility and privacy
 * and then compared with the local templates to set update, new and expired flags.
 * UpdateCurrentTemplate downloads the current template's JSON, preview and extra resources into
 * the data folders, registers the template with the web service and reloads everything.
 * CurrentTemplate must be set before the delete or update methods are called.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using DalnoLin.Devices;
using DalnoLin.Devices.Classes;
using System.Linq;

namespace DalnoLin.Core.Classes
{

    public class TemplateManager
    {

        /// <summary>
        /// Rebuilt on every DownloadTemplates call; holds only the remote entries that pass both
        /// the accessibility and privacy checks.
        /// </summary>
        public List<NetTemplateItem> AuthorizeTemplateList { get; set; }

        public List<TemplateItem> TemplateList { get; set; }

        public TemplateManager()
        {
            ResetTemplates();
        }

        /// <summary>
        /// Replaces the list rather than merging, so templates whose files were removed disappear.
        /// A file that fails to read or parse is logged and skipped, and the rest still load.
        /// </summary>
        public void ReloadTemplateList()
        {
            TemplateList = new List<TemplateItem>();

            foreach (var _jsonFile in Directory.EnumerateFiles(ServiceProvider.Settings.DescFolder, "*.json", SearchOption.AllDirectories))
            {
                Log.Debug(" --- Chargement du modèle : " + _jsonFile);
                try
                {
                    using (StreamReader file = new StreamReader(_jsonFile, Encoding.GetEncoding("iso-8859-1")))
                    {
                        var template = JsonConvert.DeserializeObject<TemplateItem>(file.ReadToEnd(),
                            new JsonTemplateItemConverter(),
                            new JsonDrawItemConverter());
                        // PathTemplate is JsonIgnore, so it is filled from the file just read;
                        // SaveItem depends on it.
                        template.PathTemplate = _jsonFile;
                        
                        TemplateList.Add(template);
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(" === Erreur lors du chargement du Template", ex);
                }
            }
        }

        /// <summary>
        /// Order matters: CheckTemplate compares against TemplateList, which must be loaded first.
        /// </summary>
        public void ResetTemplates()
        {
            ReloadTemplateList();

            CheckTemplate();
        }

        /// <summary>
        /// Deletes the JSON, then the preview image, then the server-side record. If
        /// URLPreviewTemplate is null, Path.Combine throws, so the server-side removal is skipped
        /// and the error is only logged.
        /// </summary>
        public void DeleteCurrentTemplate()
        {
            try
            {
                if (File.Exists(this.CurrentTemplate.PathTemplate))
                {
                    File.Delete(this.CurrentTemplate.PathTemplate);
                }

                string _pathImage = Path.Combine(ServiceProvider.Settings.PreviewFolder, this.CurrentTemplate.URLPreviewTemplate);
                if (File.Exists(_pathImage))
                {
                    File.Delete(_pathImage);
                }

                DeleteTemplatesInfos(this.CurrentTemplate);
            }
            catch (Exception ex)
            {
                Log.Error(" === Erreur lors de la suppression du Template : " + this.CurrentTemplate.TemplateLabel, ex);
            }
        }

        public static TemplateManager LoadTemplateManager()
        {
            return new TemplateManager();
        }

        public TemplateItem CurrentTemplate { get; set; }

        /// <summary>
        /// A null or empty response leaves the authorized list empty, so CheckTemplate then flags
        /// nothing.
        /// </summary>
        public void DownloadTemplates()
        {
            AuthorizeTemplateList = new List<NetTemplateItem>();

            //Téléchargement de la liste des modèles disponibles
            string _resultLst = NetServiceProvider.GetData(ServiceProvider.Settings.Site + "/templates/lstTemplates.json");
            if (!string.IsNullOrEmpty(_resultLst))
            {
                foreach (var _item in JsonConvert.DeserializeObject<List<NetTemplateItem>>(_resultLst))
                {
                    Log.Debug(" --- Contrôle Item : " + _item.IdTemplate);
                    Log.Debug(" -----> Template pour les partenaires : " + _item.Partners);
                    Log.Debug(" -----> Téléchargé par le partenaire : " + ServiceProvider.LicenseManager.SoftwareManager.SoftwareProperties.PartnerCode);

                    if (checkAccessibility(_item) && checkPrivacy(_item))
                    {
                        AuthorizeTemplateList.Add(_item);
                    }
                }
            }
        }

        /// <summary>
        /// Three outcomes per authorized remote item. If the local copy is older, both sides are
        /// marked as having an update. If it is not older, the local copy is marked up to date.
        /// With no local copy, the remote item is marked new unless already expired. A
        /// DateTime.MinValue ExpiredDate means no expiry.
        /// </summary>
        public void CheckTemplate()
        {
            DownloadTemplates();

            //Vérification du droit au téléchargement des modèles
            foreach (var item in AuthorizeTemplateList)
            {
                TemplateItem _template = this.TemplateList.Where(o => o.IdTemplate == item.IdTemplate).FirstOrDefault();
                if (_template != null) 
                {
                    if (_template.UpdateDate < item.UpdateDate)
                    {
                        _template.MAJAvailable = true;
                        _template.IsEnabled = true;
                        item.MAJAvailable = true;
                    }
                    else
                    {
                        _template.MAJAvailable = false;
                        _template.IsEnabled = true;
                    }
                }
                else
                {
                    item.IsNew = true;

                    if (item.ExpiredDate != DateTime.MinValue && item.ExpiredDate < DateTime.Now)
                    {
                        item.IsNew = false;
                        item.MAJAvailable = false;
                    }
                }
            }
            // Runs after the loop above on purpose: it overrides the IsEnabled = true set there.
            // For example, an expiry of yesterday disables the local template and gives it a
            // DisabledLabel with that date.
            var templates = (from localItem in TemplateList
                             join distantTemplate in AuthorizeTemplateList
                             on localItem.IdTemplate equals distantTemplate.IdTemplate
                             select new { obj = localItem, IdTemplate = localItem.IdTemplate, ExpiredDate = distantTemplate.ExpiredDate }).ToList();

            foreach (var templ in templates)
            {
                if (templ.ExpiredDate != DateTime.MinValue && templ.ExpiredDate < DateTime.Now)
                {
                    Log.Info(" --- Modèle " + templ.IdTemplate + " expiré ...");
                    templ.obj.MAJAvailable = false;
                    templ.obj.IsEnabled = false;
                    templ.obj.DisabledLabel = string.Format("Modèle expiré : {0:dd/MM/yyyy}", templ.ExpiredDate);
                    Log.Debug(templ.obj.DisabledLabel);
                }
            }

        }

        /// <summary>
        /// Does nothing if the current template is not in the authorized list or the download
        /// returns no path.
        /// </summary>
        public void UpdateCurrentTemplate()
        {

            DownloadTemplates();

            NetTemplateItem item = this.AuthorizeTemplateList.Where(o => o.IdTemplate == this.CurrentTemplate.IdTemplate).FirstOrDefault();

            if (item != null)
            {
                string _pathFile = NetServiceProvider.GetFileFromURL(ServiceProvider.Settings.Site + "/templates/" + item.URLJsonTemplate);
                if (_pathFile != null)
                {
                    // The remote relative path uses forward slashes; they are turned into
                    // backslashes so it combines as a subfolder under DescFolder.
                    string _subPath = item.URLJsonTemplate.Replace("/", @"\");

                    string _descFolder = ServiceProvider.Settings.DescFolder;
                    string _localPath = Path.GetFullPath(Path.Combine(_descFolder, _subPath));
                    // The resolved path must stay under DescFolder; a path such as "../x.json"
                    // resolves outside it and the update stops here.
                    if (!IsInsideFolder(_descFolder, _localPath))
                    {
                        Log.Info(" --- Chemin de modèle refusé : " + item.URLJsonTemplate);
                        return;
                    }

                    string _localFolder = Path.GetDirectoryName(_localPath);
                    if (!Directory.Exists(_localFolder))
                    {
                        Directory.CreateDirectory(_localFolder);
                    }

                    // Overwrites an existing local copy of the same template.
                    File.Copy(_pathFile, _localPath, true);


                    //Recupère l'image preview du template
                    using (StreamReader file = File.OpenText(_pathFile))
                    {
                        // The preview image name comes from the downloaded JSON itself, not from
                        // the remote list entry.
                        var template = JsonConvert.DeserializeObject<TemplateItem>(file.ReadToEnd(),
                            new JsonTemplateItemConverter(),
                            new JsonDrawItemConverter());

                        NetServiceProvider.DownloadFileFromURLAndCopy(ServiceProvider.Settings.Site + "/templates/", template.URLPreviewTemplate, ServiceProvider.Settings.PreviewFolder);

                        AddOrUpdateTemplate(template);
                    }
                    File.Delete(_pathFile);

                    //Téléchargement des images souhaitées (ticket client, par exemple)
                    if (item.EmbeddedResources != null)
                    {
                        foreach (EmbeddedResource resource in item.EmbeddedResources)
                        {
                            Log.Debug(" ---- Téléchargement de la ressource embarquée " + resource.ResourceName + " --> " + resource.PathName);
                            NetServiceProvider.DownloadFileFromURLAndCopy(ServiceProvider.Settings.Site + "/templates/", resource.PathName, ServiceProvider.Settings.PreviewFolder);
                        }
                    }



                    // Reloads from disk and re-runs the checks so flags such as MAJAvailable
                    // reflect the new file.
                    ResetTemplates();

                }
            }
        }

        /// <summary>
        /// A trailing separator is appended so a sibling with the same prefix does not match. For
        /// example, with base C:\Data\Desc the prefix is "C:\Data\Desc\": "C:\Data\Desc\a\t.json"
        /// passes, while "C:\Data\Desc2\t.json" and "C:\Data\t.json" fail. The comparison ignores
        /// case.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string fullPath)
        {
            string _base = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(fullPath).StartsWith(_base, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// An empty partner code is treated as "*". Invisible items are rejected, and an item with
        /// no Partners string is open to all. The "!" exclusion is tested before the plain match
        /// because "!ABC" also contains "ABC". For example, with code ABC, Partners "!ABC,*"
        /// rejects and "ABC,XYZ" accepts.
        /// </summary>
        private bool checkAccessibility(NetTemplateItem _itemTemplate)
        {
            string _partnerCode = (ServiceProvider.LicenseManager.SoftwareManager.SoftwareProperties.PartnerCode == "") ? "*" : ServiceProvider.LicenseManager.SoftwareManager.SoftwareProperties.PartnerCode;

            if (!_itemTemplate.IsVisible) return false;

            if (string.IsNullOrEmpty(_itemTemplate.Partners)) return true;

            if (_itemTemplate.Partners.Contains("!" + _partnerCode)) return false;

            if (_itemTemplate.Partners.Contains(_partnerCode)) return true;

            return false;
        }

        /// <summary>
        /// Public items always pass. A private item needs a RefPartners entry for this partner
        /// reference and none is accepted without RefPartners. As above, the "!" exclusion is
        /// checked before inclusion.
        /// </summary>
        private bool checkPrivacy(NetTemplateItem _itemTemplate)
        {
            string _partnerReference = ServiceProvider.LicenseManager.SoftwareManager.SoftwareProperties.PartnerReference;

            if (!_itemTemplate.IsPrivate) return true;

            if (_itemTemplate.RefPartners == null) return false;

            if (_itemTemplate.RefPartners.Contains("!" + _partnerReference)) return false;

            if (_itemTemplate.RefPartners.Contains(_partnerReference)) return true;

            return false;
        }

        /// <summary>
        /// These three web-service wrappers log failures instead of throwing, so a network error
        /// never interrupts local template handling.
        /// </summary>
        public void AddOrUpdateTemplate(TemplateItem itemSelected)
        {
            Log.Info("--- Ajout/Mise à jour du modèle : " + itemSelected.IdTemplate);
            try
            {
                WebServicesApiClient.AddOrUpdateTemplateInfos(itemSelected);
            }
            catch (Exception ex)
            {
                Log.Error(" === Erreur lors de l'ajout/mise à jour du modèle", ex);
            }
        }

        public void UpdateUsingTemplate(TemplateItem itemSelected)
        {
            Log.Info("--- Ajout/Mise à jour du modèle +1 compteurs : " + itemSelected.IdTemplate);
            try
            {
                WebServicesApiClient.UpdateUsingsTemplate(itemSelected);
            }
            catch (Exception ex)
            {
                Log.Error(" === Erreur lors de l'ajout/mise à jour du modèle", ex);
            }
        }

        public void DeleteTemplatesInfos(TemplateItem itemSelected)
        {
            Log.Info("--- Suppression du modèle sur le poste: " + itemSelected.IdTemplate);
            try
            {
                WebServicesApiClient.DeleteTemplateInfos(itemSelected);
            }
            catch (Exception ex)
            {
                Log.Error(" === Erreur lors de la suppression", ex);
            }

        }
        

    }
}
