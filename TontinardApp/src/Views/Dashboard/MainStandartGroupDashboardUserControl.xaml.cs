/*
 * Dashboard listing the groups (Customer records) the logged-in user may see, letting them open,
 * create, edit or delete one. FillCustomers reloads the ObservableCollection bound to the list,
 * and every dialog or delete that reports success calls it again. Opening a group writes its name,
 * id, public flag, currency and the user's role into the MyProperties session singleton, then
 * switches the MainWindow page. Creating and editing both use the CreateNewCustomer dialog with
 * different CustormerPageRequestData.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using TontinardApp.TontinardMessageBox;
using TontinardApp.Utils;
using TontinardApp.Views.CustomerViews;
using TontinardDtos;
using TontinardStandaloneDB.Repo.Interface;

namespace TontinardApp.Views.Dashboard
{
    /// <summary>
    /// Interaction logic for MainStandartGroupDashboardUserControl.xaml
    /// </summary>
    public partial class MainStandartGroupDashboardUserControl : UserControl, IDisposable
    {
        bool _disposed;
        /// <summary>
        /// Bound once as the list's ItemsSource; it is cleared and refilled rather than replaced so
        /// the binding keeps showing current data.
        /// </summary>
        private ObservableCollection<Customer> _lstAvailableCutomers;

        IAdministrationRepository _administrationRepository;

        private static readonly ILog _logger = LogManager.GetLogger(typeof(MainStandartGroupDashboardUserControl));

        public MainStandartGroupDashboardUserControl(IAdministrationRepository administrationRepository)
        {
            InitializeComponent();
            if (administrationRepository == null)
            {
                throw new ArgumentException("administrationRepository muts nit be null");
            }

            _administrationRepository = administrationRepository;

            _lstAvailableCutomers = new ObservableCollection<Customer>();
            currentAvailableCustomers.ItemsSource = _lstAvailableCutomers;

            FillCustomers();
        }        

        #region Private methodes

        /// <summary>
        /// The flag passed to GetCustomers is the session's super admin status, together with the
        /// active user id.
        /// </summary>
        private void FillCustomers()
        {
            _lstAvailableCutomers.Clear();

            List<Customer> allCustomerForActualUser;

            if (MyProperties.Instance.IsSuperAdmin)
            {
                allCustomerForActualUser = _administrationRepository.GetCustomers(true, MyProperties.Instance.ActivUserId);
            }
            else
            {
                allCustomerForActualUser = _administrationRepository.GetCustomers(false, MyProperties.Instance.ActivUserId);
            }

            foreach (Customer cust in allCustomerForActualUser)
                _lstAvailableCutomers.Add(cust);
        }

        /// <summary>
        /// Shows a message and returns true when the session is a super admin, and callers then
        /// skip the action.
        /// </summary>
        private bool ConnectedAsSuperAdmin()
        {
            if (MyProperties.Instance.IsSuperAdmin)
            {
                MessageBox.Show(String.Format(Properties.Resource1.SUPER_ADMIN_CANT_PERFORM_THIS_ACTION));
                return true;
            }
            return false;
        }

        #endregion

        #region Event

        /// <summary>
        /// Does nothing when nothing is selected or the session is a super admin.
        /// </summary>
        private void ListViewCurrentAvailableCustomers_Click(object sender, RoutedEventArgs e)
        {
            ListView listView = sender as ListView;

            if (listView.SelectedItem != null && !ConnectedAsSuperAdmin())
            {
                var selectedCustomer = (Customer)listView.SelectedItem;

                MyProperties.Instance.ActivCustomerName = selectedCustomer.CustomerName;
                MyProperties.Instance.ActivCustomerId = selectedCustomer.CustomerId;

                // A group counts as public only when its type code is exactly CustomerTypPAS.
                MyProperties.Instance.IsPublicCustomer = _administrationRepository.GetCustomerTypById(selectedCustomer.CustomerTypId).Code == TontinardModelUtils.CustomerTypPAS;


                // The currency's description, not its code, becomes the session's currency text.
                MyProperties.Instance.Currency = _administrationRepository.GetCurrency(selectedCustomer.CurrencyId).Description;

                // IsAdmin and IsSuperAdmin are replaced by the role the user holds in this group.
                // Because super admins are stopped above, IsSuperAdmin was false on entry and
                // becomes true only if GetUserRole returns SUPERADMIN.
                UserRole customerRole = _administrationRepository.GetUserRole(selectedCustomer.CustomerId, MyProperties.Instance.ActivUserId);
                MyProperties.Instance.IsAdmin = customerRole == UserRole.GROUPADMIN;
                MyProperties.Instance.IsSuperAdmin = customerRole == UserRole.SUPERADMIN;

                MainWindow mainWindow = (MainWindow)Window.GetWindow(this);
                mainWindow.CurrentPageMainTitle = selectedCustomer.CustomerName;
                mainWindow.ChangePageByMenuIndex(3);
            }
        }

        #endregion


        private void ButtonCreateNewGroup_Click(object sender, RoutedEventArgs e)
        {
            // Once MAX_ALLOWED_ASSOCIATION groups are listed, no dialog opens. Example: with a
            // limit of 3 and three groups shown, 3 >= 3 triggers the warning.
            if(_lstAvailableCutomers.Count >= TontinardUtils.MAX_ALLOWED_ASSOCIATION)
            {
                TontinardYesNoMessageBox tontinardYesNoMessageBox = new TontinardYesNoMessageBox(string.Format("Votre licence actuelle vous autorise un amximum de {0} groupes.", TontinardUtils.MAX_ALLOWED_ASSOCIATION),
                                                                                MessageType.Warning, MessageButtons.Ok);
                tontinardYesNoMessageBox.ShowDialog();

                return;
            }

            // CustomerId 0 and the default edit flag false open the dialog in create mode; the
            // list is reloaded only when the dialog returns true.
            var createNewCustomer = new CreateNewCustomer(_administrationRepository, new CustormerPageRequestData(MyProperties.Instance.ActivUserId, MyProperties.Instance.IsSuperAdmin, 0));
            if (createNewCustomer.ShowDialog() == true)
                FillCustomers();
        }

        private void DeleteCustomer_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Each button's Tag holds the customer id as text. A non-numeric Tag, or an id
                // missing from the list, throws and is only logged by the catch below.
                int toDeletecustomerId = Int32.Parse(((Button)sender).Tag.ToString());
                var customer = _lstAvailableCutomers.FirstOrDefault(c => c.CustomerId == toDeletecustomerId);


                TontinardYesNoMessageBox tontinardYesNoMessageBox = new TontinardYesNoMessageBox(string.Format("!!Attention!!! Cette action est irréversible.\n Souhaitez vous vraiment supprimer toute la comptablité de {0}", customer.CustomerName),
                                                                                MessageType.Warning, MessageButtons.YesNo);
                var confirmDelete = tontinardYesNoMessageBox.ShowDialog();

                // ShowDialog returns a nullable bool, and Value is true only when the user
                // confirmed.
                if (confirmDelete.Value)
                {
                    _administrationRepository.DeleteCustomer(toDeletecustomerId);

                    // Deleting the active group leaves no group selected.
                    if (MyProperties.Instance.ActivCustomerId == toDeletecustomerId)
                    {
                        // Id -1 and the NO_ACCOUNTTING_SELECTED text are the no-selection values
                        // written to the session and to the window title.
                        MyProperties.Instance.ActivCustomerId = -1;
                        MyProperties.Instance.ActivCustomerName = Properties.Resource1.NO_ACCOUNTTING_SELECTED;
                        MainWindow mainWindow = (MainWindow)Window.GetWindow(this);

                        mainWindow.CurrentPageMainTitle = Properties.Resource1.NO_ACCOUNTTING_SELECTED;
                    }

                    FillCustomers();
                }
            }
            catch(Exception ex)
            {
                _logger.Error("Error when trying to  delete customer: ", ex);
            }
            
        }

        private void EditCustomer_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int toEditCustomerId = Int32.Parse(((Button)sender).Tag.ToString());

                // Opens edit mode with isSuperAmin false; in edit mode the dialog hides the admin
                // fields and skips their validation whatever that flag is.
                var editCustomerWindows = new CreateNewCustomer(_administrationRepository, new CustormerPageRequestData(MyProperties.Instance.ActivUserId, false, toEditCustomerId, true));

                if (editCustomerWindows.ShowDialog() == true)
                    FillCustomers();
            }
            catch(Exception ex)
            {
                _logger.Error("Error when trying to  edit customer: ", ex);
            }
        }

        ~MainStandartGroupDashboardUserControl()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Clears the repository and list references once, and a second call returns at once. The
        /// control's ItemsSource still points to the old collection afterwards.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            if (_administrationRepository != null)
            {
                _administrationRepository = null;
            }

            if (_lstAvailableCutomers != null)
            {
                _lstAvailableCutomers = null;
            }

            _disposed = true;
        }
    }
}
