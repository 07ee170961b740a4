using MaterialDesignColors;
using MaterialDesignThemes.Wpf;
using System.Net.NetworkInformation;
using System.Windows;
using TontinardApp.Properties;
using TontinardApp.Utils;

namespace TontinardApp
{
    /// <summary>
    /// Logique d'interaction pour App.xaml
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            // The base call runs first so startup behaviour from Application and the StartupUri
            // stays unchanged.
            base.OnStartup(e);
            // Startup resets the active account to -1 with the matching name, so the main window
            // opens with no customer account selected.
            MyProperties.Instance.ActivCustomerId = -1;
            MyProperties.Instance.ActivCustomerName = Resource1.NO_ACCOUNTTING_SELECTED;

        }
    }
}
