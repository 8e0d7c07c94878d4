/*
 * French interface texts held as public static fields rather than constants, so code can reassign
 * them at run time. Those with {0} and {1} are format strings: DownloadInProgress formatted with 3
 * and 10 reads "Téléchargement en cours : 3/10".
 */
namespace DalnoLin.Core
{
    /// <summary>
    /// Textes de l'interface.
    /// </summary>
    public static class TranslationStrings
    {
        public static string Step1_LabelNbFiles = "{0} fichier(s) sélectionné(s)";
        public static string DownloadInProgress = "Téléchargement en cours : {0}/{1}";
        public static string MsgActionInProgress = "Traitement en cours : {0}/{1}";
        public static string RequiredField = "Ce champ est obligatoire.";
        public static string ProcessingCancelled = "Traitement annulé.";
        public static string ProcessingEnded = "Traitement terminé.";
        public static string InternetRequired = "Une connexion Internet est nécessaire pour vérifier votre licence. Veuillez vérifier votre connexion et réessayer.";
        public static string InternetRequiredTitle = "Connexion Internet requise";
        public static string MsgRegistrationUpToDate = "Votre profil est à jour.";
        public static string RegistrationWndTitle = "Enregistrement";
    }
}
