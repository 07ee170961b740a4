/*
 * Shows a modal dialog that either creates a new group accounting (a Customer) or changes the name
 * and currency of an existing one, depending on the CustormerPageRequestData passed in. The
 * constructor checks the request, fills the type and currency lists from IAdministrationRepository
 * and, in edit mode, preloads the stored customer. The OK button and the Enter key go through
 * SaveData, which picks Edit or Create, while Cancel closes the dialog with a false result. Edit
 * and Create both run PerfomValidation first and show its first error in a message box. A new
 * customer is saved with either a new admin user built from the admin fields or the existing user
 * named by UserId, and DialogResult tells the caller whether to reload.
 */
using log4net;
using log4net.Config;
using log4net.Repository.Hierarchy;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Transactions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using TontinardApp.ModelViews;
using TontinardApp.Properties;
using TontinardApp.TontinardFiedValidationRule;
using TontinardApp.TontinardMessageBox;
using TontinardApp.Utils;
using TontinardDtos;
using TontinardStandaloneDB.Repo;
using TontinardStandaloneDB.Repo.Interface;

namespace TontinardApp.Views.CustomerViews
{
    /// <summary>
    /// Immutable request telling the dialog who opens it and for what; the window reads it in its
    /// constructor, InitCustomComponent, PerfomValidation and Create. In edit mode CustomerId must
    /// be positive, which the window's constructor enforces.
    /// </summary>
    public class CustormerPageRequestData
    {
        /// <summary>
        /// A value of zero or less means there is no existing user, so a new customer then needs a
        /// new admin user built from the admin fields; the same holds whenever IsSuperAdmin is
        /// true.
        /// </summary>
        public readonly int UserId;
        public readonly int CustomerId;
        public readonly bool IsEditModus;

        public readonly bool IsSuperAdmin;

        public CustormerPageRequestData(int userId, bool isSuperAmin, int customerId, bool isEditModus = false)
        {
            UserId = userId;
            CustomerId = customerId;
            IsEditModus = isEditModus;

            IsSuperAdmin = isSuperAmin;
        }
    }

    /// <summary>
    /// Interaction logic for CreateNewCustomer.xaml
    /// </summary>
    public partial class CreateNewCustomer : Window, IDisposable
    {
        private bool _disposed = false;
        private RequiredFiedValidationRule _RequiredFiedValidationRule;
        private static readonly ILog _logger = LogManager.GetLogger(typeof(CreateNewCustomer));
        private IAdministrationRepository _administrationRepository;
        private List<CustomerTyp> _CustomerTyps;
        /// <summary>
        /// Chosen type and currency checked by PerfomValidation. Create refreshes them from the
        /// combo boxes, while in edit mode they keep the values found in InitCustomComponent.
        /// </summary>
        private CustomerTyp _selectedCustomerTyp;
        private List<CurrencyModelView> _Currencies;
        private CurrencyModelView _selectedCurrency;
        /// <summary>
        /// Customer loaded in edit mode; Edit changes its name and currency and passes this same
        /// object to UpdateCustomer.
        /// </summary>
        private Customer editCustomer;
        private CustormerPageRequestData _custormerPageRequestData;

        public CreateNewCustomer(IAdministrationRepository administrationRepository, CustormerPageRequestData custormerPageRequestData)
        {
            // InitializeComponent runs first so the named controls exist before
            // InitCustomComponent fills them. The repository and request must be stored before
            // that call because it reads both.
            InitializeComponent();
            if (administrationRepository == null)
            {
                throw new ArgumentException("administrationRepository must not be null");
            }

            if (custormerPageRequestData == null)
            {
                throw new ArgumentException("custormerPageRequestData must not be null");
            }

            // Edit mode needs a real customer to load, so a CustomerId of zero or less is rejected
            // before any repository call.
            if (custormerPageRequestData.IsEditModus && custormerPageRequestData.CustomerId <= 0)
            {
                throw new ArgumentException("The customerId nist needed by edit modus");
            }

            _RequiredFiedValidationRule = new RequiredFiedValidationRule();
            _administrationRepository = administrationRepository;
            _custormerPageRequestData = custormerPageRequestData;
            // The title is set before DataContext is assigned, so bindings to it read the final
            // text when the window binds to itself.
            CreateModifiedGroupTitle = _custormerPageRequestData.IsEditModus? "Modifier le nom de la comptabilité": "Créer une nouvelle comptabilité";
            InitCustomComponent();
            DataContext = this;
        }

