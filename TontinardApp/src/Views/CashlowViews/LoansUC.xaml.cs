/*
 * "Prêts" tab that lists the customer's open loans in a grid bound to one ObservableCollection.
 * FillOpenLoans clears and refills that collection in place. The grid and any outside caller
 * therefore see fresh rows without rebinding. The pay and delete buttons carry the loan id in
 * their Tag. After a successful repayment or deletion the list is reloaded and ExecuteCallerMethod
 * is raised so the host can refresh. Dispose only drops the repository references.
 */
using log4net;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TontinardDtos;
using TontinardStandaloneDB.Repo.Interface;

namespace TontinardApp.Views.CashlowViews
{
    /// <summary>
    /// "Prêts" tab: the customer's open loans, with buttons to repay or delete one.
    /// </summary>
    public partial class LoansUC : UserControl, IDisposable
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(LoansUC));
        private bool _disposed = false;

        private IAdministrationRepository _administrationRepository;
        private ICashflowRepository _cashflowRepository;
        private readonly int _CustomerId;

        /// <summary>
        /// Created once and bound once; it is only ever cleared and refilled.
        /// </summary>
        private ObservableCollection<LoanView> _lstLoanView;

        public LoansUC(IAdministrationRepository administrationRepository,
            ICashflowRepository cashflowRepository, int customerId)
        {
            InitializeComponent();

            if (administrationRepository == null)
            {
                throw new ArgumentException($"{nameof(administrationRepository)} must not be null");
            }

            if (cashflowRepository == null)
            {
                throw new ArgumentException($"{nameof(cashflowRepository)} must not be null");
            }

            _administrationRepository = administrationRepository;
            _cashflowRepository = cashflowRepository;
            _CustomerId = customerId;
            // The collection must exist before FillOpenLoans runs, since that method clears it.
            _lstLoanView = new ObservableCollection<LoanView>();
            FillOpenLoans();
            unpayLoanGrid.ItemsSource = _lstLoanView;

            DataContext = this;
        }

        /// <summary>
        /// Raised after a loan is repaid or deleted so the hosting view can refresh its own data.
        /// </summary>
        public event EventHandler ExecuteCallerMethod;

        /// <summary>
        /// Raising the event does nothing when no handler is attached.
        /// </summary>
        protected virtual void OnExecuteCallerMethod()
        {
            ExecuteCallerMethod?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Reloads the customer's open loans into the bound collection.
        /// </summary>
        public void FillOpenLoans()
        {
            try
            {
                _lstLoanView.Clear();
                foreach (var loan in _cashflowRepository.GetLoan(_CustomerId, true))
                {
                    _lstLoanView.Add(loan);
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged, so the grid may show a partial or empty list.
                _logger.Error("Error FillOpenLoans: ", ex);
            }
        }

        private void BtnPay_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The button Tag holds the loan id; a Tag that does not parse throws and ends in
                // the generic failure message.
                var loanId = int.Parse(((Button)sender).Tag.ToString());
                var view = new PayLoanView(_cashflowRepository, _CustomerId, loanId);
                // The list is refreshed only when the payment dialog reports success.
                if (view.ShowDialog() == true)
                {
                    FillOpenLoans();
                    OnExecuteCallerMethod();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(Properties.Resource1.REQUEST_FAIL);
                _logger.Error("Can't perform transaction: ", ex);
            }
        }

        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var loanId = int.Parse(((Button)sender).Tag.ToString());
                // If the id is not in the list, loanView is null, the message text throws, and the
                // generic failure message is shown without deleting.
                var loanView = _lstLoanView.FirstOrDefault(c => c.LoanId == loanId);
                var result = new TontinardMessageBox.TontinardYesNoMessageBox(
                    $"Souhaitez vous vraiment supprimer le prêt de {loanView.Display}?",
                    TontinardMessageBox.MessageType.Confirmation,
                    TontinardMessageBox.MessageButtons.YesNo).ShowDialog();
                if (result != true)
                {
                    return;
                }

                _cashflowRepository.DeleteLoan(loanId);
                FillOpenLoans();
                OnExecuteCallerMethod();
            }
            catch (TontinardDbActionNotAllowdException)
            {
                MessageBox.Show("Un prêt en cours de payment ne peut être supprimé!");
            }
            catch (Exception ex)
            {
                MessageBox.Show(Properties.Resource1.REQUEST_FAIL);
                _logger.Error("Can't perform transaction: ", ex);
            }
        }

        #region Dispose methods

        ~LoansUC()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Both the Dispose and finalizer paths only null the repository fields; a second call
        /// returns early. Handlers that run after disposal would throw and end in their catch
        /// blocks.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;
            _administrationRepository = null;
            _cashflowRepository = null;
            _disposed = true;
        }
        #endregion
    }
}
