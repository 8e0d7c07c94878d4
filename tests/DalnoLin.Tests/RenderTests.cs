/*
 * Draws single items on a blank 591 x 591 CMYK page and checks, after conversion to sRGB, which
 * pixels are no longer white. Each test places its item with Place, draws it with ExecuteOnParent
 * and counts pixels with ChangedPixels. Every test can therefore assert both that something
 * appears inside the box and that nothing spills outside it.
 */
using DalnoLin.Core.Classes;
using DalnoLin.Core.Tools;
using ImageMagick;
using ImageMagick.Drawing;
using System.Linq;
using Xunit;

namespace DalnoLin.Tests
{
    /// <summary>
    /// Ce qui se charge du rendu sous Mono : les éléments dessinés sur la page CMJN de 50 x 50 mm,
    /// dans un cadre de 20 x 20 mm placé à (10 mm, 10 mm), soit les pixels 118 à 354.
    /// </summary>
    public class RenderTests
    {
        /// <summary>
        /// 10 mm at 300 dpi is 118.11 px and 30 mm is 354.33 px, so the box runs from 118 included
        /// to 354 excluded, which is 236 px on each side.
        /// </summary>
        private const int BoxStart = 118;
        private const int BoxEnd = 354;

        private static MagickImage NewPage()
        {
            // 591 px is 50 / 25.4 * 300 = 590.55 rounded, the side of the 50 mm page.
            return BitmapTool.CreateTargetImageCMYK(591, 591, new StructColor() { Red = 255, Green = 255, Blue = 255 });
        }

        private static void Place(DrawItemBase _item)
        {
            // Every test uses this same box because ChangedPixels compares against the fixed
            // BoxStart and BoxEnd.
            _item.ItemPosition = new PositionStruct(10, 10);
            _item.ItemSize = new SizeStruct(20, 20);
        }

        /// <summary>
        /// Pixels de la page, en sRGB, qui diffèrent du blanc : dans le cadre et hors du cadre.
        /// </summary>
        private static (int inside, int outside) ChangedPixels(MagickImage _page)
        {
            // This changes the colour space of the page itself, so the caller's page is left in
            // sRGB after the count.
            _page.ColorSpace = ColorSpace.sRGB;
            int _inside = 0, _outside = 0;
            using (IPixelCollection<byte> _pixels = _page.GetPixels())
            {
                foreach (IPixel<byte> _pixel in _pixels)
                {
                    IMagickColor<byte> _color = _pixel.ToColor();
                    // A threshold of 250 instead of 255 lets near-white pixels left by the CMYK to
                    // sRGB conversion count as unchanged.
                    if (_color.R < 250 || _color.G < 250 || _color.B < 250)
                    {
                        bool _inBox = _pixel.X >= BoxStart && _pixel.X < BoxEnd && _pixel.Y >= BoxStart && _pixel.Y < BoxEnd;
                        if (_inBox) _inside++; else _outside++;
                    }
                }
            }
            return (_inside, _outside);
        }

        [Theory]
        [InlineData(ImageFilter.Photo)]
        [InlineData(ImageFilter.Filter1)]
        [InlineData(ImageFilter.Filter2)]
        [InlineData(ImageFilter.Filter3)]
        public void FixedImageItem_ChangesOnlyItsBox(ImageFilter _filter)
        {
            using (MagickImage _page = NewPage())
            using (MagickImage _photo = new MagickImage(MagickColors.Blue, 236, 236))
            {
                // The photo is 236 px square, the box size in pixels, with its top half red and
                // its bottom half blue, so each filter has two colours to work on.
                new Drawables().FillColor(MagickColors.Red).Rectangle(0, 0, 235, 117).Draw(_photo);
                FixedImageItem _item = new FixedImageItem() { ImgFilter = _filter, MyMagickImage = _photo, Adjust = new Adjust() { Brightness = 10, Constrast = 20 } };
                Place(_item);

                _item.ExecuteOnParent(_page);

                var (_inside, _outside) = ChangedPixels(_page);
                Assert.True(_inside > 0);
                Assert.Equal(0, _outside);
            }
        }

        [Fact]
        public void FixedImageItem_Photo_KeepsItsColours()
        {
            using (MagickImage _page = NewPage())
            using (MagickImage _photo = new MagickImage(MagickColors.Red, 236, 236))
            {
                FixedImageItem _item = new FixedImageItem() { MyMagickImage = _photo };
                Place(_item);
                _item.ExecuteOnParent(_page);
                _page.ColorSpace = ColorSpace.sRGB;
                // Pixel (200, 200) lies inside the box. Red drawn through the CMYK page is
                // accepted within a tolerance rather than as an exact 255, 0, 0.
                IMagickColor<byte> _color = _page.GetPixels().GetPixel(200, 200).ToColor();
                Assert.True(_color.R > 200 && _color.G < 60 && _color.B < 60, _color.ToString());
            }
        }

        [Theory]
        [InlineData("https://dalnolin.test/commande/42", true)]
        [InlineData("", false)]
        public void QRCodeItem_DrawsItsTextInItsBox(string _text, bool _drawn)
        {
            using (MagickImage _page = NewPage())
            {
                // An empty text must draw nothing at all, while a non-empty one must draw only
                // inside the box.
                QRCodeItem _item = new QRCodeItem() { QRCodeText = _text };
                Place(_item);

                _item.ExecuteOnParent(_page);

                var (_inside, _outside) = ChangedPixels(_page);
                Assert.Equal(_drawn, _inside > 0);
                Assert.Equal(0, _outside);
            }
        }

        [Fact]
        public void RectangleItem_FillsItsBoxWithItsColour()
        {
            using (MagickImage _page = NewPage())
            {
                RectangleItem _item = new RectangleItem() { RectangleColor = new StructColor() { Green = 128 } };
                Place(_item);

                _item.ExecuteOnParent(_page);

                var (_inside, _outside) = ChangedPixels(_page);
                // Every pixel of the box must change, 236 x 236 = 55696 pixels, and none outside
                // it.
                Assert.Equal((BoxEnd - BoxStart) * (BoxEnd - BoxStart), _inside);
                Assert.Equal(0, _outside);
                IMagickColor<byte> _color = _page.GetPixels().GetPixel(200, 200).ToColor();
                // The unset Red and Blue of the StructColor are expected near 0, and Green near
                // 128 within 10, after the round trip through CMYK.
                Assert.True(_color.R < 10 && _color.G > 118 && _color.G < 138 && _color.B < 10, _color.ToString());
            }
        }
    }
}