        public String CreateModifiedGroupTitle { get; private set; }

        /// <summary>
        /// Loads the lookup lists into the two combo boxes and, in edit mode, the stored customer's
        /// values; it also decides whether the admin fields are shown.
        /// </summary>
        private void InitCustomComponent()
        {
            _Currencies = new List<CurrencyModelView>();
            _CustomerTyps = _administrationRepository.GetCustomerTyps();
            CustomerType.ItemsSource = _CustomerTyps;

            foreach (var cur in _administrationRepository.GetCurrencies())
            {
                // Each currency is copied into a CurrencyModelView, so Currencies.SelectedItem is
                // a CurrencyModelView, which Edit and Create cast back to.
                _Currencies.Add(new CurrencyModelView { Code = cur.Code, CurrencyId = cur.CurrencyId, Description = cur.Description, IsDefault = cur.IsDefault });
            }

            Currencies.ItemsSource = _Currencies;

            //Load the edited Customer's data in edit modus
            if (_custormerPageRequestData.IsEditModus)
            {
                editCustomer = _administrationRepository.GetCustomerById(_custormerPageRequestData.CustomerId);
                CustomerName.Text = editCustomer.CustomerName;
                // Find returns null when no loaded type or currency matches the stored id; the
                // combo box is then left empty and PerfomValidation rejects the save.
                _selectedCustomerTyp = _CustomerTyps.Find(c => c.CustomerTypId == editCustomer.CustomerTypId);
                CustomerType.SelectedItem = _selectedCustomerTyp;

                _selectedCurrency = _Currencies.Find(c => c.CurrencyId == editCustomer.CurrencyId);

                Currencies.SelectedItem = _selectedCurrency;

                // The type cannot be changed in edit mode, and Edit never writes CustomerTypId.
                CustomerType.IsReadOnly = true;
                CustomerType.IsEnabled = false;
            }

            //Hide the admin fields in edit modus, or when a user who is not a super admin already has a user id
            if ((_custormerPageRequestData.IsSuperAdmin && _custormerPageRequestData.IsEditModus) || (!_custormerPageRequestData.IsSuperAdmin && (_custormerPageRequestData.UserId > 0 || _custormerPageRequestData.IsEditModus)))
            {
                // Taken together, the condition hides the fields in edit mode or when a non super
                // admin has a positive UserId. They stay visible exactly when PerfomValidation
                // checks them and Create builds a new User from them. Example: a super admin with
                // UserId 5 creating a customer sees them, a normal user with UserId 5 does not.
                AdminLogin.Visibility = Visibility.Hidden;
                AdminFirstname.Visibility = Visibility.Hidden;
                AdminLastname.Visibility=Visibility.Hidden;
                AdminPassword.Visibility=Visibility.Hidden;
                AdminPasswordConfirm.Visibility=Visibility.Hidden;
            }
        }
        #region public propertys

        /// <summary>
        /// Reads and writes the name box's text directly, with no separate backing field.
        /// </summary>
        public String ResponseText
        {
            get { return CustomerName.Text; }
            set { CustomerName.Text = value; }
        }
        #endregion

        /// <summary>
        /// Format for every validation message: {0} is the field label, {1} an optional detail that
        /// may be empty.
        /// </summary>
        private const string _notValidAttributStrFmt = "Le champ '{0}' n'est pas valide. {1}";

