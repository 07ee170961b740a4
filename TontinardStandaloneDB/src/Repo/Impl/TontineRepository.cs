/*
 * Stores and reads tontines, their participants, rounds, round cashflows and sanctions in a SQLite
 * database through Entity Framework Core. The only state the repository keeps is the connection
 * string. Each method opens its own context from that string, does its work and disposes the
 * context, so returned entities are no longer tracked and each call sees only committed data. The
 * multi-step writes (creating a tontine, closing a round, deleting a tontine) run inside one
 * database transaction and save after each step. Single-row creates, updates and deletes save
 * directly without a transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EnumsNET;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;
using TontinardDtos;
using TontinardStandaloneDB.CustomDbContext;
using TontinardStandaloneDB.Repo.Interface;

namespace TontinardStandaloneDB.Repo.Impl
{
    /// <summary>
    /// Every public method is self-contained: none relies on a context or entity left over from an
    /// earlier call, so calls can come in any order.
    /// </summary>
    public class TontineRepository : ITontineRepository
    {
        /// <summary>
        /// Holds the connection string as the single element of the string array that
        /// CreateDbContext takes. Every method passes this same array, so all contexts target one
        /// database.
        /// </summary>
        private readonly string[] args;
        /// <summary>
        /// Only null or empty strings are rejected here. A whitespace-only or malformed string
        /// passes and fails only when the first method opens a context.
        /// </summary>
        public TontineRepository(string sqliteDatabaseConnectionString)
        {
            if (string.IsNullOrEmpty(sqliteDatabaseConnectionString))
            {
                throw new ArgumentNullException("ConnectionString should not be null");
            }
            args = new string[] { sqliteDatabaseConnectionString };
        }

        /// <summary>
        /// Finds the tontine's customer, then that customer's calendar year flagged IsCurrent. With
        /// no tontine or no current year the int FirstOrDefault yields 0. With several current
        /// years, the first row the database returns wins.
        /// </summary>
        public int GetCurrentCalanderYearId(int TontineId)
        {
            using (ApplicationDbContextFactory factory = new ApplicationDbContextFactory())
            {
                using (TontinardSQLiteDBContext context = factory.CreateDbContext(args))
                {
                    return (from ton in context.Tontines
                            join cal in context.CalanderYears on ton.CustomerId equals cal.CustomerId
                            where ton.TontineId == TontineId && cal.IsCurrent
                            select cal.CalanderYearId).FirstOrDefault();
                }
            }
        }

        /// <summary>
        /// All entries are expected to belong to one round of one tontine. The first entry alone
        /// chooses the tontine, the calendar year and the round whose cotisations are cleared,
        /// while each added cashflow uses its own entry's TontineRoundId. An empty list makes
        /// FirstOrDefault return null, and the property access throws before any write.
        /// </summary>
        public void CloseTontineRound(List<TontineRoundParticipantView> setTontineRoundParticipantView)
        {
            // The year id is read through a separate context before the transaction opens, so it
            // comes from already committed data.
            int currentCalanderYearId = GetCurrentCalanderYearId(setTontineRoundParticipantView.FirstOrDefault().TontineId);

            using (ApplicationDbContextFactory factory = new ApplicationDbContextFactory())
            {
                using (TontinardSQLiteDBContext context = factory.CreateDbContext(args))
                {
                    // Changes are committed only after every entry is handled. If any step throws,
                    // the transaction is disposed uncommitted and the earlier SaveChanges calls
                    // inside it are rolled back.
                    using (var transaction = context.Database.BeginTransaction())
                    {
                        try
                        {
                            Tontine currentTontine = context.Tontines.Find(setTontineRoundParticipantView.First().TontineId);

                            // Existing cotisations of the round are removed first, so closing the
                            // same round again replaces its contributions instead of adding
                            // duplicates.
                            List<TontineRoundCashflow> previousCotisationCashflowOfRound = context.TontineRoundCashflows
                                                      .Where(cash => cash.TontineCashflowType == TontineCashflowType.COTISATION &&
                                                       cash.TontineRoundId == setTontineRoundParticipantView.First().TontineRoundId).ToList();

                            context.TontineRoundCashflows.RemoveRange(previousCotisationCashflowOfRound);
                            context.SaveChanges();

                            // Each entry takes one of three paths: a contributor gets an incoming
                            // COTISATION cashflow; a non-contributor with a positive Amount may
                            // get a sanction; a non-contributor with Amount 0 or less gets
                            // nothing.
                            foreach (var entry in setTontineRoundParticipantView)
                            {
                                if (entry.Contributed)
                                {
                                    context.TontineRoundCashflows.Add(new TontineRoundCashflow
                                    {
                                        Amount = entry.Amount,
                                        CreationDate = DateTime.Now,
                                        TontineCashflowType = TontineCashflowType.COTISATION,
                                        TontineRoundId = entry.TontineRoundId,
                                        TransationReason = TontineCashflowType.COTISATION.AsString(EnumFormat.Description),
                                        TransferTyp = TransferTyp.I,
                                        UserId = entry.UserId
                                    });
                                    context.SaveChanges();

                                }
                                else if (entry.Amount > 0)
                                {

                                    // A null or non-positive percentage becomes 0, because
                                    // comparing null with > gives false.
                                    decimal? sanctionPercent = (currentTontine.SanctionByFailurePercent > 0) ? currentTontine.SanctionByFailurePercent : 0;
                                    // A null fixed amount later makes the > 0 test false, so no
                                    // sanction is written.
                                    decimal? sanctionAmount = currentTontine.SanctionByFailureAmount;


                                    if (sanctionPercent > 0)
                                    {
                                        // The percentage rule overrides the fixed
                                        // SanctionByFailureAmount. With a percent of 5 and an
                                        // entry Amount of 1000, the fine is 5 * 1000 / 100 = 50.
                                        sanctionAmount = (sanctionPercent * entry.Amount) / 100;
                                        // Math.Round with two digits uses banker's rounding by
                                        // default. A fine of 2.345 becomes 2.34, and 2.355 becomes
                                        // 2.36.
                                        sanctionAmount = Math.Round(sanctionAmount.GetValueOrDefault(), 2);
                                    }

                                    // Zero, negative or null fines are skipped. With percent 0 and
                                    // a fixed amount of 200, a fine of 200 is recorded; with both
                                    // unset, nothing is.
                                    if (sanctionAmount > 0)
                                    {
                                        // The sanction is dated now, is due immediately, starts
                                        // active and unpaid, and is booked to the year found
                                        // before the transaction began.
                                        context.Sanctions.Add(new Sanction
                                        {
                                            Amount = sanctionAmount.GetValueOrDefault(),
                                            PaymentDeadline = DateTime.Now,
                                            TontineId = currentTontine.TontineId,
                                            CreationDate = DateTime.Now,
                                            CustomerId = currentTontine.CustomerId,
                                            SanctionDate = DateTime.Now,
                                            IsActiv = true,
                                            ModificationDate = DateTime.Now,
                                            UserId = entry.UserId,
                                            IsPaymentCompleted = false,
                                            CalanderYearId = currentCalanderYearId,
                                            Reason = TontineCashflowType.ECHEC_TONTINE.AsString(EnumFormat.Description)
                                        });
                                        context.SaveChanges();
                                    }
                                }
                            }
                            transaction.Commit();
                        }
                        catch (Exception ex)
                        {
                            throw ex;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Inserts the tontine, then creates one participant and one round for each user mapped to
        /// the tontine's customer, all in one transaction. The round order follows the order in
        /// which the mapping query returns users.
        /// </summary>
        public void CreateTontine(Tontine tontine)
        {
            using (ApplicationDbContextFactory factory = new ApplicationDbContextFactory())
            {
                using (TontinardSQLiteDBContext context = factory.CreateDbContext(args))
                {
                    using (var transaction = context.Database.BeginTransaction())
                    {
                        try
                        {
                            // Both codes are read before anything is inserted. If no frequency or
                            // type row matches, FirstOrDefault returns null and the property
                            // access throws while nothing has been written yet.
                            string frequencyCode = context.Frequencies.FirstOrDefault(f => f.FrequencyId == tontine.FrequencyId).FrequencyCode;
                            string tontineCode = context.TontineTypes.FirstOrDefault(f => f.TontineTypeId == tontine.TontineTypeId).TontineTypeCode;

                            context.Tontines.Add(tontine);
                            // Saving here lets EF Core fill in the generated TontineId, which the
                            // participants and rounds below need.
                            context.SaveChanges();

                            List<CustomerUserMapping> customerUserMappings = context.CustomerUserMappings.Where(u => u.CustomerId == tontine.CustomerId).ToList();

                            // The loop index i serves both as the user position and as the round
                            // offset from StartDate.
                            for (int i = 0; i < customerUserMappings.Count(); i++)
                            {
                                User currentUser = context.Users.Find(customerUserMappings[i].UserId);
                                // Each member's participant amount is copied from the tontine's
                                // ContributionAmount at creation time.
                                context.TontineParticipants.Add(new TontineParticipant
                                {
                                    Amount = tontine.ContributionAmount,
                                    TontineId = tontine.TontineId,
                                    UserId = currentUser.UserId
                                });
                                context.SaveChanges();

                                // The round date starts at StartDate and is shifted by i periods.
                                // For a weekly code, the third user (i = 2) gets StartDate plus 14
                                // days; for a monthly code, StartDate plus 2 months. An unknown
                                // frequency code leaves every round on StartDate.
                                DateTime roundDay = tontine.StartDate;
                                switch (frequencyCode)
                                {
                                    case TontinardModelUtils.FrequencyD:
                                        roundDay = tontine.StartDate.AddDays(i);
                                        break;
                                    case TontinardModelUtils.FrequencyW:
                                        roundDay = tontine.StartDate.AddDays(i * 7);
                                        break;
                                    case TontinardModelUtils.FrequencyM:
                                        roundDay = tontine.StartDate.AddMonths(i);
                                        break;
                                    case TontinardModelUtils.FrequencyY:
                                        roundDay = tontine.StartDate.AddYears(i);
                                        break;
                                }
                                string name = string.Format("{0} {1}", currentUser.Lastname, currentUser.Firstname);
                                // Every round starts at 15:00, not done, and is held at the
                                // member's home. Only type CL rounds get their receiver fixed as
                                // winner up front. Other types leave the winner empty and the
                                // receiver id 0.
                                context.TontineRounds.Add(new TontineRound
                                {
                                    TontineId = tontine.TontineId,
                                    Day = roundDay,
                                    TimeOfDay = new TimeSpan(15, 0, 0),
                                    Done = false,
                                    Location = string.Format("Chez {0}", name),
                                    Receiver = name,
                                    TontineRoundWinners = (tontineCode == TontinardModelUtils.TontineTypeCL) ? name : "",
                                    ReceiverMemberShipId = (tontineCode == TontinardModelUtils.TontineTypeCL) ? currentUser.UserId : 0
                                });
                                context.SaveChanges();
                            }
                            transaction.Commit();
                        }
                        catch (Exception ex)
                        {
                            throw ex;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Marking the entry Added inserts only this entity. Related objects reachable through its
        /// navigations keep their own state. The same holds for the two create methods below.
        /// </summary>
        public void CreateTontineParticipant(TontineParticipant inTontineParticipant)
        {
            using (ApplicationDbContextFactory factory = new ApplicationDbContextFactory())
            {
                using (TontinardSQLiteDBContext context = factory.CreateDbContext(args))
                {
                    context.Entry(inTontineParticipant).State = EntityState.Added;
                    context.SaveChanges();
                }
            }
        }


        public void CreateTontineRound(TontineRound inTontineRound)
        {
            using (ApplicationDbContextFactory factory = new ApplicationDbContextFactory())
            {
                using (TontinardSQLiteDBContext context = factory.CreateDbContext(args))
                {
                    context.Entry(inTontineRound).State = EntityState.Added;
                    context.SaveChanges();
                }
            }

        }
        public void CreateTontineRoundCashflow(TontineRoundCashflow inTontineRoundCashflow)
        {
            using (ApplicationDbContextFactory factory = new ApplicationDbContextFactory())
            {
                using (TontinardSQLiteDBContext context = factory.CreateDbContext(args))
                {
                    context.Entry(inTontineRoundCashflow).State = EntityState.Added;
                    context.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Deletes a tontine and everything that points to it, children first: general cashflows,
        /// sanctions, participants, each round's cashflows, the rounds, then the tontine. Rows are
        /// removed before the rows they refer to.
        /// </summary>
        public void DeleteTontine(int TontineId)
        {
            using (ApplicationDbContextFactory factory = new ApplicationDbContextFactory())
            {
                using (TontinardSQLiteDBContext context = factory.CreateDbContext(args))
                {
                    using (var transaction = context.Database.BeginTransaction())
                    {
                        try
                        {
                            // RemoveRange enumerates this query directly, so the matching
                            // cashflows are loaded at this point.
                            var cashflows = context.Cashflows.Where(entry => entry.TontineId == TontineId);
                            context.Cashflows.RemoveRange(cashflows);
                            context.SaveChanges();

                            var sanctions = context.Sanctions.Where(entry => entry.TontineId == TontineId).ToList();
                            context.Sanctions.RemoveRange(sanctions);
                            context.SaveChanges();

                            var participants = context.TontineParticipants.Where(entry => entry.TontineId == TontineId).ToList();
                            context.TontineParticipants.RemoveRange(participants);
                            context.SaveChanges();

                            var rounds = context.TontineRounds.Where(entry => entry.TontineId == TontineId).ToList();

                            // Round cashflows are found per round because they refer to the round,
                            // not to the tontine. They must go before their round is removed.
                            foreach (var entry in rounds)
                            {
                                var roundCashflows = context.TontineRoundCashflows.Where(round => round.TontineRoundId == entry.TontineRoundId).ToList();
                                context.TontineRoundCashflows.RemoveRange(roundCashflows);
                                context.SaveChanges();
                            }
                            context.TontineRounds.RemoveRange(rounds);
                            context.SaveChanges();

                            // The tontine is removed last and the transaction commits only after
                            // that delete succeeds. A failure at any earlier step rolls back every
                            // earlier step.
                            Tontine tontine = context.Tontines.FirstOrDefault(entry => entry.TontineId == TontineId);

                            context.Tontines.Remove(tontine);
                            context.SaveChanges();
                            transaction.Commit();
                        }
                        catch (Exception ex)
                        {
                            throw ex;
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Removes the participant row only. Round cashflows and sanctions recorded for the same
        /// user stay in place.
        /// </summary>
        public void DeleteTontineParticipant(int TontineParticipantId)
        {
            using (ApplicationDbContextFactory factory = new ApplicationDbContextFactory())
            {
                using (TontinardSQLiteDBContext context = factory.CreateDbContext(args))
                {
                    TontineParticipant tontineParticipant = context.TontineParticipants.Find(TontineParticipantId);
                    context.Remove(tontineParticipant);
                    context.SaveChanges();

                }
            }
        }

        /// <summary>
        /// Rounds marked Done are refused with TontinardDbActionNotAllowdException. Open rounds are
        /// removed directly.
        /// </summary>
        public void DeleteTontineRound(int inTontineRoundId)
        {
            using (ApplicationDbContextFactory factory = new ApplicationDbContextFactory())
            {
                using (TontinardSQLiteDBContext context = factory.CreateDbContext(args))
                {
                    TontineRound tontineRound = context.TontineRounds.Find(inTontineRoundId);

                    if (tontineRound.Done)
                    {
                        throw new TontinardDbActionNotAllowdException("Un tour de tontine achevé ne saurait être supprimé");
                    }

                    context.Remove(tontineRound);
                    context.SaveChanges();
                }
            }

        }


        /// <summary>
        /// The check reads the round that owns the cashflow. Cashflows of a finished round cannot
        /// be deleted.
        /// </summary>
        public void DeleteTontineRoundCashflow(int inTontineRoundCashflowId)
        {
            using (ApplicationDbContextFactory factory = new ApplicationDbContextFactory())
            {
                using (TontinardSQLiteDBContext context = factory.CreateDbContext(args))
                {
                    TontineRoundCashflow tontineRoundCashflow = context.TontineRoundCashflows.Find(inTontineRoundCashflowId);

                    if (context.TontineRounds.Find(tontineRoundCashflow.TontineRoundId).Done)
                    {
                        throw new TontinardDbActionNotAllowdException("Le tour de tontine est déja achvé");
                    }

                    context.Remove(tontineRoundCashflow);
                    context.SaveChanges();
                }
            }
        }

        /// <summary>
        /// True as soon as any round of the tontine has at least one round cashflow. Take(1) keeps
        /// the query from counting more than one row. Sanctions and general cashflows do not count.
        /// </summary>
        public bool ExistsTontineTransaction(int TontineId)
        {
            using (ApplicationDbContextFactory factory = new ApplicationDbContextFactory())
            {
                using (TontinardSQLiteDBContext context = factory.CreateDbContext(args))
                {
                    return (from tontine in context.Tontines
                            join round in context.TontineRounds on tontine.TontineId equals round.TontineId
                            join cash in context.TontineRoundCashflows on round.TontineRoundId equals cash.TontineRoundId
                            where tontine.TontineId == TontineId
                            select tontine).Take(1).Count() > 0;
                }
            }
        }

        /// <summary>
        /// Only rows with a positive FrequencyId are returned.
        /// </summary>
        public List<Frequency> GetFrequencies()
        {
            using (ApplicationDbContextFactory factory = new ApplicationDbContextFactory())
            {
                using (TontinardSQLiteDBContext context = factory.CreateDbContext(args))
                {
                    return context.Frequencies.Where(entry => entry.FrequencyId > 0).ToList();
                }
            }
        }

        /// <summary>
        /// Find goes to the database, because a fresh context tracks nothing. It returns null for
        /// an unknown id, and the entity is detached once the context is disposed.
        /// </summary>
        public Tontine GetTontineById(int TontineId)
        {
            using (ApplicationDbContextFactory factory = new ApplicationDbContextFactory())
            {
                using (TontinardSQLiteDBContext context = factory.CreateDbContext(args))
                {
                    return context.Tontines.Find(TontineId);
                }
            }
        }

        /// <summary>
        /// Returns null when no round has this id.
        /// </summary>
        public TontineRound GetTontineRoundById(int TontineRoundId)
        {
            using (ApplicationDbContextFactory factory = new ApplicationDbContextFactory())
            {
                using (TontinardSQLiteDBContext context = factory.CreateDbContext(args))
                {
                    return context.TontineRounds.FirstOrDefault(round => round.TontineRoundId == TontineRoundId);
                }
            }
        }

        /// <summary>
        /// Returns every cashflow type of the round, in database order.
        /// </summary>
        public List<TontineRoundCashflow> GetTontineRoundCashflows(int TontineRoundId)
        {
            using (ApplicationDbContextFactory factory = new ApplicationDbContextFactory())
            {
                using (TontinardSQLiteDBContext context = factory.CreateDbContext(args))
                {
                    return context.TontineRoundCashflows.Where(entry => entry.TontineRoundId == TontineRoundId).ToList();
                }
            }
        }

        public List<TontineRound> GetTontineRounds(int TontineId)
        {
            using (ApplicationDbContextFactory factory = new ApplicationDbContextFactory())
            {
                using (TontinardSQLiteDBContext context = factory.CreateDbContext(args))
                {
                    return context.TontineRounds.Where(entry => entry.TontineId == TontineId).ToList();
                }
            }
        }

        /// <summary>
        /// Returns all tontines owned by the customer; the result is empty for an unknown customer.
        /// </summary>
        public List<Tontine> GetTontines(int CustomerId)
        {
            using (ApplicationDbContextFactory factory = new ApplicationDbContextFactory())
            {
                using (TontinardSQLiteDBContext context = factory.CreateDbContext(args))
                {
                    return context.Tontines.Where(entry => entry.CustomerId == CustomerId).ToList();
                }
            }
        }

        /// <summary>
        /// Adds up the general cashflows booked to the tontine. The join compares against a
        /// nullable id, so cashflows without a tontine, or pointing to a missing tontine, are left
        /// out.
        /// </summary>
        public decimal GetTontineSoldOfSanctionPay(int TontineId)
        {
            using (ApplicationDbContextFactory factory = new ApplicationDbContextFactory())
            {
                using (TontinardSQLiteDBContext context = factory.CreateDbContext(args))
                {
                    return (from cash in context.Cashflows
                            join ton in context.Tontines on cash.TontineId equals (int?)ton.TontineId
                            where cash.TontineId == TontineId && cash.TontineId > 0
                            select cash.Amount).Sum(entry => entry);
                }
            }
        }

        public decimal GetTontineSoldAmount(int TontineId)
        {
            using (ApplicationDbContextFactory factory = new ApplicationDbContextFactory())
            {
                using (TontinardSQLiteDBContext context = factory.CreateDbContext(args))
                {
                    // Cash of the tontine: its round cashflows, TransferTyp I adds, O subtracts.
                    return (from cash in context.TontineRoundCashflows
                            join round in context.TontineRounds on cash.TontineRoundId equals round.TontineRoundId
                            where round.TontineId == TontineId
                            select cash).Sum(cash => cash.TransferTyp == TransferTyp.I ? cash.Amount : -1 * cash.Amount);
                }
            }
        }

        /// <summary>
        /// Only INTERET_VENTE round cashflows are summed, taken across every round of the tontine
        /// regardless of transfer direction.
        /// </summary>
        public decimal GetTontineSoldOfInterestAmount(int TontineId)
        {
            using (ApplicationDbContextFactory factory = new ApplicationDbContextFactory())
            {
                using (TontinardSQLiteDBContext context = factory.CreateDbContext(args))
                {
                    return (from cash in context.TontineRoundCashflows
                            join round in context.TontineRounds on cash.TontineRoundId equals round.TontineRoundId
                            where round.TontineId == TontineId && cash.TontineCashflowType == TontineCashflowType.INTERET_VENTE
                            select cash.Amount).Sum(entry => entry);
                }
            }
        }

        /// <summary>
        /// Inner joins drop any participant whose user, tontine, customer or currency row is
        /// missing. The rows are projected into new, untracked objects that carry display fields.
        /// </summary>
        public List<TontineParticipant> GetTontineParticipants(int TontineId)
        {
            using (ApplicationDbContextFactory factory = new ApplicationDbContextFactory())
            {
                using (TontinardSQLiteDBContext context = factory.CreateDbContext(args))
                {
                    return (from part in context.TontineParticipants
                            join user in context.Users on part.UserId equals user.UserId
                            join ton in context.Tontines on part.TontineId equals ton.TontineId
                            join cust in context.Customers on ton.CustomerId equals cust.CustomerId
                            join cur in context.Currencies on cust.CurrencyId equals cur.CurrencyId
                            where part.TontineId == TontineId
                            select new TontineParticipant
                            {
                                // AmountDisplay is the amount, a space, then the currency
                                // Description. UserFullName puts the last name first.
                                TontineParticipantId = part.TontineParticipantId,
                                Amount = part.Amount,
                                UserId = part.UserId,
                                TontineId = part.TontineId,
                                UserFullName = user.Lastname + " " + user.Firstname,
                                AmountDisplay = string.Format("{0} {1}", part.Amount, cur.Description)
                            }).ToList();
                }
            }
        }

        /// <summary>
        /// Returns one view row per participant even if the round has no cashflows yet. That is why
        /// closing a round can pass this list back with Contributed edited.
        /// </summary>
        public List<TontineRoundParticipantView> GetTontineRoundParticipantView(int TontineRoundId)
        {
            using (ApplicationDbContextFactory factory = new ApplicationDbContextFactory())
            {
                using (TontinardSQLiteDBContext context = factory.CreateDbContext(args))
                {
                    // One row per participant of the round's tontine; Contributed when the round
                    // holds a cotisation of that member.
                    return (from round in context.TontineRounds
                            join part in context.TontineParticipants on round.TontineId equals part.TontineId
                            join user in context.Users on part.UserId equals user.UserId
                            join ton in context.Tontines on round.TontineId equals ton.TontineId
                            join cust in context.Customers on ton.CustomerId equals cust.CustomerId
                            join cur in context.Currencies on cust.CurrencyId equals cur.CurrencyId
                            where round.TontineRoundId == TontineRoundId
                            select new TontineRoundParticipantView
                            {
                                // When the member has no cotisation in the round, Contributed is
                                // false and TontineRoundCashflowId is 0. With several cotisations,
                                // the first id the database returns is used.
                                TontineId = round.TontineId,
                                TontineRoundId = round.TontineRoundId,
                                Contributed = context.TontineRoundCashflows.Any(cash => cash.TontineRoundId == round.TontineRoundId && cash.UserId == part.UserId && cash.TontineCashflowType == TontineCashflowType.COTISATION),
                                TontineRoundCashflowId = context.TontineRoundCashflows.Where(cash => cash.TontineRoundId == round.TontineRoundId && cash.UserId == part.UserId && cash.TontineCashflowType == TontineCashflowType.COTISATION)
                                    .Select(cash => cash.TontineRoundCashflowId).FirstOrDefault(),
                                UserId = part.UserId,
                                Amount = part.Amount,
                                UserFullName = user.Lastname + " " + user.Firstname,
                                Currency = cur.Description,
                                DateDisplay = round.Day.ToString("dd/MM/yyyy")
                            }).ToList();
                }
            }
        }

        /// <summary>
        /// Rounds that are neither done nor carry any cashflow are left out. Rows are ordered by
        /// round date.
        /// </summary>
        public List<TontineCashflowRoundsView> GetTontineCashflowRoundsView(int TontineId)
        {
            using (ApplicationDbContextFactory factory = new ApplicationDbContextFactory())
            {
                using (TontinardSQLiteDBContext context = factory.CreateDbContext(args))
                {
                    // The rounds held so far (done or with cashflows): cotisations received,
                    // interest, what all participants owed and who did not pay.
                    List<TontineCashflowRoundsView> roundsView = (from round in context.TontineRounds
                                                                  join ton in context.Tontines on round.TontineId equals ton.TontineId
                                                                  join cust in context.Customers on ton.CustomerId equals cust.CustomerId
                                                                  join cur in context.Currencies on cust.CurrencyId equals cur.CurrencyId
                                                                  where round.TontineId == TontineId && (round.Done || context.TontineRoundCashflows.Any(cash => cash.TontineRoundId == round.TontineRoundId))
                                                                  orderby round.Day
                                                                  select new TontineCashflowRoundsView
                                                                  {
                                                                      // TotalContributionAwaited sums every participant's
                                                                      // Amount for the tontine, so it is the same for each
                                                                      // round. With three members paying 100 each, it is
                                                                      // 300 on every row.
                                                                      TontineRoundId = round.TontineRoundId,
                                                                      Currency = cur.Description,
                                                                      DateDisplay = round.Day.ToString("dd/MM/yyyy"),
                                                                      TotalAmountReceived = context.TontineRoundCashflows.Where(cash => cash.TontineRoundId == round.TontineRoundId && cash.TontineCashflowType == TontineCashflowType.COTISATION).Sum(cash => cash.Amount),
                                                                      TotalAmountInterest = context.TontineRoundCashflows.Where(cash => cash.TontineRoundId == round.TontineRoundId && cash.TontineCashflowType == TontineCashflowType.INTERET_VENTE).Sum(cash => cash.Amount),
                                                                      TotalContributionAwaited = context.TontineParticipants.Where(part => part.TontineId == round.TontineId).Sum(part => part.Amount)
                                                                  }).ToList();
                    // The participants without cotisation in the round, from one read of the
                    // participants and one of the tontine's cotisations.
                    var participants = (from part in context.TontineParticipants
                                        join user in context.Users on part.UserId equals user.UserId
                                        where part.TontineId == TontineId
                                        select new { part.UserId, UserFullName = user.Lastname + " " + user.Firstname }).ToList();
                    // Cotisations are loaded once for the whole tontine, then matched per round in
                    // memory instead of querying each round.
                    var cotisations = (from cash in context.TontineRoundCashflows
                                       join round in context.TontineRounds on cash.TontineRoundId equals round.TontineRoundId
                                       where round.TontineId == TontineId && cash.TontineCashflowType == TontineCashflowType.COTISATION
                                       select new { cash.TontineRoundId, cash.UserId }).ToList();
                    // Names follow the participant query's order. If members A, B and C exist and
                    // only B paid in a round, that round shows "A, C"; if everyone paid, an empty
                    // string.
                    roundsView.ForEach(view => view.FailedMembers = string.Join(", ", participants
                        .Where(part => !cotisations.Any(cash => cash.TontineRoundId == view.TontineRoundId && cash.UserId == part.UserId))
                        .Select(part => part.UserFullName)));
                    return roundsView;
                }
            }
        }

        /// <summary>
        /// Both BENEFICAIRE and VENTE_TONTINE payouts count as winners. A member with both in one
        /// round appears twice, each row carrying the same interest sum.
        /// </summary>
        public List<TontineWinnersView> GetTontineWinnersView(int TontineId)
        {
            using (ApplicationDbContextFactory factory = new ApplicationDbContextFactory())
            {
                using (TontinardSQLiteDBContext context = factory.CreateDbContext(args))
                {
                    // One row per payout (beneficiary or buyer) with the interest that member paid
                    // in the same round.
                    return (from cash in context.TontineRoundCashflows
                            join round in context.TontineRounds on cash.TontineRoundId equals round.TontineRoundId
                            join user in context.Users on cash.UserId equals user.UserId
                            join ton in context.Tontines on round.TontineId equals ton.TontineId
                            join cust in context.Customers on ton.CustomerId equals cust.CustomerId
                            join cur in context.Currencies on cust.CurrencyId equals cur.CurrencyId
                            where round.TontineId == TontineId && (cash.TontineCashflowType == TontineCashflowType.BENEFICAIRE || cash.TontineCashflowType == TontineCashflowType.VENTE_TONTINE)
                            orderby round.Day
                            select new TontineWinnersView
                            {
                                // InterestAmount comes out as 0 when the winner paid no
                                // INTERET_VENTE in that round.
                                UserId = cash.UserId,
                                Date = round.Day,
                                UserFullName = user.Lastname + " " + user.Firstname,
                                ReceivedAmount = cash.Amount,
                                InterestAmount = context.TontineRoundCashflows.Where(interest => interest.TontineRoundId == cash.TontineRoundId && interest.UserId == cash.UserId && interest.TontineCashflowType == TontineCashflowType.INTERET_VENTE).Sum(interest => interest.Amount),
                                Currency = cur.Description
                            }).ToList();
                }
            }
        }

        /// <summary>
        /// Only rows with a positive TontineTypeId are returned.
        /// </summary>
        public List<TontineType> GetTontineTypes()
        {
            using (ApplicationDbContextFactory factory = new ApplicationDbContextFactory())
            {
                using (TontinardSQLiteDBContext context = factory.CreateDbContext(args))
                {
                    return context.TontineTypes.Where(entry => entry.TontineTypeId > 0).ToList();
                }
            }
        }

        /// <summary>
        /// Returns false when the tontine does not exist or its type row is missing.
        /// </summary>
        public bool IsStandartTontine(int TontineId)
        {
            using (ApplicationDbContextFactory factory = new ApplicationDbContextFactory())
            {
                using (TontinardSQLiteDBContext context = factory.CreateDbContext(args))
                {
                    // TontineTypeCL is the type code treated as standard, the same code CreateTontine uses
                    // to assign fixed winners.
                    return (from ton in context.Tontines
                            join typ in context.TontineTypes on ton.TontineTypeId equals typ.TontineTypeId
                            where ton.TontineId == TontineId && typ.TontineTypeCode == TontinardModelUtils.TontineTypeCL
                            select typ).Any();
                }
            }
        }

        /// <summary>
        /// Marking the entry Modified writes every scalar column from inTontine. Any property left
        /// at its default overwrites the stored value.
        /// </summary>
        public void UpdateTontine(Tontine inTontine)
        {
            using (ApplicationDbContextFactory factory = new ApplicationDbContextFactory())
            {
                using (TontinardSQLiteDBContext context = factory.CreateDbContext(args))
                {
                    context.Entry(inTontine).State = EntityState.Modified;
                    context.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Writes every scalar column of the participant as given. No check prevents changing the
        /// amount of a participant whose rounds are already closed.
        /// </summary>
        public void UpdateTontineParticipant(TontineParticipant inTontineParticipant)
        {
            using (ApplicationDbContextFactory factory = new ApplicationDbContextFactory())
            {
                using (TontinardSQLiteDBContext context = factory.CreateDbContext(args))
                {
                    context.Entry(inTontineParticipant).State = EntityState.Modified;
                    context.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Only the stored Done flag is checked, not the incoming one. An open round can therefore
        /// be updated to Done once, after which every update is refused.
        /// </summary>
        public void UpdateTontineRound(TontineRound inTontineRound)
        {
            using (ApplicationDbContextFactory factory = new ApplicationDbContextFactory())
            {
                using (TontinardSQLiteDBContext context = factory.CreateDbContext(args))
                {
                    // Any runs as a query without tracking the row, so the Update below can attach
                    // the incoming instance without a key conflict.
                    if (context.TontineRounds.Any(r => r.TontineRoundId == inTontineRound.TontineRoundId && r.Done))
                    {
                        throw new TontinardDbActionNotAllowdException("Une séance de tontine achevée ne saurait être modifiée");
                    }
                    // Update, unlike setting the entry state, also walks the object's navigations
                    // and marks the related entities it reaches.
                    context.TontineRounds.Update(inTontineRound);
                    context.SaveChanges();
                }
            }

        }
    }
}
