/*
 * One template entry of a catalogue. UrlPreview and CheckedDownload raise change notifications for
 * the UI, and both dates are read through CustomDateTimeConverter.
 */
using Newtonsoft.Json;
using DalnoLin.Core.Settings;
using DalnoLin.Devices;
using DalnoLin.Devices.Classes;
using System;
using System.Collections.Generic;

namespace DalnoLin.Core.Classes
{
    public class NetTemplateItem : BaseFieldClass
    {
        public string IdTemplate { get; set; }
        public string TemplateLabel { get; set; }
        public string PaperFormat { get; set; }
        public string URLJsonTemplate { get; set; }
        public string URLPreviewTemplate
        {
            get;
            set;

        }

        private string m_urlPreview;
        public string UrlPreview
        {
            get
            {
                return m_urlPreview;
            }
            set
            {
                m_urlPreview = value;
                NotifyPropertyChanged("UrlPreview");
            }
        }

        public bool IsVisible { get; set; }
        public string Partners { get; set; }
        public bool IsPrivate { get; set; }
        public string[] RefPartners { get; set; }

        public List<EmbeddedResource> EmbeddedResources { get; set; }

        [JsonConverter(typeof(CustomDateTimeConverter))]
        public DateTime ExpiredDate { get; set; }
        [JsonConverter(typeof(CustomDateTimeConverter))]
        public DateTime UpdateDate { get; set; }

        /// <summary>
        /// CheckedDownload wraps this public field; writing the field directly raises no
        /// notification.
        /// </summary>
        public bool m_chkDownload;
        public bool CheckedDownload
        {
            get
            {
                return m_chkDownload;
            }
            set
            {
                m_chkDownload = value;
                NotifyPropertyChanged("CheckedDownload");
            }
        }
        public bool IsNew {get;set;}
        public bool IsEnable { get; set; }
        public bool MAJAvailable { get; set; }

        /// <summary>
        /// With no preview path set, one is made by replacing ".json" with ".jpg" in
        /// URLJsonTemplate, so "cards/a.json" gives "cards/a.jpg". The path is then appended to the
        /// site address under /templates/. A null URLJsonTemplate without a preview path throws.
        /// </summary>
        public void loadImage()
        {
            if (string.IsNullOrEmpty(URLPreviewTemplate))
            {
                URLPreviewTemplate = URLJsonTemplate.Replace(".json", ".jpg");
            }

            UrlPreview = ServiceProvider.Settings.Site + "/templates/" +  URLPreviewTemplate;
        }
    }

    public class EmbeddedResource
    {
        public string ResourceName { get; set; }
        public string PathName { get; set; }
    }
}
