/*
 * A modal message window built from two enums. MessageType picks the window title, and
 * MessageButtons picks either the Yes/No pair or a single OK button. Each button sets
 * DialogResult, which closes the window and becomes the ShowDialog result.
 */
using System.Windows;
using TontinardApp.Properties;

namespace TontinardApp.TontinardMessageBox
{
    public enum MessageType
    {
        Confirmation,
        Warning,
        Error,
        Success
    }

    public enum MessageButtons
    {
        YesNo,
        Ok
    }

    /// <summary>
    /// Modal message box: ShowDialog returns true for Oui/OK and false otherwise.
    /// </summary>
    public partial class TontinardYesNoMessageBox : Window
    {
        public TontinardYesNoMessageBox(string message, MessageType messageType, MessageButtons messageButtons)
        {
            InitializeComponent();
            TbxMessage.Text = message;
            switch (messageType)
            {
                case MessageType.Confirmation: Title = "Confirmation"; break;
                case MessageType.Warning: Title = Resource1.WARNING_BOX_TITLE; break;
                case MessageType.Error: Title = "Erreur"; break;
                case MessageType.Success: Title = "Succès"; break;
            }

            // In OK mode the Yes button is relabelled and reused, so OK also returns true.
            if (messageButtons == MessageButtons.Ok)
            {
                BtnYes.Content = "OK";
                BtnNo.Visibility = Visibility.Collapsed;
            }
        }

        private void BtnYes_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window opened with ShowDialog closes it at once.
            DialogResult = true;
        }

        private void BtnNo_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
