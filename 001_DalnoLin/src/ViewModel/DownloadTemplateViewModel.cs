/*
 * Lists the templates the template manager reports as authorized, marks which are new or updated
 * compared with local ones, and downloads the ones the user ticks. The constructor fetches the
 * remote list synchronously and leaves expired entries out of ListTemplate. It also sets IsNew,
 * MAJAvailable and IsEnable on each entry, and SelectAll only touches enabled entries.
 * DownloadSelectedTemplate walks the checked entries: it saves each description file under
 * DescFolder, fetches its preview and embedded resources into PreviewFolder, and registers it with
 * the template manager. It finally resets the manager's template list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Newtonsoft.Json;

using DalnoLin.Core;
using DalnoLin.Core.Classes;
using DalnoLin.Devices;

namespace DalnoLin.ViewModel;

internal class DownloadTemplateViewModel : ObservableObject
{
	private ICollection<NetTemplateItem> m_listTemplate;
	private string m_progLabel;
	private int m_progValue;
	private Visibility m_progVisibility;

	public RelayCommand DownloadSelectedCommand { get; set; }

	public RelayCommand SelectAllCommand { get; set; }

	public RelayCommand UnSelectAllCommand { get; set; }

	public ICollection<NetTemplateItem> ListTemplate
	{
		get { return m_listTemplate; }
		set { m_listTemplate = value; OnPropertyChanged(nameof(ListTemplate)); }
	}

	public string ProgLabel
	{
		get { return m_progLabel; }
		set { m_progLabel = value; OnPropertyChanged(nameof(ProgLabel)); }
	}

	public int ProgValue
	{
		get { return m_progValue; }
		set { m_progValue = value; OnPropertyChanged(nameof(ProgValue)); }
	}

	public Visibility ProgVisibility
	{
		get { return m_progVisibility; }
		set { m_progVisibility = value; OnPropertyChanged(nameof(ProgVisibility)); }
	}

	public DownloadTemplateViewModel()
	{
		ProgVisibility = Visibility.Hidden;
		SelectAllCommand = new RelayCommand(() =>
			{
				SelectAll(true);
			}
		);
		UnSelectAllCommand = new RelayCommand(() =>
			{
				SelectAll(false);
			}
		);

		DownloadSelectedCommand = new RelayCommand(() =>
			{
				DownloadSelectedTemplate();
			}
		);

		ListTemplate = new List<NetTemplateItem>();

		ServiceProvider.TemplateManager.DownloadTemplates();
		foreach (var _itemTemplate in ServiceProvider.TemplateManager.AuthorizeTemplateList)
		{
			// A MinValue expiry date means no expiry. Only a set date earlier than now keeps the
			// entry out of the list.
			if (_itemTemplate.ExpiredDate != DateTime.MinValue && _itemTemplate.ExpiredDate < DateTime.Now)
			{
				Log.Info(string.Format(" ----> Modèle {0} expiré : {1:dd/MM/yyyy}", _itemTemplate.IdTemplate, _itemTemplate.ExpiredDate));
			}
			else
			{
				ListTemplate.Add(_itemTemplate);
			}


			// The flags below are computed for every authorized entry, expired ones included. The
			// first local template with the same IdTemplate is used for the comparison.
			var localTemplate = ServiceProvider.TemplateManager.TemplateList.Where(_local => _local.IdTemplate == _itemTemplate.IdTemplate);
			if(!localTemplate.Any())
			{
				_itemTemplate.IsNew = true;
                _itemTemplate.IsEnable = true;
			}
			else
			{
				// A newer remote UpdateDate enables the entry and tags its label. An equal or
				// older one disables it, so SelectAll skips it.
				if(localTemplate.First().UpdateDate < _itemTemplate.UpdateDate)
				{
                    _itemTemplate.TemplateLabel += " (MAJ)";
                    _itemTemplate.IsEnable = true;
					_itemTemplate.MAJAvailable = true;
				}
                else
                {
                    _itemTemplate.IsEnable = false;
                }
            }
            _itemTemplate.loadImage();
		}
	}

	private void DownloadSelectedTemplate()
	{
		this.ProgVisibility = Visibility.Visible;
		UiServices.SetBusyState();
		// Checked entries are counted once before the loop. nbDone is a double, so the division is
		// not integer: with 3 checked, ProgValue goes 33, 66, 100.
		var nbTotal = ListTemplate.Where(o => o.CheckedDownload).Count();
		var nbDone = 0.0;
		foreach (var itemTemplate in ListTemplate.Where(o => o.CheckedDownload))
		{
			Log.Info(" ----> Téléchargement du modèle : " + itemTemplate.TemplateLabel);
			nbDone += 1;
			var progLocale = (nbDone / nbTotal) * 100;

			this.ProgValue = (int)Math.Truncate(progLocale);
			this.ProgLabel = string.Format(TranslationStrings.DownloadInProgress, nbDone, nbTotal);

			var _downloadedFile = NetServiceProvider.GetFileFromURL(ServiceProvider.Settings.Site + "/templates/" + itemTemplate.URLJsonTemplate);
			if (_downloadedFile != null)
			{
				// The relative URL path is turned into a Windows path and resolved under
				// DescFolder. IsInsideFolder rejects results that land outside it, such as a path
				// with leading ".." segments, and that entry is skipped.
				var _jsonFilePath = itemTemplate.URLJsonTemplate.Replace("/", "\\");
				var targetPath = Path.GetFullPath(Path.Combine(ServiceProvider.Settings.DescFolder, _jsonFilePath));
				if (!IsInsideFolder(ServiceProvider.Settings.DescFolder, targetPath))
				{
					Log.Error(" -- Chemin de modèle invalide : " + itemTemplate.TemplateLabel);
					continue;
				}

				var persistPath = Path.GetDirectoryName(targetPath);

				if (!Directory.Exists(persistPath))
					Directory.CreateDirectory(persistPath);

				// The downloaded temporary file overwrites any existing description. It is then
				// read again to get the preview URL and the template object, and is deleted
				// afterwards.
				File.Copy(_downloadedFile, targetPath, true);
				using (StreamReader file = File.OpenText(_downloadedFile))
				{
					var _templateItem = JsonConvert.DeserializeObject<TemplateItem>(file.ReadToEnd(),
						new JsonTemplateItemConverter(), new JsonDrawItemConverter());

					NetServiceProvider.DownloadFileFromURLAndCopy(ServiceProvider.Settings.Site + "/templates/",
						_templateItem.URLPreviewTemplate, ServiceProvider.Settings.PreviewFolder);

					ServiceProvider.TemplateManager.AddOrUpdateTemplate(_templateItem);
				}
				File.Delete(_downloadedFile);

				if (itemTemplate.EmbeddedResources != null)
				{
					foreach (var resource in itemTemplate.EmbeddedResources)
					{
						Log.Info(" ------ Téléchargement de la ressource embarquée : " + resource.ResourceName + " --> " + resource.PathName);
						NetServiceProvider.DownloadFileFromURLAndCopy(ServiceProvider.Settings.Site + "/templates/", resource.PathName, ServiceProvider.Settings.PreviewFolder);
					}
				}
			}
			else
			{
				Log.Error(" -- Erreur téléchargement modèle : " + itemTemplate.TemplateLabel);
			}
		}

		UiServices.SetBusyState();
		ServiceProvider.TemplateManager.ResetTemplates();
		
	}

	private static bool IsInsideFolder(string baseFolder, string fullPath)
	{
		// A null or empty base folder resolves to the current directory. A trailing separator is
		// added so that a base of C:\a does not match C:\ab\file. The prefix test ignores case.
		var basePath = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
		if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
			basePath += Path.DirectorySeparatorChar;
		return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
	}

	private void SelectAll(bool selectAll)
	{
		foreach (var item in ListTemplate.Where(o => o.IsEnable))
		{
			item.CheckedDownload = selectAll;
		}
	}
}
