using ImageMagick;
using Newtonsoft.Json;
using DalnoLin.Core.Tools;
using DalnoLin.Devices;
using System.Drawing;
using System.Windows;

namespace DalnoLin.Core.Classes
{
    /// <summary>
    /// A photo element placed on the 300 dpi canvas at its millimetre position, optionally
    /// filtered.
    /// </summary>
    public class FixedImageItem : DrawItemBase
    {
        #region Variables privées

        private string m_imagePath;

        #endregion Variables privées

        #region Public properties

        public string ImagePath
        {
            get
            {
                return m_imagePath;
            }
            set
            {
                m_imagePath = value;
            }
        }

        [JsonIgnore]
        public Bitmap ImageBitmap
        { get; set; }

        [JsonIgnore]
        public MagickImage MyMagickImage
        { get; set; }


        #endregion Public properties

        #region Constructor destructor

        public FixedImageItem()
            : base()
        {
        }

        #endregion constructor destructor

        public PaperOrientation ImageOrientation { get; set; }

        public Adjust Adjust;

        public ImageFilter ImgFilter { get; set; }

        #region Public methods

        public override void Execute(Graphics _grphBMP)
        {
            DrawPhoto(_grphBMP, ItemPosition.X, ItemPosition.Y);
        }

        public override void ExecuteOnParent(MagickImage _canvas)
        {

            DrawMagickPhoto(_canvas, ItemPosition.X, ItemPosition.Y);
        }

        /// <summary>
        /// Change the image to black and white
        /// </summary>
        /// <param name="g"></param>
        /// <param name="original"></param>
        /// <returns></returns>
        public static System.Drawing.Bitmap MakeGrayscale(System.Drawing.Graphics g, System.Drawing.Bitmap original)
        {
            //create the grayscale ColorMatrix
            System.Drawing.Imaging.ColorMatrix colorMatrix = new System.Drawing.Imaging.ColorMatrix(
               new float[][]
               {
                    new float[] {0.3f, 0.3f, 0.3f, 0, 0},
                    new float[] {0.59f, 0.59f, 0.59f, 0, 0},
                    new float[] {.11f, .11f, .11f, 0, 0},
                    new float[] {0, 0, 0, 1, 0},
                    new float[] {0, 0, 0, 0, 1}

               });

            //create some image attributes
            using System.Drawing.Imaging.ImageAttributes attributes = new System.Drawing.Imaging.ImageAttributes();

            //set the color matrix attribute
            attributes.SetColorMatrix(colorMatrix);

            //draw the original image
            //using the grayscale color matrix
            g.DrawImage(original, new System.Drawing.Rectangle(0, 0, original.Width, original.Height),
               0, 0, original.Width, original.Height, System.Drawing.GraphicsUnit.Pixel, attributes);

            // g belongs to the caller, who goes on drawing with it: it is not disposed here.
            return original;
        }

        private void DrawMagickPhoto(MagickImage _canvas, double posX, double posY)
        {
            // Filters work on a copy, so MyMagickImage stays unfiltered and can be redrawn with
            // another filter; MyMagickImage must be loaded first.
            using (MagickImage img = (MagickImage)MyMagickImage.Clone())
            {
                switch (ImgFilter)
                {
                    case Classes.ImageFilter.Filter1:
                        // A 30% brown tint.
                        img.Colorize(new MagickColor("#704214"), new Percentage(30));
                        break;
                    case Classes.ImageFilter.Filter2:
                        img.ColorSpace = ColorSpace.Gray;
                        Log.Debug($" --- Adjust Contrast : {Adjust.Constrast} / Brightness : {Adjust.Brightness}");
                        // Brightness, contrast and the 5%–95% level stretch are applied only when
                        // one of the adjustments is non-zero; plain grayscale otherwise.
                        if (Adjust.Constrast != 0 || Adjust.Brightness != 0)
                        {
                            img.BrightnessContrast(new Percentage(Adjust.Brightness), new Percentage(Adjust.Constrast));
                            // ⚠️ Ajustement des niveaux pour préserver les cheveux et les pupilles
                            img.Level(new Percentage(5), new Percentage(95));
                        }

                        break;
                    case Classes.ImageFilter.Filter3:
                        // Edge detection then negation gives dark outlines on a white ground, a
                        // sketch effect.
                        img.ColorSpace = ColorSpace.Gray;
                        img.Edge(1.0); // isoler les contours
                        img.Negate();  // inverser pour avoir fond blanc + traits noirs
                        break;
                    case Classes.ImageFilter.Filter4:
                        break;
                    case Classes.ImageFilter.Filter5:
                        break;
                    case Classes.ImageFilter.Filter6:
                        break;
                    case Classes.ImageFilter.Filter7:
                        break;
                    default:
                        break;
                }

                // The photo takes the canvas colour space first (the page is CMYK), then is
                // composited with Over so transparent parts of the photo keep the canvas beneath.
                img.ColorSpace = _canvas.ColorSpace;
                _canvas.Composite(img, BitmapTool.ConvertMillimetersToPixels(posX, 300), BitmapTool.ConvertMillimetersToPixels(posY, 300), CompositeOperator.Over);
            }
        }

        private void DrawPhoto(Graphics g, double posX, double posY)
        {
        }

        #endregion Public methods
    }
}
