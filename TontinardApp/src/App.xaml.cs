using log4net.Config;
using MaterialDesignColors;
using MaterialDesignThemes.Wpf;
using System;
using System.IO;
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
            // log4net reads the log4net.config shipped beside the program before anything logs.
            XmlConfigurator.Configure(new FileInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log4net.config")));
            // The base call runs before the resets below so startup behaviour from Application and
            // the StartupUri stays unchanged.
            base.OnStartup(e);
            // Startup resets the active account to -1 with the matching name, so the main window
            // opens with no customer account selected.
            MyProperties.Instance.ActivCustomerId = -1;
            MyProperties.Instance.ActivCustomerName = Resource1.NO_ACCOUNTTING_SELECTED;

        }
    }
}
