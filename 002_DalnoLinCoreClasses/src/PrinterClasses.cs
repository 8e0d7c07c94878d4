/*
 * Small value types for sizes and positions, plus a paper description that pairs a size with an
 * orientation and formats both for display, e.g. a 210 by 297 portrait page prints as "Format (210
 * x 297) : Portrait".
 */
using DalnoLin.Devices.Classes;
using System.Windows;

namespace DalnoLin.Core.Classes
{
    public struct SizeStruct
    {
        public double Width { get; set; }
        public double Height { get; set; }

        public SizeStruct(double _width, double _height)
        {
            Width = _width;
            Height = _height;
        }

        public override string ToString()
        {
            return Width.ToString() + " x " + Height.ToString();
        }
    }

    public struct PositionStruct
    {
        public double X;
        public double Y;

        public PositionStruct(double _x, double _y)
        {
            X = _x;
            Y = _y;
        }
    }

    public class PaperInfo
    {
        public SizeStruct PaperSize { get; set; }
        public PaperOrientation Orientation { get; set; }

        public PaperInfo()
        {
            // A default SizeStruct has Width and Height of 0, so a new PaperInfo reads 0 x 0 in
            // portrait until a size is assigned.
            PaperSize = new SizeStruct();
            Orientation = PaperOrientation.Portrait;
        }
        public override string ToString()
        {
            return string.Format("Format ({0} x {1}) : {2}", PaperSize.Width.ToString(), PaperSize.Height.ToString(), Orientation.ToString());
        }
    }
}
