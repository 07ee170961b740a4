/*
 * Lets the logged-in user set a new password from two password boxes. validPassword checks that
 * both are filled and equal and returns a message text, or null when they pass. On null, the
 * repository changes the password of MyProperties.Instance.ActivUserId. Every outcome is reported
 * in a modal box with a single OK button. The boxes are cleared after each attempt that reaches
 * the repository and on Cancel.
 */
using log4net;
using System;
using System.Windows;
using System.Windows.Controls;
using TontinardApp.Utils;
using TontinardStandaloneDB.Repo.Interface;

namespace TontinardApp.Views.AdministrationViews
{
    /// <summary>
    /// Interaction logic for ChangeUserPasswordUC.xaml
    /// </summary>
    public partial class ChangeUserPasswordUC : UserControl,IDisposable
    {
        private bool _disposed = false;
        private static readonly ILog _logger = LogManager.GetLogger(typeof(ChangeUserPasswordUC));
        private TontinardApp.TontinardFiedValidationRule.RequiredFiedValidationRule _RequiredFiedValidationRule;
        private IAdministrationRepository _administrationRepository;

        public ChangeUserPasswordUC(IAdministrationRepository administrationRepository)
        {
            InitializeComponent();
            // The repository is checked after InitializeComponent; a null one stops construction
            // with ArgumentException.
            if(administrationRepository==null)throw new ArgumentException("administrationRepository must not be null");
            _administrationRepository = administrationRepository;
            _RequiredFiedValidationRule = new TontinardFiedValidationRule.RequiredFiedValidationRule();
            ResetFormData(); 
        }
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            ResetFormData();
        }

        /// <summary>
        /// Null means valid. For example "abc" and "abd" both pass the required check, then fail
        /// the equality test and return the confirmation message.
        /// </summary>
        private string validPassword()
        {
            var validationResult= _RequiredFiedValidationRule.Validate(NewPassword.Password, System.Globalization.CultureInfo.InvariantCulture);
            if (!validationResult.IsValid) {
                // The first failure is the empty new password, reported with the rule's own error
                // text.
                return string.Format(validationResult.ErrorContent.ToString()); 
            }
            
            validationResult = _RequiredFiedValidationRule.Validate(NewPasswordConfirm.Password, System.Globalization.CultureInfo.InvariantCulture);
            // An empty confirmation and a mismatch give the same message.
            if (!validationResult.IsValid || NewPasswordConfirm.Password != NewPassword.Password)
            {
                return string.Format(" La confirmation du mot du passe est érronée");
            }

            return null;
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            string message = validPassword();
            if (message != null) {
                var yesNoMessage = new TontinardMessageBox.TontinardYesNoMessageBox(message, TontinardMessageBox.MessageType.Warning, TontinardMessageBox.MessageButtons.Ok);
                yesNoMessage.ShowDialog();
                // Returning here keeps the typed passwords, because the reset below is skipped.
                return;
            }
            try
            {
               

                _administrationRepository.ChangeUserPassword(MyProperties.Instance.ActivUserId,NewPassword.Password);
               
            }catch(ArgumentNullException ex)
            {
                var yesNoMessage = new TontinardMessageBox.TontinardYesNoMessageBox(string.Format("Le nombre de charactères de votre mot de passe est insuffisant"), TontinardMessageBox.MessageType.Warning, TontinardMessageBox.MessageButtons.Ok);
                yesNoMessage.ShowDialog();
            }
            catch(Exception ex)
            {
                string errorMessage = ex?.Message ?? "";
                var yesNoMessage=new TontinardMessageBox.TontinardYesNoMessageBox(string.Format("La requête de modification du mot de passe a échouée: {0}", errorMessage), TontinardMessageBox.MessageType.Error, TontinardMessageBox.MessageButtons.Ok);
                yesNoMessage.ShowDialog();
                _logger.Error("Error when try to change the user password",ex);
            }
            // Clears both boxes after both success and failure, so a retry means typing both
            // again.
            ResetFormData();
        }

        private void ResetFormData()
        {
            NewPassword.Password = "";
            NewPasswordConfirm.Password = "";
        }

        #region IDisposable implementation
        ~ChangeUserPasswordUC()
        {
            Dispose(false);
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
           
        }
        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls do nothing; Dispose only drops the references to the rule and the
            // repository.
            if (_disposed) return;
            if (_RequiredFiedValidationRule != null) _RequiredFiedValidationRule = null;
            if (_administrationRepository != null) _administrationRepository = null;
            _disposed = true;
        }
        #endregion
    }
}
