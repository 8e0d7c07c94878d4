/*
 * Draws a QR code of QRCodeText at ItemPosition, scaled to ItemSize in millimetres at 300 dpi. It
 * either composites the code onto a Magick.NET page or draws it through GDI+. Both paths rebuild
 * the code as PNG bytes on every call and return early on null or empty text.
 */
using DalnoLin.Core.Tools;
using ImageMagick;
using QRCoder;
using System.Drawing;
using System.IO;

namespace DalnoLin.Core.Classes
{
    /// <summary>
    /// QR code du texte QRCodeText, à la taille ItemSize ; un texte vide ne dessine rien.
    /// </summary>
    public class QRCodeItem : FixedImageItem
    {
        public string QRCodeText { get; set; }

        private byte[] GetQRCodePng()
        {
            using (QRCodeGenerator _generator = new QRCodeGenerator())
            using (QRCodeData _data = _generator.CreateQrCode(QRCodeText, QRCodeGenerator.ECCLevel.Q))
            {
                // Error correction level Q and 20 pixels per module; the PNG is scaled to the item
                // size afterwards.
                return new PngByteQRCode(_data).GetGraphic(20);
            }
        }

        public override void ExecuteOnParent(MagickImage _canvas)
        {
            if (string.IsNullOrEmpty(QRCodeText))
                return;

            using (MagickImage _qrCode = new MagickImage(GetQRCodePng()))
            {
                // ResizeMagickImage ignores the aspect ratio, so a non-square ItemSize stretches
                // the code.
                BitmapTool.ResizeMagickImage(_qrCode, ItemSize.Width, ItemSize.Height);
                // Matching the page's colour space before compositing keeps RGB pixels from being
                // laid unconverted onto CMYK ones.
                _qrCode.ColorSpace = _canvas.ColorSpace;
                _canvas.Composite(_qrCode, BitmapTool.ConvertMillimetersToPixels(ItemPosition.X, 300), BitmapTool.ConvertMillimetersToPixels(ItemPosition.Y, 300), CompositeOperator.Over);
            }
        }

        public override void Execute(Graphics _grphBMP)
        {
            if (string.IsNullOrEmpty(QRCodeText))
                return;

            using (MemoryStream _stream = new MemoryStream(GetQRCodePng()))
            using (Image _qrCode = Image.FromStream(_stream))
            {
                _grphBMP.DrawImage(_qrCode, BitmapTool.ConvertMillimetersToPixels(ItemPosition.X, 300), BitmapTool.ConvertMillimetersToPixels(ItemPosition.Y, 300), BitmapTool.ConvertMillimetersToPixels(ItemSize.Width, 300), BitmapTool.ConvertMillimetersToPixels(ItemSize.Height, 300));
            }
        }
    }
}
