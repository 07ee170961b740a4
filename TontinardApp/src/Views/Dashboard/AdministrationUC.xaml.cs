/*
 * Dashboard panel whose four buttons each open an administration page in the hosting MainWindow
 * for one customer. Every handler finds the MainWindow that contains the control and hands it a
 * new page built from the shared repository, the customer id given to the constructor and the
 * session's IsPublicCustomer flag. It then sets the session's CurrentPage title. Any exception,
 * including the host not being a MainWindow, is only logged, so the current page stays as it was.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using log4net;
using TontinardApp.Utils;
using TontinardApp.Views.AdministrationViews;
using TontinardStandaloneDB.Repo.Interface;

namespace TontinardApp.Views.Dashboard
{
    /// <summary>
    /// Logique d'interaction pour AdministrationUC.xaml
    /// </summary>
    public partial class AdministrationUC : UserControl, IDisposable
    {
        bool _disposed;

        /// <summary>
        /// Handed on to every page opened from here; Dispose clears the reference.
        /// </summary>
        IAdministrationRepository _administrationRepository;

        /// <summary>
        /// Customer whose pages are opened; fixed at construction.
        /// </summary>
        readonly int _CustomerId;

        private static readonly ILog _logger = LogManager.GetLogger(typeof(AdministrationUC));

        /// <summary>
        /// Neither argument is checked here, so a null repository is passed on unchanged to the
        /// pages opened later.
        /// </summary>
        public AdministrationUC(IAdministrationRepository administrationRepository, int customerId)
        {
            InitializeComponent();
            _administrationRepository = administrationRepository;
            _CustomerId = customerId;
        }

        #region Events

        /// <summary>
        /// Opens AccountingConfiguration on the loan type tab; BtnUserManagment_Click opens the
        /// same page on the users tab.
        /// </summary>
        private void BtnAppConfiguration_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The cast throws if the control sits in another kind of window, and GetWindow
                // returns null when it is in none; both cases end in the catch below.
                MainWindow mainWindow = (MainWindow)Window.GetWindow(this);
                mainWindow.ChangePage(new AccountingConfiguration(_administrationRepository, _CustomerId, AdministrationTabType.LoanTypeItem, MyProperties.Instance.IsPublicCustomer));
                // The title changes only after ChangePage returns, so a page that fails to open
                // leaves the old title in place.
                MyProperties.Instance.CurrentPage = Properties.Resource1.APP_GLOBAL_CONFIGURATION;
            }
            catch (Exception ex)
            {
                // Write to the log
                _logger.Error("Error when open the page: ", ex);
            }
        }

        private void BtnUserManagment_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MainWindow mainWindow = (MainWindow)Window.GetWindow(this);
                mainWindow.ChangePage(new AccountingConfiguration(_administrationRepository, _CustomerId, AdministrationTabType.UsersItem, MyProperties.Instance.IsPublicCustomer));
                MyProperties.Instance.CurrentPage = Properties.Resource1.APP_GLOBAL_CONFIGURATION;
            }
            catch (Exception ex)
            {
                // Write to the log
                _logger.Error("Error when open the page: ", ex);
            }
        }

        #endregion

        #region Destructor Dispose

        ~AdministrationUC()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Drops the repository reference once, and a second call returns at once. The finalizer
        /// and Dispose both end up here with the same effect.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            if (_administrationRepository != null)
            {
                _administrationRepository = null;
            }

            _disposed = true;
        }


        #endregion

        /// <summary>
        /// Opens the funds page of the group.
        /// </summary>
        private void BtnManageFonds_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MainWindow mainWindow = (MainWindow)Window.GetWindow(this);
                mainWindow.ChangePage(new CashflowGroupUC(_administrationRepository, _CustomerId, MyProperties.Instance.IsPublicCustomer));
                MyProperties.Instance.CurrentPage = Properties.Resource1.MANAGE_FONDS;
            }
            catch (Exception ex)
            {
                // Write to the log
                _logger.Error("Error when open the page: ", ex);
            }
        }

        /// <summary>
        /// Opens the transaction types page of the group.
        /// </summary>
        private void BtnTransactionTyp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MainWindow mainWindow = (MainWindow)Window.GetWindow(this);
                mainWindow.ChangePage(new TransactionTypUC(_administrationRepository, _CustomerId, MyProperties.Instance.IsPublicCustomer));
                MyProperties.Instance.CurrentPage = Properties.Resource1.TRANSACTION_TYP_PAGE;
            }
            catch (Exception ex)
            {
                // Write to the log
                _logger.Error("Error when open the page: ", ex);
            }
        }
    }
}
