/*
 * Builds PDF accounting reports, either for one customer or for one tontine, by filling RDLC
 * report templates with repository query results and writing the rendered bytes into a folder per
 * customer. The constructor that is chosen fixes which repositories exist and which kind of
 * customer report CreateCustomerReport produces. Each report method loads the customer, binds
 * named data sources and parameters, renders a PDF, creates the output folder if needed, writes
 * the file and returns its full path. The two customer report paths log any failure and return
 * null, while the tontine report lets exceptions reach the caller.
 */
using log4net;
using Microsoft.Reporting;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TontinardDtos;
using TontinardStandaloneDB.Repo.Interface;
using TtnReport.Interfaces;
using Microsoft.Reporting.NETCore;

namespace TtnReport.Impl
{
    public class TtnRdlcReport : ITtnPdfReport, IDisposable
    {
        /// <summary>
        /// One logger is shared by every instance; it records failures that the customer report
        /// methods catch and do not rethrow.
        /// </summary>
        private static readonly ILog _logger = LogManager.GetLogger(typeof(TtnRdlcReport));
        /// <summary>
        /// Set only by Dispose(bool), so that a second Dispose call or the finalizer after Dispose
        /// does nothing.
        /// </summary>
        private bool _disposed;
        private IAdministrationRepository _administrationRepository;
        private ICashflowRepository _cashflowRepository;
        private IPublicAssociationRepository _publicAssociationRepository;
        private ITontineRepository _tontineRepository;
        private readonly int _CustomerId;
        private readonly string _ReportRootDir;
        /// <summary>
        /// Formatted balance plus currency for the report parameter CurrentGroupSoldAmount, written
        /// while data is gathered and read later in the same report run, so the order of those
        /// steps matters.
        /// </summary>
        private string _groupSold;
        private readonly string _currency;

        /// <summary>
        /// Chooses the report path in CreateCustomerReport; only the public association constructor
        /// sets it to true.
        /// </summary>
        private bool _IsPublicCustomer = false;

        /// <summary>
        /// Constructor for standard customers that also need tontine reports; it is the only
        /// constructor that sets the tontine repository, which CreateTontinePdfReport and
        /// GetTontineRoundParticipantView use. Currency is not checked, and a null currency formats
        /// as empty text in the amount strings.
        /// </summary>
        public TtnRdlcReport(IAdministrationRepository administrationRepository, ICashflowRepository cashflowRepository, ITontineRepository tontineRepository, int customerId, string currency, string reportRootDir)
        {
            if (administrationRepository == null)
            {
                throw new ArgumentException("administrationRepository muts nit be null");
            }
            if (tontineRepository == null)
            {
                throw new ArgumentException("tontineRepository muts nit be null");
            }
            if (cashflowRepository == null)
            {
                throw new ArgumentException("cashflowRepository muts nit be null");
            }
            if (string.IsNullOrEmpty(reportRootDir))
            {
                throw new ArgumentException("reportRootDir muts nit be null");
            }
            _administrationRepository = administrationRepository;
            _cashflowRepository = cashflowRepository;
            _tontineRepository = tontineRepository;
            _ReportRootDir = reportRootDir;
            _CustomerId = customerId;
            _currency = currency;
        }

        /// <summary>
        /// Constructor for standard customer reports only; the tontine and public association
        /// repositories stay null here.
        /// </summary>
        public TtnRdlcReport(IAdministrationRepository administrationRepository, ICashflowRepository cashflowRepository, int customerId, string currency, string reportRootDir)
        {
            if (administrationRepository == null)
            {
                throw new ArgumentException("administrationRepository muts nit be null");
            }
            if (cashflowRepository == null)
            {
                throw new ArgumentException("cashflowRepository muts nit be null");
            }
            if (string.IsNullOrEmpty(reportRootDir))
            {
                throw new ArgumentException("reportRootDir muts nit be null");
            }
            _administrationRepository = administrationRepository;
            _cashflowRepository = cashflowRepository;
            _ReportRootDir = reportRootDir;
            _CustomerId = customerId;
            _currency = currency;
        }