        /// <summary>
        /// verify if the password if valid.
        /// </summary>
        /// <returns>return an translate error message if an error was detected</returns>
        private string validPassword(bool isPassConfirm = false)
        {
            var isValid = _RequiredFiedValidationRule
                            .Validate(AdminPassword.Password, CultureInfo.InvariantCulture);

            if (!isValid.IsValid)
            {
                return string.Format(_notValidAttributStrFmt, "mot de passe", "");
            }

            if (!TontinardUtils.IsValidPass(AdminPassword.Password))
            {
                return string.Format(_notValidAttributStrFmt, "mot de passe", "Il doit contenir au moins six caractères et inclure un chiffre");
            }

            if (isPassConfirm)
            {
                isValid = _RequiredFiedValidationRule.Validate(AdminPasswordConfirm.Password, CultureInfo.InvariantCulture);
                if (!isValid.IsValid || AdminPasswordConfirm.Password != AdminPassword.Password)
                {
                    return string.Format(_notValidAttributStrFmt, "mot de passe", " La confirmation du mot du passe est érronée");
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the message for the first failing check, in the order name, type, currency, then
        /// admin fields, or null when all pass; callers treat any non-null value as blocking. Type
        /// and currency come from _selectedCustomerTyp and _selectedCurrency, not from the combo
        /// boxes, and an id of zero or less counts as missing.
        /// </summary>
        private string PerfomValidation()
        {
            var isValid = _RequiredFiedValidationRule.Validate(CustomerName.Text, CultureInfo.InvariantCulture);

            if (!isValid.IsValid)
            {
                return string.Format(_notValidAttributStrFmt, Resource1.GROUP_ACCOUNTING_NAME, "");
            }

            if (_selectedCustomerTyp == null || _selectedCustomerTyp.CustomerTypId <= 0)
            {
                return string.Format(_notValidAttributStrFmt, Resource1.CUSTOMER_TYPE_LABEL, "");
            }

            if (_selectedCurrency == null || _selectedCurrency.CurrencyId <= 0)
            {
                return string.Format(_notValidAttributStrFmt, Resource1.CURRENCY_LABEL, "");
            }

            //If is a new Customer whose new admin user is built from the admin fields
            if (!_custormerPageRequestData.IsEditModus && (_custormerPageRequestData.IsSuperAdmin || _custormerPageRequestData.UserId <= 0))
            {
                // The admin user is checked only for a new customer when Create will build a new
                // User, the same condition that keeps the admin fields visible. Otherwise the
                // existing user is reused and these fields are ignored.
                isValid = _RequiredFiedValidationRule.Validate(AdminLastname.Text, CultureInfo.InvariantCulture);

                if (!isValid.IsValid)
                {
                    return string.Format(_notValidAttributStrFmt, Resource1.GOUP_ADMIN_LASTNAME, "");
                }

                isValid = _RequiredFiedValidationRule.Validate(AdminFirstname.Text, CultureInfo.InvariantCulture);
                if (!isValid.IsValid)
                {
                    return string.Format(_notValidAttributStrFmt, Resource1.GROUP_ADMIN_FIRSTNAME, "");
                }

                isValid = _RequiredFiedValidationRule.Validate(AdminLastname.Text, CultureInfo.InvariantCulture);
                if (!isValid.IsValid)
                {
                    return string.Format(_notValidAttributStrFmt, Resource1.GOUP_ADMIN_LASTNAME, "");
                }

                isValid = _RequiredFiedValidationRule.Validate(AdminLogin.Text, CultureInfo.InvariantCulture);
                if (!isValid.IsValid)
                {
                    return string.Format(_notValidAttributStrFmt, Resource1.GROUP_ADMIN_EMAIL_OR_LOGIN, "");
                }

                // Passing true makes validPassword also check the confirmation box.
                string ret = validPassword(true);

                if (!String.IsNullOrEmpty(ret))
                {
                    return ret;
                }
            }
            return null;
        }


        /// <summary>
        /// Saves the edited name and the combo box's currency onto the loaded editCustomer. A
        /// validation failure shows a warning and keeps the window open. A repository exception is
        /// shown and logged, and after the try block DialogResult is set to true whether or not the
        /// update threw, which closes the dialog and makes the caller reload.
        /// </summary>
        private void Edit()
        {
            string verifyValidation = PerfomValidation();
            if (verifyValidation != null)
            {
                TontinardYesNoMessageBox messageBox = new TontinardYesNoMessageBox(verifyValidation, MessageType.Warning, MessageButtons.Ok);
                messageBox.ShowDialog();
                return;
            }

            try
            {
                editCustomer.CustomerName = CustomerName.Text;
                // The cast yields a CurrencyModelView because InitCustomComponent filled the combo
                // box with that type.
                editCustomer.CurrencyId = (Currencies.SelectedItem as CurrencyModelView).CurrencyId;
                _administrationRepository.UpdateCustomer(editCustomer);
            }
            catch (Exception ex)
            {
                string msg = ex?.Message ?? "";
                TontinardYesNoMessageBox messageBox = new TontinardYesNoMessageBox(string.Format("L'opération à échoué: {0}", msg), MessageType.Warning, MessageButtons.Ok);
                messageBox.ShowDialog();
                _logger.Error("Erreur lors de la modification d'une comptabilité", ex);
            }

            DialogResult = true;
        }

        /// <summary>
        /// Single save entry for the OK button and the Enter key; the request's edit flag picks
        /// Edit or Create.
        /// </summary>
        private void SaveData()
        {
            if (_custormerPageRequestData.IsEditModus)
            {
                Edit();
                return;
            }
            Create();
        }

        private void Create()
        {
            // The current combo box choices are copied into the fields first, because
            // PerfomValidation checks the fields rather than the controls.
            _selectedCustomerTyp = CustomerType.SelectedItem as CustomerTyp;
            _selectedCurrency = Currencies.SelectedItem as CurrencyModelView;

            string verifyValidation = PerfomValidation();
            if (verifyValidation != null)
            {
                TontinardYesNoMessageBox messageBox = new TontinardYesNoMessageBox(verifyValidation, MessageType.Warning, MessageButtons.Ok);
                messageBox.ShowDialog();
                return;
            }

            try
            {
                var cus = new Customer
                {
                    CustomerName = CustomerName.Text,
                    CustomerTypId = _selectedCustomerTyp.CustomerTypId,
                    ContractPackId = 1,
                    CurrencyId = _selectedCurrency.CurrencyId
                };

                // The second argument is a new active User built from the admin fields when the
                // condition that shows those fields holds, otherwise the existing user loaded by
                // UserId. The login text is copied into Login, PhoneNumer and Email alike.
                _administrationRepository.CreateCustomer(cus, _custormerPageRequestData.IsSuperAdmin || _custormerPageRequestData.UserId <= 0 ? new User
                {
                    Firstname = AdminFirstname.Text,
                    Lastname = AdminLastname.Text,
                    Login = AdminLogin.Text,
                    PhoneNumer = AdminLogin.Text,
                    Email = AdminLogin.Text,
                    IsActiv = true,
                    Password = AdminPassword.Password,
                }: _administrationRepository.GetUserById( _custormerPageRequestData.UserId));

                // Only a completed CreateCustomer reaches this line, closing the dialog with a
                // true result.
                DialogResult = true;
            }
            catch (DbUpdateException ex)
            {
                // When the extension method reports a unique constraint violation, the error names
                // the admin login field and its text; any other database error gets the generic
                // failure text. The dialog stays open in both cases, so the user can change the
                // input and retry.
                if (ex.IsUniqueConstraintViolation())
                {
                    TontinardYesNoMessageBox messageBox = new TontinardYesNoMessageBox(
                        string.Format("L' {0}: '{1}' existe déja. Choisissez un autre", Resource1.GROUP_ADMIN_EMAIL_OR_LOGIN, AdminLogin.Text),
                        MessageType.Error,
                        MessageButtons.Ok);
                    messageBox.ShowDialog();
                }
                else
                {
                    new TontinardYesNoMessageBox(string.Format("L'opération à échoué: {0}", ex.Message), MessageType.Warning, MessageButtons.Ok).ShowDialog();
                }
                _logger.Error("Erreur d'insertion - unique constraints:", ex);
            }
            catch (Exception ex)
            {
                // Any other exception is shown and logged, and the dialog then closes with a true
                // result, so the caller reloads its list.
                string msg = ex?.Message ?? "";
                TontinardYesNoMessageBox messageBox = new TontinardYesNoMessageBox(string.Format("L'opération à échoué: {0}", msg), MessageType.Warning, MessageButtons.Ok);
                messageBox.ShowDialog();
                _logger.Error("Erreur lors de la creartion d'une comptabilité", ex);
                DialogResult = true;
                return;
            }
        }
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            SaveData();
        }

        /// <summary>
        /// Keys other than Enter are marked handled and ignored. On Enter, a Button whose Tag reads
        /// "cancel" in any letter case closes the dialog with false; Enter on any other control
        /// saves like the OK button.
        /// </summary>
        private void HandelControl_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Enter)
            {
                e.Handled = true;
                return;
            }

            if (sender is Button)
            {
                var btn = sender as Button;
                if (btn?.Tag.ToString().ToLower() == "Cancel".ToLower())
                {
                    DialogResult = false;
                    return;
                }
            }

            SaveData();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        /// <summary>
        /// The finalizer and Dispose share one routine, and _disposed makes repeated calls do
        /// nothing.
        /// </summary>
        ~CreateNewCustomer()
        {
            Dispose(false);
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only drops the references to the validation rule and the repository; the repository
        /// object itself is not disposed here, and the disposing flag does not change what happens.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (_RequiredFiedValidationRule != null)
            {
                _RequiredFiedValidationRule = null;
            }

            if (_administrationRepository != null)
            {
                _administrationRepository = null;
            }
            _disposed = true;
        }
    }
}
