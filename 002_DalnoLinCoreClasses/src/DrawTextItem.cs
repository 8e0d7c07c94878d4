/*
 * Describes a text element on a print page and renders it onto a Magick.NET canvas. The font comes
 * from a pipe-separated FontDescription, which initFontObject parses into a WPF FontFamily, a
 * Typeface and a height in millimetres. SelectedFont and SelectedTypeface also feed UI lists of
 * installed families and their faces. To draw, the typeface is turned into Magick font settings
 * and the text is measured at a reference size. The point size is then scaled so the height
 * matches SizeMM at 300 dpi, and the text is drawn rotated about its position.
 */
using ImageMagick.Drawing;
using ImageMagick;
using Newtonsoft.Json;
using DalnoLin.Core.Tools;
using DalnoLin.Devices;
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Brush = System.Drawing.Brush;
using FontFamily = System.Windows.Media.FontFamily;
using FontStretch = System.Windows.FontStretch;
using FontStyle = System.Windows.FontStyle;
using FontWeight = System.Windows.FontWeight;
using TextAlignment = ImageMagick.TextAlignment;

namespace DalnoLin.Core.Classes
{
    public class DrawTextItem : DrawItemBase
    {
        #region Variables privées

        /// <summary>
        /// Stored as name|size|style|weight|stretch, e.g. "Segoe UI|3|Normal". SizeMM and the
        /// typeface are not serialized, so initFontObject restores them from this string.
        /// </summary>
        private string m_fontDescription;

        /// <summary>
        /// TextFont creates a 12-point Consolas font here when it is read before being set.
        /// </summary>
        private Font m_fontObject;

        /// <summary>
        /// Wanted text height in millimetres: DrawRotatedTextAt scales the point size so the
        /// measured height equals it.
        /// </summary>
        [JsonIgnore]
        public int SizeMM
        {
            get
            {
                return m_sizeOfTextMillimeter;
            }
            set
            {
                m_sizeOfTextMillimeter = value;
                NotifyPropertyChanged("SizeMM");
            }
        }

        private int m_sizeOfTextMillimeter;

        private Typeface _selectedTypeface;

        /// <summary>
        /// These three follow SelectedTypeface and fall back to Normal while it is null. They have
        /// no field of their own, so the SelectedTypeface setter raises their notifications.
        /// </summary>
        [JsonIgnore]
        public FontWeight FontWeightWpf => SelectedTypeface?.Weight ?? FontWeights.Normal;
        [JsonIgnore]
        public FontStyle FontStyleWpf => SelectedTypeface?.Style ?? FontStyles.Normal;
        [JsonIgnore]
        public FontStretch FontStretchWpf => SelectedTypeface?.Stretch ?? FontStretches.Normal;
        [JsonIgnore]
        // Propriété liée à l'UI
        public Typeface SelectedTypeface
            {
                get => _selectedTypeface;
                set
                {
                    if (_selectedTypeface != value)
                    {
                        _selectedTypeface = value;
                        NotifyPropertyChanged("SelectedTypeface");
                        NotifyPropertyChanged("FontWeightWpf");
                        NotifyPropertyChanged("FontStyleWpf");
                        NotifyPropertyChanged("FontStretchWpf");
                    }
                }
            }

        private FontFamily _selectedFont;

        [JsonIgnore]
        public FontFamily SelectedFont
        {
            get => _selectedFont;
            // Setting a family reloads AvailableTypefaces and replaces SelectedTypeface with the
            // family's first face, so a typeface chosen before the family is lost.
            set
            {
                _selectedFont = value;
                NotifyPropertyChanged("SelectedFont");
                LoadAvailableTypefaces(); // recharger les styles pour cette police
            }
        }

        /// <summary>
        /// UI alias for DisplayText: only this setter raises a change notification, while
        /// DisplayText is what JSON stores.
        /// </summary>
        [JsonIgnore]
        public string WriteText
        {
            get { return DisplayText; }
            set { DisplayText = value; NotifyPropertyChanged("WriteText"); }
        }
        public string DisplayText { get; set; }