        /// <summary>
        /// Constructor for public association customers; it leaves the cashflow and tontine
        /// repositories null and switches CreateCustomerReport to the public report.
        /// </summary>
        public TtnRdlcReport(IAdministrationRepository administrationRepository, IPublicAssociationRepository publicAssociationRepository, int customerId, string currency, string reportRootDir)
        {
            if (administrationRepository == null)
            {
                throw new ArgumentException("administrationRepository muts nit be null");
            }
            if (publicAssociationRepository == null)
            {
                throw new ArgumentException("publicAssociationRepository muts nit be null");
            }
            if (string.IsNullOrEmpty(reportRootDir))
            {
                throw new ArgumentException("reportRootDir muts nit be null");
            }
            _administrationRepository = administrationRepository;
            _publicAssociationRepository = publicAssociationRepository;
            _ReportRootDir = reportRootDir;
            _CustomerId = customerId;
            _currency = currency;
            _IsPublicCustomer = true;
        }

        /// <summary>
        /// Builds the public association report for the customer's current calendar year and
        /// returns the PDF path, or null after logging if any step throws, including a missing
        /// customer or current year.
        /// </summary>
        private string CreatePublicCustomerReport()
        {
            try
            {
                var customer = _administrationRepository.GetCustomerById(_CustomerId);
                using var lr = new LocalReport();
                lr.DataSources.Clear();
                // The template is looked up from the process working directory, not from the
                // assembly folder, so running from another directory makes the path miss.
                lr.ReportPath = Path.Combine(Environment.CurrentDirectory, "RdlcRport", "PubTontinardCustomerReport.rdlc");
                var rdsCashflowReportByGroupDS = new ReportDataSource();
                // Each data source name must match a dataset name declared in the .rdlc template,
                // or the report cannot bind it.
                rdsCashflowReportByGroupDS.Name = "CashflowReportByFondViewDS";
                rdsCashflowReportByGroupDS.Value = _publicAssociationRepository.GetCashflowReportByFondView(_CustomerId);
                lr.DataSources.Add(rdsCashflowReportByGroupDS);

                // The calendar year id drives both the membership fee data source and the
                // membership fee balance below, so all year-based figures refer to the same year.
                var currentYear = _publicAssociationRepository.GetCurrentCalanderYear(_CustomerId);

                var rdsCashflowPublicAssociationDS = new ReportDataSource();
                rdsCashflowPublicAssociationDS.Name = "CashflowPublicAssociationDS";
                rdsCashflowPublicAssociationDS.Value = _publicAssociationRepository.GetMembershipFeesCalenderYear(currentYear.CalanderYearId);
                lr.DataSources.Add(rdsCashflowPublicAssociationDS);

                var rdsCashflowPublicAssociationAllDS = new ReportDataSource();
                rdsCashflowPublicAssociationAllDS.Name = "CashflowPublicAssociationAllDS";
                rdsCashflowPublicAssociationAllDS.Value = _publicAssociationRepository.GetCashflowPublicAssociation(_CustomerId, currentYear.CalanderYearId);
                lr.DataSources.Add(rdsCashflowPublicAssociationAllDS);

                var localReportParameters = new List<ReportParameter>();
                localReportParameters.Add(new ReportParameter("CustomerName", customer.CustomerName));
                var title = "Rapport de comptabilié du {0}";
                // In the pattern, the slash is the current culture's date separator, so the title
                // date can differ between machines.
                var reportTitle = string.Format(title, DateTime.Now.Date.ToString("dd/MM/yyyy"));
                localReportParameters.Add(new ReportParameter("ReportTitleWithDate", reportTitle));
                // Here the balance comes straight from the repository, unlike the standard report,
                // where it is summed from the cashflow rows.
                _groupSold = string.Format("{0} {1}", _publicAssociationRepository.GetAssociationSold(_CustomerId), _currency);
                localReportParameters.Add(new ReportParameter("CurrentGroupSoldAmount", _groupSold));
                var membershipFeeYearReport = string.Format("{0} {1}", _publicAssociationRepository.GetMembershipFeesSoldByCalenderYear(currentYear.CalanderYearId), _currency);
                localReportParameters.Add(new ReportParameter("MembershipFeeSoldCurrentCalanderYear", membershipFeeYearReport));

                localReportParameters.Add(new ReportParameter("TontinarReportFooterText", string.Format("{0} - Rapport de comptabilité chez Tontinard.NET", customer.CustomerName)));

                // All parameter names must exist in the template; LocalReport rejects a parameter
                // it does not declare.
                lr.SetParameters(localReportParameters.ToArray<ReportParameter>());

                // The file goes under the root folder in a sub-folder named after the customer id;
                // the name is built from year, day, month without a leading zero, hour, minute and
                // second, then the customer id, so two reports for the same customer in the same
                // second share one name.
                string outputFile = Path.Combine(_ReportRootDir, customer.CustomerId.ToString(), string.Format("{0}_rapport_{1}{2}", DateTime.Now.ToString("yyyy_dd_M_HH_mm_ss"), customer.CustomerId.ToString(), ".pdf"));
                // CreateDirectory also makes any missing parent folders, so a fresh root folder
                // needs no setup.
                if (!Directory.Exists(Path.GetDirectoryName(outputFile)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(outputFile));
                }

                // Rendering returns the whole PDF as one byte array in memory before anything is
                // written to disk.
                byte[] bytes = lr.Render("PDF");

                // File.Create replaces an existing file with the same name.
                using (FileStream fs = File.Create(outputFile))
                {
                    fs.Write(bytes, 0, bytes.Length);
                }
                return outputFile;
            }
            catch (Exception ex)
            {
                _logger.Error("Pdf creation Error: ", ex);
            }
            return null;
        }

