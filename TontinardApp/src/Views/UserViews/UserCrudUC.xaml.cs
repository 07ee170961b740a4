/*
 * Manages users in one of two modes, fixed at construction from MyProperties. A super admin sees
 * every User and picks a target group in CbxCustomers. Anyone else sees the CustomerUser rows of
 * the open group and can set the admin flag. Selecting a row loads that user from the repository
 * into the edit fields, and the text of tbxID then serves as the shared state: empty means a new
 * user, filled means the selected one. Save, delete, password reset and add-to-group all act on
 * that ID and then reload the list through FillUsers.
 */
using log4net;
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TontinardApp.TontinardMessageBox;
using TontinardApp.Utils;
using TontinardDtos;
using TontinardStandaloneDB.Repo.Interface;

namespace TontinardApp.Views.UserViews
{
    /// <summary>
    /// Logique d'interaction pour UserCrudUC.xaml
    /// </summary>
    public partial class UserCrudUC : UserControl
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(UserCrudUC));

        private IAdministrationRepository _administrationRepository;
        /// <summary>
        /// A super admin opens no group: he sees every user and chooses the group in CbxCustomers.
        /// Otherwise the page works on the open group only.
        /// </summary>
        private readonly bool _IsSuperAdmin;
        /// <summary>
        /// Read once at construction; a later change of the open group is not picked up by this
        /// page.
        /// </summary>
        private readonly int _CustomerId;
        /// <summary>
        /// Only one of these two collections is bound to the grid, depending on the mode; the other
        /// stays empty.
        /// </summary>
        private ObservableCollection<CustomerUser> _lstCustomerUser;
        private ObservableCollection<User> _lstUser;

        public UserCrudUC(IAdministrationRepository administrationRepository)
        {
            InitializeComponent();
            if (administrationRepository == null) throw new ArgumentException("administrationRepository must not be null");
            _administrationRepository = administrationRepository;
            _IsSuperAdmin = MyProperties.Instance.IsSuperAdmin;
            _CustomerId = MyProperties.Instance.ActivCustomerId;
            _lstCustomerUser = new ObservableCollection<CustomerUser>();
            _lstUser = new ObservableCollection<User>();

            if (_IsSuperAdmin)
            {
                // The grid shows plain Users, and the admin column and checkbox are hidden because
                // that flag belongs to a group membership.
                usersGrid.ItemsSource = _lstUser;
                ColIsAdmin.Visibility = Visibility.Collapsed;
                cbxIsAdmin.Visibility = Visibility.Collapsed;
                // The group list is loaded once for the picker and is not refreshed while the page
                // is open.
                CbxCustomers.ItemsSource = _administrationRepository.GetCustomers(true, MyProperties.Instance.ActivUserId);
            }
            else
            {
                usersGrid.ItemsSource = _lstCustomerUser;
                CbxCustomers.Visibility = Visibility.Collapsed;
                // Only a super admin can add an existing user to another group.
                BtnAddToGroup.Visibility = Visibility.Collapsed;
            }
            FillUsers();
        }

        private void FillUsers()
        {
            try
            {
                if (_IsSuperAdmin)
                {
                    _lstUser.Clear();
                    foreach (User user in _administrationRepository.GetUsers())
                    {
                        _lstUser.Add(user);
                    }
                }
                else
                {
                    _lstCustomerUser.Clear();
                    foreach (CustomerUser customerUser in _administrationRepository.GetUsersByCustomer(_CustomerId))
                    {
                        _lstCustomerUser.Add(customerUser);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error when fill users grid", ex);
            }
        }

        private void usersGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedValue is null when the selection is cleared, for example by BtnNew_Click, so
            // the fields are left as they are.
            if (usersGrid.SelectedValue == null) return;
            try
            {
                // The selected value is used as the user id, and the user is reloaded from the
                // repository instead of being read from the row.
                User lUser = _administrationRepository.GetUserById((int)usersGrid.SelectedValue);
                tbxID.Text = lUser.UserId.ToString();
                tbxFirstname.Text = lUser.Firstname;
                tbxLastname.Text = lUser.Lastname;
                tbxLogin.Text = lUser.Login;
                tbxEmail.Text = lUser.Email;
                tbxPhone.Text = lUser.PhoneNumer;
                // In super admin mode the row is a User, so the as-cast yields null and the box is
                // unchecked.
                cbxIsAdmin.IsChecked = (usersGrid.SelectedItem as CustomerUser)?.IsAdmin == true;
            }
            catch (Exception ex)
            {
                _logger.Error("cant not select entry", ex);
            }
        }

        private void ResetEntryFields()
        {
            tbxID.Text = "";
            tbxFirstname.Text = "";
            tbxLastname.Text = "";
            tbxLogin.Text = "";
            tbxEmail.Text = "";
            tbxPhone.Text = "";
            cbxIsAdmin.IsChecked = false;
        }

        /// <summary>
        /// Email and phone number are unique in the database, so an empty field is stored as null.
        /// </summary>
        private void SetUserFields(User user)
        {
            user.Firstname = tbxFirstname.Text;
            user.Lastname = tbxLastname.Text;
            user.Login = tbxLogin.Text;
            // An email of spaces becomes null, so two users with blank emails do not collide on
            // the unique column.
            user.Email = string.IsNullOrWhiteSpace(tbxEmail.Text) ? null : tbxEmail.Text;
            user.PhoneNumer = string.IsNullOrWhiteSpace(tbxPhone.Text) ? null : tbxPhone.Text;
        }

        /// <summary>
        /// The open group, or for a super admin the group chosen in CbxCustomers; -1 when none.
        /// </summary>
        private int GetTargetCustomerId()
        {
            // With no group picked, the null SelectedValue becomes -1.
            int lCustomerId = _IsSuperAdmin ? ((int?)CbxCustomers.SelectedValue ?? -1) : _CustomerId;
            // The warning is shown here, so callers only need to return on a value of 0 or less.
            if (lCustomerId <= 0)
            {
                MessageBox.Show(Properties.Resource1.NO_ACCOUNTTING_SELECTED, Properties.Resource1.WARNING_BOX_TITLE);
            }
            return lCustomerId;
        }

        private bool IsValidData()
        {
            // All three fields must pass the rule, and one message covers any failure.
            var lRequiredRule = new TontinardFiedValidationRule.RequiredFiedValidationRule();
            if (lRequiredRule.Validate(tbxFirstname.Text, CultureInfo.InvariantCulture).IsValid
                && lRequiredRule.Validate(tbxLastname.Text, CultureInfo.InvariantCulture).IsValid
                && lRequiredRule.Validate(tbxLogin.Text, CultureInfo.InvariantCulture).IsValid)
            {
                return true;
            }
            MessageBox.Show(Properties.Resource1.INVALID_DATA, Properties.Resource1.WARNING_BOX_TITLE);
            return false;
        }

        private bool IsUserSelected()
        {
            // tbxID is filled only by a grid selection and cleared by ResetEntryFields, so its
            // text decides whether a user is chosen.
            if (!string.IsNullOrEmpty(tbxID.Text)) return true;
            MessageBox.Show(Properties.Resource1.NO_RECORD_SELECTED, Properties.Resource1.WARNING_BOX_TITLE);
            return false;
        }

        /// <summary>
        /// An empty ID creates the user in the group with the dummy password, otherwise the user is
        /// updated. In a group the admin flag is then written when it differs from the stored one.
        /// </summary>
        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            if (!IsValidData()) return;
            try
            {
                User lUser;
                if (string.IsNullOrEmpty(tbxID.Text))
                {
                    // Even a super admin must pick a group, because a new user is always created
                    // inside one.
                    int lCustomerId = GetTargetCustomerId();
                    if (lCustomerId <= 0) return;
                    lUser = new User
                    {
                        IsActiv = true,
                        CreatedByUserId = MyProperties.Instance.ActivUserId,
                        Password = TontinardUtils.DUMMY_PASSWORD
                    };
                    // Applied after the defaults, so the form values take precedence.
                    SetUserFields(lUser);
                    _administrationRepository.CreateUserByCustomer(lUser, lCustomerId);
                }
                else
                {
                    // The stored entity is reloaded, so fields not on the form keep their saved
                    // values.
                    lUser = _administrationRepository.GetUserById(Convert.ToInt32(tbxID.Text));
                    SetUserFields(lUser);
                    // An empty password makes UpdateUser keep the stored one.
                    lUser.Password = "";
                    _administrationRepository.UpdateUser(lUser);
                }
                // The reload comes before the lookup below, so a user just created in the group is
                // found with its mapping id.
                FillUsers();

                CustomerUser lCustomerUser = _lstCustomerUser.FirstOrDefault(u => u.UserId == lUser.UserId);
                // The role is written only when the checkbox differs from the stored flag; a new
                // user saved with the box ticked is found as non-admin and promoted here.
                if (!_IsSuperAdmin && lCustomerUser != null && lCustomerUser.IsAdmin != (cbxIsAdmin.IsChecked == true))
                {
                    _administrationRepository.SetUserRole(new CustomerUserMapping
                    {
                        CustomerUserMappingId = lCustomerUser.CustomerUserMappingId,
                        UserId = lCustomerUser.UserId,
                        CustomerId = lCustomerUser.CustomerId,
                        IsAdmin = cbxIsAdmin.IsChecked == true
                    });
                    // A second reload shows the changed admin flag in the grid.
                    FillUsers();
                }
                // Reached only on success; after an error the form keeps its input for correction.
                ResetEntryFields();
            }
            catch (Exception ex)
            {
                // A duplicate login, email or phone gets its own message, while any other failure
                // gets the generic one; both are logged.
                if (ExceptionHelper.IsUniqueConstraintViolation(ex))
                {
                    new TontinardYesNoMessageBox("Ce login, cet email ou ce numéro de téléphone est déjà utilisé. Choisissez en un autre.",
                                                    MessageType.Error, MessageButtons.Ok).ShowDialog();
                }
                else
                {
                    MessageBox.Show(Properties.Resource1.REQUEST_FAIL);
                }
                _logger.Error("Error when save user", ex);
            }
        }

        private void BtnNew_Click(object sender, RoutedEventArgs e)
        {
            // Clears the grid selection, which makes usersGrid_SelectionChanged return early, and
            // then empties the fields so the next save creates a user.
            usersGrid.SelectedIndex = -1;
            ResetEntryFields();
        }

        /// <summary>
        /// A super admin deletes the user; in a group the user is only removed from the group.
        /// </summary>
        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (!IsUserSelected()) return;
            // {0} and {1} take the first and last name from the edit fields.
            string lQuestion = _IsSuperAdmin ? "Souhaitez vous vraiment supprimer l'utilisateur: {0} {1}?"
                                             : "Souhaitez vous vraiment retirer {0} {1} du groupe?";
            if (new TontinardYesNoMessageBox(string.Format(lQuestion, tbxFirstname.Text, tbxLastname.Text),
                                                MessageType.Confirmation, MessageButtons.YesNo).ShowDialog() != true) return;
            try
            {
                int lUserId = Convert.ToInt32(tbxID.Text);
                if (_IsSuperAdmin)
                {
                    _administrationRepository.DeleteUser(lUserId);
                }
                else
                {
                    // Removes only this user's membership in the open group.
                    _administrationRepository.DeleteCustomerUser(lUserId, _CustomerId);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(Properties.Resource1.REQUEST_FAIL);
                _logger.Error("Error when delete user", ex);
            }
            // Outside the try, so the list is reloaded and the form cleared even when the delete
            // failed.
            FillUsers();
            ResetEntryFields();
        }

        private void BtnResetPassword_Click(object sender, RoutedEventArgs e)
        {
            if (!IsUserSelected()) return;
            if (new TontinardYesNoMessageBox(string.Format("Remettre à zéro le mot de passe de {0} {1}?", tbxFirstname.Text, tbxLastname.Text),
                                                MessageType.Confirmation, MessageButtons.YesNo).ShowDialog() != true) return;
            try
            {
                // Sets the same dummy password that BtnSave_Click gives new users.
                _administrationRepository.ChangeUserPassword(Convert.ToInt32(tbxID.Text), TontinardUtils.DUMMY_PASSWORD);
            }
            catch (Exception ex)
            {
                MessageBox.Show(Properties.Resource1.REQUEST_FAIL);
                _logger.Error("Error when reset user password", ex);
            }
        }

        private void BtnAddToGroup_Click(object sender, RoutedEventArgs e)
        {
            if (!IsUserSelected()) return;
            int lCustomerId = GetTargetCustomerId();
            if (lCustomerId <= 0) return;
            try
            {
                int lUserId = Convert.ToInt32(tbxID.Text);
                // An existing membership stops the add with a warning instead of adding the user a
                // second time.
                if (_administrationRepository.GetUsersByCustomer(lCustomerId).Any(u => u.UserId == lUserId))
                {
                    new TontinardYesNoMessageBox(Properties.Resource1.F_USER_IS_ALLREADY_ADD__MEMBER_OF_THIS_GROUP, MessageType.Warning, MessageButtons.Ok).ShowDialog();
                    return;
                }
                _administrationRepository.AddUserToCustomer(lUserId, lCustomerId);
                new TontinardYesNoMessageBox(string.Format("{0} {1} a été ajouté au groupe.", tbxFirstname.Text, tbxLastname.Text),
                                                MessageType.Success, MessageButtons.Ok).ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show(Properties.Resource1.REQUEST_FAIL);
                _logger.Error("Error when add user to group", ex);
            }
        }
    }
}
