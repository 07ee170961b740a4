/*
 * Builds the administration tab set from the current user's rights in MyProperties.Instance and
 * from whether the association is public. Each tab gets its own child control, built with the same
 * repository and, where needed, the customer id. Tabs the user may not use are collapsed, and a
 * starting tab is chosen. The super-admin block runs after the admin block, so for a user who is
 * both it rebuilds the users and password controls, shows the global configuration tab and
 * overrides the starting tab. Dispose only drops the references to the repository and the child
 * controls.
 */
using log4net;
using System;
using System.Windows;
using System.Windows.Controls;
using TontinardApp.Utils;
using TontinardApp.Views.UserViews;
using TontinardStandaloneDB.Repo;
using TontinardStandaloneDB.Repo.Interface;

namespace TontinardApp.Views.AdministrationViews
{
    /// <summary>
    /// Interaction logic for AccountingConfiguration.xaml
    /// </summary>
    public partial class AccountingConfiguration : UserControl,IDisposable
    {
        private bool _disposed = false;
        private static readonly ILog _logger = LogManager.GetLogger(typeof(AccountingConfiguration));
        private IAdministrationRepository _administrationRepository;

        /// <summary>
        /// Child controls are kept so Dispose can release them; a field stays null when its tab was
        /// never built for the current rights.
        /// </summary>
        private TransactionTypUC mTransactionTypUC;
        private CashflowGroupUC mCashflowGroupUC;
        private UserCrudUC mUserCrudUC;
        private LoanTypeUC mLoanTypeUC;
        private GlobalAppConfigurationUC mGlobalAppConfigurationUC;
        private ChangeUserPasswordUC mChangeUserPasswordUC;

        private readonly int _CutomerId;
        private AdministrationTabType _initialTabItem;
        private bool _IsPublicAssociation;
        public AccountingConfiguration(IAdministrationRepository administrationRepository
            ,int customerId, AdministrationTabType initialTabItem,bool isPublicAssociation)
        {
            InitializeComponent();
            // The check runs after InitializeComponent, so the XAML is loaded even when
            // construction then fails.
            if(administrationRepository==null)throw new ArgumentException("administrationRepository must not be null");

            _administrationRepository = administrationRepository;
            _CutomerId = customerId;
            _IsPublicAssociation = isPublicAssociation;
            _initialTabItem = initialTabItem;
            // Everything is built in the constructor, so the repository calls made by the child
            // constructors happen before the control is shown.
            FillTAppConfigurationTabControl();
        }