        /// <summary>
        /// Builds the standard customer report from member cashflows, group cashflows, loans and
        /// sanctions, and returns the PDF path or null after logging an error.
        /// </summary>
        private string CreateStandartCustomerReport()
        {
            try
            {
                var customer = _administrationRepository.GetCustomerById(_CustomerId);

                using var lr = new LocalReport();
                lr.DataSources.Clear();
                lr.ReportPath = Path.Combine(Environment.CurrentDirectory, "RdlcRport", "TontinardCustomerReport.rdlc");
                var rdsMemberCashflowByGroupDS = new ReportDataSource();
                rdsMemberCashflowByGroupDS.Name = "MemberCashflowByFondViewDS";
                rdsMemberCashflowByGroupDS.Value = GetMemberCashflowByFondViews();
                lr.DataSources.Add(rdsMemberCashflowByGroupDS);
                var rdsCustomerCashflowByGroupDS = new ReportDataSource();
                rdsCustomerCashflowByGroupDS.Name = "CustomerCashflowByGroupDS";
                // Besides returning rows, this call sets _groupSold, which the
                // CurrentGroupSoldAmount parameter reads further down; moving the parameter step
                // above this line would pass a stale or null value.
                rdsCustomerCashflowByGroupDS.Value = GetCashflowReportByFondView();
                lr.DataSources.Add(rdsCustomerCashflowByGroupDS);
                var rdsLoanView = new ReportDataSource();
                rdsLoanView.Name = "LoanViewDS";
                // The true flag is passed through to the loan query as the repository defines it.
                rdsLoanView.Value = _cashflowRepository.GetLoan(_CustomerId, true);
                lr.DataSources.Add(rdsLoanView);
                var rdsSanctionView = new ReportDataSource();
                rdsSanctionView.Name = "SanctionViewDS";
                rdsSanctionView.Value = _cashflowRepository.GetSanction(_CustomerId);
                lr.DataSources.Add(rdsSanctionView);


                var localReportParameters = new List<ReportParameter>();
                localReportParameters.Add(new ReportParameter("CustomerName", customer.CustomerName));
                var title = "Rapport de comptabilié du {0}";
                var reportTitle = string.Format(title, DateTime.Now.Date.ToString("dd/MM/yyyy"));
                localReportParameters.Add(new ReportParameter("ReportTitleWithDate", reportTitle));
                localReportParameters.Add(new ReportParameter("CurrentGroupSoldAmount", _groupSold));

                localReportParameters.Add(new ReportParameter("TontinarReportFooterText", string.Format("{0} - Rapport de comptabilité chez Tontinard.NET", customer.CustomerName)));

                lr.SetParameters(localReportParameters.ToArray<ReportParameter>());

                string outputFile = Path.Combine(_ReportRootDir, customer.CustomerId.ToString(), string.Format("{0}_rapport_{1}{2}", DateTime.Now.ToString("yyyy_dd_M_HH_mm_ss"), customer.CustomerId.ToString(), ".pdf"));
                if (!Directory.Exists(Path.GetDirectoryName(outputFile)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(outputFile));
                }

                byte[] bytes = lr.Render("PDF");

                using (FileStream fs = File.Create(outputFile))
                {
                    fs.Write(bytes, 0, bytes.Length);
                }
                return outputFile;
            }
            catch (Exception ex)
            {
                _logger.Error("Pdf creation Error: ", ex);
            }
            return null;
        }


