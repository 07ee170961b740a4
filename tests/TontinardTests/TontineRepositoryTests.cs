/*
 * Runs the tontine repository through a tontine's life. CreateTontine builds a monthly tontine of
 * 1000 starting on 31 January 2024, with either a percent fine or a fixed fine for a missed
 * contribution. RoundCash builds one cash movement of a round, and Close marks the first count
 * participants of a round as contributed and closes it. Each fact creates a group and a tontine
 * and closes a round, then adds payouts, fines or auction movements and checks balances, sanctions
 * and the round and winner views.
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
    /// A tontine from creation to a closed round, as the App's tontine views call the repository.
    /// </summary>
    public class TontineRepositoryTests
    {
        private static Tontine CreateTontine(TestDatabase db, int customerId, string typeCode, decimal? percent, decimal? fixedAmount)
        {
            var tontine = new Tontine
            {
                TontineName = "Tontine du mois",
                TontineTypeId = db.Tontine.GetTontineTypes().Single(t => t.TontineTypeCode == typeCode).TontineTypeId,
                FrequencyId = db.Tontine.GetFrequencies().Single(f => f.FrequencyCode == "M").FrequencyId,
                CustomerId = customerId,
                PaymentMode = "Espèces",
                ContributionAmount = 1000,
                SanctionByFailurePercent = percent,
                SanctionByFailureAmount = fixedAmount,
                StartDate = new DateTime(2024, 1, 31),
                EndDate = new DateTime(2024, 12, 31),
                IsActiv = true
            };
            // CreateTontine fills in TontineId on this instance, which the facts read from the
            // returned object.
            db.Tontine.CreateTontine(tontine);
            return tontine;
        }

        private static TontineRoundCashflow RoundCash(int roundId, int userId, TontineCashflowType typ, TransferTyp transfer, decimal amount)
        {
            return new TontineRoundCashflow { TontineRoundId = roundId, UserId = userId, TontineCashflowType = typ, TransferTyp = transfer, Amount = amount, TransationReason = "Séance", CreationDate = DateTime.Now };
        }

        /// <summary>Closes the round with the first count participants marked as contributed.</summary>
        private static List<TontineRoundParticipantView> Close(TestDatabase db, int roundId, int count)
        {
            var views = db.Tontine.GetTontineRoundParticipantView(roundId);
            for (int i = 0; i < views.Count; i++)
            {
                // Participants after count are set to false explicitly, so a repeated Close on the
                // same round also clears a stored contribution.
                views[i].Contributed = i < count;
            }
            db.Tontine.CloseTontineRound(views);
            return views;
        }

        [Fact]
        public void TontineWithParticipantsAndClosedRound()
        {
            using var db = new TestDatabase();
            var repo = db.Tontine;
            int customerId = db.CreateGroup("STD", 2, out var users);
            // Three participants: the owner and the two members made by CreateGroup.
            var tontine = CreateTontine(db, customerId, "CL", 5, null);

            Assert.True(repo.IsStandartTontine(tontine.TontineId));
            var participants = repo.GetTontineParticipants(tontine.TontineId);
            Assert.Equal(3, participants.Count);
            Assert.Equal(("Nom1 Prenom1", "1000 FCFA"), (participants[0].UserFullName, participants[0].AmountDisplay));
            var rounds = repo.GetTontineRounds(tontine.TontineId).OrderBy(r => r.Day).ToList();
            // Rounds fall on month ends: 31 January, then 29 February in the leap year 2024, then
            // 31 March. That makes three rounds, one per participant.
            Assert.Equal(new[] { new DateTime(2024, 1, 31), new DateTime(2024, 2, 29), new DateTime(2024, 3, 31) }, rounds.Select(r => r.Day));
            int roundId = rounds[0].TontineRoundId;

            var before = repo.GetTontineRoundParticipantView(roundId);
            Assert.Equal(3, before.Count);
            // Before closing, each view shows 1000 not contributed and the date as dd/MM/yyyy,
            // unlike the association views.
            Assert.All(before, v => Assert.Equal((false, 1000m, "1000 FCFA", "31/01/2024"), (v.Contributed, v.Amount, v.AmountDisplay, v.DateDisplay)));
            Assert.False(repo.ExistsTontineTransaction(tontine.TontineId));

            // Two pay, the third is fined 5 % of his amount; closing again replaces the contributions.
            var views = Close(db, roundId, 2);
            // Closing twice must not double the contributions, so the balance stays 2 × 1000 =
            // 2000.
            Close(db, roundId, 2);
            var after = repo.GetTontineRoundParticipantView(roundId);
            Assert.Equal(new[] { true, true, false }, after.Select(v => v.Contributed));
            Assert.True(after[0].TontineRoundCashflowId > 0);
            Assert.Equal(2000m, repo.GetTontineSoldAmount(tontine.TontineId));
            // The fine is 5 % of 1000 = 50 and is charged to the third participant, the one left
            // uncontributed.
            var sanction = db.Cashflow.GetSanction(customerId).First();
            Assert.Equal((views[2].UserId, 50m, tontine.TontineId), (sanction.UserId, sanction.Amount, sanction.TontineId));

            // The payout to the round's beneficiary empties the cash.
            repo.CreateTontineRoundCashflow(RoundCash(roundId, users[0], TontineCashflowType.BENEFICAIRE, TransferTyp.O, 2000));
            Assert.Equal(0m, repo.GetTontineSoldAmount(tontine.TontineId));
            var winner = Assert.Single(repo.GetTontineWinnersView(tontine.TontineId));
            Assert.Equal(("Nom1 Prenom1", "2000 FCFA", "31/01/2024"), (winner.UserFullName, winner.ReceivedAmountDisplay, winner.DateDisplay));
            var round = Assert.Single(repo.GetTontineCashflowRoundsView(tontine.TontineId));
            // Awaited is 3 × 1000 = 3000 against 2000 received, and FailedMembers names the third
            // participant.
            Assert.Equal((2000m, 3000m, views[2].UserFullName, "1000 FCFA"), (round.TotalAmountReceived, round.TotalContributionAwaited, round.FailedMembers, round.TotalAmountSanctionsDisplay));

            // The fine paid into the sanction fund counts for the tontine.
            db.Cashflow.PaySanction(new Cashflow { CustomerId = customerId, CashflowGroupId = db.Cashflow.GetSanctionPaymentCashflowGroup(customerId), UserId = sanction.UserId, SanctionId = sanction.SanctionId, TontineId = tontine.TontineId, TransferTyp = TransferTyp.I, Amount = 50, CashFlowDate = DateTime.Now, TransationReason = "Paiement de la sanction", CreatedBy = "admin", ModifiedBy = "admin" });
            Assert.Equal(50m, repo.GetTontineSoldOfSanctionPay(tontine.TontineId));
            Assert.True(repo.ExistsTontineTransaction(tontine.TontineId));

            // Deleting the tontine also removes its rounds.
            repo.DeleteTontine(tontine.TontineId);
            Assert.Empty(repo.GetTontines(customerId));
            Assert.Empty(repo.GetTontineRounds(tontine.TontineId));
        }

        [Fact]
        public void DoneRoundIsLockedAndFixedSanctionAppliesWithoutPercent()
        {
            using var db = new TestDatabase();
            var repo = db.Tontine;
            int customerId = db.CreateGroup("STD", 1, out var users);
            var fixedFine = CreateTontine(db, customerId, "CL", null, 300);
            var noFine = CreateTontine(db, customerId, "CL", 0, null);
            Close(db, repo.GetTontineRounds(fixedFine.TontineId)[0].TontineRoundId, 1);
            Close(db, repo.GetTontineRounds(noFine.TontineId)[0].TontineRoundId, 1);
            // With no percent the fixed 300 applies. Percent 0 with no fixed amount charges
            // nothing, so the customer has only one sanction.
            Assert.Equal(300m, Assert.Single(db.Cashflow.GetSanction(customerId)).Amount);

            var round = repo.GetTontineRounds(fixedFine.TontineId)[0];
            var cash = RoundCash(round.TontineRoundId, users[0], TontineCashflowType.BENEFICAIRE, TransferTyp.O, 1000);
            repo.CreateTontineRoundCashflow(cash);
            // Once Done is stored, updating the round, deleting it and deleting its cashflows all
            // throw, and the payout row stays.
            round.Done = true;
            repo.UpdateTontineRound(round);
            Assert.Throws<TontinardDbActionNotAllowdException>(() => repo.UpdateTontineRound(round));
            Assert.Throws<TontinardDbActionNotAllowdException>(() => repo.DeleteTontineRound(round.TontineRoundId));
            Assert.Throws<TontinardDbActionNotAllowdException>(() => repo.DeleteTontineRoundCashflow(cash.TontineRoundCashflowId));
            Assert.Single(repo.GetTontineRoundCashflows(round.TontineRoundId).Where(c => c.TontineCashflowType == TontineCashflowType.BENEFICAIRE));
        }

        [Fact]
        public void AuctionTontineCountsInterestOfTheBuyer()
        {
            using var db = new TestDatabase();
            var repo = db.Tontine;
            int customerId = db.CreateGroup("STD", 1, out var users);
            var tontine = CreateTontine(db, customerId, "VA", null, null);
            // The VA type is not a standard tontine, unlike CL.
            Assert.False(repo.IsStandartTontine(tontine.TontineId));
            int roundId = repo.GetTontineRounds(tontine.TontineId)[0].TontineRoundId;
            // Close with 2 marks both participants as contributed, putting 2000 in the round.
            Close(db, roundId, 2);

            repo.CreateTontineRoundCashflow(RoundCash(roundId, users[1], TontineCashflowType.VENTE_TONTINE, TransferTyp.O, 2000));
            repo.CreateTontineRoundCashflow(RoundCash(roundId, users[1], TontineCashflowType.INTERET_VENTE, TransferTyp.I, 150));
            // The buyer takes out the 2000 pot and pays 150 interest back in: 2000 − 2000 + 150 =
            // 150, all of it interest.
            Assert.Equal(150m, repo.GetTontineSoldOfInterestAmount(tontine.TontineId));
            Assert.Equal(150m, repo.GetTontineSoldAmount(tontine.TontineId));
            var winner = Assert.Single(repo.GetTontineWinnersView(tontine.TontineId));
            Assert.Equal((users[1], 2000m, 150m), (winner.UserId, winner.ReceivedAmount, winner.InterestAmount));
            var round = Assert.Single(repo.GetTontineCashflowRoundsView(tontine.TontineId));
            // Nobody missed a contribution, so FailedMembers is empty.
            Assert.Equal((2000m, 150m, ""), (round.TotalAmountReceived, round.TotalAmountInterest, round.FailedMembers));
        }
    }
}
