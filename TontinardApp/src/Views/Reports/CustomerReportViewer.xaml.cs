/*
 * Builds a customer's accounting report and shows it in a WPF window, using a local RDLC report
 * hosted in the ReportViewer control. The constructor checks the two repositories and stores them
 * with the customer id. It then builds the report once: four data sets are loaded from the
 * repositories and bound by name to the report definition, and the title, balance and footer
 * parameters are set. The group balance text is produced as a side effect of loading the per-group
 * cash flow, so that load must run before the parameters are built. Load failures are shown in a
 * message box and logged instead of escaping the constructor.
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
    /// Logique d'interaction pour CustomerReportViewer.xaml
    /// </summary>
    public partial class CustomerReportViewer : Window, IDisposable
    {
        #region Variables
        /// <summary>
        /// One logger is shared by all instances and records report build failures with their full
        /// exception.
        /// </summary>
        private static readonly ILog _logger = LogManager.GetLogger(typeof(CustomerReportViewer));

        /// <summary>
        /// Set by Dispose(bool) so that repeated calls return early.
        /// </summary>
        private bool _disposed;
        private IAdministrationRepository _administrationRepository;
        private ICashflowRepository _cashflowRepository;
        /// <summary>
        /// Customer whose data scopes every repository query of the report; it is fixed for the
        /// lifetime of the window.
        /// </summary>
        private readonly int _CustomerId;
        /// <summary>
        /// Formatted group balance: summed TotalAmount, a space, then the currency. It is written
        /// by GetCashflowReportByFondView and read when the CurrentGroupSoldAmount parameter is
        /// built, and it stays null if that call has not run.
        /// </summary>
        string _groupSold;
        #endregion

        #region Constructors & Desctructor

        public CustomerReportViewer(IAdministrationRepository administrationRepository, ICashflowRepository cashflowRepository, int customerId)
        {
            // Controls are created first, so rdlcCustomerReportviewer exists when
            // IntitializeReport runs below.
            InitializeComponent();

            // A null repository throws before any field is stored or the report is touched.
            if (administrationRepository == null)
            {
                throw new ArgumentException("administrationRepository muts nit be null");
            }

            if (cashflowRepository == null)
            {
                throw new ArgumentException("cashflowRepository muts nit be null");
            }

            _administrationRepository = administrationRepository;
            _cashflowRepository = cashflowRepository;
            _CustomerId = customerId;

            // The report is built synchronously inside the constructor, so every repository call
            // runs before the window is shown; errors there do not stop construction.
            IntitializeReport();
            DataContext = this;
        }

        private void IntitializeReport()
        {
            try
            {
                // Clearing first leaves only the four data sources added below attached to the
                // report.
                rdlcCustomerReportviewer.LocalReport.DataSources.Clear();
                // The definition path is resolved against the process working directory, not the
                // executable's folder.
                rdlcCustomerReportviewer.LocalReport.ReportPath = System.IO.Path.Combine(Environment.CurrentDirectory, "RdlcRport", "TontinardCustomerReport.rdlc");

                // Each data source name must match a dataset name inside the RDLC file.
                var dataSource1 = new ReportDataSource
                {
                    Name = "MemberCashflowByFondViewDS",
                    Value = GetMemberCashflowByFondViews()
                };
                rdlcCustomerReportviewer.LocalReport.DataSources.Add(dataSource1);

                // Evaluating GetCashflowReportByFondView here also fills _groupSold, which the
                // CurrentGroupSoldAmount parameter reads further down; moving this after the
                // parameter list would pass null.
                var dataSource2 = new ReportDataSource
                {
                    Name = "CustomerCashflowByGroupDS",
                    Value = GetCashflowReportByFondView()
                };
                rdlcCustomerReportviewer.LocalReport.DataSources.Add(dataSource2);

                // Only the customer's active loans are reported.
                var loanToReport = _cashflowRepository.GetLoan(CustomerId: _CustomerId, IsActiv: true);
                var dataSource3 = new ReportDataSource
                {
                    Name = "LoanViewDS",
                    Value = loanToReport
                };
                rdlcCustomerReportviewer.LocalReport.DataSources.Add(dataSource3);

                // Sanctions are requested by customer id with no other filter.
                var sanctions = _cashflowRepository.GetSanction(CustomerId: _CustomerId);
                var dataSource4 = new ReportDataSource
                {
                    Name = "SanctionViewDS",
                    Value = sanctions
                };
                rdlcCustomerReportviewer.LocalReport.DataSources.Add(dataSource4);

                // Parameter names must match the parameters declared in the RDLC file.
                List<ReportParameter> parameters = new List<ReportParameter>();

                #region Set Report title
                // The display name comes from the shared MyProperties singleton, not from a lookup
                // by _CustomerId.
                parameters.Add(new ReportParameter("CustomerName", MyProperties.Instance.ActivCustomerName));

                // Only the date part of the current time is used, formatted dd/MM/yyyy.
                var reportTitle = $"Rapport de comptabilié du {DateTime.Now.Date.ToString("dd/MM/yyyy")}";
                parameters.Add(new ReportParameter("ReportTitleWithDate", reportTitle));
                #endregion


                parameters.Add(new ReportParameter("CurrentGroupSoldAmount", _groupSold));

                // Report footers
                parameters.Add(new ReportParameter("TontinarReportFooterText", $"{MyProperties.Instance.ActivCustomerName} - Rapport de comptabilité chez Tontinard.NET"));

                // All parameters are applied in one call, after the data sources are attached.
                rdlcCustomerReportviewer.LocalReport.SetParameters(parameters.ToArray());

                // Print layout shows paginated pages; the two refresh calls then process the
                // report with the new data and render it in the viewer.
                rdlcCustomerReportviewer.SetDisplayMode(DisplayMode.PrintLayout);
                rdlcCustomerReportviewer.LocalReport.Refresh();
                rdlcCustomerReportviewer.RefreshReport();
            }
            catch (Exception ex)
            {
                // On failure the window still opens, possibly with an empty report; the user sees
                // the message and the log gets the full exception.
                var exMessage = ex.Message ?? "";
                MessageBox.Show($"Le rapport n'a pas pu être generé: {exMessage}");
                _logger.Error("Le rapport n'a pas pu être generé: ", ex);

            }
        }

        /// <summary>
        /// Returns the per-group cash flow rows and stores their summed TotalAmount plus the
        /// currency in _groupSold. For example, rows of 200 and 300 with currency X give "500 X",
        /// and an empty list gives "0 X".
        /// </summary>
        private List<CashflowReportByFondView> GetCashflowReportByFondView()
        {
            var cashflowReportByFondView = _cashflowRepository.GetCashflowReportByFondView(_CustomerId);
            _groupSold = cashflowReportByFondView.Sum(c => c.TotalAmount) + " " + MyProperties.Instance.Currency;
            return cashflowReportByFondView;
        }

        /// <summary>
        /// Collects per-member rows by querying the cash flow repository once for each user of the
        /// customer and appending the results in user order, so the query count grows with the
        /// number of members.
        /// </summary>
        private List<MemberCashflowByFondView> GetMemberCashflowByFondViews()
        {
            var reportDataSouce = new List<MemberCashflowByFondView>();
            var users = _administrationRepository.GetUsersByCustomer(_CustomerId);
            foreach (var user in users)
            {
                var memberCashflowByFondViews = _cashflowRepository.GetMemberCashflowByFondView(_CustomerId, user.UserId);
                if (memberCashflowByFondViews.Count > 0)
                {
                    reportDataSouce.AddRange(memberCashflowByFondViews);
                }
            }

            return reportDataSouce;
        }
        /// <summary>
        /// The finalizer only clears fields, through Dispose(false).
        /// </summary>
        ~CustomerReportViewer()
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
            if (_administrationRepository != null)
            {
                // The repository references are dropped, not disposed; their lifetime stays with
                // whoever created them.
                _administrationRepository = null;
            }

            if (_cashflowRepository != null)
            {
                _cashflowRepository = null;
            }

            _disposed = true;
        }
        #endregion
    }
}
