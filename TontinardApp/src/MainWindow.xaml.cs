/*
 * Sets up the main window: it creates the data, report and license folders, then builds and seeds
 * the database on a BackgroundWorker while a progress window is shown. When seeding succeeds, it
 * creates four repositories on the same connection string, checks the license, enables the menu
 * and opens the login page. Until that completion handler runs, the repository fields are null, so
 * no page can be built earlier. Each menu click goes through ChangePageByMenuIndex. That method
 * checks that a user is logged in and that a group is active, builds the page with the
 * repositories, and hands it to ChangePage. ChangePage disposes the old page and shows or hides
 * menu entries by customer type.
 */
using log4net;
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TontinardApp.Properties;
using TontinardApp.Utils;
using TontinardApp.Views.CashlowViews;
using TontinardApp.Views.Dashboard;
using TontinardApp.Views.LoginViews;
using TontinardApp.Views.PubAssociation;
using TontinardApp.Views.Reports;
using TontinardApp.Views.SoftwareInfo;
using TontinardApp.Views.TontineViews;
using TontinardStandaloneDB.CustomDbContext;
using TontinardStandaloneDB.Repo.Impl;
using TontinardStandaloneDB.Repo.Interface;

namespace TontinardApp
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public static readonly string AccountingDatabaseFileName = "TontinardStandaloneDB.compta";
        /// <summary>
        /// Per-user local application data folder; the database file, the Reports folder and the
        /// License folder all live under it.
        /// </summary>
        public static readonly string AccountingDatabaseFileRootDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Tontinard");

        /// <summary>
        /// The repository fields stay null until the database worker completes successfully; every
        /// page receives them from ChangePageByMenuIndex.
        /// </summary>
        private static readonly ILog _logger = LogManager.GetLogger(typeof(MainWindow));
        private IAdministrationRepository _administrationRepository;
        private ICashflowRepository _cashflowRepository;
        private ITontineRepository _tontineRepository;
        private IPublicAssociationRepository _publicAssociationRepository;

        public MainWindow()
        {
            InitializeComponent();
            CurrentPageMainTitle = Resource1.NO_ACCOUNTTING_SELECTED;

            TontinardUtils.APPLICATION_REPORT_ROOT_DIR = Path.Combine(AccountingDatabaseFileRootDir, "Reports");
            TontinardUtils.APPLICATION_LICENSE_ROOT_DIR = Path.Combine(AccountingDatabaseFileRootDir, "License");
            TontinardUtils.APPLICATION_SIGNED_LICENSE_FILENAME = "TontinardLicense.xml";
            // CreateDirectory also creates the missing root folder and does nothing for folders
            // that already exist, so the database folder exists before the worker opens the file.
            Directory.CreateDirectory(TontinardUtils.APPLICATION_REPORT_ROOT_DIR);
            Directory.CreateDirectory(TontinardUtils.APPLICATION_LICENSE_ROOT_DIR);
            // The same connection string is given to the seeding context and to all four
            // repositories, so every part reads and writes the one database file.
            string connectionString = "Data Source=" + Path.Combine(AccountingDatabaseFileRootDir, AccountingDatabaseFileName);

            // The database is created and seeded off the UI thread; the menu stays disabled until it is done.
            var progressWindow = new TontinardBackgroundWorker();
            var worker = new BackgroundWorker { WorkerReportsProgress = true };
            worker.DoWork += (s, e) =>
            {
                // The progress window moves to 10, then 90 after seeding, and 100 on completion.
                worker.ReportProgress(10);
                using (var factory = new ApplicationDbContextFactory())
                using (var ctx = factory.CreateDbContext(new[] { connectionString }))
                {
                    // The seeder's boolean becomes the worker result, which the completion handler
                    // reads.
                    e.Result = MyDbContextSeeder.InitDatabaseAndData(ctx, TontinardUtils.GenarateDeviceId());
                }
                worker.ReportProgress(90);
            };
            worker.ProgressChanged += (s, e) => progressWindow.UpdateProgress(e.ProgressPercentage);
            worker.RunWorkerCompleted += (s, e) =>
            {
                progressWindow.UpdateProgress(100);
                // When DoWork threw, e.Error is set and reading e.Result would itself throw, so
                // the Error test must come first; a false result means the seeder reported
                // failure.
                if (e.Error != null || !(bool)e.Result)
                {
                    _logger.Error("Fail to initialize the database: ", e.Error);
                    MessageBox.Show("Échec de l'initialisation de la base de données " + Path.Combine(AccountingDatabaseFileRootDir, AccountingDatabaseFileName));
                    // The application shuts down and the handler returns before any repository is
                    // created.
                    Application.Current.Shutdown();
                    return;
                }
                _administrationRepository = new AdministrationRepository(connectionString);
                _cashflowRepository = new CashflowRepository(connectionString);
                _tontineRepository = new TontineRepository(connectionString);
                _publicAssociationRepository = new PublicAssociationRepository(connectionString);
                // The license is checked once at start and kept in the shared MyProperties for the
                // pages to read.
                MyProperties.Instance.IsValidLicense = TontinardUtils.IsValidSoftwaLicense();
                MainMenu.IsEnabled = true;
                // Index 0 is the only page allowed without login, so it is the start page.
                ChangePageByMenuIndex(0);
            };
            progressWindow.Show();
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Reads and writes the title text block directly; it has no separate backing field.
        /// </summary>
        public string CurrentPageMainTitle
        {
            get { return MainTitle.Text; }
            set { MainTitle.Text = value; }
        }

        /// <summary>
        /// Shows the page and disposes the one it replaces.
        /// </summary>
        public void ChangePage(UserControl page)
        {
            (PageContent.Content as IDisposable)?.Dispose();
            // Disposing before the replacement lets IDisposable pages release their repository
            // references.
            PageContent.Content = page;

            // Public association customers see the calendar year and membership fee entries, and
            // the others see the tontine entry.
            bool isPublic = MyProperties.Instance.IsPublicCustomer;
            MenuLogin.Content = MyProperties.Instance.IsLoggedIn ? Resource1.LOGOUT_LABEL : Resource1.LOGIN_LABEL;
            MenuTontines.Visibility = isPublic ? Visibility.Collapsed : Visibility.Visible;
            MenuCalanderYears.Visibility = isPublic ? Visibility.Visible : Visibility.Collapsed;
            MenuMembershipFees.Visibility = isPublic ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Opens the page of the menu position: 0 login/logout, 1 groups, 2 administration, 3 the open group,
        /// 4 tontines, 5 search, 6 reports, 7 association years, 8 membership fees, 9 about.
        /// </summary>
        public void ChangePageByMenuIndex(int index)
        {
            try
            {
                // Only index 0 (login/logout) is reachable while logged out.
                if (index != 0 && !MyProperties.Instance.IsLoggedIn)
                {
                    MessageBox.Show(Resource1.YOU_ARE_NOT_LOGGEDIN);
                    return;
                }
                int customerId = MyProperties.Instance.ActivCustomerId;
                bool isPublic = MyProperties.Instance.IsPublicCustomer;
                // The super admin opens no group, so he reaches the administration without one.
                bool needsGroup = index == 3 || index == 4 || index == 6 || index == 7 || index == 8 || (index == 2 && !MyProperties.Instance.IsSuperAdmin);
                if (needsGroup && customerId <= 0)
                {
                    MessageBox.Show(Resource1.NO_ACCOUNTTING_SELECTED);
                    return;
                }

                UserControl page;
                switch (index)
                {
                    case 0:
                        // When a user is logged in, index 0 acts as logout: the shared properties
                        // and title are reset before the login page is shown.
                        if (MyProperties.Instance.IsLoggedIn)
                        {
                            MyProperties.Instance.ResetProperties();
                            CurrentPageMainTitle = Resource1.NO_ACCOUNTTING_SELECTED;
                        }
                        page = new LoginUC(_administrationRepository);
                        break;
                    case 1: page = new MainStandartGroupDashboardUserControl(_administrationRepository); break;
                    case 2: page = new AdministrationUC(_administrationRepository, customerId); break;
                    case 3:
                        page = isPublic ? new PasMainUC(_administrationRepository, _publicAssociationRepository, customerId)
                                        : new TransactionMainUC(_administrationRepository, _cashflowRepository, customerId);
                        break;
                    case 4: page = new TontineUC(_administrationRepository, _cashflowRepository, _tontineRepository, customerId); break;
                    case 5: page = new SearchCashflowUC(_cashflowRepository); break;
                    case 6:
                        page = isPublic ? new ReportArchivUC(_administrationRepository, _publicAssociationRepository, customerId, true)
                                        : new ReportArchivUC(_administrationRepository, _cashflowRepository, _tontineRepository, customerId);
                        break;
                    case 7: page = new CalanderYearUC(_publicAssociationRepository, customerId); break;
                    case 8: page = new MembershipFeesByCalanderYearUC(_publicAssociationRepository, customerId); break;
                    // Index 9 and any unlisted index open the software information page.
                    default: page = new SoftwareInformation(_administrationRepository); break;
                }
                ChangePage(page);
                // Keeps the menu highlight in step when the page is opened from code rather than
                // by a click.
                MainMenu.SelectedIndex = index;
                // Index 0 uses the fixed login label because that menu item shows login or logout
                // text; the other labels come from the menu items, which must be ListBoxItems in
                // index order.
                MyProperties.Instance.CurrentPage = index == 0 ? Resource1.LOGIN_PAGE : ((ListBoxItem)MainMenu.Items[index]).Content.ToString();
            }
            catch (Exception ex)
            {
                // A page constructor that throws never reaches ChangePage, so the previous page
                // stays displayed.
                _logger.Error("Error when open the page: ", ex);
                MessageBox.Show(Resource1.REQUEST_FAIL + ": " + ex.Message);
            }
        }

        private void MainMenu_Click(object sender, MouseButtonEventArgs e)
        {
            // SelectedIndex is -1 when the click selected no item.
            if (MainMenu.SelectedIndex >= 0)
            {
                ChangePageByMenuIndex(MainMenu.SelectedIndex);
            }
        }
    }
}
