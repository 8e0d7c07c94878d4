namespace DalnoLin.Core.Classes
{
    /// <summary>
    /// Message échangé entre les vues (par exemple "Simulate" pour refaire l'aperçu).
    /// </summary>
    public class NotificationMessage
    {
        public string Content { get; }

        public NotificationMessage(string _content)
        {
            Content = _content;
        }
    }
}
