/*
 * Describes one label template and persists it as indented JSON in its own file. Properties marked
 * JsonIgnore are runtime state that TemplateManager fills after loading, namely the file path, the
 * update flag and the disabled reason. SaveItem writes the template back to PathTemplate in the
 * same ISO-8859-1 encoding the manager reads with, and BitmapPreview loads the preview image from
 * the settings preview folder.
 */
using DalnoLin.Devices;
using DalnoLin.Devices.Classes;
using System.Windows.Media.Imaging;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Text;

namespace DalnoLin.Core.Classes
{


    public class TemplateItem
    {
        /// <summary>
        /// Cleared by TemplateManager.CheckTemplate for expired templates, which also blocks
        /// SaveItem.
        /// </summary>
        public bool IsEnabled { get; set; }


        [JsonIgnore]
        public bool MAJAvailable { get; set; }

        [JsonIgnore]
        public string DisabledLabel { get; set; }

        /// <summary>
        /// Not serialized; TemplateManager sets it to the JSON file the template was loaded from,
        /// and SaveItem overwrites that file.
        /// </summary>
        [JsonIgnore]
        public string PathTemplate { get; set; }

        public string IdTemplate { get; set; }

        public string DisplayOrder { get; set; }

        /// <summary>
        /// Compared against the remote list's UpdateDate to decide whether an update is available.
        /// </summary>
        [JsonConverter(typeof(CustomDateTimeConverter))]
        public DateTime UpdateDate { get; set; }

        public string TemplateLabel { get; set; }

        public string TemplateDesc { get; set; }

        public string ShortLabel { get; set; }

        public PaperInfo PaperTemplate { get; set; }

        public StructColor BackgroundColor { get; set; }

        public string URLPreviewTemplate { get; set; }

        public string ImagePath {
            get
            {
                // A template without a preview has no image path (the serializer reads it on save).
                return this.URLPreviewTemplate == null ? null : Path.Combine(ServiceProvider.Settings.PreviewFolder, this.URLPreviewTemplate);
            }
        }
        
        /// <summary>
        /// Builds a new bitmap on every read. OnLoad makes the image decode fully during EndInit,
        /// so the file is not held open afterwards. Any failure returns null instead of throwing,
        /// including a null URLPreviewTemplate (Path.Combine throws) or a missing or unreadable
        /// image.
        /// </summary>
        [JsonIgnore]
        public BitmapImage BitmapPreview
        {
            get
            {
                try
                {
                    string _pathImage = Path.Combine(ServiceProvider.Settings.PreviewFolder, this.URLPreviewTemplate);
                    BitmapImage bitmap = new BitmapImage();
                    bitmap.BeginInit();
                    bitmap.CacheOption = BitmapCacheOption.OnLoad;
                    bitmap.UriSource = new Uri(_pathImage);
                    bitmap.EndInit();
                    return bitmap;
                }
                catch
                {
                    return null;
                }
            }
        }

        public DrawItemList ContentTemplate { get; set; }


        /// <summary>
        /// Writes the whole template, including IsEnabled, back to its own file; disabled templates
        /// are never saved.
        /// </summary>
        public void SaveItem()
        {
            if (!this.IsEnabled)
            {
                Log.Debug("Sauvegarde impossible, template désactivé ...");
                return;
            }
            
            Log.Debug("Sauvegarde du Template");
            try
            {
                //Try to open the file.
                using (FileStream stream = new FileStream(this.PathTemplate, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                    stream.Close();
                }
            }
            catch (IOException)
            {
            }

            try
            {
                // Overwrites rather than appends, and uses ISO-8859-1 to match what
                // ReloadTemplateList reads.
                using (StreamWriter file = new StreamWriter(this.PathTemplate, false, Encoding.GetEncoding("iso-8859-1")))
                {
                    var _serializer = new JsonSerializer
                    {
                        Formatting = Formatting.Indented
                    };
                    _serializer.Serialize(file, this);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Erreur lors de la sauvegarde du Template : " + this.TemplateLabel, ex);
            }

        }

        /// <summary>
        /// Defaults give an enabled, empty template with a 0 x 0 portrait paper and a background
        /// with red, green and blue all at 255.
        /// </summary>
        public TemplateItem()
        {
            MAJAvailable = false;
            IsEnabled = true;
            TemplateDesc = "";
            IdTemplate = "";
            this.TemplateLabel = "";
            this.ContentTemplate = new DrawItemList();
            this.PaperTemplate = new PaperInfo();
            this.BackgroundColor = new Classes.StructColor()
            {
                Red = 255,
                Green = 255,
                Blue = 255
            };
        }

        public override string ToString()
        {
            return this.TemplateLabel;
        }

    }
}
