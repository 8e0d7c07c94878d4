namespace DalnoLin.Core.Classes
{
    public enum PaperOrientation
    {
        Portrait,
        Landscape
    }

    /// <summary>
    /// Filtre appliqué à une image ; Photo n'applique rien.
    /// </summary>
    public enum ImageFilter
    {
        Photo = 0,
        Filter1 = 1,
        Filter2 = 2,
        Filter3 = 3,
        Filter4 = 4,
        Filter5 = 5,
        Filter6 = 6,
        Filter7 = 7,
        BlackAndWhite = Filter2
    }

    public enum RegistrationType
    {
        Free,
        FreeSansProfil,
        Trial,
        Commercial,
        Expired
    }

    public enum LevelType
    {
        Standard,
        Pro
    }

    public enum ReturnSynchro
    {
        OK,
        Error
    }

    /// <summary>
    /// Réglage de luminosité et de contraste (en %) d'une image noir et blanc.
    /// </summary>
    public struct Adjust
    {
        public int Brightness;
        public int Constrast;
    }

    public struct StructColor
    {
        public byte Red { get; set; }
        public byte Green { get; set; }
        public byte Blue { get; set; }
    }
}
