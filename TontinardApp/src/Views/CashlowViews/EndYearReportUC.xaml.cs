/*
 * Year-end closing page for a group. On construction it loads the current calendar year, the total
 * loan earning and the per-member, per-fund earnings into fields and the grid. The close button
 * asks for confirmation, turns every non-zero earning row into an EndReportData, and passes these
 * with the year id to the repository. It then reloads everything. The close step relies on the
 * fields that the last load filled.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TontinardApp.TontinardMessageBox;
using TontinardApp.Utils;
using TontinardDtos;
using TontinardStandaloneDB.Repo.Interface;

namespace TontinardApp.Views.CashlowViews
{
    /// <summary>
    /// Year-end page: the current calendar year, the loan earnings of that year split by member
    /// and fund, and the button that closes the year.
    /// </summary>
    public partial class EndYearReportUC : UserControl
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(EndYearReportUC));
        private IAdministrationRepository _administrationRepository;
        private ICashflowRepository _cashflowRepository;
        private readonly int _CustomerId;

        /// <summary>
        /// Filled by SetInitialData and used by the close button; both are null if loading failed.
        /// </summary>
        private CalanderYear _currentCalanderYear;
        private List<CalanderYearReportDataView> _lstLoanEarningByUser;

        public EndYearReportUC(IAdministrationRepository administrationRepository,
            ICashflowRepository cashflowRepository, int customerId)
        {
            InitializeComponent();

            if (administrationRepository == null)
            {
                // The repositories are checked only after InitializeComponent has run.
                throw new ArgumentException($"{nameof(administrationRepository)} must not be null");
            }

            if (cashflowRepository == null)
            {
                throw new ArgumentException($"{nameof(cashflowRepository)} must not be null");
            }

            _administrationRepository = administrationRepository;
            _cashflowRepository = cashflowRepository;
            _CustomerId = customerId;
            SetInitialData();
        }

        private void SetInitialData()
        {
            try
            {
                _currentCalanderYear = _cashflowRepository.GetCurrentCalanderYear(_CustomerId);
                // With no current year the text is left null and the year id is unavailable for
                // closing.
                TbkCalanderYear.Text = _currentCalanderYear?.CalanderYearDisplay;
                // The total is shown with the active currency appended, for example "1500 FCFA"
                // when the currency is FCFA.
                TbkLoanEarningAmount.Text = _cashflowRepository.GetLoanEarningAmount(_CustomerId) + " " + MyProperties.Instance.Currency;
                _lstLoanEarningByUser = _cashflowRepository.GetLoanEarningByUser(_CustomerId);
                loanEarningGrid.ItemsSource = _lstLoanEarningByUser;
            }
            catch (Exception ex)
            {
                // Failures are only logged, so the page opens with empty fields rather than
                // failing to open. A later close attempt then ends in the generic failure message.
                _logger.Error("Init data error: ", ex);
            }
        }

        private void BtnCloseYear_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var result = new TontinardYesNoMessageBox($"Souhaitez vous vraiment clôturer l'année {TbkCalanderYear.Text}? Cette action est irréversible.",
                    MessageType.Confirmation, MessageButtons.YesNo).ShowDialog();
                // A result of null or false (No, or the window closed) leaves the year untouched.
                if (result != true)
                {
                    return;
                }

                // Each member's earning leaves the fund as group money and comes back in the same
                // fund as the member's own. Every non-zero share is passed, negative ones included,
                // so the shares add up to the earning.
                var endReportData = _lstLoanEarningByUser.Where(r => r.EarningAmount != 0).Select(r => new EndReportData
                {
                    UserId = r.UserId,
                    FromCashflowGroupId = r.CashflowGroupId,
                    ToCashflowGroupId = r.CashflowGroupId,
                    EarningAmount = r.EarningAmount
                }).ToList();

                // The active user's full name is passed as the author of the closing.
                _cashflowRepository.PerformCalanderYearEnReport(_CustomerId, _currentCalanderYear.CalanderYearId,
                    MyProperties.Instance.ActivUserFullName, endReportData);
                new TontinardYesNoMessageBox("L'année a été clôturée avec succès.", MessageType.Success, MessageButtons.Ok).ShowDialog();
                // Reloads the year, the total and the grid from the repository after the closing.
                SetInitialData();
            }
            catch (Exception ex)
            {
                // Any failure, including one raised by the repository during closing, shows the
                // generic failure message and leaves the page as it was.
                MessageBox.Show(Properties.Resource1.REQUEST_FAIL);
                _logger.Error("Can't close the calendar year: ", ex);
            }
        }
    }
}
