/*
 * Builds the report for a public association customer and shows it in a WPF window, using a local
 * RDLC report in the ReportViewer control fed by a single repository. The constructor checks the
 * repository, stores it with the customer id and builds the report once. The customer's current
 * calendar year is looked up first, because two of the three data sets and the membership fee
 * balance are keyed by its id rather than by the customer. The association balance and the fee
 * balance for that year are formatted with the configured currency and passed as parameters. Load
 * errors are shown and logged rather than thrown.
 */
using log4net;
using Microsoft.Reporting.WinForms;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using TontinardApp.Utils;
using TontinardDtos;
using TontinardStandaloneDB.Repo.Interface;

namespace TontinardApp.Views.Reports
{
    /// <summary>
    /// Logique d'interaction pour PubCustomerReportViewer.xaml
    /// </summary>
    public partial class PubCustomerReportViewer : Window, IDisposable
    {
        #region Variables
        /// <summary>
        /// One logger is shared by all instances and records report build failures.
        /// </summary>
        private static readonly ILog _logger = LogManager.GetLogger(typeof(PubCustomerReportViewer));

        /// <summary>
        /// Set by Dispose(bool) so that repeated calls return early.
        /// </summary>
        private bool _disposed;
        private IPublicAssociationRepository _publicAssociationRepository;
        /// <summary>
        /// Customer whose association data and calendar year the report is built for.
        /// </summary>
        private readonly int _CustomerId;
        /// <summary>
        /// Association balance followed by the currency, such as "1200 X"; it is written while the
        /// parameters are built.
        /// </summary>
        string _groupSold;
        #endregion

        #region Constructors & Desctructor

        public PubCustomerReportViewer(IPublicAssociationRepository publicAssociationRepository, int customerId)
        {
            // Controls are created before the report is built, so rdlcCustomerReportviewer exists
            // in IntitializeReport.
            InitializeComponent();

            // A null repository throws before any field is stored.
            if (publicAssociationRepository == null)
            {
                throw new ArgumentException("publicAssociationRepository must not be null");
            }

            _publicAssociationRepository = publicAssociationRepository;
            _CustomerId = customerId;

            // The report is built synchronously here, so every repository call completes before
            // the window appears.
            IntitializeReport();
            DataContext = this;
        }

        private void IntitializeReport()
        {
            try
            {
                // Clearing leaves only the three data sources added below.
                rdlcCustomerReportviewer.LocalReport.DataSources.Clear();
                // The definition path is resolved against the process working directory and points
                // to the public association report file.
                rdlcCustomerReportviewer.LocalReport.ReportPath = System.IO.Path.Combine(Environment.CurrentDirectory, "RdlcRport", "PubTontinardCustomerReport.rdlc");

                // Data source names must match the dataset names in the RDLC file.
                var dataSource1 = new ReportDataSource
                {
                    Name = "CashflowReportByFondViewDS",
                    Value = _publicAssociationRepository.GetCashflowReportByFondView(_CustomerId)
                };
                rdlcCustomerReportviewer.LocalReport.DataSources.Add(dataSource1);

                // If this lookup returns null, the CalanderYearId reads below throw and the catch
                // block reports the failure.
                var calanderYear = _publicAssociationRepository.GetCurrentCalanderYear(_CustomerId);

                // Membership fees are selected by calendar year id alone, without the customer id.
                var dataSource2 = new ReportDataSource
                {
                    Name = "CashflowPublicAssociationDS",
                    Value = _publicAssociationRepository.GetMembershipFeesCalenderYear(calanderYear.CalanderYearId)
                };
                rdlcCustomerReportviewer.LocalReport.DataSources.Add(dataSource2);

                // All association cash flow for this customer within the current calendar year.
                var dataSource3 = new ReportDataSource
                {
                    Name = "CashflowPublicAssociationAllDS",
                    Value = _publicAssociationRepository.GetCashflowPublicAssociation(_CustomerId, calanderYear.CalanderYearId)
                };
                rdlcCustomerReportviewer.LocalReport.DataSources.Add(dataSource3);

                List<ReportParameter> parameters = new List<ReportParameter>();

                #region Set Report title
                parameters.Add(new ReportParameter("CustomerName", MyProperties.Instance.ActivCustomerName));

                var reportTitle = $"Rapport de comptabilié du {DateTime.Now.Date.ToString("dd/MM/yyyy")}";
                parameters.Add(new ReportParameter("ReportTitleWithDate", reportTitle));
                #endregion

                // Current group sold
                string currency = MyProperties.Instance.Currency;
                // The balance comes straight from the repository instead of being summed here; for
                // example, 1200 with currency X gives "1200 X".
                _groupSold = $"{_publicAssociationRepository.GetAssociationSold(_CustomerId)} {currency}";
                parameters.Add(new ReportParameter("CurrentGroupSoldAmount", _groupSold));

                // Cotisation sold by current calander year
                var membershipFeeSoldByCurrentCalanderYear = _publicAssociationRepository.GetMembershipFeesSoldByCalenderYear(calanderYear.CalanderYearId);
                var membershipFeeSoldByCurrentCalanderYearWithCurrency = $"{membershipFeeSoldByCurrentCalanderYear} {currency}";
                parameters.Add(new ReportParameter("MembershipFeeSoldCurrentCalanderYear", membershipFeeSoldByCurrentCalanderYearWithCurrency));

                // Report footers
                parameters.Add(new ReportParameter("TontinarReportFooterText", $"{MyProperties.Instance.ActivCustomerName} - Rapport de comptabilité chez Tontinard.NET"));

                // All parameters are applied in one call, after every data source is attached.
                rdlcCustomerReportviewer.LocalReport.SetParameters(parameters.ToArray());

                // Print layout shows paginated pages; the refresh calls then process the report
                // and render it.
                rdlcCustomerReportviewer.SetDisplayMode(DisplayMode.PrintLayout);
                rdlcCustomerReportviewer.LocalReport.Refresh();
                rdlcCustomerReportviewer.RefreshReport();
            }
            catch (Exception ex)
            {
                // On failure the window still opens; the user sees the message and the log gets
                // the full exception.
                var exMessage = ex.Message ?? "";
                MessageBox.Show($"Le rapport n'a pas pu être generé: {exMessage}");
                _logger.Error("Le rapport n'a pas pu être generé: ", ex);

            }
        }

        /// <summary>
        /// Sums TotalAmount of the per-group rows into _groupSold with the currency appended, and
        /// returns the rows.
        /// </summary>
        private List<CashflowReportByFondView> GetCashflowReportByFondView()
        {
            var cashflowReportByFondView = _publicAssociationRepository.GetCashflowReportByFondView(_CustomerId);
            _groupSold = cashflowReportByFondView.Sum(c => c.TotalAmount) + " " + MyProperties.Instance.Currency;
            return cashflowReportByFondView;
        }

        /// <summary>
        /// The finalizer only clears the repository field, through Dispose(false).
        /// </summary>
        ~PubCustomerReportViewer()
        {
            Dispose(disposing: false);
        }
        #endregion

        #region Dipose

        /// <summary>
        /// Free any external resource
        /// </summary>
        public void Dispose()
        {
            Dispose(disposing: true);
            // After an explicit Dispose, the finalizer no longer runs.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose the current object and its dependencies
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            //externals
            if (_publicAssociationRepository != null)
            {
                // The reference is dropped, not disposed; its owner keeps responsibility for its
                // lifetime.
                _publicAssociationRepository = null;
            }

            _disposed = true;
        }
        #endregion
    }
}
