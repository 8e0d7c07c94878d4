/*
 * Prepares photos and shapes for template pages in millimetres at 300 dpi, twice over: Magick.NET
 * methods work on a CMYK page and System.Drawing methods work on GDI+ bitmaps. Both sets share
 * GetCropRectangle, so a crop picks the same region either way. Both watermarks use the same text,
 * size and diagonal. Loading applies the EXIF orientation before any extra rotation. Cropping to
 * the frame's proportions before the forced-size resize avoids distortion.
 */
using DalnoLin.Core.Classes;
using DalnoLin.Devices;
using ImageMagick;
using ImageMagick.Drawing;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;

namespace DalnoLin.Core.Tools
{
    /// <summary>
    /// Outils d'image pour le rendu des modèles : Magick.NET pour la page CMJN, System.Drawing pour
    /// le rendu RVB. Les tailles sont en millimètres, converties à 300 dpi.
    /// </summary>
    public static class BitmapTool
    {
        private const string WatermarkText = "VERSION D'ÉVALUATION";

        /// <summary>
        /// There are 25.4 mm per inch: 10 mm at 300 dpi is 10 * 300 / 25.4 = 118.11, rounded to
        /// 118. Math.Round sends exact halves to the even neighbour.
        /// </summary>
        public static int ConvertMillimetersToPixels(double _millimeters, int _dpi)
        {
            return (int)Math.Round(_millimeters * _dpi / 25.4);
        }

        /// <summary>
        /// Partie la plus grande de l'image aux proportions du cadre : "T" en haut, "B" en bas,
        /// "L" à gauche, "R" à droite, sinon au centre.
        /// </summary>
        private static Rectangle GetCropRectangle(int _width, int _height, double _widthMM, double _heightMM, string _cropMethod)
        {
            // Example: a 4000 x 3000 photo in a 100 x 150 mm frame gives a ratio of 0.667. The
            // photo's 1.333 is wider, so the width becomes 3000 * 0.667 = 2000, centred at x 1000
            // with y 0. T and B matter only when the height is cut, L and R only when the width
            // is. A zero _heightMM makes the ratio infinite and the crop height zero.
            double _ratio = _widthMM / _heightMM;
            int _cropWidth = _width;
            int _cropHeight = _height;
            if ((double)_width / _height > _ratio)
            {
                _cropWidth = (int)Math.Round(_height * _ratio);
            }
            else
            {
                _cropHeight = (int)Math.Round(_width / _ratio);
            }
            int _x = (_width - _cropWidth) / 2;
            int _y = (_height - _cropHeight) / 2;
            switch (_cropMethod)
            {
                case "T": _y = 0; break;
                case "B": _y = _height - _cropHeight; break;
                case "L": _x = 0; break;
                case "R": _x = _width - _cropWidth; break;
            }
            return new Rectangle(_x, _y, _cropWidth, _cropHeight);
        }

        #region Magick.NET

        public static MagickImage CreateTargetImageCMYK(int _width, int _height, StructColor _color)
        {
            // The fill is given in RGB and the whole image is then converted to CMYK. Later
            // drawing colours therefore go through ToCanvasColor.
            MagickImage _image = new MagickImage(MagickColor.FromRgb(_color.Red, _color.Green, _color.Blue), (uint)_width, (uint)_height);
            _image.Density = new Density(300, 300, DensityUnit.PixelsPerInch);
            _image.ColorSpace = ColorSpace.CMYK;
            return _image;
        }

        /// <summary>
        /// Couleur RVB exprimée dans l'espace de couleur de la page (CMJN), pour dessiner dessus.
        /// </summary>
        public static IMagickColor<byte> ToCanvasColor(MagickImage _canvas, IMagickColor<byte> _color)
        {
            // A one-pixel image undergoes the same colour space conversion as the page, and its
            // single pixel is read back.
            using (MagickImage _pixel = new MagickImage(_color, 1, 1))
            {
                _pixel.ColorSpace = _canvas.ColorSpace;
                return _pixel.GetPixels().GetPixel(0, 0).ToColor();
            }
        }