        [JsonIgnore]
        public Font TextFont
        {
            get
            {
                if (m_fontObject == null)
                {
                    m_fontObject = new Font("Consolas", 12,
                    System.Drawing.FontStyle.Regular);
                }
                return m_fontObject;
            }
            set
            {
                m_fontObject = value;
            }
        }

        public string FontDescription
        {
            get
            {
                return m_fontDescription;
            }
            set
            {
                m_fontDescription = value;
            }
        }


        /// <summary>
        /// Passed to the Magick drawables, so it decides how the text sits around the anchor point
        /// (x, y).
        /// </summary>
        public virtual TextAlignment TexteAlignment { get; set; } = TextAlignment.Left;

        [JsonIgnore]
        public ObservableCollection<FontFamily> InstalledFonts { get; } = new ObservableCollection<FontFamily>();

        [JsonIgnore]
        public ObservableCollection<Typeface> AvailableTypefaces { get; } = new ObservableCollection<Typeface>();

       

        #endregion Variables privées

        #region constructor destructor

        public DrawTextItem()
            : base()
        {
        }

        #endregion constructor destructor

        #region Public methods

        /// <summary>
        /// ItemPosition goes through ConvertMillimetersToPixels at 300, the resolution
        /// DrawRotatedTextAt also assumes when measuring.
        /// </summary>
        public override void ExecuteOnParent(MagickImage _canvas)
        {
            DrawText(_canvas, ItemPosition.X, ItemPosition.Y);
        }

        private void DrawText(MagickImage _canvas, double posX, double posY)
        {
            if (string.IsNullOrEmpty(DisplayText))
                return;

            DrawRotatedTextAt(_canvas, (float)ItemAngle, DisplayText, BitmapTool.ConvertMillimetersToPixels(posX, 300), BitmapTool.ConvertMillimetersToPixels(posY, 300));
        }

        /// <summary>
        /// Returns the family name, followed by the US-English face name unless that face is
        /// Regular or empty; if there is no US-English name, the first face name in any language is
        /// used. Family "Arial" with face "Bold Italic" gives "Arial Bold Italic"; face "Regular"
        /// gives "Arial".
        /// </summary>
        private string ToMagickFontName(Typeface tf)
        {
            string family = tf.FontFamily.Source;

            // Essayer d’obtenir un nom de face utilisable
            string faceName = tf.FaceNames.ContainsKey(System.Windows.Markup.XmlLanguage.GetLanguage("en-us"))
                              ? tf.FaceNames[System.Windows.Markup.XmlLanguage.GetLanguage("en-us")]
                              : tf.FaceNames.Values.FirstOrDefault();

            // Si la face est spécifique (ex: Italic, Bold, Condensed…), on l’ajoute
            if (!string.IsNullOrEmpty(faceName) &&
                !faceName.Equals("Regular", StringComparison.OrdinalIgnoreCase))
            {
                return $"{family} {faceName}";
            }

            return family;
        }

        /// <summary>
        /// With no family, the list is only cleared and SelectedTypeface keeps its value.
        /// </summary>
        public void LoadAvailableTypefaces()
        {
            AvailableTypefaces.Clear();
            if (SelectedFont != null)
            {
                foreach (var tf in SelectedFont.GetTypefaces())
                    AvailableTypefaces.Add(tf);

                SelectedTypeface = AvailableTypefaces.FirstOrDefault();
            }
        }


