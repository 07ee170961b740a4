/*
 * Dialog that records a repayment against one of a customer's open loans. The constructor checks
 * the repository and stores the ids. It then loads the customer's loans into the selector and sets
 * the date to today. Saving checks the text fields and the selection, then builds a Cashflow from
 * the form and the chosen loan's group, user and reason. That Cashflow goes to the repository's
 * PayLoan, and only a successful call closes the dialog with a true result. Dispose only drops the
 * repository reference.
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
    /// Interaction logic for PayLoanView.xaml
    /// </summary>
    public partial class PayLoanView : Window, IDisposable
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(PayLoanView));
        private bool _disposed = false;
        private List<LoanView> _lstOpenLoanView;
        private ICashflowRepository _cashflowRepository;
        private readonly int _CustomerId;
        private readonly int _LoanId;

        /// <summary>
        /// Dialog for recording a repayment of one of the customer's open loans. A loanId above
        /// zero preselects that loan and locks the selector; zero or negative lets the user pick.
        /// </summary>
        public PayLoanView(ICashflowRepository cashflowRepository, int customerId, int loanId)
        {
            // InitializeComponent has to run before SetInitialData, because that method writes to
            // the combo box, date picker and amount box created from the XAML.
            InitializeComponent();

            if (cashflowRepository == null)
            {
                throw new ArgumentNullException($"{nameof(cashflowRepository)} should not be null");
            }

            _cashflowRepository = cashflowRepository;
            _CustomerId = customerId;
            _LoanId = loanId;

            SetInitialData();
        }

        #region Init Data

        private void SetInitialData()
        {
            // The loaded list is kept in a field so that a preselected loan id can be looked up in
            // it below.
            _lstOpenLoanView = _cashflowRepository.GetLoan(_CustomerId, true);
            CbxLoans.ItemsSource = _lstOpenLoanView;
            // DisplayDateEnd stops the calendar from showing days after today, and the selected
            // date starts at today.
            DprCashflowDate.DisplayDateEnd = DateTime.Now;
            DprCashflowDate.SelectedDate = DateTime.Now;

            if (_LoanId > 0)
            {
                // If the id is not in the loaded list, loanView is null and reading RestAmount
                // throws out of the constructor.
                var loanView = _lstOpenLoanView.FirstOrDefault(loan => loan.LoanId == _LoanId);

                CbxLoans.SelectedItem = loanView;
                CbxLoans.IsEnabled = false;
                CbxLoans.IsReadOnly = true;
                // Prefilling with the remaining amount means that accepting the default settles
                // the loan in full; the user can still edit it.
                TbxAmount.Text = loanView.RestAmount.ToString();
            }
        }

        #endregion

        #region Events handlers

        private void BtnSaveChanges_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only emptiness is checked here; whether the amount is a valid number is first
                // found out by decimal.Parse below.
                if (string.IsNullOrEmpty(TbxAmount.Text) ||
                    string.IsNullOrEmpty(TbxComment.Text))
                {
                    MessageBox.Show("Tous les champs recquis ne sont pas renseignés!");
                    return;
                }

                var loan = (LoanView)CbxLoans.SelectedItem;
                if (loan == null)
                {
                    MessageBox.Show("Aucune dette n'a été selectionée!");
                    return;
                }

                // decimal.Parse uses the current culture, so "1500" becomes 1500m, while text like
                // "abc" throws FormatException into the general catch. If the date picker was
                // cleared, the payment date falls back to now.
                _cashflowRepository.PayLoan(new Cashflow
                {
                    Amount = decimal.Parse(TbxAmount.Text),
                    Comment = TbxComment.Text,
                    CashFlowDate = DprCashflowDate.SelectedDate ?? DateTime.Now,
                    CreationDate = DateTime.Now,
                    ModificationDate = DateTime.Now,
                    CreatedBy = MyProperties.Instance.ActivUserFullName,
                    ModifiedBy = MyProperties.Instance.ActivUserFullName,
                    CustomerId = _CustomerId,
                    CashflowGroupId = loan.CashflowGroupId,
                    LoanId = loan.LoanId,
                    UserId = loan.UserId,
                    TransferTyp = TransferTyp.I,
                    TransationReason = string.Format(Properties.Resource1.F_PAY_OBLIGATION_REASON, loan.Reason)
                });
                // Setting DialogResult closes a window opened with ShowDialog and returns true to
                // the caller; any failure leaves the dialog open.
                DialogResult = true;
            }
            catch (TontinardDbActionNotAllowdException xcp)
            {
                MessageBox.Show("Cette action n'est pas autotisée. Le montant semble supérieur");
                _logger.Error("Cette action n'est pas autotisée. Le montant semble supérieur: ", xcp);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Le remboursement n'a pas pu être enregistré: " + ex.Message);
                _logger.Error("Error when try to pay loan", ex);
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        } 
        #endregion

        #region Dispose and Destructor

        ~PayLoanView()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Both the finalizer and Dispose() take the same path: the repository reference is cleared
        /// once, and _disposed turns repeat calls into no-ops.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;
            if (_cashflowRepository != null)
                _cashflowRepository = null;

            _disposed = true;
        }
        #endregion
    }
}
