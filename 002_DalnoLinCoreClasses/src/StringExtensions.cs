using System.Linq;

namespace DalnoLin.Core.Modules
{
    public static class StringExtensions
    {
        /// <summary>
        /// Garde ce qui peut figurer dans un segment de chemin d'URL : lettres, chiffres, '-', '_' et '.'.
        /// Par exemple "Studio Photo/Nord" donne "StudioPhotoNord".
        /// </summary>
        public static string CleanString(this string _text)
        {
            return new string((_text ?? "").Where(_char => char.IsLetterOrDigit(_char) || _char == '-' || _char == '_' || _char == '.').ToArray());
        }
    }
}
