using System;
using System.Reflection;

namespace DalnoLin.Core.Constantes
{
    public static class ApplicationInformation
    {
        /// <summary>
        /// Version du programme lancé (à défaut, celle de la bibliothèque).
        /// </summary>
        public static Version ExecutingAssemblyVersion => (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Version;
    }
}