        /// <summary>
        /// Lit l'image par un flux (le fichier n'est pas verrouillé), l'oriente selon l'EXIF, puis la
        /// tourne de _rotation degrés.
        /// </summary>
        public static MagickImage LoadMagickImageSafely(string _path, int _rotation)
        {
            // FileShare.ReadWrite lets others keep the file open for writing; the image is fully
            // decoded before the stream closes.
            using (FileStream _stream = new FileStream(_path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                MagickImage _image = new MagickImage(_stream);
                // AutoOrient uprights the image first, so _rotation is added on top. Magick turns
                // clockwise and accepts any angle.
                _image.AutoOrient();
                if (_rotation != 0)
                {
                    _image.Rotate(_rotation);
                }
                return _image;
            }
        }

        public static void RotateFlipMagick(MagickImage _image)
        {
            // A 270 degree clockwise turn, that is a quarter turn counter-clockwise; nothing is
            // flipped.
            _image.Rotate(270);
        }

        public static void CropMagickImage(MagickImage _image, double _widthMM, double _heightMM, string _cropMethod)
        {
            Rectangle _rect = GetCropRectangle((int)_image.Width, (int)_image.Height, _widthMM, _heightMM, _cropMethod);
            _image.Crop(new MagickGeometry(_rect.X, _rect.Y, (uint)_rect.Width, (uint)_rect.Height));
            // Crop leaves the old page offset behind; ResetPage clears it so the result composites
            // from its own origin.
            _image.ResetPage();
        }

        public static void ResizeMagickImage(MagickImage _image, double _widthMM, double _heightMM)
        {
            // IgnoreAspectRatio forces the exact pixel size, so proportions hold only if the image
            // was first cropped to the same millimetre size.
            _image.Resize(new MagickGeometry((uint)ConvertMillimetersToPixels(_widthMM, 300), (uint)ConvertMillimetersToPixels(_heightMM, 300)) { IgnoreAspectRatio = true });
        }

        public static void RotateMagickImage(MagickImage _image, float _angle)
        {
            if (_angle == 0)
            {
                return;
            }
            // Corners uncovered by the turn become transparent instead of the previous background
            // colour.
            _image.BackgroundColor = MagickColors.Transparent;
            _image.Rotate(_angle);
        }

        public static void addWatermarkToMagick(MagickImage _canvas, SizeStruct _paperSize)
        {
            // Example: a 210 x 297 mm page gives a 17.5 mm font height, 207 pixels. The rotation
            // is -atan2(297, 210), about -54.7 degrees, which lays the centred text along the
            // diagonal from bottom left to top right. The grey is drawn at alpha 96 of 255.
            new Drawables()
                .Font("Arial")
                .FontPointSize(ConvertMillimetersToPixels(_paperSize.Width / 12, 300)) // Magick dessine les points à 72 dpi : 1 point = 1 pixel
                .FillColor(ToCanvasColor(_canvas, new MagickColor(128, 128, 128, 96)))
                .TextAlignment(TextAlignment.Center)
                .Translation(_canvas.Width / 2.0, _canvas.Height / 2.0)
                .Rotation(-Math.Atan2(_paperSize.Height, _paperSize.Width) * 180 / Math.PI)
                .Text(0, 0, WatermarkText)
                .Draw(_canvas);
        }

        /// <summary>
        /// Aperçu de la page (en sRGB), figé pour être lu depuis un autre thread.
        /// </summary>
        public static BitmapImage SafeToBitmapImage(MagickImage _image)
        {
            // Cloning keeps the CMYK page untouched while the copy turns sRGB. OnLoad reads the
            // PNG bytes during EndInit, and Freeze lets other threads read the bitmap.
            using (MagickImage _preview = (MagickImage)_image.Clone())
            {
                _preview.ColorSpace = ColorSpace.sRGB;
                BitmapImage _bitmap = new BitmapImage();
                _bitmap.BeginInit();
                _bitmap.CacheOption = BitmapCacheOption.OnLoad;
                _bitmap.StreamSource = new MemoryStream(_preview.ToByteArray(MagickFormat.Png));
                _bitmap.EndInit();
                _bitmap.Freeze();
                return _bitmap;
            }
        }

        #endregion

        #region System.Drawing

        public static Bitmap DrawFilledRectangle(int _width, int _height, StructColor _color)
        {
            Bitmap _bitmap = new Bitmap(_width, _height);
            using (Graphics _graphics = Graphics.FromImage(_bitmap))
            using (SolidBrush _brush = new SolidBrush(Color.FromArgb(_color.Red, _color.Green, _color.Blue)))
            {
                _graphics.FillRectangle(_brush, 0, 0, _width, _height);
            }
            return _bitmap;
        }

        public static Image LoadImageSafely(string _path, int _rotation)
        {
            // GDI+ needs the source stream for the image's whole life. The pixels are therefore
            // copied into a new Bitmap before the stream and original are disposed. Reading all
            // bytes up front leaves the file unlocked.
            using (MemoryStream _stream = new MemoryStream(File.ReadAllBytes(_path)))
            using (Image _original = Image.FromStream(_stream))
            {
                Bitmap _image = new Bitmap(_original);
                // orientation EXIF (0x0112) : 3 = 180°, 6 = 90°, 8 = 270°
                if (_original.PropertyIdList.Contains(0x0112))
                {
                    switch (_original.GetPropertyItem(0x0112).Value[0])
                    {
                        case 3: _image.RotateFlip(RotateFlipType.Rotate180FlipNone); break;
                        case 6: _image.RotateFlip(RotateFlipType.Rotate90FlipNone); break;
                        case 8: _image.RotateFlip(RotateFlipType.Rotate270FlipNone); break;
                    }
                }
                // Only 90, 180 and 270 rotate here; any other _rotation is ignored, whereas
                // LoadMagickImageSafely turns by any angle.
                switch (_rotation)
                {
                    case 90: _image.RotateFlip(RotateFlipType.Rotate90FlipNone); break;
                    case 180: _image.RotateFlip(RotateFlipType.Rotate180FlipNone); break;
                    case 270: _image.RotateFlip(RotateFlipType.Rotate270FlipNone); break;
                }
                return _image;
            }
        }

        public static void SafeRotateFlip(Image _image, RotateFlipType _rotateFlipType)
        {
            // A failure is logged and swallowed, so the caller cannot tell whether the image
            // turned.
            try
            {
                _image.RotateFlip(_rotateFlipType);
            }
            catch (Exception ex)
            {
                Log.Error("Erreur lors de la rotation de l'image", ex);
            }
        }

        public static Image CropImage(Image _image, double _widthMM, double _heightMM, string _cropMethod)
        {
            // Same region as CropMagickImage; the source is left as it was and the caller owns
            // both images.
            Rectangle _rect = GetCropRectangle(_image.Width, _image.Height, _widthMM, _heightMM, _cropMethod);
            Bitmap _cropped = new Bitmap(_rect.Width, _rect.Height);
            using (Graphics _graphics = Graphics.FromImage(_cropped))
            {
                _graphics.DrawImage(_image, new Rectangle(0, 0, _rect.Width, _rect.Height), _rect, GraphicsUnit.Pixel);
            }
            return _cropped;
        }

        public static Bitmap ResizeImage(Image _image, double _widthMM, double _heightMM)
        {
            Bitmap _resized = new Bitmap(ConvertMillimetersToPixels(_widthMM, 300), ConvertMillimetersToPixels(_heightMM, 300));
            // The 300 dpi metadata lets the pixel size map back to the requested millimetres.
            _resized.SetResolution(300, 300);
            using (Graphics _graphics = Graphics.FromImage(_resized))
            {
                _graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                _graphics.DrawImage(_image, 0, 0, _resized.Width, _resized.Height);
            }
            return _resized;
        }

        /// <summary>
        /// Image tournée de _angle degrés sur fond transparent, agrandie pour tout contenir.
        /// </summary>
        public static Bitmap RotateImage(Bitmap _image, double _angle)
        {
            // The canvas is the turned image's bounding box: 100 x 50 at 90 degrees gives 50 x
            // 100, and at 45 degrees both sides become round(106.07) = 106. Drawing is centred by
            // moving the origin to the canvas middle and offsetting by half the source size.
            double _radians = _angle * Math.PI / 180;
            double _cos = Math.Abs(Math.Cos(_radians));
            double _sin = Math.Abs(Math.Sin(_radians));
            Bitmap _rotated = new Bitmap((int)Math.Round(_image.Width * _cos + _image.Height * _sin), (int)Math.Round(_image.Width * _sin + _image.Height * _cos));
            _rotated.SetResolution(_image.HorizontalResolution, _image.VerticalResolution);
            using (Graphics _graphics = Graphics.FromImage(_rotated))
            {
                _graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                _graphics.TranslateTransform(_rotated.Width / 2f, _rotated.Height / 2f);
                _graphics.RotateTransform((float)_angle);
                _graphics.DrawImage(_image, -_image.Width / 2f, -_image.Height / 2f, _image.Width, _image.Height);
            }
            return _rotated;
        }

        public static void addWatermark(Graphics _graphics, SizeStruct _paperSize)
        {
            // Millimetre page units let the paper size be used directly, and the saved state
            // restores the caller's unit and transform. The font height and the diagonal angle
            // match addWatermarkToMagick.
            GraphicsState _state = _graphics.Save();
            _graphics.PageUnit = GraphicsUnit.Millimeter;
            _graphics.TranslateTransform((float)_paperSize.Width / 2, (float)_paperSize.Height / 2);
            _graphics.RotateTransform((float)(-Math.Atan2(_paperSize.Height, _paperSize.Width) * 180 / Math.PI));
            using (Font _font = new Font("Arial", (float)_paperSize.Width / 12, GraphicsUnit.Millimeter))
            using (SolidBrush _brush = new SolidBrush(Color.FromArgb(96, 128, 128, 128)))
            {
                _graphics.DrawString(WatermarkText, _font, _brush, 0, 0, new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center });
            }
            _graphics.Restore(_state);
        }

        public static ImageCodecInfo GetEncoder(ImageFormat _format)
        {
            // First codec in the installed decoder list whose FormatID equals the format's Guid,
            // or null when none does.
            return ImageCodecInfo.GetImageDecoders().FirstOrDefault(_codec => _codec.FormatID == _format.Guid);
        }

        #endregion
    }
}
