using DalnoLin.Core.Classes;
using System.Windows;

namespace dalnoLin.Core.UIWindows
{
    /// <summary>
    /// Envoi du journal par e-mail, avec le message et l'adresse de l'utilisateur.
    /// </summary>
    public partial class ErrorReportWnd : Window
    {
        private readonly string m_type;

        public ErrorReportWnd(string _type, string _body)
        {
            InitializeComponent();
            m_type = _type;
            txtMessage.Text = _body;
        }

        private void btnSend_Click(object sender, RoutedEventArgs e)
        {
            UiServices.SetBusyState();
            HelperProvider.SendCrashReport(txtMessage.Text, m_type, txtEmail.Text);
            Close();
        }
    }
}