        /// <summary>
        /// Entry point for customer reports; the branch depends only on which constructor built the
        /// instance.
        /// </summary>
        public string CreateCustomerReport()
        {
            if (_IsPublicCustomer)
            {
                return CreatePublicCustomerReport();
            }

            return CreateStandartCustomerReport();
        }

        /// <summary>
        /// Gets the customer's cashflow rows and, as a side effect, stores their summed TotalAmount
        /// with the currency in _groupSold. For example, totals of 100 and 250 with currency EUR
        /// give "350 EUR". With no rows, the sum is 0.
        /// </summary>
        private List<CashflowReportByFondView> GetCashflowReportByFondView()
        {
            var details = _cashflowRepository.GetCashflowReportByFondView(_CustomerId);
            _groupSold = details.Sum(c => c.TotalAmount).ToString() + " " + _currency;
            return details;
        }

        /// <summary>
        /// Runs one cashflow query per user of the customer and joins the results in user order, so
        /// the query count grows with the number of users.
        /// </summary>
        private List<MemberCashflowByFondView> GetMemberCashflowByFondViews()
        {
            var details = new List<MemberCashflowByFondView>();
            var users = _administrationRepository.GetUsersByCustomer(_CustomerId);
            foreach (var user in users)
            {
                var member = _cashflowRepository.GetMemberCashflowByFondView(_CustomerId, user.UserId);
                // Users with no cashflow rows add nothing to the combined list.
                if (member.Count > 0)
                {
                    details.AddRange(member);
                }
            }
            return details;
        }

        /// <summary>
        /// Collects the participants of every round of the tontine into one flat list, with one
        /// repository query per round.
        /// </summary>
        private List<TontineRoundParticipantView> GetTontineRoundParticipantView(int tontineId)
        {
            var details = new List<TontineRoundParticipantView>();
            var rounds = _tontineRepository.GetTontineRounds(tontineId);
            foreach (var round in rounds)
            {
                details.AddRange(_tontineRepository.GetTontineRoundParticipantView(round.TontineRoundId));
            }
            return details;
        }

