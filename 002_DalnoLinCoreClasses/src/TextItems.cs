using DalnoLin.Core.Tools;
using ImageMagick;
using System.IO;

namespace DalnoLin.Core.Classes
{
    /// <summary>
    /// Nom du fichier de la photo (DisplayText), tel quel.
    /// </summary>
    public class FileNameItem : DrawTextItem
    {
    }

    public class DrawCenteredTextItem : DrawTextItem
    {
        public override TextAlignment TexteAlignment { get; set; } = TextAlignment.Center;
    }

    /// <summary>
    /// Nom tiré du fichier de la photo (DisplayText) : sans extension, '_' remplacés par des espaces.
    /// </summary>
    public class NameFromFileNameItem : DrawTextItem
    {
        public override void ExecuteOnParent(MagickImage _canvas)
        {
            if (string.IsNullOrEmpty(DisplayText))
                return;

            // PhotoInfo n'appelle pas initFontObject pour cet élément
            initFontObject();
            string _name = Path.GetFileNameWithoutExtension(DisplayText).Replace('_', ' ');
            DrawRotatedTextAt(_canvas, (float)ItemAngle, _name, BitmapTool.ConvertMillimetersToPixels(ItemPosition.X, 300), BitmapTool.ConvertMillimetersToPixels(ItemPosition.Y, 300));
        }
    }
}
