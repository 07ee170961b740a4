/*
 * Covers the association repository for a PAS group made by TestDatabase.CreateGroup, which comes
 * with a current mandate (calendar year) and a membership-fee fund. Entries are written through
 * CreateCashflowPublicAssociation, then read back through the balance, fee, per-fund and monthly
 * report queries, and the history rows are read directly from a new context. Entry builds one such
 * entry with a fixed reason and fixed audit names. The second fact checks the mandate rules: which
 * year is current, and which deletions and updates throw TontinardDbActionNotAllowdException.
 */
using System;
using System.Linq;
using TontinardDtos;
using TontinardStandaloneDB.CustomDbContext;
using TontinardStandaloneDB.Repo.Interface;
using Xunit;

namespace TontinardTests
{
    /// <summary>
    /// An association's mandates and cash entries, as the App's association views call them.
    /// </summary>
    public class PublicAssociationRepositoryTests
    {
        /// <summary>
        /// userId may be null for an entry not tied to a member; the views then show an empty full
        /// name, as asserted on all[1].
        /// </summary>
        private static CashflowPublicAssociation Entry(int customerId, int yearId, int fundId, int? userId, TransferTyp typ, decimal amount, DateTime date)
        {
            return new CashflowPublicAssociation { CustomerId = customerId, CalanderYearId = yearId, CashflowGroupId = fundId, UserId = userId, TransferTyp = typ, Amount = amount, CashFlowDate = date, TransationReason = "Cotisation annuelle", CreatedBy = "admin", ModifiedBy = "admin" };
        }

        [Fact]
        public void AssociationYearAndMembershipFeesWithHistoryAndTotals()
        {
            using var db = new TestDatabase();
            var repo = db.PublicAssociation;
            int customerId = db.CreateGroup("PAS", 1, out var users);
            int yearId = repo.GetCurrentCalanderYear(customerId).CalanderYearId;
            var feeFund = repo.GetCashflowGroupForMembershipFees(customerId);
            var party = new CashflowGroup { CustomerId = customerId, Name = "Fêtes", Description = "Fêtes annuelles", IsActiv = true };
            db.Administration.CreateCashflowGroup(party);
            // GetCashflowGroup leaves out the system funds, so the Fêtes fund created just before
            // is its single result.
            Assert.Equal("Fêtes", Assert.Single(repo.GetCashflowGroup(customerId)).Name);
            // Names are sorted before comparing because the query order is not relied on.
            Assert.Equal(new[] { "Retrait standard", "Versement standard" }, repo.GetTransactionTyp(customerId).Select(t => t.Name).OrderBy(n => n));

            // Three entries in date order: a 50 fee from users[1], a 20 withdrawal from the party
            // fund with no member, and a 100 deposit into it from users[0].
            var fee = Entry(customerId, yearId, feeFund.CashflowGroupId, users[1], TransferTyp.I, 50, new DateTime(2024, 1, 15));
            repo.CreateCashflowPublicAssociation(fee);
            repo.CreateCashflowPublicAssociation(Entry(customerId, yearId, party.CashflowGroupId, null, TransferTyp.O, 20, new DateTime(2024, 2, 3)));
            repo.CreateCashflowPublicAssociation(Entry(customerId, yearId, party.CashflowGroupId, users[0], TransferTyp.I, 100, new DateTime(2024, 2, 10)));

            var fees = repo.GetMembershipFeesCalenderYear(yearId);
            // Only the entry in the fee fund counts as a membership fee. The displays put the
            // currency right after the amount with no space and show the date as dd.MM.yyyy.
            Assert.Equal(("Nom2 Prenom2", "50FCFA", "15.01.2024"), (fees.Single().UserFullName, fees.Single().AmountDisplay, fees.Single().CashFlowDateDisplay));
            Assert.Equal(fee.CashflowPublicAssociationId, Assert.Single(repo.GetMembershipFee(customerId)).CashflowPublicAssociationId);
            var all = repo.GetCashflowPublicAssociation(customerId, yearId);
            // Entries come back in insertion order, and amounts are stored unsigned whatever their
            // direction.
            Assert.Equal(new[] { 50m, 20m, 100m }, all.Select(c => c.Amount));
            Assert.Equal(("", "Retrait", "Fêtes", repo.GetCalanderYearById(yearId).CalanderYearDisplay), (all[1].UserFullName, all[1].TransferTypDisplay, all[1].CashflowGroupDisplay, all[1].CalanderYearDisplay));

            // The balance adds deposits and subtracts withdrawals: 50 − 20 + 100 = 130.
            Assert.Equal(130m, repo.GetAssociationSold(customerId));
            Assert.Equal(50m, repo.GetMembershipFeesSoldByCalenderYear(yearId));
            // Per fund, fees give 50 and the party fund gives 100 − 20 = 80. The tuples are
            // ordered by amount so the comparison is stable.
            Assert.Equal(new[] { ("Frais de membre", 50m), ("Fêtes", 80m) }, repo.GetCashflowReportByFondView(customerId).Select(f => (f.Name, f.TotalAmount)).OrderBy(f => f.Item2));
            // Monthly labels are month/year with no leading zero: January holds 50, and February
            // 100 − 20 = 80.
            Assert.Equal(new[] { ("1/2024", 50m), ("2/2024", 80m) }, repo.GetLastMonthsReportView(customerId).Select(m => (m.Label, m.TotalAmount)));

            // Every change leaves a history row.
            fee.Amount = 60;
            // The fee total shows the updated 60 at once, and after the delete the entry is gone
            // from the fee list.
            repo.UpdateCashflowPublicAssociation(fee);
            Assert.Equal(60m, repo.GetMembershipFeesSoldByCalenderYear(yearId));
            repo.DeleteCashflowPublicAssociation(fee.CashflowPublicAssociationId);
            Assert.Empty(repo.GetMembershipFeesCalenderYear(yearId));
            using (var factory = new ApplicationDbContextFactory())
            using (var ctx = factory.CreateDbContext(new[] { db.ConnectionString }))
            {
                // History rows are ordered by their own id to get creation order. The delete row
                // carries the last stored amount, 60.
                var history = ctx.CashflowPublicAssociationHists.Where(h => h.CashflowPublicAssociationId == fee.CashflowPublicAssociationId).OrderBy(h => h.CashflowPublicAssociationHistId).ToList();
                Assert.Equal(new[] { (CrudAction.CREATE, 50m), (CrudAction.MODIFY, 60m), (CrudAction.DELETE, 60m) }, history.Select(h => (h.Action, h.Amount)));
            }
        }