        /// <summary>
        /// DrawRotatedTextAt reads SelectedTypeface's properties, so this must have set a typeface
        /// before drawing. Missing parts default to Normal. With Arial installed,
        /// "Arial|abc|Italic|Bold" gives style Italic, weight Bold and stretch Normal, and, since
        /// "abc" is no integer, 2 mm.
        /// </summary>
        public void initFontObject()
        {
            if (InstalledFonts.Count == 0)
            {
                foreach (var family in Fonts.SystemFontFamilies.OrderBy(f => f.Source))
                    InstalledFonts.Add(family);
            }

            // Valeur par défaut si rien n’a été défini
            _selectedFont = InstalledFonts.FirstOrDefault();

            try
            {
                if (string.IsNullOrEmpty(m_fontDescription))
                {
                    m_fontDescription = "Segoe UI|3|Normal";
                }

                string[] descriptionParts = m_fontDescription.Split('|');
                string fontName = descriptionParts[0];
                // A description without a '|' has no size, which then falls back to 2 mm.
                string sizeText = descriptionParts.Length > 1 ? descriptionParts[1] : "";

                string fontStyle = descriptionParts.Length > 2 ? descriptionParts[2] : "Normal";
                string fontWeight = descriptionParts.Length > 3 ? descriptionParts[3] : "Normal";
                string fontStretch = descriptionParts.Length > 4 ? descriptionParts[4] : "Normal";

                // Chercher la police dans InstalledFonts
                var selectedFont = InstalledFonts.FirstOrDefault(f => string.Equals(f.Source, fontName, StringComparison.OrdinalIgnoreCase));

                if (selectedFont != null)
                {
                    // The field is written instead of SelectedFont so the parsed typeface is not
                    // replaced by the family's first face; as a result, AvailableTypefaces is not
                    // refreshed here.
                    _selectedFont = selectedFont;

                    var styleConverter = new FontStyleConverter();
                    FontStyle style;
                    // Each part that its converter rejects falls back to Normal on its own.
                    try { style = (FontStyle)styleConverter.ConvertFromString(fontStyle); }
                    catch { style = FontStyles.Normal; }

                    var weightConverter = new FontWeightConverter();
                    FontWeight weight;
                    try { weight = (FontWeight)weightConverter.ConvertFromString(fontWeight); }
                    catch { weight = FontWeights.Normal; }

                    var stretchConverter = new FontStretchConverter();
                    FontStretch stretch;
                    try { stretch = (FontStretch)stretchConverter.ConvertFromString(fontStretch); }
                    catch { stretch = FontStretches.Normal; }

                    // Typeface pour Magick.NET
                    SelectedTypeface = new Typeface(selectedFont, style, weight, stretch);
                }
                else
                {
                    // Police par défaut si non trouvée
                    _selectedFont = new FontFamily("Arial");
                    SelectedTypeface = new Typeface(_selectedFont,
                        FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);

                    Log.Debug("Police non trouvée : " + fontName);
                }

                // A size that is not an integer falls back to 2 mm, whether the font is found or not.
                if (!int.TryParse(sizeText, out int sizeMM))
                    sizeMM = 2;

                // An exception anywhere in the block is only logged and leaves SizeMM as it was.
                SizeMM = sizeMM;
            }
            catch (Exception ex)
            {
                Log.Error("Erreur lors de la lecture de la Font : ", ex);
            }

        }

        /// <summary>
        /// Only Italic and Oblique carry over; any other style becomes Normal.
        /// </summary>
        private FontStyleType ToMagickStyle(FontStyle style)
        {
            if (style == FontStyles.Italic) return FontStyleType.Italic;
            if (style == FontStyles.Oblique) return FontStyleType.Oblique;
            return FontStyleType.Normal;
        }

        /// <summary>
        /// FontWeight compares by numeric weight, so an alias of equal value, such as Heavy for
        /// Black, maps the same. Any other weight becomes Normal.
        /// </summary>
        private ImageMagick.FontWeight ToMagickWeight(FontWeight weight)
        {
            if (weight == FontWeights.Bold) return ImageMagick.FontWeight.Bold;
            if (weight == FontWeights.Thin) return ImageMagick.FontWeight.Thin;
            if (weight == FontWeights.ExtraLight) return ImageMagick.FontWeight.ExtraLight;
            if (weight == FontWeights.Light) return ImageMagick.FontWeight.Light;
            if (weight == FontWeights.Medium) return ImageMagick.FontWeight.Medium;
            if (weight == FontWeights.SemiBold) return ImageMagick.FontWeight.SemiBold;
            if (weight == FontWeights.ExtraBold) return ImageMagick.FontWeight.ExtraBold;
            if (weight == FontWeights.Black) return ImageMagick.FontWeight.Black;
            return ImageMagick.FontWeight.Normal;
        }

