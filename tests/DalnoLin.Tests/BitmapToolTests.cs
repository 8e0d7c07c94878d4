/*
 * Checks the image helpers of BitmapTool on small in-memory Magick images: millimetre to pixel
 * conversion at 300 dpi, cropping to a box ratio, resizing to a box given in millimetres, and the
 * blank CMYK page that items are later drawn on. The sizes 1228 and 1772 recur in the resize and
 * page tests because they are the pixel sides of a 104 x 150 mm box.
 */
using DalnoLin.Core.Classes;
using DalnoLin.Core.Tools;
using ImageMagick;
using ImageMagick.Drawing;
using Xunit;

namespace DalnoLin.Tests
{
    public class BitmapToolTests
    {
        /// <summary>
        /// 104 / 25.4 * 300 = 1228.35 gives 1228, and 150 / 25.4 * 300 = 1771.65 gives 1772, so the
        /// second case fails if the value is truncated instead of rounded.
        /// </summary>
        [Theory]
        [InlineData(104, 1228)]
        [InlineData(150, 1772)]
        public void ConvertMillimetersToPixels_At300Dpi_IsRounded(double _millimeters, int _pixels)
        {
            Assert.Equal(_pixels, BitmapTool.ConvertMillimetersToPixels(_millimeters, 300));
        }

        /// <summary>
        /// Une image 100 x 200 px rouge en haut, bleue en bas, recadrée en carré : "T" garde le haut
        /// (tout rouge), "C" le centre (rouge puis bleu).
        /// </summary>
        [Theory]
        [InlineData("T", 255, 0)]
        [InlineData("C", 0, 255)]
        public void CropMagickImage_SquareBox_KeepsTheAskedPart(string _method, byte _bottomRed, byte _bottomBlue)
        {
            using (MagickImage _image = new MagickImage(MagickColors.Blue, 100, 200))
            {
                new Drawables().FillColor(MagickColors.Red).Rectangle(0, 0, 99, 99).Draw(_image);

                // The 30 x 30 box only sets a 1:1 ratio: the 100 px width is kept and the height
                // is cut from 200 to 100, so "T" keeps rows 0 to 99 and "C" keeps rows 50 to 149.
                BitmapTool.CropMagickImage(_image, 30, 30, _method);

                Assert.Equal(100u, _image.Width);
                Assert.Equal(100u, _image.Height);
                using (IPixelCollection<byte> _pixels = _image.GetPixels())
                {
                    Assert.Equal(255, _pixels.GetPixel(50, 0).ToColor().R);
                    IMagickColor<byte> _bottom = _pixels.GetPixel(50, 99).ToColor();
                    Assert.Equal(_bottomRed, _bottom.R);
                    Assert.Equal(_bottomBlue, _bottom.B);
                }
            }
        }

        [Fact]
        public void ResizeMagickImage_GivesExactlyTheBox()
        {
            using (MagickImage _image = new MagickImage(MagickColors.Red, 100, 100))
            {
                // The square source must come out at exactly 1228 x 1772, so the test expects both
                // sides of the box to be met even though the source is square.
                BitmapTool.ResizeMagickImage(_image, 104, 150);

                Assert.Equal(1228u, _image.Width);
                Assert.Equal(1772u, _image.Height);
            }
        }

        [Fact]
        public void CreateTargetImageCMYK_IsACmykPageAt300Dpi()
        {
            using (MagickImage _page = BitmapTool.CreateTargetImageCMYK(1228, 1772, new StructColor() { Red = 255, Green = 255, Blue = 255 }))
            {
                Assert.Equal(ColorSpace.CMYK, _page.ColorSpace);
                Assert.Equal(300, _page.Density.X);
                Assert.Equal(1228u, _page.Width);
                Assert.Equal(1772u, _page.Height);
                // blanc en CMJN : aucune encre
                Assert.Equal(0, _page.GetPixels().GetPixel(10, 10).GetChannel(3));
            }
        }
    }
}