        /// <summary>
        /// Builds the PDF report for one tontine: balance, interest and sanction totals as
        /// parameters, plus round cashflows, winners and participants as datasets. There is no
        /// try/catch here, so repository, rendering or file errors propagate to the caller.
        /// </summary>
        public string CreateTontinePdfReport(int TontineId)
        {
            var customer = _administrationRepository.GetCustomerById(_CustomerId);
            var soldAmount = _tontineRepository.GetTontineSoldAmount(TontineId);
            var totalInterestAmount = _tontineRepository.GetTontineSoldOfInterestAmount(TontineId);
            var sanctionPayment = _tontineRepository.GetTontineSoldOfSanctionPay(TontineId);
            // A missing customer or tontine is not checked here, and a null result fails when its
            // name is read below.
            var tontine = _tontineRepository.GetTontineById(TontineId);

            using var lr = new LocalReport();
            lr.DataSources.Clear();
            lr.ReportPath = Path.Combine(Environment.CurrentDirectory, "RdlcRport", "TontinardTontineReport.rdlc");
            var rdsTontineCashflow = new ReportDataSource();
            rdsTontineCashflow.Name = "TontineRoundsCashflowViewDS";
            rdsTontineCashflow.Value = _tontineRepository.GetTontineCashflowRoundsView(TontineId);
            lr.DataSources.Add(rdsTontineCashflow);
            var rdsTontineCurrentRoundWiners = new ReportDataSource();
            rdsTontineCurrentRoundWiners.Name = "TontineRoundWinnersViewDS";
            rdsTontineCurrentRoundWiners.Value = _tontineRepository.GetTontineWinnersView(TontineId);
            lr.DataSources.Add(rdsTontineCurrentRoundWiners);
            var rdsTontineMembersPartcipation = new ReportDataSource();
            rdsTontineMembersPartcipation.Name = "TontineRoundParticipantViewDS";
            rdsTontineMembersPartcipation.Value = GetTontineRoundParticipantView(TontineId);
            lr.DataSources.Add(rdsTontineMembersPartcipation);

            var localReportParameters = new List<ReportParameter>();
            localReportParameters.Add(new ReportParameter("CustomerName", customer.CustomerName));
            var tontineReportName = string.Format("Rapport de la tontine  {0}", tontine.TontineName);
            localReportParameters.Add(new ReportParameter("TontineReportName", tontineReportName));
            localReportParameters.Add(new ReportParameter("TontineSold", string.Format("{0} {1}", soldAmount, _currency)));
            localReportParameters.Add(new ReportParameter("TontineTotalInterest", string.Format("{0} {1}", totalInterestAmount, _currency)));
            localReportParameters.Add(new ReportParameter("TontineSanctionReceived", string.Format("{0} {1}", sanctionPayment, _currency)));

            localReportParameters.Add(new ReportParameter("TontinarReportFooterText", string.Format("{0} - Rapport de la tontine chez Tontinard.NET", customer.CustomerName)));

            lr.SetParameters(localReportParameters.ToArray<ReportParameter>());

            // Same folder layout as the customer reports, but the file name carries the tontine id
            // instead of the customer id, so reports for different tontines of one customer do not
            // collide.
            string outputFile = Path.Combine(_ReportRootDir, customer.CustomerId.ToString(), string.Format("{0}_tontine_{1}{2}", DateTime.Now.ToString("yyyy_dd_M_HH_mm_ss"), TontineId.ToString(), ".pdf"));
            if (!Directory.Exists(Path.GetDirectoryName(outputFile)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(outputFile));
            }

            byte[] bytes = lr.Render("PDF");

            using (FileStream fs = File.Create(outputFile))
            {
                fs.Write(bytes, 0, bytes.Length);
            }
            return outputFile;
        }

        ~TtnRdlcReport()
        {
            // From the finalizer, disposing is false, but the cleanup runs the same way because it
            // only clears managed references.
            Dispose(false);
        }

        // desposable pattern
        public void Dispose()
        {
            Dispose(true);
            // After an explicit Dispose, nothing is left for the finalizer to do.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Cleanup only drops the references to the repositories and does not dispose them, so they
        /// remain the caller's to manage. After disposal, the report methods reach null
        /// repositories: the customer reports then log and return null, while the tontine report
        /// throws.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }
            if (_administrationRepository != null)
            {
                _administrationRepository = null;
            }
            if (_cashflowRepository != null)
            {
                _cashflowRepository = null;
            }
            if (_publicAssociationRepository != null)
            {
                _publicAssociationRepository = null;
            }
            if (_tontineRepository != null)
            {
                _tontineRepository = null;
            }
            _disposed = true;
        }
    }
}