        /// <summary>
        /// Only Condensed and Expanded carry over; SemiCondensed and other intermediate stretches
        /// become Normal.
        /// </summary>
        private ImageMagick.FontStretch ToMagickStretch(FontStretch stretch)
        {
            if (stretch == FontStretches.Condensed) return ImageMagick.FontStretch.Condensed;
            if (stretch == FontStretches.Expanded) return ImageMagick.FontStretch.Expanded;
            return ImageMagick.FontStretch.Normal;
        }


        public override void Execute(Graphics _grphBMP)
        {
            DrawText(_grphBMP, ItemPosition.X, ItemPosition.Y);
        }

        private void DrawText(Graphics g, double posX, double posY)
        {
        }

        /// <summary>
        /// The text is measured at a reference 14.2 pt, the pixel height is converted to
        /// millimetres at 300 dpi, and the point size is scaled by SizeMM over that height. A
        /// measured 59 px is 4.995 mm, so SizeMM 3 gives ratio 0.6006 and 8.53 pt.
        /// </summary>
        public void DrawRotatedTextAt(MagickImage _canvas, float angle, string txt, int x, int y)
        {
            // 🔹 Police (nom complet + style/weight converti)
            _canvas.Settings.Font = ToMagickFontName(SelectedTypeface);
            // The canvas settings keep this font after the call. The measurement ignores stretch,
            // which only the drawables apply.
            _canvas.Settings.FontStyle = ToMagickStyle(SelectedTypeface.Style);
            _canvas.Settings.FontWeight = ToMagickWeight(SelectedTypeface.Weight);

            // 🔹 Taille de référence
            _canvas.Settings.FontPointsize = 14.2;

            // Mesure hauteur en pixels
            var metrics = _canvas.FontTypeMetrics(txt, false);
            double textHeightPx = metrics.TextHeight;
            double textHeightMm = textHeightPx / 300.0 * 25.4; // 300 dpi
            double ratio = SizeMM / textHeightMm;             // facteur pour corriger

            // Appliquer correction : recalcul des points
            double finalFontSizePt = 14.2 * ratio;

            // --- Dessin avec Drawables ---
            var drawables = new Drawables()
                .Font(ToMagickFontName(SelectedTypeface),
                      ToMagickStyle(SelectedTypeface.Style),
                      ToMagickWeight(SelectedTypeface.Weight),
                      ToMagickStretch(SelectedTypeface.Stretch))
                .FontPointSize(finalFontSizePt) // taille corrigée
                .FillColor(BitmapTool.ToCanvasColor(_canvas, new MagickColor(0, 0, 0))); // noir dans l'espace de la page (CMJN)

            // The drawables run in order: the origin moves to (x, y) and rotation happens there,
            // so the text turns about its anchor.
            drawables.Translation(x, y)
                     .Rotation(angle)
                     .TextAlignment(TexteAlignment)
                     .Text(0, 0, txt)
                     .Translation(-x, -y);

            drawables.Draw(_canvas);
        }

        /// <summary>
        /// The rotation is set first and the translation appended, so the text turns about its own
        /// origin and is then placed at (x, y). Restoring the state keeps the caller's transform.
        /// </summary>
        public void DrawRotatedTextAt(Graphics gr, float angle, string txt, int x, int y, Font font, Brush brush)
        {
            GraphicsState state = gr.Save();
            gr.ResetTransform();
            gr.RotateTransform(angle);
            gr.TranslateTransform(x, y, MatrixOrder.Append);
         
            gr.DrawString(txt, font, brush, 0, 0);
            gr.Restore(state);
        }

        #endregion Public methods
    }
}
