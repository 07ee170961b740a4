/*
 * Shows one customer's cashflow in a WPF user control: the transaction history, open sanctions and
 * open loans are each copied from the cashflow repository into an observable collection bound to a
 * grid, and each list also produces a total exposed as a notifying string property. Buttons open
 * modal dialogs for pay-ins, pay-outs, sanctions, loans and their repayments, and a dialog that
 * returns true triggers a reload of the affected lists. The loan and sanction child controls raise
 * ExecuteCallerMethod, which reloads all three lists here, and the loan and sanction reloads in
 * turn ask those child controls to refresh. Setting FilterText filters the history grid, and
 * Dispose disposes the child controls and drops the repository references.
 */
using TontinardApp.Properties;
using TontinardApp.TontinardMessageBox;
using TontinardApp.Utils;
using TontinardApp.Views.AdministrationViews;
using TontinardApp.Views.Reports;
using TontinardDtos;
using TontinardStandaloneDB.Repo.Interface;
using log4net;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace TontinardApp.Views.CashlowViews
{
    /// <summary>
    /// Interaction logic for TransactionMainUC.xaml
    /// </summary>
    public partial class TransactionMainUC : UserControl, IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Set at the end of Dispose(bool), so any later call returns at once.
        /// </summary>
        bool _disposed;

        private IAdministrationRepository _administrationRepository;
        private ICashflowRepository _cashflowRepository;
        /// <summary>
        /// Passed to every repository query and every dialog this control opens, so all data shown
        /// belongs to this one customer.
        /// </summary>
        private readonly int _CustomerId;

        /// <summary>
        /// Created once in the constructor and never replaced. The Fill methods clear and refill
        /// the same instances, so the grid bindings and the history filter set in
        /// PerformCashflowFilterByText stay attached across reloads.
        /// </summary>
        private ObservableCollection<CashflowCustomData> _lstCashflowCustomData;
        private ObservableCollection<SanctionView> _lstSanctionView;
        private ObservableCollection<LoanView> _lstLoanView;

        private static readonly ILog _logger = LogManager.GetLogger(typeof(TransactionMainUC));

        /// <summary>
        /// Created in SetInitialData, after the first Fill calls have run; until then they are
        /// null, which is why the Fill methods reach them with ?. calls.
        /// </summary>
        private LoansUC mLoansUC;
        private SanctionsUC mSanctionsUC;
        private MemberSoldUC mMemberSoldUC;

        /// <summary>
        /// Display text of the form number, space, currency, written by the Fill methods and shown
        /// through the matching properties.
        /// </summary>
        private string _CurrentGroupSoldAmount = "";
        private string _CurrentUnpayLoanAmount = "";
        private string _CurrentUnpaySanctionAmount = "";

        /// <summary>
        /// The repositories come from the caller; this control only keeps references to them and
        /// clears those references on dispose.
        /// </summary>
        public TransactionMainUC(IAdministrationRepository administrationRepository, ICashflowRepository cashflowRepository, int customerId)
        {
            // Runs before the argument checks and before SetInitialData, so the named grids and
            // tab items exist by the time ItemsSource and Content are assigned.
            InitializeComponent();
            if (administrationRepository == null)
                throw new ArgumentException($"{nameof(administrationRepository)} must not be null");

            if (cashflowRepository == null)
                throw new ArgumentException($"{nameof(cashflowRepository)} must not be null");
            _administrationRepository = administrationRepository;
            _cashflowRepository = cashflowRepository;
            _CustomerId = customerId;

            _lstCashflowCustomData = new ObservableCollection<CashflowCustomData>();
            _lstLoanView = new ObservableCollection<LoanView>();
            _lstSanctionView = new ObservableCollection<SanctionView>();

            // Placeholder totals shown until a Fill method succeeds; if a repository call fails,
            // the matching placeholder stays on screen.
            CurrentGroupSoldAmount = "0.0 " + MyProperties.Instance.Currency;
            CurrentUnpayLoanAmount = "0.0 " + MyProperties.Instance.Currency;
            CurrentUnpaySanctionAmount = "0.0 " + MyProperties.Instance.Currency;
            SetInitialData();
            // Bindings in the XAML resolve against this instance, reaching the three amount
            // properties and FilterText.
            DataContext = this;
        }
        /// <summary>
        /// Each Fill method catches its own errors, so the catch here only sees failures in
        /// assigning the grids or in building the child controls. If one child constructor throws,
        /// the controls after it are not created and their tabs stay empty.
        /// </summary>
        private void SetInitialData()
        {
            try
            {
                // The child controls do not exist yet, so the child refresh calls inside these
                // Fill methods do nothing on this first pass.
                FillTransactionHistory();
                FillOpenSanctions();
                FillOpenLoans();
                TransactionHistoryDataGrid.ItemsSource = _lstCashflowCustomData;
                unpaySanctionGrid.ItemsSource = _lstSanctionView;
                unpayLoanGrid.ItemsSource = _lstLoanView;

                mLoansUC = new LoansUC(_administrationRepository, _cashflowRepository, _CustomerId);
                // Changes made inside the loans tab call back into RefreshTransactionUI, which
                // keeps the totals and grids here current.
                mLoansUC.ExecuteCallerMethod += RefreshTransactionUI;
                UnpayLoansTabItem.Content = mLoansUC;

                mSanctionsUC = new SanctionsUC(_administrationRepository, _cashflowRepository, _CustomerId);
                mSanctionsUC.ExecuteCallerMethod += RefreshTransactionUI;
                UnpaySanctionsTabItem.Content = mSanctionsUC;

                // Unlike the other two children, this control gets no ExecuteCallerMethod
                // subscription and is not refreshed by the Fill methods.
                mMemberSoldUC = new MemberSoldUC(_administrationRepository, _cashflowRepository, _CustomerId);
                SoldByMemberTabItem.Content = mMemberSoldUC;
            }
            catch (Exception ex)
            {
                _logger.Error("Init data error: ", ex);
            }
        }

        /// <summary>
        /// Reloads all three lists and, through FillOpenSanctions and FillOpenLoans, makes the loan
        /// and sanction tabs reload as well.
        /// </summary>
        protected void RefreshTransactionUI(object sender, EventArgs e)
        {
            FillTransactionHistory();
            FillOpenSanctions();
            FillOpenLoans();
        }

        public void FillTransactionHistory()
        {
            try
            {
                // The list is cleared before the query, so if GetCashflow throws, the grid stays
                // empty while the total keeps its previous text.
                _lstCashflowCustomData.Clear();
                var transactionHistory = _cashflowRepository.GetCashflow(_CustomerId);
                foreach (var cashflow in transactionHistory)
                {
                    _lstCashflowCustomData.Add(cashflow);
                }
                // The balance is derived from the full history: I (in) adds, every other transfer
                // type subtracts. For example, deposits of 100 and 50 and a withdrawal of 30 give
                // "120 " plus the currency.
                CurrentGroupSoldAmount = _lstCashflowCustomData.Sum(c => c.TransferTyp == TransferTyp.I ? c.Amount : (-1)*c.Amount).ToString() + " " + MyProperties.Instance.Currency;

            }
            catch (Exception ex)
            {
                _logger.Error("Error FillTransactionHistory: ", ex);
            }
        }
        public void FillOpenSanctions()
        {
            try
            {
                _lstSanctionView.Clear();
                // Only the sanction rows returned for this customer are shown; the grid and total
                // reflect exactly that result.
                var lstUnpaySanctions = _cashflowRepository.GetSanction(_CustomerId);
                foreach (var sanction in lstUnpaySanctions)
                {
                    _lstSanctionView.Add(sanction);
                }
                // Sums the remaining amounts; for example, open sanctions with rests of 20 and 15
                // give "35 " followed by the currency. An empty list sums to zero.
                CurrentUnpaySanctionAmount = _lstSanctionView.Sum(c => c.RestAmount).ToString() + " " + MyProperties.Instance.Currency;
                // Keeps the sanctions tab in step with this grid after every reload here.
                mSanctionsUC?.FillSanctions();
            }
            catch (Exception ex)
            {
                _logger.Error("Error FillOpenSanctions: ", ex);
            }
        }
        public void FillOpenLoans()
        {
            try
            {
                _lstLoanView.Clear();
                // The second argument is passed as true; the rows it returns become the loan grid
                // and the base of the unpaid loan total.
                var lstUnpayLoans = _cashflowRepository.GetLoan(_CustomerId, true);
                foreach (var loan in lstUnpayLoans)
                {
                    _lstLoanView.Add(loan);
                }
                // Same derivation as the sanction total: the RestAmount values of the listed loans
                // are added, then a space and the currency are appended.
                CurrentUnpayLoanAmount = _lstLoanView.Sum(c => c.RestAmount).ToString() + " " + MyProperties.Instance.Currency;
                // Keeps the loans tab in step with this grid after every reload here.
                mLoansUC?.FillOpenLoans();
            }
            catch (Exception ex)
            {
                _logger.Error("Error FillOpenLoans: ", ex);
            }
        }
        /// <summary>
        /// Each amount property raises PropertyChanged only when the text actually changes, so a
        /// reload that yields the same total sends no notification.
        /// </summary>
        public string CurrentGroupSoldAmount
        {
            get { return _CurrentGroupSoldAmount; }
            set
            {
                if (_CurrentGroupSoldAmount != value)
                {
                    _CurrentGroupSoldAmount = value;
                    OnPropertyChanged("CurrentGroupSoldAmount");
                }
            }


        }
        public string CurrentUnpayLoanAmount
        {
            get { return _CurrentUnpayLoanAmount; }
            set
            {
                if (_CurrentUnpayLoanAmount != value)
                {
                    _CurrentUnpayLoanAmount = value;
                    OnPropertyChanged("CurrentUnpayLoanAmount");
                }
            }


        }
        public string CurrentUnpaySanctionAmount
        {
            get { return _CurrentUnpaySanctionAmount; }
            set
            {
                if (_CurrentUnpaySanctionAmount != value)
                {
                    _CurrentUnpaySanctionAmount = value;
                    OnPropertyChanged("CurrentUnpaySanctionAmount");
                }
            }


        }
        /// <summary>
        /// The default view of the grid's collection is the view the grid displays, so assigning
        /// its Filter immediately hides or shows rows. An empty string removes the filter; any
        /// other text installs a new predicate that replaces the previous one. Errors are only
        /// shown in a message box.
        /// </summary>
        private void PerformCashflowFilterByText(string filterText)
        {
            try
            {
                ICollectionView itemSourceList = CollectionViewSource.GetDefaultView(TransactionHistoryDataGrid.ItemsSource);
                if (filterText == "")
                {
                    itemSourceList.Filter = null;
                }
                else
                {
                    itemSourceList.Filter = o =>
                    {
                        // Each row of the history collection is tested against the captured filter
                        // text each time the view re-evaluates its filter.
                        var cashflow = o as CashflowCustomData;
                        // Matching is case-insensitive substring search over every displayed
                        // column; a row matches if any one column contains the text. An empty
                        // column is searched as empty text.
                        return cashflow.DisplayAmount.ToLower().Contains(filterText.ToLower()) ||
                                cashflow.CashFlowDate.ToString().ToLower().Contains(filterText.ToLower()) ||
                                (cashflow.TransationReason ?? "").ToLower().Contains(filterText.ToLower()) ||
                                (cashflow.TransferTypeName ?? "").ToLower().Contains(filterText.ToLower()) ||
                                (cashflow.UserFullName ?? "").ToLower().Contains(filterText.ToLower()) ||
                                (cashflow.Comment ?? "").ToLower().Contains(filterText.ToLower()) ||
                                (cashflow.CashflowGroupName ?? "").ToLower().Contains(filterText.ToLower());
                    };
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message);
            }
        }


        /// <summary>
        /// Backs FilterText and starts empty, matching the unfiltered grid.
        /// </summary>
        private string _filterText = "";
        public string FilterText
        {
            get
            {
                return _filterText;
            }
            set
            {
                // The filter is rebuilt only when the text changes, and the change notification is
                // raised before the filter is applied.
                if (_filterText != value)
                {
                    _filterText = value;
                    OnPropertyChanged("FilterText");
                    PerformCashflowFilterByText(_filterText);
                }
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises the event only when there is a subscriber; the name passed must match the
        /// property name the bindings use.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #region IDisposable Support

        /// <summary>
        /// The finalizer path passes false, so the child controls are left alone and only the
        /// repository references are cleared.
        /// </summary>
        ~TransactionMainUC()
        {
            Dispose(false);
        }

        // Public implementation of Dispose pattern callable by consumers.
        public void Dispose()
        {
            // After a full dispose there is nothing left for the finalizer to do, so finalization
            // is suppressed.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        // Protected implementation of Dispose pattern.
        protected virtual void Dispose(bool disposing)
        {
            // Makes repeated Dispose calls harmless.
            if (_disposed)
                return;

            // Child controls are disposed only on an explicit Dispose call, not from the
            // finalizer.
            if (disposing)
            {
                if (mLoansUC != null)
                {
                    mLoansUC.Dispose();
                }
                if (mSanctionsUC != null)
                {
                    mSanctionsUC.Dispose();
                }
                if (mMemberSoldUC != null)
                {
                    mMemberSoldUC.Dispose();
                }
            }

            // The repositories are not disposed here, only dereferenced; they remain usable by
            // whoever passed them in.
            if (_administrationRepository != null)
                _administrationRepository = null;

            if (_cashflowRepository != null)
                _cashflowRepository = null;
            _disposed = true;

        }
        #endregion

        private void BtnPayIn_Click(object sender, RoutedEventArgs e)
        {
            TransactionRequestData requestData = new TransactionRequestData
            {
                CustomerId = _CustomerId,
                ForMembers = false,
                FormTitle = Resource1.PAYIN_STANDART,
                RequestTransferTyp = TransferTyp.I,
                IsLoan = false,
                IsSanction = false,
                IsPayInOut = true
            };
            PerformTransactionCall(requestData);
        }

        private void BtnPayInForMembers_Click(object sender, RoutedEventArgs e)
        {
            TransactionRequestData requestData = new TransactionRequestData
            {
                CustomerId = _CustomerId,
                ForMembers = true,
                FormTitle = Resource1.PAYIN_MEMBERS,
                RequestTransferTyp = TransferTyp.I,
                IsLoan = false,
                IsSanction = false,
                IsPayInOut = true
            };
            PerformTransactionCall(requestData);
        }

        private void BtnPayOut_Click(object sender, RoutedEventArgs e)
        {
            TransactionRequestData requestData = new TransactionRequestData
            {
                CustomerId = _CustomerId,
                ForMembers = false,
                FormTitle = Resource1.PAYOUT_STANDART,
                RequestTransferTyp = TransferTyp.O,
                IsLoan = false,
                IsSanction = false,
                IsPayInOut = true
            };
            PerformTransactionCall(requestData);
        }

        private void BtnPayOutForMembers_Click(object sender, RoutedEventArgs e)
        {
            TransactionRequestData requestData = new TransactionRequestData
            {
                CustomerId = _CustomerId,
                ForMembers = true,
                FormTitle = Resource1.PAYOUT_MEMBERS,
                RequestTransferTyp = TransferTyp.O,
                IsLoan = false,
                IsSanction = false,
                IsPayInOut = true
            };
            PerformTransactionCall(requestData);
        }

        /// <summary>
        /// Opens the transaction dialog modally. On a true result only the history and the
        /// sanctions are reloaded, since a pay-in, pay-out or applied sanction can change those but
        /// not the loans. NoCashflowGroupException is handled here; any other exception propagates
        /// to PerformTransactionCall.
        /// </summary>
        private void ExecuteCall(TransactionRequestData myTransactionRequestData)
        {
            try
            {
                TransactionCrudView mTransactionCrudView = new TransactionCrudView(_administrationRepository, _cashflowRepository, myTransactionRequestData);
                var dialogResult = mTransactionCrudView.ShowDialog();
                if (dialogResult == true)
                {
                    FillTransactionHistory();
                    FillOpenSanctions();
                }
            }
            catch (NoCashflowGroupException)
            {
                _logger.Error("Aucun fond disponible pour effectuer des transactions.Créez d'abord des fond et essayez à nouveau");

                // The user is told that funds must be created first, then the main window is
                // switched to the accounting configuration page on its fund tab.
                TontinardYesNoMessageBox noGroupMessageBox = new TontinardYesNoMessageBox("Creez d'abord des fonds afin de pourvoir éffectuer des transactions.", MessageType.Error, MessageButtons.Ok);
                noGroupMessageBox.ShowDialog();
                ((MainWindow)Window.GetWindow(this)).ChangePage(
                                new AccountingConfiguration(
                                    _administrationRepository,
                                        _CustomerId,
                        AdministrationTabType.FondItem,
                                    MyProperties.Instance.IsPublicCustomer));
                // Set after the page change so the recorded current page matches the page just
                // shown.
                MyProperties.Instance.CurrentPage = Resource1.APP_GLOBAL_CONFIGURATION;
            }
        }
        /// <summary>
        /// Catches every exception that ExecuteCall lets through, shows the failure text with the
        /// exception message and logs it.
        /// </summary>
        private void PerformTransactionCall(TransactionRequestData myTransactionRequestData)
        {
            try
            {
                ExecuteCall(myTransactionRequestData);
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("{0}: {1}", Resource1.REQUEST_FAIL, ex?.Message));
                _logger.Error("Error: ", ex);
            }
        }

        /// <summary>
        /// Applying a sanction reuses the transaction dialog, with IsSanction set, IsPayInOut
        /// cleared and an outgoing transfer type.
        /// </summary>
        private void BtnAplySanction_Click(object sender, RoutedEventArgs e)
        {
            TransactionRequestData requestData = new TransactionRequestData
            {
                CustomerId = _CustomerId,
                ForMembers = true,
                FormTitle = Resource1.PAYOUT_MEMBERS,
                RequestTransferTyp = TransferTyp.O,
                IsLoan = false,
                IsSanction = true,
                IsPayInOut = false
            };
            PerformTransactionCall(requestData);
        }

        private void BtnPaySanction_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The sanction id comes from the clicked button's Tag; a missing or non-numeric
                // Tag throws and ends in the catch below with the generic failure message.
                int sanctionId = int.Parse(((Button)sender).Tag.ToString());
                PaySanctionView paySanctionView = new PaySanctionView(
                                    _cashflowRepository,
                                _CustomerId,
                                sanctionId);
                var dialogResult = paySanctionView.ShowDialog();
                // A paid sanction changes both the history and the open sanctions, so both are
                // reloaded; the loans are left untouched.
                if (dialogResult == true)
                {
                    FillTransactionHistory();
                    FillOpenSanctions();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(Resource1.REQUEST_FAIL);
                _logger.Error("Can't perform transaction: ", ex);
            }
        }

        /// <summary>
        /// The predefined and one-time loan buttons share PerformLoanCall and differ only in the
        /// flag passed to the loan dialog.
        /// </summary>
        private void BtnPredefineLoan_Click(object sender, RoutedEventArgs e)
        {
            PerformLoanCall(true);
        }

        private void BtnOneTimeLoan_Click(object sender, RoutedEventArgs e)
        {
            PerformLoanCall(false);
        }
        /// <summary>
        /// Opens the loan dialog modally and, on a true result, reloads the history and the open
        /// loans. Only NoCashflowGroupException is caught here, with the same message and redirect
        /// to the fund configuration as in ExecuteCall.
        /// </summary>
        private void PerformLoanCall(bool isPredefined)
        {
            try
            {
                LoanCrudView mLoanCrudView = new LoanCrudView(
                                                    _administrationRepository,
                                                _cashflowRepository,
                                                _CustomerId,
                                                isPredefined);
                var dialogResult = mLoanCrudView.ShowDialog();
                if (dialogResult == true)
                {
                    FillTransactionHistory();
                    FillOpenLoans();
                }
            }
            catch (NoCashflowGroupException noGroupEx)
            {
                _logger.Error("Can't perform transaction: ", noGroupEx);

                TontinardYesNoMessageBox noGroupMessageBox = new TontinardYesNoMessageBox("Creez d'abord des fonds afin de pourvoir éffectuer des transactions.", MessageType.Error, MessageButtons.Ok);
                noGroupMessageBox.ShowDialog();
                ((MainWindow)Window.GetWindow(this)).ChangePage(
                                new AccountingConfiguration(
                                    _administrationRepository,
                                    _CustomerId, 
                        AdministrationTabType.FondItem,
                                    MyProperties.Instance.IsPublicCustomer));
                // Records the configuration page as current after the main window has switched to
                // it.
                MyProperties.Instance.CurrentPage = Resource1.APP_GLOBAL_CONFIGURATION;

            }
        }

        private void BtnPayLoan_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The loan id is read from the button's Tag in the same way as the sanction id, so
                // a bad Tag also lands in the catch below.
                int loanId = int.Parse(((Button)sender).Tag.ToString());
                PayLoanView payLoanView = new PayLoanView(
                                    _cashflowRepository,
                                _CustomerId,
                                loanId);
                var dialogResult = payLoanView.ShowDialog();
                // A repayment changes the history and the open loans, so both are reloaded on a
                // true result.
                if (dialogResult == true)
                {
                    FillTransactionHistory();
                    FillOpenLoans();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(Resource1.REQUEST_FAIL);
                _logger.Error("Can't perform transaction: ", ex);
            }
        }

        /// <summary>
        /// The report opens modally, and nothing here is reloaded afterwards.
        /// </summary>
        private void BtnCurrentReport_Click(object sender, RoutedEventArgs e)
        {
            CustomerReportViewer viewer = new CustomerReportViewer(_administrationRepository, _cashflowRepository, _CustomerId);
            viewer.ShowDialog();
        }

        /// <summary>
        /// Replaces the main window's current page with the end-of-year report for this customer,
        /// then records that page as current; any failure shows the generic failure message and is
        /// logged.
        /// </summary>
        private void BtnEndYearReport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ((MainWindow)Window.GetWindow(this)).ChangePage(
                                new EndYearReportUC(
                                    _administrationRepository,
                                    _cashflowRepository,
                                    _CustomerId));
                MyProperties.Instance.CurrentPage = Resource1.CALANDER_YEAR_REPORT;
            }
            catch (Exception ex)
            {
                MessageBox.Show(Resource1.REQUEST_FAIL);
                _logger.Error("Can't perform transaction: ", ex);
            }
        }
    }
}
