/*
 * Builds the three PDF reports with TtnRdlcReport against a test database: the customer report of
 * a standard group, the customer report of an association, and the report of a tontine after a
 * closed round. Each fact creates a customer with NewCustomer and writes entries that lead to a
 * known balance. It then builds the report under a reports folder in the database folder and hands
 * the returned path to ArchivedPdf, which stores the archive row and reads the file back as text
 * for Contains checks.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using TontinardDtos;
using TtnReport.Impl;
using Xunit;

namespace TontinardTests
{
    /// <summary>
    /// The three PDF reports, built through TtnRdlcReport as ReportArchivUC and TontineDetailsUC
    /// build it, from the templates in the test output folder.
    /// </summary>
    public class ReportTests
    {
        public ReportTests()
        {
            // Relative paths then resolve against the assembly's base directory before any report
            // is built.
            Environment.CurrentDirectory = AppContext.BaseDirectory;
        }

        private static Customer NewCustomer(TestDatabase db, string name, string typCode)
        {
            var customer = new Customer
            {
                CustomerName = name,
                CustomerTypId = db.Administration.GetCustomerTyps().Single(t => t.Code == typCode).CustomerTypId,
                ContractPackId = 1,
                CurrencyId = db.Administration.GetCurrencies().First().CurrencyId
            };
            // CreateCustomer takes the owner along with the customer and fills in
            // customer.CustomerId, which CreateUserByCustomer then needs. Logins get the type code
            // appended so each customer type has its own.
            db.Administration.CreateCustomer(customer, new User { Firstname = "Paul", Lastname = "Mbarga", Login = "paul" + typCode, Password = "secret", IsActiv = true });
            db.Administration.CreateUserByCustomer(new User { Firstname = "Awa", Lastname = "Ndiaye", Login = "awa" + typCode, Password = "secret", IsActiv = true }, customer.CustomerId);
            return customer;
        }

        /// <summary>
        /// Archives the report as the App does and returns the PDF's text.
        /// </summary>
        private static string ArchivedPdf(TestDatabase db, string root, int customerId, string reportPath)
        {
            // The report must be written to a folder named after the customer id under root.
            Assert.Equal(Path.Combine(root, customerId.ToString()), Path.GetDirectoryName(reportPath));
            db.Administration.CreateReport(new ReportArchiv { CustomerId = customerId, Description = "Rapport", ReportDate = DateTime.Now, ReportFilePath = reportPath });
            Assert.Equal(reportPath, db.Administration.GetReportArchiv(customerId).Single().ReportFilePath);
            // Latin-1 maps every byte to one character, so the binary PDF turns into a string
            // without decoding errors and its plain text can be searched.
            string pdf = Encoding.Latin1.GetString(File.ReadAllBytes(reportPath));
            Assert.StartsWith("%PDF-", pdf);
            return pdf;
        }

        [Fact]
        public void CustomerReportOfStandardGroup()
        {
            using var db = new TestDatabase();
            string root = Path.Combine(db.Folder, "reports");
            var customer = NewCustomer(db, "Réunion Bafang", TontinardModelUtils.CustomerTypStandart);
            db.Administration.CreateCashflowGroup(new CashflowGroup { CustomerId = customer.CustomerId, Name = "Caisse commune", Description = "Caisse", IsActiv = true });
            // With the flag true only the fund just created is listed, and the sanction fund is
            // left out.
            int fondId = db.Administration.GetCashflowGroupByCustomer(customer.CustomerId, true).Single().CashflowGroupId;
            int userId = db.Administration.GetUsersByCustomer(customer.CustomerId).First().UserId;
            // A 120 deposit and a 35 withdrawal leave 120 − 35 = 85 across the funds.
            foreach (var (amount, typ) in new[] { (120m, TransferTyp.I), (35m, TransferTyp.O) })
            {
                db.Cashflow.AddNewCashflow(new Cashflow { Amount = amount, CashFlowDate = DateTime.Now, CreatedBy = "test", ModifiedBy = "test", CustomerId = customer.CustomerId, CashflowGroupId = fondId, UserId = userId, TransferTyp = typ, TransationReason = "Versement" });
            }
            decimal sold = db.Cashflow.GetCashflowReportByFondView(customer.CustomerId).Sum(c => c.TotalAmount);
            Assert.Equal(85m, sold);

            // This overload takes the cashflow and tontine repositories; the association overload
            // below takes the association repository. The currency label passed here is printed
            // after the balance.
            using (var report = new TtnRdlcReport(db.Administration, db.Cashflow, db.Tontine, customer.CustomerId, "EUR", root))
            {
                string pdf = ArchivedPdf(db, root, customer.CustomerId, report.CreateCustomerReport());
                Assert.Contains("Réunion Bafang", pdf);
                Assert.Contains($"Solde actuel du groupe : {sold} EUR", pdf);
                Assert.Contains("Caisse commune", pdf);
            }
        }

        [Fact]
        public void CustomerReportOfAssociation()
        {
            using var db = new TestDatabase();
            string root = Path.Combine(db.Folder, "reports");
            var customer = NewCustomer(db, "Amicale de Dschang", TontinardModelUtils.CustomerTypPAS);
            int yearId = db.PublicAssociation.GetCurrentCalanderYear(customer.CustomerId).CalanderYearId;
            int feesId = db.PublicAssociation.GetCashflowGroupForMembershipFees(customer.CustomerId).CashflowGroupId;
            int userId = db.Administration.GetUsersByCustomer(customer.CustomerId).First().UserId;
            foreach (var (amount, typ) in new[] { (50m, TransferTyp.I), (15m, TransferTyp.O) })
            {
                db.PublicAssociation.CreateCashflowPublicAssociation(new CashflowPublicAssociation { Amount = amount, CustomerId = customer.CustomerId, CalanderYearId = yearId, CashflowGroupId = feesId, UserId = userId, TransferTyp = typ, TransationReason = "Frais annuels", CashFlowDate = DateTime.Now, CreatedBy = "test", ModifiedBy = "test" });
            }
            // 50 in and 15 out give 35.
            decimal sold = db.PublicAssociation.GetAssociationSold(customer.CustomerId);
            Assert.Equal(35m, sold);

            using (var report = new TtnRdlcReport(db.Administration, db.PublicAssociation, customer.CustomerId, "EUR", root))
            {
                string pdf = ArchivedPdf(db, root, customer.CustomerId, report.CreateCustomerReport());
                Assert.Contains("Amicale de Dschang", pdf);
                Assert.Contains($"Solde actuel de l'association : {sold} EUR", pdf);
                Assert.Contains("Frais annuels", pdf);
            }
        }

        [Fact]
        public void TontineReportAfterClosedRound()
        {
            using var db = new TestDatabase();
            string root = Path.Combine(db.Folder, "reports");
            var customer = NewCustomer(db, "Tontine du marché", TontinardModelUtils.CustomerTypStandart);
            var users = db.Administration.GetUsersByCustomer(customer.CustomerId);
            // Both users made by NewCustomer become participants, each owing 100.
            db.Tontine.CreateTontine(new Tontine
            {
                TontineName = "Njangi",
                CustomerId = customer.CustomerId,
                ContributionAmount = 100m,
                FrequencyId = db.Tontine.GetFrequencies().First().FrequencyId,
                TontineTypeId = db.Tontine.GetTontineTypes().Single(t => t.TontineTypeCode == TontinardModelUtils.TontineTypeCL).TontineTypeId,
                StartDate = DateTime.Now,
                PaymentMode = "NONE",
                IsActiv = true
            });
            // The new customer has only this tontine, so Single finds it.
            int tontineId = db.Tontine.GetTontines(customer.CustomerId).Single().TontineId;
            // Creating the tontine makes every member a participant with one round each.
            int roundId = db.Tontine.GetTontineRounds(tontineId).First().TontineRoundId;
            var participants = db.Tontine.GetTontineRoundParticipantView(roundId);
            // Everyone is marked as contributed, so closing adds two contributions of 100 and no
            // sanction.
            participants.ForEach(p => p.Contributed = true);
            db.Tontine.CloseTontineRound(participants);
            // The 150 payout to the first user leaves 200 − 150 = 50 in the tontine.
            db.Tontine.CreateTontineRoundCashflow(new TontineRoundCashflow { Amount = 150m, CreationDate = DateTime.Now, TontineCashflowType = TontineCashflowType.BENEFICAIRE, TontineRoundId = roundId, TransationReason = "Beneficaire", TransferTyp = TransferTyp.O, UserId = users.First().UserId });
            var round = db.Tontine.GetTontineRoundById(roundId);
            // The round is marked done only after the payout, because a done round refuses later
            // changes, as the tontine facts assert.
            round.Done = true;
            db.Tontine.UpdateTontineRound(round);
            decimal sold = db.Tontine.GetTontineSoldAmount(tontineId);
            Assert.Equal(50m, sold);

            using (var report = new TtnRdlcReport(db.Administration, db.Cashflow, db.Tontine, customer.CustomerId, "EUR", root))
            {
                string pdf = ArchivedPdf(db, root, customer.CustomerId, report.CreateTontinePdfReport(tontineId));
                Assert.Contains("Tontine du marché", pdf);
                // The two spaces are part of the title as printed.
                Assert.Contains("Rapport de la tontine  Njangi", pdf);
                Assert.Contains($"Solde de la tontine : {sold} EUR", pdf);
            }
        }
    }
}
