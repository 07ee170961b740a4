/*
 * Builds a modal dialog that records either sanctions on chosen members or cash movements for a
 * fund, depending on the request it is given. The constructor checks the repositories and stores
 * the request, then SetInitialData fills the fund, type and member lists and hides the fields the
 * request does not use. On save, ValidateData collects every form error at once. If the form is
 * valid, one record is written per selected member, or a single group record when no members
 * apply. DialogResult = true then closes the dialog, and any exception leaves it open after a
 * generic message.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TontinardApp.Utils;
using TontinardDtos;
using TontinardStandaloneDB.Repo.Interface;

namespace TontinardApp.Views.CashlowViews
{
    /// <summary>
    /// Dialog for a payment in or out (for the group or for chosen members) or for sanctions on
    /// chosen members, as the TransactionRequestData asks.
    /// </summary>
    public partial class TransactionCrudView : Window
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(TransactionCrudView));
        private IAdministrationRepository _administrationRepository;
        private ICashflowRepository _cashflowRepository;
        /// <summary>
        /// Fixed for the dialog's lifetime; SetInitialData, ValidateData and the save handler all
        /// read IsSanction and ForMembers from it, so the three always agree on which fields
        /// matter.
        /// </summary>
        private readonly TransactionRequestData _RequestData;

        /// <summary>
        /// Throws NoCashflowGroupException when the customer has no fund besides the system
        /// sanction fund.
        /// </summary>
        public TransactionCrudView(IAdministrationRepository administrationRepository,
            ICashflowRepository cashflowRepository, TransactionRequestData requestData)
        {
            // Must run before SetInitialData, which fills and hides the named controls this call
            // creates.
            InitializeComponent();

            if (administrationRepository == null)
            {
                throw new ArgumentNullException($"{nameof(administrationRepository)} should not be null");
            }

            if (cashflowRepository == null)
            {
                throw new ArgumentNullException($"{nameof(cashflowRepository)} should not be null");
            }

            _administrationRepository = administrationRepository;
            _cashflowRepository = cashflowRepository;
            _RequestData = requestData;
            Title = requestData.FormTitle;

            // Any exception here, including NoCashflowGroupException, leaves the constructor, so
            // the caller never gets a dialog to show.
            SetInitialData();
        }

        private void SetInitialData()
        {
            // Checked before any control is filled, so an empty result aborts with nothing bound.
            var lstCashflowGroup = _administrationRepository.GetCashflowGroupByCustomer(_RequestData.CustomerId, true);
            if (!lstCashflowGroup.Any())
            {
                throw new NoCashflowGroupException();
            }

            CbxCashflowGroups.ItemsSource = lstCashflowGroup;
            // Only the active types of the requested direction; sanction payments have their own dialog.
            CbxTransactionTyps.ItemsSource = _administrationRepository.GetTransactionTypByCustomer(_RequestData.CustomerId, false, true)
                .Where(t => t.IsActiv && t.TransferTypeId == _RequestData.RequestTransferTyp).ToList();
            // Filled in every mode, but its selection is read only when IsSanction or ForMembers
            // is set.
            LbxMembers.ItemsSource = _administrationRepository.GetUsersByCustomer(_RequestData.CustomerId);

            if (_RequestData.IsSanction)
            {
                // A sanction needs members and a payment deadline; fund, type and comment do not apply.
                LblCashflowGroup.Visibility = CbxCashflowGroups.Visibility = Visibility.Collapsed;
                LblTransactionTyp.Visibility = CbxTransactionTyps.Visibility = Visibility.Collapsed;
                LblComment.Visibility = TbxComment.Visibility = Visibility.Collapsed;
                LblDate.Content = "Délai de paiement";
                // In sanction mode no date is preselected, so ValidateData makes the user pick a
                // deadline; the calendar offers no day before today.
                DprDate.DisplayDateStart = DateTime.Today;
            }
            else
            {
                if (!_RequestData.ForMembers)
                {
                    LblMembers.Visibility = LbxMembers.Visibility = Visibility.Collapsed;
                }
                // A transaction cannot be dated in the future, and today is the default.
                DprDate.DisplayDateEnd = DateTime.Now;
                DprDate.SelectedDate = DateTime.Now;
            }
        }

        private void CbxTransactionTyps_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The type's name is proposed as the reason; the user may change it.
            if (CbxTransactionTyps.SelectedItem is TransactionTyp transactionTyp)
            {
                // Overwrites whatever was typed in the reason each time another type is picked.
                TbxReason.Text = transactionTyp.Name;
            }
        }

        /// <summary>
        /// Returns an empty string when the form is valid, otherwise every problem found, one per line.
        /// </summary>
        private string ValidateData(out decimal amount)
        {
            // Each problem is appended with a leading newline, and the final Trim drops the first
            // one; for example, a bad amount plus no member gives "Le montant est invalide\nAucun
            // membre n'a été selectioné", while a valid form returns "".
            string errorMessage = string.Empty;
            // A failed parse leaves amount at 0, and zero or negative values are rejected; the
            // text is parsed with the current culture.
            if (!decimal.TryParse(TbxAmount.Text, out amount) || amount <= 0) { errorMessage += "\nLe montant est invalide"; }
            if (DprDate.SelectedDate == null) { errorMessage += $"\n{LblDate.Content} est recquis"; }
            // The length is counted after trimming, so " ab " fails while "abc" passes.
            if (string.IsNullOrWhiteSpace(TbxReason.Text) || TbxReason.Text.Trim().Length < 3) { errorMessage += "\nLa raison est recquise (au moins 3 caractères)"; }
            if ((_RequestData.IsSanction || _RequestData.ForMembers) && LbxMembers.SelectedItems.Count == 0) { errorMessage += "\nAucun membre n'a été selectioné"; }
            if (!_RequestData.IsSanction && CbxCashflowGroups.SelectedItem == null) { errorMessage += "\nAucun fond n'a été selectioné"; }
            if (!_RequestData.IsSanction && CbxTransactionTyps.SelectedItem == null) { errorMessage += "\nAucun type de transaction n'a été selectioné"; }
            return errorMessage.Trim();
        }

        private void BtnSaveChanges_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // amount is only meaningful when the returned message is empty.
                string errorMessage = ValidateData(out decimal amount);
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    new TontinardMessageBox.TontinardYesNoMessageBox(errorMessage, TontinardMessageBox.MessageType.Warning, TontinardMessageBox.MessageButtons.Ok).ShowDialog();
                    return;
                }

                // ValidateData rejects a null date, so Value is present here.
                var date = DprDate.SelectedDate.Value;
                // Empty when no member is selected, which is the normal case for a group-only
                // movement.
                var lstUser = LbxMembers.SelectedItems.Cast<CustomerUser>().ToList();
                if (_RequestData.IsSanction)
                {
                    // Each selected member gets a sanction with the same amount, reason and
                    // deadline; nothing here removes records already written if a later call
                    // throws.
                    foreach (var user in lstUser)
                    {
                        // SanctionDate is the moment of saving, while the picked date becomes the
                        // deadline.
                        _cashflowRepository.AddNewSanction(new Sanction
                        {
                            CustomerId = _RequestData.CustomerId,
                            UserId = user.UserId,
                            Amount = amount,
                            Reason = TbxReason.Text,
                            SanctionDate = DateTime.Now,
                            PaymentDeadline = date,
                            IsActiv = true
                        });
                    }
                }
                else
                {
                    // Without members the movement belongs to the group only (no UserId).
                    var lstUserId = _RequestData.ForMembers ? lstUser.Select(u => (int?)u.UserId).ToList() : new List<int?> { null };
                    // Every entry carries the full amount; three selected members with 50 entered
                    // give three cashflows of 50, and without members there is one with no UserId.
                    foreach (var userId in lstUserId)
                    {
                        // CalanderYearId is left at 0, so the repository books it in the current year.
                        _cashflowRepository.AddNewCashflow(new Cashflow
                        {
                            Amount = amount,
                            Comment = TbxComment.Text,
                            CashFlowDate = date,
                            CreatedBy = MyProperties.Instance.ActivUserFullName,
                            ModifiedBy = MyProperties.Instance.ActivUserFullName,
                            CustomerId = _RequestData.CustomerId,
                            CashflowGroupId = ((CashflowGroup)CbxCashflowGroups.SelectedItem).CashflowGroupId,
                            UserId = userId,
                            TransferTyp = _RequestData.RequestTransferTyp,
                            TransationReason = TbxReason.Text
                        });
                    }
                }
                // Reached only after every write succeeded; it closes the dialog and makes
                // ShowDialog return true to the caller.
                DialogResult = true;
            }
            catch (Exception ex)
            {
                // The dialog stays open with its input, so the user can retry or cancel.
                MessageBox.Show(Properties.Resource1.REQUEST_FAIL);
                _logger.Error("Can't perform transaction: ", ex);
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes the dialog and makes ShowDialog return false.
            DialogResult = false;
        }
    }
}
