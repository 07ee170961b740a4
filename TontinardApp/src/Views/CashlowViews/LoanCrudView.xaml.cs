/*
 * Dialog that grants a loan. The constructor fills the fund, member and, for a predefined loan,
 * the active loan type lists. Any change to the loan type or the amount calls ComputeRepayment,
 * which fills the read-only repayment amount and deadline. For a one-time loan, the user types
 * both values. Save validates the form, sends the Loan and its payout Cashflow to the repository
 * in one call, and closes with DialogResult true.
 */
using log4net;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TontinardApp.Utils;
using TontinardDtos;
using TontinardStandaloneDB.Repo.Interface;

namespace TontinardApp.Views.CashlowViews
{
    /// <summary>
    /// Dialog granting a loan to a member out of a fund. A predefined loan takes its repayment
    /// amount and deadline from a loan type; a one-time loan has them entered.
    /// </summary>
    public partial class LoanCrudView : Window
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(LoanCrudView));
        private IAdministrationRepository _administrationRepository;
        private ICashflowRepository _cashflowRepository;
        private readonly int _CustomerId;
        /// <summary>
        /// Chooses between the predefined mode and the one-time mode for the whole life of the
        /// dialog.
        /// </summary>
        private readonly bool _IsPredefined;

        /// <summary>
        /// Throws NoCashflowGroupException when the customer has no fund besides the system
        /// sanction fund.
        /// </summary>
        public LoanCrudView(IAdministrationRepository administrationRepository,
            ICashflowRepository cashflowRepository, int customerId, bool isPredefined)
        {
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
            _CustomerId = customerId;
            _IsPredefined = isPredefined;

            SetInitialData();
        }

        private void SetInitialData()
        {
            var lstCashflowGroup = _administrationRepository.GetCashflowGroupByCustomer(_CustomerId, true);
            // An empty fund list aborts the constructor, so the caller must catch
            // NoCashflowGroupException.
            if (!lstCashflowGroup.Any())
            {
                throw new NoCashflowGroupException();
            }

            CbxCashflowGroups.ItemsSource = lstCashflowGroup;
            CbxUsers.ItemsSource = _administrationRepository.GetUsersByCustomer(_CustomerId);
            // The calendar offers no date before today.
            DprRepaymentDeadline.DisplayDateStart = DateTime.Today;

            if (_IsPredefined)
            {
                Title = Properties.Resource1.LOAN_PREDEFINE;
                // Only active loan types can be chosen; inactive ones are filtered out here.
                CbxLoanTypes.ItemsSource = _administrationRepository.GetLoanTypeViewByCustomer(_CustomerId).Where(t => t.IsActiv).ToList();
                // Both values follow from the loan type and the amount.
                TbxRepaymentAmount.IsReadOnly = true;
                DprRepaymentDeadline.IsEnabled = false;
            }
            else
            {
                Title = Properties.Resource1.LOAN_ONE_TIME;
                LblLoanTypes.Visibility = CbxLoanTypes.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// For a predefined loan: the amount plus the type's interest, due after the type's period.
        /// For example 1000 at 10 % over 3 months gives 1100 due three months from today.
        /// </summary>
        private void ComputeRepayment()
        {
            // Does nothing for a one-time loan or before a loan type is chosen; the pattern binds
            // the selected type to loanType.
            if (!_IsPredefined || !(CbxLoanTypes.SelectedItem is LoanTypeView loanType))
            {
                return;
            }

            // An amount that does not parse clears the repayment field, which makes save refuse
            // the form. Results are rounded to two decimals, for example 250 at 7.5 % gives
            // 268.75.
            TbxRepaymentAmount.Text = decimal.TryParse(TbxAmount.Text, out decimal amount)
                ? Math.Round(amount * (1 + loanType.InterestRateInPercent / 100), 2).ToString()
                : string.Empty;
            int period = loanType.RepaymentPeriodValue;
            // A period type other than DAY, WEEK or MONTH counts in years; for example WEEK with
            // period 2 gives today plus 14 days.
            DprRepaymentDeadline.SelectedDate = loanType.PeriodTypeId switch
            {
                PeriodTyp.DAY => DateTime.Today.AddDays(period),
                PeriodTyp.WEEK => DateTime.Today.AddDays(7 * period),
                PeriodTyp.MONTH => DateTime.Today.AddMonths(period),
                _ => DateTime.Today.AddYears(period)
            };
        }

        private void CbxLoanTypes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComputeRepayment();
        }

        private void TbxAmount_TextChanged(object sender, TextChangedEventArgs e)
        {
            ComputeRepayment();
        }

        private void BtnSaveChanges_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var user = (CustomerUser)CbxUsers.SelectedItem;
                var cashflowGroup = (CashflowGroup)CbxCashflowGroups.SelectedItem;
                // Requires a member and a fund, plus a type when predefined. The amount and
                // repayment must be positive numbers and a deadline must be set. The reason needs
                // at least 3 characters after trimming. The repayment is not compared with the
                // amount.
                if (user == null || cashflowGroup == null || (_IsPredefined && CbxLoanTypes.SelectedItem == null) ||
                    !decimal.TryParse(TbxAmount.Text, out decimal amount) || amount <= 0 ||
                    !decimal.TryParse(TbxRepaymentAmount.Text, out decimal repaymentAmount) || repaymentAmount <= 0 ||
                    DprRepaymentDeadline.SelectedDate == null ||
                    string.IsNullOrWhiteSpace(TbxReason.Text) || TbxReason.Text.Trim().Length < 3)
                {
                    MessageBox.Show("Tous les champs recquis ne sont pas renseignés!");
                    return;
                }

                // The payout is money out of the chosen fund to the member.
                _cashflowRepository.AddNewLoan(new Loan
                {
                    Amount = amount,
                    RepaymentAmount = repaymentAmount,
                    RepaymentDeadline = DprRepaymentDeadline.SelectedDate.Value,
                    Reason = TbxReason.Text,
                    UserId = user.UserId,
                    CustomerId = _CustomerId,
                    CreatedBy = MyProperties.Instance.ActivUserFullName,
                    ModifiedBy = MyProperties.Instance.ActivUserFullName
                },
                new Cashflow
                {
                    Amount = amount,
                    CashFlowDate = DateTime.Now,
                    CreatedBy = MyProperties.Instance.ActivUserFullName,
                    ModifiedBy = MyProperties.Instance.ActivUserFullName,
                    CustomerId = _CustomerId,
                    CashflowGroupId = cashflowGroup.CashflowGroupId,
                    UserId = user.UserId,
                    TransferTyp = TransferTyp.O,
                    TransationReason = TbxReason.Text
                });
                // A true result tells the caller that a loan was added.
                DialogResult = true;
            }
            catch (Exception ex)
            {
                // On failure the dialog stays open with its inputs, so the user can retry or
                // cancel.
                MessageBox.Show(Properties.Resource1.REQUEST_FAIL);
                _logger.Error("Can't grant loan: ", ex);
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
