/*
 * Exercises the cashflow repository of a TestDatabase through the calls the App's cash views make.
 * Each test opens its own database, builds a group with an owner, one member and a fund, and posts
 * deposits, withdrawals, loans and sanctions through the helper methods. It then checks the
 * balances, views and refusals the repository reports. In the helpers, a loan payout is an
 * outgoing (O) cashflow, while repayments and sanction payments are incoming (I) cashflows linked
 * by LoanId or SanctionId. The expected figures follow from these postings; for example, a loan's
 * earning is its repayment amount minus its amount.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TontinardDtos;
using TontinardStandaloneDB.Repo.Interface;
using Xunit;

namespace TontinardTests
{
    /// <summary>
    /// Deposits, withdrawals, loans, sanctions and the year-end, as the App's cash views call them.
    /// </summary>
    public class CashflowRepositoryTests
    {
        /// <summary>
        /// A fixed January date, so the monthly report files the first deposits under month 1.
        /// </summary>
        private static readonly DateTime Jan = new DateTime(2024, 1, 10);

        /// <summary>
        /// Builds an unsaved cashflow whose CashflowGroupId is the fund id. userId may be null, and
        /// both audit fields are set to admin.
        /// </summary>
        private static Cashflow Cash(int customerId, int fundId, int? userId, TransferTyp typ, decimal amount, DateTime date, string reason = "Versement standard")
        {
            return new Cashflow { CustomerId = customerId, CashflowGroupId = fundId, UserId = userId, TransferTyp = typ, Amount = amount, CashFlowDate = date, TransationReason = reason, CreatedBy = "admin", ModifiedBy = "admin" };
        }

        /// <summary>A group with one member besides the owner and a fund; users[0] is the owner.</summary>
        private static int Group(TestDatabase db, out List<int> users, out int fundId)
        {
            int customerId = db.CreateGroup("STD", 1, out users);
            var fund = new CashflowGroup { CustomerId = customerId, Name = "Caisse", Description = "Caisse commune", IsActiv = true };
            db.Administration.CreateCashflowGroup(fund);
            // The fund id is read back from the object after the create call, which fills
            // CashflowGroupId.
            fundId = fund.CashflowGroupId;
            return customerId;
        }

        private static int GrantLoan(TestDatabase db, int customerId, int fundId, int userId, decimal amount, decimal repayment)
        {
            var loan = new Loan { CustomerId = customerId, UserId = userId, Amount = amount, RepaymentAmount = repayment, RepaymentDeadline = DateTime.Now.AddMonths(3), Reason = "Achat", CreatedBy = "admin", ModifiedBy = "admin" };
            // The loan and its payout are added in one call. The payout takes the lent amount out
            // of the fund, while the repayment amount is what must come back. LoanId is read from
            // the loan object afterwards.
            db.Cashflow.AddNewLoan(loan, Cash(customerId, fundId, userId, TransferTyp.O, amount, DateTime.Now, "Achat"));
            return loan.LoanId;
        }

        private static void PayLoan(TestDatabase db, int customerId, int fundId, int userId, int loanId, decimal amount)
        {
            var cash = Cash(customerId, fundId, userId, TransferTyp.I, amount, DateTime.Now, "Remboursement");
            cash.LoanId = loanId;
            db.Cashflow.PayLoan(cash);
        }

        private static void PaySanction(TestDatabase db, int customerId, SanctionView sanction, decimal amount)
        {
            // Payments go to the fund the repository names for sanctions, not to the test's own
            // fund.
            var cash = Cash(customerId, db.Cashflow.GetSanctionPaymentCashflowGroup(customerId), sanction.UserId, TransferTyp.I, amount, DateTime.Now, "Paiement de la sanction");
            cash.SanctionId = sanction.SanctionId;
            db.Cashflow.PaySanction(cash);
        }

        [Fact]
        public void DepositAndWithdrawalGiveBalancesByFundAndMember()
        {
            using var db = new TestDatabase();
            var repo = db.Cashflow;
            int customerId = Group(db, out var users, out int fundId);
            repo.AddNewCashflow(Cash(customerId, fundId, users[0], TransferTyp.I, 1000, Jan));
            repo.AddNewCashflow(Cash(customerId, fundId, users[1], TransferTyp.I, 500, Jan.AddDays(1)));
            var withdrawal = Cash(customerId, fundId, users[0], TransferTyp.O, 200, new DateTime(2024, 2, 1), "Retrait standard");
            repo.AddNewCashflow(withdrawal);

            var history = repo.GetCashflow(customerId);
            Assert.Equal(3, history.Count);
            // history[0] is the withdrawal, so the history lists the newest cashflow first.
            var last = history[0];
            Assert.Equal(("Retrait", "Caisse", "Nom1 Prenom1", "200 FCFA", ""), (last.TransferTypeName, last.CashflowGroupName, last.UserFullName, last.DisplayAmount, last.Comment));
            Assert.Equal(repo.GetCurrentCalanderYear(customerId).CalanderYearId, last.CalanderYearId);

            var fund = Assert.Single(repo.GetCashflowReportByFondView(customerId));
            // The single fund holds 1000 + 500 − 200 = 1300. Its display has no space before FCFA,
            // unlike the cashflow display above.
            Assert.Equal(("Caisse", 1300m, "1300FCFA"), (fund.Name, fund.TotalAmount, fund.AmountDisplay));
            // The owner has 1000 − 200 = 800 and the member has 500.
            Assert.Equal(800m, Assert.Single(repo.GetMemberCashflowByFondView(customerId, users[0])).TotalAmount);
            Assert.Equal(500m, Assert.Single(repo.GetMemberCashflowByFondView(customerId, users[1])).TotalAmount);
            // Month 1 nets both deposits to 1500; month 2 holds only the withdrawal, −200.
            Assert.Equal(new[] { (1, 1500m), (2, -200m) }, repo.GetLastMonthsReportView(customerId).Select(m => (m.Month, m.TotalAmount)));
            // Asking for one month gives only the latest one, labelled month/year.
            Assert.Equal("2/2024", Assert.Single(repo.GetLastMonthsReportView(customerId, 1)).Label);

            // The search looks in the shown columns, ignoring case; an empty text gives all.
            Assert.Equal(3, repo.GetCashflowCustomDatasByPattern(customerId, "").Count);
            Assert.Equal(200m, Assert.Single(repo.GetCashflowCustomDatasByPattern(customerId, "RETRAIT")).Amount);
            Assert.Equal(500m, Assert.Single(repo.GetCashflowCustomDatasByPattern(customerId, "nom2")).Amount);
            Assert.Empty(repo.GetCashflowCustomDatasByPattern(customerId, "introuvable"));

            // Raising the withdrawal from 200 to 300 lowers the fund to 1500 − 300 = 1200.
            // Deleting it restores the 1500 of the deposits.
            withdrawal.Amount = 300;
            repo.UpdateCashflow(withdrawal);
            Assert.Equal(1200m, repo.GetCashflowReportByFondView(customerId).Single().TotalAmount);
            repo.DeleteCashflow(withdrawal.CashflowId);
            Assert.Equal(1500m, repo.GetCashflowReportByFondView(customerId).Single().TotalAmount);
        }

        [Fact]
        public void LoanRepaidInPartThenInFullGivesEarningSharedByFundBalance()
        {
            using var db = new TestDatabase();
            var repo = db.Cashflow;
            int customerId = Group(db, out var users, out int fundId);
            repo.AddNewCashflow(Cash(customerId, fundId, users[0], TransferTyp.I, 600, Jan));
            repo.AddNewCashflow(Cash(customerId, fundId, users[1], TransferTyp.I, 200, Jan));
            // The member borrows 400 and must repay 480, so the fund drops from 800 to 400.
            int loanId = GrantLoan(db, customerId, fundId, users[1], 400, 480);

            var loan = Assert.Single(repo.GetLoan(customerId, true));
            // The rest owed starts at the repayment amount, 480, not at the 400 lent.
            Assert.Equal((loanId, 480m, fundId, "Nom2 Prenom2 (480 FCFA)"), (loan.LoanId, loan.RestAmount, loan.CashflowGroupId, loan.Display));
            Assert.Equal(400m, repo.GetCashflowReportByFondView(customerId).Single().TotalAmount);

            PayLoan(db, customerId, fundId, users[1], loanId, 300);
            // 480 − 300 leaves 180 owed.
            Assert.Equal(180m, repo.GetLoan(customerId, true).Single().RestAmount);
            // Paying more than is owed is refused and changes nothing.
            Assert.Throws<TontinardDbActionNotAllowdException>(() => PayLoan(db, customerId, fundId, users[1], loanId, 200));
            Assert.Equal(180m, repo.GetLoan(customerId, true).Single().RestAmount);
            // No earning is counted while the loan is only partly repaid.
            Assert.Equal(0m, repo.GetLoanEarningAmount(customerId));

            PayLoan(db, customerId, fundId, users[1], loanId, 180);
            // A fully repaid loan drops out of the open list (true) but stays in the full list
            // (false) with a rest of 0.
            Assert.Empty(repo.GetLoan(customerId, true));
            // A deleted repayment reopens the loan, which takes it again.
            repo.DeleteCashflow(repo.GetCashflow(customerId).Single(c => c.LoanId == loanId && c.Amount == 180).CashflowId);
            Assert.Equal(180m, Assert.Single(repo.GetLoan(customerId, true)).RestAmount);
            PayLoan(db, customerId, fundId, users[1], loanId, 180);
            Assert.Empty(repo.GetLoan(customerId, true));
            Assert.Equal(0m, Assert.Single(repo.GetLoan(customerId, false)).RestAmount);
            // 400 + 300 + 180 = 880, so the fund gains the 80 of interest.
            Assert.Equal(880m, repo.GetCashflowReportByFondView(customerId).Single().TotalAmount);

            // 80 earned, shared as the members' balances in the fund when the loan was paid out.
            Assert.Equal(80m, repo.GetLoanEarningAmount(customerId));
            var shares = repo.GetLoanEarningByUser(customerId).OrderBy(s => s.UserId).ToList();
            // At payout the owner had 600 and the member 200 of the 800 in the fund, so the 80
            // splits into 80 × 600/800 = 60 and 80 × 200/800 = 20.
            Assert.Equal(new[] { (users[0], 60m), (users[1], 20m) }, shares.Select(s => (s.UserId, s.EarningAmount)));
            // This display keeps two decimals, unlike the loan and cashflow displays.
            Assert.Equal(("Caisse", "60.00 FCFA"), (shares[0].CashflowGroupName, shares[0].EarningAmountDisplay));
        }

        [Fact]
        public void SanctionAppliedAndPaid()
        {
            using var db = new TestDatabase();
            var repo = db.Cashflow;
            // No fund id is kept, since sanction payments go to the repository's sanction fund.
            int customerId = Group(db, out var users, out _);
            repo.AddNewSanction(new Sanction { CustomerId = customerId, UserId = users[1], Amount = 100, Reason = "Retard", SanctionDate = DateTime.Now, PaymentDeadline = DateTime.Now.AddDays(30), IsActiv = true });

            var sanction = Assert.Single(repo.GetSanction(customerId));
            Assert.Equal((100m, "Nom2 Prenom2 (100 FCFA)"), (sanction.RestAmount, sanction.Display));
            PaySanction(db, customerId, sanction, 30);
            Assert.Equal(70m, repo.GetSanction(customerId).Single().RestAmount);
            // 80 is more than the 70 still owed, so the payment is refused.
            Assert.Throws<TontinardDbActionNotAllowdException>(() => PaySanction(db, customerId, sanction, 80));
            PaySanction(db, customerId, sanction, 70);
            Assert.Empty(repo.GetSanction(customerId));
            // A deleted payment is owed again and can be paid again.
            repo.DeleteCashflow(repo.GetCashflow(customerId).Single(c => c.SanctionId == sanction.SanctionId && c.Amount == 70).CashflowId);
            Assert.Equal(70m, Assert.Single(repo.GetSanction(customerId)).RestAmount);
            PaySanction(db, customerId, sanction, 70);
            Assert.Empty(repo.GetSanction(customerId));
            var fund = Assert.Single(repo.GetCashflowReportByFondView(customerId));
            // The report shows the sanction fund holding the full 100: 30 plus the 70 paid again
            // after the deletion.
            Assert.Equal(("Sanctions payées", 100m), (fund.Name, fund.TotalAmount));
        }

        [Fact]
        public void DeletingLoanOrSanctionWithPaymentsIsRefused()
        {
            using var db = new TestDatabase();
            var repo = db.Cashflow;
            int customerId = Group(db, out var users, out int fundId);
            int paid = GrantLoan(db, customerId, fundId, users[1], 100, 110);
            PayLoan(db, customerId, fundId, users[1], paid, 10);
            // A single repayment of 10 is enough to block deleting the loan.
            Assert.Throws<TontinardDbActionNotAllowdException>(() => repo.DeleteLoan(paid));

            // Without repayment the loan goes together with its payout cashflow, from either side.
            int unpaid = GrantLoan(db, customerId, fundId, users[0], 50, 55);
            repo.DeleteLoan(unpaid);
            int other = GrantLoan(db, customerId, fundId, users[0], 70, 77);
            // Deleting the other loan's payout cashflow removes that loan as well.
            repo.DeleteCashflow(repo.GetLoan(customerId, true).Single(l => l.LoanId == other).CashflowId);
            Assert.Equal(paid, Assert.Single(repo.GetLoan(customerId, true)).LoanId);
            // What remains is the paid loan's payout and its 10 repayment.
            Assert.Equal(2, repo.GetCashflow(customerId).Count);

            repo.AddNewSanction(new Sanction { CustomerId = customerId, UserId = users[1], Amount = 40, Reason = "Absence", SanctionDate = DateTime.Now, PaymentDeadline = DateTime.Now, IsActiv = true });
            repo.AddNewSanction(new Sanction { CustomerId = customerId, UserId = users[0], Amount = 20, Reason = "Retard", SanctionDate = DateTime.Now, PaymentDeadline = DateTime.Now, IsActiv = true });
            var sanctions = repo.GetSanction(customerId);
            // Whichever sanction the repository lists first gets a payment, and that one can no
            // longer be deleted.
            PaySanction(db, customerId, sanctions[0], 10);
            Assert.Throws<TontinardDbActionNotAllowdException>(() => repo.DeleteSanction(sanctions[0].SanctionId));
            repo.DeleteSanction(sanctions[1].SanctionId);
            Assert.Equal(sanctions[0].SanctionId, Assert.Single(repo.GetSanction(customerId)).SanctionId);
        }

        [Fact]
        public void YearEndClosingBooksEarningsAndCarriesOpenLoansAndSanctions()
        {
            using var db = new TestDatabase();
            var repo = db.Cashflow;
            int customerId = Group(db, out var users, out int fundId);
            repo.AddNewCashflow(Cash(customerId, fundId, users[0], TransferTyp.I, 1000, Jan));
            // Fund flow: 1000 in, then 500 out and 600 back (an earning of 100), then 100 out and
            // 20 back on the loan that stays open.
            int repaid = GrantLoan(db, customerId, fundId, users[1], 500, 600);
            PayLoan(db, customerId, fundId, users[1], repaid, 600);
            int open = GrantLoan(db, customerId, fundId, users[1], 100, 120);
            PayLoan(db, customerId, fundId, users[1], open, 20);
            repo.AddNewSanction(new Sanction { CustomerId = customerId, UserId = users[1], Amount = 15, Reason = "Retard", SanctionDate = DateTime.Now, PaymentDeadline = DateTime.Now, IsActiv = true });
            var oldYear = repo.GetCurrentCalanderYear(customerId);

            // As EndYearReportUC: each non-zero share moves out of and back into its fund for the member.
            var shares = repo.GetLoanEarningByUser(customerId);
            // Only the fully repaid loan counts: 600 − 500 = 100. All of it goes to the owner, the
            // only member with a balance when that loan was paid out.
            Assert.Equal(100m, Assert.Single(shares).EarningAmount);
            var data = shares.Where(r => r.EarningAmount != 0).Select(r => new EndReportData { UserId = r.UserId, FromCashflowGroupId = r.CashflowGroupId, ToCashflowGroupId = r.CashflowGroupId, EarningAmount = r.EarningAmount }).ToList();
            repo.PerformCalanderYearEnReport(customerId, oldYear.CalanderYearId, "admin", data);

            var newYear = repo.GetCurrentCalanderYear(customerId);
            Assert.NotEqual(oldYear.CalanderYearId, newYear.CalanderYearId);
            Assert.True(db.PublicAssociation.GetCalanderYearById(oldYear.CalanderYearId).IsClose);
            Assert.Equal(0m, repo.GetLoanEarningAmount(customerId));
            // Before closing, the fund held 1000 − 500 + 600 − 100 + 20 = 1020. The share going
            // out and back in leaves that total unchanged.
            Assert.Equal(1000m + 100 + 20 - 100, repo.GetCashflowReportByFondView(customerId).Single().TotalAmount);
            // The owner's 1000 plus the 100 earning share.
            Assert.Equal(1100m, repo.GetMemberCashflowByFondView(customerId, users[0]).Single().TotalAmount);

            var loan = Assert.Single(repo.GetLoan(customerId, true));
            // The open loan moves to the new year still owing 120 − 20 = 100.
            Assert.Equal((open, newYear.CalanderYearId, 100m), (loan.LoanId, loan.CalanderYearId, loan.RestAmount));
            Assert.Equal(newYear.CalanderYearId, repo.GetSanction(customerId).Single().CalanderYearId);
            Assert.All(repo.GetCashflow(customerId).Where(c => c.LoanId == open || c.CashflowId == loan.CashflowId), c => Assert.Equal(newYear.CalanderYearId, c.CalanderYearId));
            PayLoan(db, customerId, fundId, users[1], open, 100);
            // Repaying the last 100 completes 120 against the 100 lent, so an earning of 20 now
            // counts in the new year.
            Assert.Equal(20m, repo.GetLoanEarningAmount(customerId));
        }
    }
}
