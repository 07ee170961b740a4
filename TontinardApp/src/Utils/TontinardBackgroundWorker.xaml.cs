/*
 * Code-behind for a progress window whose bar is set through UpdateProgress.
 */
using System.Windows;

namespace TontinardApp.Utils
{
    /// <summary>
    /// Interaction logic for TontinardBackgroundWorker.xaml
    /// </summary>
    public partial class TontinardBackgroundWorker : Window
    {
        public TontinardBackgroundWorker()
        {
            InitializeComponent();           
        }

        
        public void UpdateProgress(int percentage)
        {
            pbLoad.Value = percentage;           
            // Only the value 100 closes the window; e.g. 99 or 101 leaves it open.
            if (percentage == 100)
                this.Close();
        }
    }
}
