/*
 * Fills a RectangleColor rectangle whose top-left corner sits at ItemPosition and which turns by
 * ItemAngle degrees about that corner, in either Magick.NET or GDI+.
 */
using DalnoLin.Core.Tools;
using ImageMagick;
using ImageMagick.Drawing;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace DalnoLin.Core.Classes
{
    /// <summary>
    /// Rectangle plein de la couleur RectangleColor, tourné de ItemAngle autour de sa position.
    /// </summary>
    public class RectangleItem : DrawItemBase
    {
        public StructColor RectangleColor { get; set; }

        public override void ExecuteOnParent(MagickImage _canvas)
        {
            // Translation before Rotation makes the turn pivot on the placed corner. The colour
            // passes through ToCanvasColor to match the page's colour space. Magick rectangle
            // corners are inclusive pixels, hence the minus one: 10 mm gives 118 pixels, drawn
            // from 0 to 117.
            new Drawables()
                .FillColor(BitmapTool.ToCanvasColor(_canvas, MagickColor.FromRgb(RectangleColor.Red, RectangleColor.Green, RectangleColor.Blue)))
                .Translation(BitmapTool.ConvertMillimetersToPixels(ItemPosition.X, 300), BitmapTool.ConvertMillimetersToPixels(ItemPosition.Y, 300))
                .Rotation(ItemAngle)
                .Rectangle(0, 0, BitmapTool.ConvertMillimetersToPixels(ItemSize.Width, 300) - 1, BitmapTool.ConvertMillimetersToPixels(ItemSize.Height, 300) - 1)
                .Draw(_canvas);
        }

        public override void Execute(Graphics _grphBMP)
        {
            // Saving and restoring the state keeps this translation and rotation from leaking into
            // items drawn later.
            GraphicsState _state = _grphBMP.Save();
            _grphBMP.TranslateTransform(BitmapTool.ConvertMillimetersToPixels(ItemPosition.X, 300), BitmapTool.ConvertMillimetersToPixels(ItemPosition.Y, 300));
            _grphBMP.RotateTransform((float)ItemAngle);
            using (SolidBrush _brush = new SolidBrush(Color.FromArgb(RectangleColor.Red, RectangleColor.Green, RectangleColor.Blue)))
            {
                _grphBMP.FillRectangle(_brush, 0, 0, BitmapTool.ConvertMillimetersToPixels(ItemSize.Width, 300), BitmapTool.ConvertMillimetersToPixels(ItemSize.Height, 300));
            }
            _grphBMP.Restore(_state);
        }
    }
}