        [Fact]
        public void NewMandateBecomesCurrentAndUsedOrCurrentOrClosedMandatesAreLocked()
        {
            using var db = new TestDatabase();
            var repo = db.PublicAssociation;
            int customerId = db.CreateGroup("PAS", 0, out var users);
            var first = repo.GetCurrentCalanderYear(customerId);
            // This entry puts the first mandate in use, and that is what makes its deletion throw
            // below.
            repo.CreateCashflowPublicAssociation(Entry(customerId, first.CalanderYearId, repo.GetCashflowGroupForMembershipFees(customerId).CashflowGroupId, users[0], TransferTyp.I, 10, DateTime.Now));

            // Years far in the future keep every new mandate after the first one.
            var next = new CalanderYear { CustomerId = customerId, StartDate = new DateTime(2130, 1, 1), EndDate = new DateTime(2130, 12, 31) };
            repo.CreateCalanderYear(next);
            var unused = new CalanderYear { CustomerId = customerId, StartDate = new DateTime(2131, 1, 1), EndDate = new DateTime(2131, 12, 31) };
            repo.CreateCalanderYear(unused);
            repo.CreateCalanderYear(new CalanderYear { CustomerId = customerId, StartDate = new DateTime(2132, 1, 1), EndDate = new DateTime(2132, 12, 31) });
            var years = repo.GetCalanderYears(customerId);
            // Years are listed by start date, newest first. The last one created, 2132, became
            // current, and the earlier ones, the first included, lost the flag.
            Assert.Equal(new[] { 2132, 2131, 2130, first.StartDate.Year }, years.Select(y => y.StartDate.Year));
            Assert.Equal(new[] { true, false, false, false }, years.Select(y => y.IsCurrent));

            // The first mandate has an entry and the 2132 one is current, so both deletions throw;
            // the unused 2131 mandate can be removed.
            Assert.Throws<TontinardDbActionNotAllowdException>(() => repo.DeleteCalanderYear(first.CalanderYearId));
            Assert.Throws<TontinardDbActionNotAllowdException>(() => repo.DeleteCalanderYear(years[0].CalanderYearId));
            repo.DeleteCalanderYear(unused.CalanderYearId);

            // Making an older mandate current again demotes the current one; a closed one stays closed.
            next = repo.GetCalanderYearById(next.CalanderYearId);
            next.IsCurrent = true;
            // Making 2130 current takes the flag away from 2132, so only one mandate per customer
            // is current.
            repo.UpdateCalanderYear(next);
            Assert.Equal(next.CalanderYearId, repo.GetCurrentCalanderYear(customerId).CalanderYearId);
            // The update that closes the mandate succeeds, but any later update to the closed
            // mandate throws.
            first.IsClose = true;
            repo.UpdateCalanderYear(first);
            Assert.Throws<TontinardDbActionNotAllowdException>(() => repo.UpdateCalanderYear(first));
            // Three mandates remain: the first, 2130 and 2132.
            Assert.Equal(3, repo.GetCalanderYears(customerId).Count);
        }
    }
}
