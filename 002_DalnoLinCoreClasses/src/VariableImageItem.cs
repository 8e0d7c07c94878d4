/*
 * A fixed image item whose constructor can take a file path and set ImagePath directly.
 */
using DalnoLin.Devices.Classes;
using System.Drawing.Drawing2D;
using System.Windows;
using ImageMagick;


namespace DalnoLin.Core.Classes
{
    public class VariableImageItem : FixedImageItem
    {
        public VariableImageItem(string _fileName)
        {
            ImagePath = _fileName;
        }

        public VariableImageItem()
        {

        }
    }
}
