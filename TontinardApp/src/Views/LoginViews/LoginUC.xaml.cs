/*
 * Handles the login form: the repository checks the credentials, and a match stores the user's
 * identity and role in the shared MyProperties instance. The control then asks its hosting
 * MainWindow for the next page. Later views read these values, for example the user's full name as
 * the author of cashflows and the super admin flag that sets the user page's mode.
 */
using log4net;
using System;
using System.Windows;
using System.Windows.Controls;
using TontinardApp.Properties;
using TontinardApp.Utils;
using TontinardApp.Views.AdministrationViews;
using TontinardDtos;
using TontinardStandaloneDB.Repo.Interface;

namespace TontinardApp.Views.LoginViews
{
    /// <summary>
    /// Interaction logic for LoginUC.xaml
    /// </summary>
    public partial class LoginUC : UserControl
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(LoginUC));
        private readonly IAdministrationRepository _administrationRepository;

        public LoginUC(IAdministrationRepository administrationRepository)
        {
            InitializeComponent();
            if (administrationRepository == null) throw new ArgumentException("administrationRepository must not be null");
            _administrationRepository = administrationRepository;
            // Focus is set once the control is loaded into its window, so the cursor starts in the
            // username box.
            Loaded += (s, e) => TbxUsername.Focus();
        }

        private void BtnLogin_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only the username is trimmed, and a null result means the credentials were
                // rejected.
                User user = _administrationRepository.IsValidateCredentials(TbxUsername.Text.Trim(), TbxPassword.Password);
                if (user == null)
                {
                    TbLoginError.Text = "Nom d'utilisateur ou mot de passe incorrect.";
                    // The username stays filled, and only the password must be typed again.
                    TbxPassword.Clear();
                    return;
                }

                MyProperties.Instance.ActivUserId = user.UserId;
                MyProperties.Instance.ActivUserFirstname = user.Firstname;
                MyProperties.Instance.ActivUserLastname = user.Lastname;
                MyProperties.Instance.ActivUserFullName = user.Firstname + " " + user.Lastname;
                // Set on every login, so a user who is not super admin gets false rather than a
                // value left from an earlier session.
                MyProperties.Instance.IsSuperAdmin = _administrationRepository.GetAdminOrSuperAdminForAnyGroup(user.UserId) == UserRole.SUPERADMIN;

                // Assumes this control is hosted in a MainWindow; any other host makes the cast
                // throw, which lands in the catch below.
                MainWindow mainWindow = (MainWindow)Window.GetWindow(this);
                // A super admin still on the seeded password is sent to change it first.
                if (MyProperties.Instance.IsSuperAdmin && _administrationRepository.IsDUmmyUserPassword(user.UserId))
                {
                    // Uses the ActivCustomerId already in MyProperties, since this handler does
                    // not set it.
                    mainWindow.ChangePage(new AccountingConfiguration(_administrationRepository, MyProperties.Instance.ActivCustomerId,
                        AdministrationTabType.ChangePasswordItem, false));
                    MyProperties.Instance.CurrentPage = Resource1.CHANGE_USER_PASSWORD;
                }
                else
                {
                    mainWindow.ChangePageByMenuIndex(1);
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error when trying to log in: ", ex);
                // Shows the exception text beside the generic failure message, in the same field
                // as the bad-credentials message.
                TbLoginError.Text = Resource1.REQUEST_FAIL + ": " + ex.Message;
            }
        }
    }
}