        /// <summary>
        /// Maps a requested tab to the tab item to select, limited to the tabs visible for the
        /// association type.
        /// </summary>
        private void SetInitSelectedTab(AdministrationTabType administrationTabType)
        {
            // For a public association the loan-type tab is collapsed, so any unlisted value,
            // including LoanTypeItem and FondItem, falls through to the fund tab.
            if (_IsPublicAssociation)
            {
                switch (administrationTabType)
                {
                    case AdministrationTabType.UsersItem: UsersTabItem.IsSelected = true; break;
                    case AdministrationTabType.ChangePasswordItem: ChangePasswordTabItem.IsSelected = true; break;
                    case AdministrationTabType.TransactionTypItem: TransactionTypTabItem.IsSelected = true; break;
                    default: FondTabItem.IsSelected = true; break;
                }
                return;
            }
            
            // For a non-public association a value with no case here leaves the current selection
            // unchanged.
            switch (administrationTabType)
            {
                case AdministrationTabType.FondItem: FondTabItem.IsSelected = true; break;
                case AdministrationTabType.LoanTypeItem: LoanTypeTabItem.IsSelected = true; break;
                case AdministrationTabType.TransactionTypItem: TransactionTypTabItem.IsSelected = true; break;
                case AdministrationTabType.UsersItem: UsersTabItem.IsSelected = true; break;
                case AdministrationTabType.ChangePasswordItem: ChangePasswordTabItem.IsSelected = true; break;
            }
        }
        private void FillTAppConfigurationTabControl()
        {
            try
            {
                // Admin rights decide whether the accounting tabs get content at all; otherwise
                // they are collapsed in the else branch.
                if (MyProperties.Instance.IsAdmin)
                {
                    if (!_IsPublicAssociation)
                    {
                        mLoanTypeUC = new LoanTypeUC(_administrationRepository, _CutomerId);
                        LoanTypeTabItem.Content = mLoanTypeUC;
                    }
                    else
                    {
                        LoanTypeTabItem.Visibility = Visibility.Collapsed;
                    }

                    mCashflowGroupUC = new CashflowGroupUC(_administrationRepository, _CutomerId,_IsPublicAssociation);
                    FondTabItem.Content = mCashflowGroupUC;

                    // The public flag here is read from MyProperties.Instance.IsPublicCustomer
                    // rather than from the constructor argument used for the fund control above.
                    mTransactionTypUC = new TransactionTypUC(_administrationRepository, _CutomerId, MyProperties.Instance.IsPublicCustomer);
                    TransactionTypTabItem.Content = mTransactionTypUC;


                    mUserCrudUC = new UserCrudUC(_administrationRepository);
                    UsersTabItem.Content = mUserCrudUC;

                    mChangeUserPasswordUC = new ChangeUserPasswordUC(_administrationRepository);
                    ChangePasswordTabItem.Content = mChangeUserPasswordUC;
                    
                    // This is the caller's choice of starting tab; the super-admin block below may
                    // replace it.
                    SetInitSelectedTab(_initialTabItem);

                    // Collapsed for plain admins; the super-admin block makes it visible again.
                    GlobalAppConfigurationTabItem.Visibility = Visibility.Collapsed;
                }
                else
                {
                    // The password and global configuration tabs are not changed in this branch.
                    TransactionTypTabItem.Visibility = Visibility.Collapsed;
                    FondTabItem.Visibility = Visibility.Collapsed;
                    LoanTypeTabItem.Visibility = Visibility.Collapsed;
                    UsersTabItem.Visibility = Visibility.Collapsed;
                }
              
                // Super-admin rights are checked separately from admin rights, so a super admin
                // who is not an admin still gets the users, password and global configuration
                // tabs.
                if (MyProperties.Instance.IsSuperAdmin)
                {
                    mUserCrudUC = new UserCrudUC(_administrationRepository);
                    UsersTabItem.Content = mUserCrudUC;
                    UsersTabItem.Visibility = Visibility.Visible;

                    mChangeUserPasswordUC = new ChangeUserPasswordUC(_administrationRepository);
                    ChangePasswordTabItem.Content = mChangeUserPasswordUC;
                    
                    mGlobalAppConfigurationUC = new GlobalAppConfigurationUC(_administrationRepository);
                    GlobalAppConfigurationTabItem.Content = mGlobalAppConfigurationUC;
                    GlobalAppConfigurationTabItem.Visibility = Visibility.Visible;

                    // A user still on the dummy password is sent to the password tab first; anyone
                    // else lands on the users tab.
                    if (_administrationRepository.IsDUmmyUserPassword(MyProperties.Instance.ActivUserId))
                    {
                        SetInitSelectedTab(AdministrationTabType.ChangePasswordItem);
                    }
                    else
                    {
                        SetInitSelectedTab(AdministrationTabType.UsersItem);

                    }
                }

            }
            catch (Exception ex)
            {
                // Logs and rethrows, so a failure in any child constructor or repository call
                // aborts construction of this control.
                _logger.Error("Fail to initialize control: ", ex); throw ex;
            }
        }

        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
           
        }

        #region IDisposable implementation
        ~AccountingConfiguration()
        {
            // The finalizer and Dispose do the same work, because the disposing flag is not read.
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls no-ops.
            if (_disposed) return;
            if (_administrationRepository != null) _administrationRepository = null;
            if (mUserCrudUC != null) mUserCrudUC = null;
            if (mTransactionTypUC != null) mTransactionTypUC = null;
            if (mCashflowGroupUC != null) mCashflowGroupUC = null;
            if (mLoanTypeUC != null) mLoanTypeUC = null;
            if (mGlobalAppConfigurationUC != null) mGlobalAppConfigurationUC = null;
            if (mChangeUserPasswordUC != null) mChangeUserPasswordUC = null;
            _disposed = true;
        }
        #endregion
    }
}
