using System;
using System.Collections.Generic;
using System.Linq;
using TontinardDtos;
using Microsoft.EntityFrameworkCore;
using TontinardStandaloneDB.Repo.Interface;
using TontinardStandaloneDB.CustomDbContext;

namespace TontinardStandaloneDB.Repo.Impl {
   /// <summary>
   /// Keeps no context between calls, so entities passed in are detached and each method sees the
   /// database as committed when it opens its context.
   /// </summary>
   public class CashflowRepository : ICashflowRepository
    {
        /// <summary>
        /// Array handed to CreateDbContext on every call; it holds only the connection string given
        /// to the constructor.
        /// </summary>
        readonly string[] args;
        public CashflowRepository(string sqliteDatabaseConnectionString)
        {
            // Null and empty strings are both refused here, before any context is ever created.
            if (string.IsNullOrEmpty(sqliteDatabaseConnectionString))
            {
                throw new System.ArgumentNullException("ConnectionString should not be null");
            }
            args = new string[] { sqliteDatabaseConnectionString };
        }

        /// <summary>
        /// Returns the id of the customer's calendar year flagged IsCurrent, the first one the
        /// query yields if more than one is flagged. The add and pay methods call it before opening
        /// their own context, so this read runs outside their transaction.
        /// </summary>
        public int GetCurrentCalanderYearId(int CustomerId)
        {
            using (ApplicationDbContextFactory factory = new ApplicationDbContextFactory())
            using(TontinardSQLiteDBContext ctx = factory.CreateDbContext(args))
            {
                return ctx.CalanderYears.FirstOrDefault(cal => cal.CustomerId == CustomerId && cal.IsCurrent).CalanderYearId;
            }
        }

        /// <summary>
        /// Inserts a cashflow as given, except for the year default and the two dates. Setting the
        /// entry state to Added marks only this entity as new, without walking any objects it
        /// refers to.
        /// </summary>
        public void AddNewCashflow(Cashflow cashflow)
        {
            // Looked up even when the cashflow already carries a year, because the choice below is
            // made only after this call.
            int calanderYearId = GetCurrentCalanderYearId(cashflow.CustomerId);
            using (ApplicationDbContextFactory factory = new ApplicationDbContextFactory())
            using (TontinardSQLiteDBContext ctx = factory.CreateDbContext(args))
            {
                // Zero or less counts as unset: a cashflow for customer 3 with CalanderYearId 0
                // takes the id of customer 3's current year, while one with 7 keeps 7.
                if (cashflow.CalanderYearId <= 0)
                {
                    cashflow.CalanderYearId = calanderYearId;
                }
               
                // Each DateTime.Now call reads the local clock again, so the two stamps can differ
                // by a few ticks.
                cashflow.CreationDate = DateTime.Now;
                cashflow.ModificationDate = DateTime.Now;
                ctx.Entry<Cashflow>(cashflow).State = EntityState.Added;
                ctx.SaveChanges();
            }
        }

        /// <summary>
        /// Books a loan and the cashflow that pays it out as one unit, with both taking the year id
        /// looked up once before the context opens.
        /// </summary>
        public void AddNewLoan(Loan loan, Cashflow assocCashflow)
        {
            int calanderYearId = GetCurrentCalanderYearId(loan.CustomerId);
            using (ApplicationDbContextFactory factory = new ApplicationDbContextFactory())
            using (TontinardSQLiteDBContext ctx = factory.CreateDbContext(args))
            {
                // If either save fails, the transaction is never committed and is rolled back when
                // disposed, so neither row stays.
                using(var transaction = ctx.Database.BeginTransaction())
                {
                    try
                    {
                        //Add cashflow
                        if (assocCashflow.CalanderYearId <= 0)
                        {
                            // Same default as AddNewCashflow: a year of zero or less becomes the
                            // customer's current year.
                            assocCashflow.CalanderYearId = calanderYearId;
                        }
                      
                        assocCashflow.CreationDate = DateTime.Now;
                        assocCashflow.ModificationDate = DateTime.Now;
                        ctx.Cashflows.Add(assocCashflow);
                        // This save makes the database assign assocCashflow.CashflowId, which the
                        // loan needs below; without it the loan would store 0.
                        ctx.SaveChanges();

                        //Add loan
                        if (loan.CalanderYearId <= 0)
                        {
                            loan.CalanderYearId = calanderYearId;
                        }
                        
                        // Links the loan to its payout; DeleteCashflow, DeleteLoan and GetLoan all
                        // find the pair through this column.
                        loan.CashflowId = assocCashflow.CashflowId;
                        loan.CreationDate = DateTime.Now;
                        loan.ModificationDate = DateTime.Now;
                        ctx.Loans.Add(loan);
                        ctx.SaveChanges();
                        // Reached only after both saves succeed.
                        transaction.Commit();
                    }
                    catch (Exception e)
                    {

                        // The error goes on to the caller, and the uncommitted transaction is
                        // rolled back as its using block disposes it.
                        throw e;
                    }
                }
            }
        }

        /// <summary>
        /// Inserts a sanction with the same year default and date stamps as AddNewCashflow, in a
        /// single save and without a transaction.
        /// </summary>
        public void AddNewSanction(Sanction sanction)
        {
            int calanderYearId = GetCurrentCalanderYearId(sanction.CustomerId);
            using (ApplicationDbContextFactory factory = new ApplicationDbContextFactory())
            using (TontinardSQLiteDBContext ctx = factory.CreateDbContext(args))
            {
                if (sanction.CalanderYearId <= 0)
                {
                    sanction.CalanderYearId = calanderYearId;
                }
               
                sanction.CreationDate = DateTime.Now;
                sanction.ModificationDate = DateTime.Now;
                ctx.Entry<Sanction>(sanction).State = EntityState.Added;
                ctx.SaveChanges();
            }
        }

        /// <summary>
        /// Removes one cashflow and undoes what it stood for, all in one transaction, so a failure
        /// at any step leaves every row as it was.
        /// </summary>
        public void DeleteCashflow(int CashflowId)
        {
            using (ApplicationDbContextFactory factory = new ApplicationDbContextFactory())
            using (TontinardSQLiteDBContext ctx = factory.CreateDbContext(args))
            {
                using (var transaction = ctx.Database.BeginTransaction())
                {
                    try
                    {
                        // Looked up in this context so that the entity removed at the end is
                        // tracked here.
                        Cashflow cashflow = ctx.Cashflows.FirstOrDefault(entry => entry.CashflowId == CashflowId);

                        // Deleting the Out cashflow of a loan also removes every cashflow pointing
                        // to that loan and then the loan itself. Each step is saved in turn, so
                        // the loan row is gone before its own cashflow is removed. Deleting an In
                        // payment of a sanction or a loan takes it back from that sanction or loan.
                        if(cashflow.TransferTyp == TransferTyp.O)
                        {
                            // Only a loan paid out with this very cashflow matches; an Out
                            // cashflow with no loan skips to the plain removal at the end.
                            Loan loan = ctx.Loans.FirstOrDefault(entry => entry.CashflowId == CashflowId);
                            if(loan != null && loan.LoanId > 0)
                            {
                                // Takes every cashflow carrying the loan's id, its In repayments
                                // included; the query runs when RemoveRange enumerates it.
                                IQueryable<Cashflow> assocCashflow = ctx.Cashflows.Where(entry => entry.LoanId == loan.LoanId);
                                ctx.Cashflows.RemoveRange(assocCashflow);
                                ctx.SaveChanges();


                                ctx.Loans.Remove(loan);
                                ctx.SaveChanges();
                            }
                        }
                        else if (cashflow.SanctionId > 0)
                        {
                            Sanction sanction = ctx.Sanctions.Find(cashflow.SanctionId);
                            // For a sanction with AmountRefunded 30, removing a 10 payment leaves
                            // 20; both flags go back to unpaid and active, reversing what
                            // PaySanction may have set.
                            sanction.AmountRefunded -= cashflow.Amount;
                            sanction.IsPaymentCompleted = false;
                            sanction.IsActiv = true;
                            ctx.SaveChanges();
                        }
                        else if (cashflow.LoanId > 0)
                        {
                            // Only the completion flag is reset: the loan keeps no running paid
                            // total, since PayLoan and GetLoan sum the In cashflows, so removing
                            // the row below lowers what counts as paid.
                            ctx.Loans.Find(cashflow.LoanId).RepaymentComplete = false;
                            ctx.SaveChanges();
                        }

                        // The cashflow itself goes last, whichever branch ran.
                        ctx.Cashflows.Remove(cashflow);
                        ctx.SaveChanges();
                        transaction.Commit();
                    }
                    catch (System.Exception ex)
                    {

                        throw ex;
                    }
                }
            }
        }

        /// <summary>
        /// Refuses a loan that already has repayments, checked in a separate context before the
        /// transaction starts; otherwise removes the payout cashflow and then the loan.
        /// </summary>
        public void DeleteLoan(int LoanId)
        {
            using (ApplicationDbContextFactory factory = new ApplicationDbContextFactory())
            using (TontinardSQLiteDBContext ctx = factory.CreateDbContext(args))
            {
                // Any In cashflow with this LoanId blocks the deletion; a loan linked only to its
                // Out payout can be deleted.
                if (ctx.Cashflows.Any(entry => entry.LoanId == LoanId && entry.TransferTyp == TransferTyp.I))
                {
                    throw new TontinardDbActionNotAllowdException("La suppression d'un prêt en cours de payement n'est pas autorisée");
                }
            }
            using (ApplicationDbContextFactory factory = new ApplicationDbContextFactory())
            using (TontinardSQLiteDBContext ctx = factory.CreateDbContext(args))
            {
                using (var transaction = ctx.Database.BeginTransaction())
                {
                    try
                    {
                        Loan loan = ctx.Loans.FirstOrDefault(entry => entry.LoanId == LoanId);

                        // The payout is found through loan.CashflowId, set by AddNewLoan.
                        Cashflow assocCashflow = ctx.Cashflows.FirstOrDefault(entry => entry.CashflowId == loan.CashflowId);
                        // Saved on its own before the loan is removed, inside the same
                        // transaction, so both removals commit or neither does.
                        ctx.Cashflows.Remove(assocCashflow);
                        ctx.SaveChanges();

                        ctx.Loans.Remove(loan);
                        ctx.SaveChanges();
                        transaction.Commit();
                    }
                    catch (System.Exception ex)
                    {

                        throw ex;
                    }
                }
            }
        }

        /// <summary>
        /// Refuses a sanction that already has In payments, checked in its own context; otherwise
        /// deletes the sanction row in a single save.
        /// </summary>
        public void DeleteSanction(int SanctionId)
        {
            using (ApplicationDbContextFactory factory = new ApplicationDbContextFactory())
            using (TontinardSQLiteDBContext ctx = factory.CreateDbContext(args))
            {
                // Same test as in DeleteLoan, here on SanctionId.
                if (ctx.Cashflows.Any(entry => entry.SanctionId == SanctionId && entry.TransferTyp == TransferTyp.I))
                {
                    throw new TontinardDbActionNotAllowdException("La suppression d'une sanction en cours de payement n'est pas autorisée");
                }
            }
            using (ApplicationDbContextFactory factory = new ApplicationDbContextFactory())
            using (TontinardSQLiteDBContext ctx = factory.CreateDbContext(args))
            {
                // Matches only while nothing has been refunded: a sanction with AmountRefunded 5
                // is not found by this query even if no In cashflow points to it.
                Sanction sanction = ctx.Sanctions.FirstOrDefault(entry => entry.SanctionId == SanctionId && entry.AmountRefunded <= 0);
                ctx.Entry<Sanction>(sanction).State = EntityState.Deleted;
                ctx.SaveChanges();
            }
        }

        /// <summary>
        /// Returns the id of the customer's fund flagged IsSystemSanctionFond, the first one the
        /// query yields if several are flagged.
        /// </summary>
        public int GetSanctionPaymentCashflowGroup(int CustomerId)
        {
            using (ApplicationDbContextFactory factory = new ApplicationDbContextFactory())
            using (TontinardSQLiteDBContext ctx = factory.CreateDbContext(args))
            {
                return ctx.CashflowGroups.FirstOrDefault(entity => entity.CustomerId == CustomerId && entity.IsSystemSanctionFond).CashflowGroupId;
            }
        }

        /// <summary>
        /// Has no year filter, so open sanctions of earlier years are listed too;
        /// PerformCalanderYearEnReport relies on this list to move them into the new year.
        /// </summary>
        public List<SanctionView> GetSanction(int CustomerId)
        {
            using (ApplicationDbContextFactory factory = new ApplicationDbContextFactory())
            using (TontinardSQLiteDBContext ctx = factory.CreateDbContext(args))
            {
                // Active sanctions not yet fully paid, with what is still owed.
                return (from sanc in ctx.Sanctions
                        join user in ctx.Users on sanc.UserId equals user.UserId
                        join cust in ctx.Customers on sanc.CustomerId equals cust.CustomerId
                        join cur in ctx.Currencies on cust.CurrencyId equals cur.CurrencyId
                        where sanc.CustomerId == CustomerId && sanc.IsActiv && !sanc.IsPaymentCompleted
                        select new SanctionView
                        {
                            // The inner joins leave out sanctions whose user, customer or currency
                            // row is missing. RestAmount below is Amount minus AmountRefunded: a
                            // 50 sanction with 20 refunded shows 30.
                            SanctionId = sanc.SanctionId,
                            CustomerId = sanc.CustomerId,
                            UserId = sanc.UserId,
                            CalanderYearId = sanc.CalanderYearId,
                            SanctionDate = sanc.SanctionDate,
                            PaymentDeadline = sanc.PaymentDeadline,
                            ModificationDate = sanc.ModificationDate,
                            CreationDate = sanc.CreationDate,
                            IsPaymentCompleted = sanc.IsPaymentCompleted,
                            IsActiv = sanc.IsActiv,
                            LoanId = sanc.LoanId,
                            TontineId = sanc.TontineId,
                            AmountRefunded = sanc.AmountRefunded,
                            Reason = sanc.Reason,
                            Amount = sanc.Amount,
                            RestAmount = sanc.Amount - sanc.AmountRefunded,
                            Currency = cur.Description,
                            UserFullName = user.Lastname + " " + user.Firstname
                        }).ToList();
            }
        }

        /// <summary>
        /// Records a repayment against an open loan of the same customer, refusing it if the total
        /// would pass RepaymentAmount, and marks the loan repaid when the total reaches it.
        /// </summary>
        public void PayLoan(Cashflow cashflow)
        {
            int calanderYearId = GetCurrentCalanderYearId(cashflow.CustomerId);
            using (ApplicationDbContextFactory factory = new ApplicationDbContextFactory())
            using (TontinardSQLiteDBContext ctx = factory.CreateDbContext(args))
            {
                using (var transaction = ctx.Database.BeginTransaction())
                {
                    try
                    {
                        // Matches on loan id, customer and RepaymentComplete false together; a
                        // loan of another customer is treated as not found.
                        Loan loan = ctx.Loans.FirstOrDefault(entry => entry.LoanId == cashflow.LoanId && entry.CustomerId == cashflow.CustomerId && entry.RepaymentComplete == false);
                        // A missing or already repaid loan is refused.
                        if (loan != null && loan.LoanId > 0)
                        {
                            // Sums the In cashflows already linked to the loan; the new payment is
                            // not in the database yet, so it is added separately in the checks
                            // below.
                            decimal paidLoanAmount = ctx.Cashflows.Where(cash => cash.CustomerId == cashflow.CustomerId && cash.LoanId == loan.LoanId && cash.TransferTyp == TransferTyp.I).Sum(c => c.Amount);

                            // With RepaymentAmount 110 and 80 already paid, a 30 payment reaches
                            // 110 and completes the loan, 10 leaves it open at 90, and 40 would
                            // make 120 and is refused.
                            if (paidLoanAmount + cashflow.Amount <= loan.RepaymentAmount)
                            {
                                if (cashflow.CalanderYearId <= 0)
                                {
                                    cashflow.CalanderYearId = calanderYearId;
                                }
                               
                                cashflow.CreationDate = DateTime.Now;
                                cashflow.ModificationDate = DateTime.Now;
                                cashflow.TransferTyp = TransferTyp.I;
                                ctx.Cashflows.Add(cashflow);
                                ctx.SaveChanges();

                                // After the check above, this holds only when the new total equals
                                // RepaymentAmount exactly.
                                if (paidLoanAmount + cashflow.Amount >= loan.RepaymentAmount)
                                {
                                    loan.RepaymentComplete = true;
                                    ctx.Loans.Update(loan);
                                    ctx.SaveChanges();
                                }
                            }
                            else
                            {
                                // Thrown before anything is added, so the rollback has nothing to
                                // undo.
                                throw new TontinardDbActionNotAllowdException("Le montant de la dette remboursée est supérieure au montant de la dette impayée");
                            }

                        }
                        else
                        {
                            throw new TontinardDbActionNotAllowdException("La dette est introuvable ou déjà remboursée");
                        }
                        // Commits the cashflow and, when set, the completed flag together.
                        transaction.Commit();
                    }
                    catch (Exception ex)
                    {

                        // The error goes on to the caller; the uncommitted transaction is rolled
                        // back on dispose.
                        throw ex;
                    }
                }
            }
        }

        /// <summary>
        /// Records a payment against an open, active sanction of the same customer. Unlike PayLoan
        /// it keeps the running total in sanction.AmountRefunded and leaves TransferTyp as the
        /// caller set it.
        /// </summary>
        public void PaySanction(Cashflow cashflow)
        {
            int calanderYearId = GetCurrentCalanderYearId(cashflow.CustomerId);
            using (ApplicationDbContextFactory factory = new ApplicationDbContextFactory())
            using (TontinardSQLiteDBContext ctx = factory.CreateDbContext(args))
            {
                using (var transaction = ctx.Database.BeginTransaction())
                {
                    try
                    {
                        // A sanction of another customer, or one already paid or inactive, does
                        // not match.
                        Sanction sanction = ctx.Sanctions.FirstOrDefault(entry => entry.SanctionId == cashflow.SanctionId && entry.CustomerId == cashflow.CustomerId && entry.IsPaymentCompleted == false && entry.IsActiv == true);
                        // A missing, inactive or fully paid sanction is refused.
                        if (sanction != null && sanction.SanctionId > 0)
                        {
                            // With Amount 50 and 30 refunded, a 20 payment gives 50 and is
                            // accepted; a 25 payment would give 55 and is refused.
                            decimal amountRefunded = sanction.AmountRefunded + cashflow.Amount;

                            if (amountRefunded <= sanction.Amount)
                            {
                                if (cashflow.CalanderYearId <= 0)
                                {
                                    cashflow.CalanderYearId = calanderYearId;
                                }
                                
                                cashflow.CreationDate = DateTime.Now;
                                cashflow.ModificationDate = DateTime.Now;
                                // The cashflow is saved before the sanction changes, both inside
                                // the one transaction.
                                ctx.Cashflows.Add(cashflow);
                                ctx.SaveChanges();

                                sanction.ModificationDate = DateTime.Now;
                                // At 50 of 50 the sanction becomes paid and inactive; at 40 of 50
                                // it stays unpaid and active.
                                sanction.IsPaymentCompleted = amountRefunded >= sanction.Amount;
                                // A fully paid sanction is no longer active.
                                sanction.IsActiv = amountRefunded < sanction.Amount;
                                // Stores the new running total that DeleteCashflow subtracts from
                                // when a payment is removed.
                                sanction.AmountRefunded = amountRefunded;
                                ctx.Sanctions.Update(sanction);
                                ctx.SaveChanges();
                            }
                            else
                            {
                                throw new TontinardDbActionNotAllowdException("Le montant de la sanction payé est superieur à la sanction impayée");
                            }

                        }
                        else
                        {
                            throw new TontinardDbActionNotAllowdException("La sanction est introuvable, inactive ou déjà payée");
                        }
                        transaction.Commit();
                    }
                    catch (System.Exception ex)
                    {

                        throw ex;
                    }
                }
            }
        }

        /// <summary>
        /// Writes every column of the detached cashflow as given, because an entry marked Modified
        /// updates all its properties; the caller supplies CreationDate, CalanderYearId and the
        /// rest, and only ModificationDate is set here.
        /// </summary>
        public void UpdateCashflow(Cashflow cashflow)
        {
            using (ApplicationDbContextFactory factory = new ApplicationDbContextFactory())
            using (TontinardSQLiteDBContext ctx = factory.CreateDbContext(args))
            {
                cashflow.ModificationDate = DateTime.Now;
                ctx.Entry<Cashflow>(cashflow).State = EntityState.Modified;
                ctx.SaveChanges();
            }
        }

        /// <summary>
        /// Like UpdateCashflow but leaves ModificationDate as the caller set it.
        /// </summary>
        public void UpdateLoan(Loan loan)
        {
            using (ApplicationDbContextFactory factory = new ApplicationDbContextFactory())
            using (TontinardSQLiteDBContext ctx = factory.CreateDbContext(args))
            {
                ctx.Entry<Loan>(loan).State = EntityState.Modified;
                ctx.SaveChanges();
            }
        }

        /// <summary>
        /// Like UpdateCashflow, for a sanction: every column is written and ModificationDate is set
        /// to now.
        /// </summary>
        public void UpdateSanction(Sanction sanction)
        {
            using (ApplicationDbContextFactory factory = new ApplicationDbContextFactory())
            using (TontinardSQLiteDBContext ctx = factory.CreateDbContext(args))
            {
                sanction.ModificationDate = DateTime.Now;
                ctx.Entry<Sanction>(sanction).State = EntityState.Modified;
                ctx.SaveChanges();
            }
        }

        /// <summary>
        /// The inner join on the payout leaves out loans whose payout cashflow no longer exists, as
        /// do the joins on user, customer and currency.
        /// </summary>
        public List<LoanView> GetLoan(int CustomerId, bool IsActiv)
        {
            using (ApplicationDbContextFactory factory = new ApplicationDbContextFactory())
            using (TontinardSQLiteDBContext ctx = factory.CreateDbContext(args))
            {
                // IsActiv gives the loans still being repaid, otherwise the repaid ones. RestAmount
                // deducts the In repayments as PayLoan counts them, and the fund is the one of
                // the payout cashflow.
                return (from loan in ctx.Loans
                        join payout in ctx.Cashflows on loan.CashflowId equals payout.CashflowId
                        join user in ctx.Users on loan.UserId equals user.UserId
                        join cust in ctx.Customers on loan.CustomerId equals cust.CustomerId
                        join cur in ctx.Currencies on cust.CurrencyId equals cur.CurrencyId
                        where loan.CustomerId == CustomerId && loan.RepaymentComplete != IsActiv
                        select new LoanView
                        {
                            // RestAmount below subtracts the summed In repayments: RepaymentAmount
                            // 110 with repayments of 30 and 50 gives 30. The subquery runs per
                            // loan inside the one database query.
                            LoanId = loan.LoanId,
                            CashflowId = loan.CashflowId,
                            CalanderYearId = loan.CalanderYearId,
                            Amount = loan.Amount,
                            RepaymentAmount = loan.RepaymentAmount,
                            Reason = loan.Reason,
                            UserId = loan.UserId,
                            CustomerId = loan.CustomerId,
                            RepaymentComplete = loan.RepaymentComplete,
                            RepaymentDeadline = loan.RepaymentDeadline,
                            CreationDate = loan.CreationDate,
                            ModificationDate = loan.ModificationDate,
                            ModifiedBy = loan.ModifiedBy,
                            CreatedBy = loan.CreatedBy,
                            RestAmount = loan.RepaymentAmount - ctx.Cashflows.Where(cash => cash.CustomerId == loan.CustomerId && cash.LoanId == loan.LoanId && cash.TransferTyp == TransferTyp.I).Sum(c => c.Amount),
                            UserFullName = user.Lastname + " " + user.Firstname,
                            Currency = cur.Description,
                            CashflowGroupId = payout.CashflowGroupId
                        }).ToList();
            }
        }

        /// <summary>
        /// Customer and currency join for the currency name; fund, transfer type, customer and
        /// currency are inner joins, while the user join is a left join, so rows without a member
        /// stay.
        /// </summary>
        public List<CashflowCustomData> GetCashflow(int CustId)
        {
            using (ApplicationDbContextFactory factory = new ApplicationDbContextFactory())
            using (TontinardSQLiteDBContext ctx = factory.CreateDbContext(args))
            {
                // Every cashflow of the customer, newest first. A cashflow without member gets an
                // empty name.
                return (from cash in ctx.Cashflows
                        join fond in ctx.CashflowGroups on cash.CashflowGroupId equals fond.CashflowGroupId
                        join transfer in ctx.TransferTypes on cash.TransferTyp equals transfer.TransferTypeId
                        join cust in ctx.Customers on cash.CustomerId equals cust.CustomerId
                        join cur in ctx.Currencies on cust.CurrencyId equals cur.CurrencyId
                        join user in ctx.Users on cash.UserId equals (int?)user.UserId into users
                        from user in users.DefaultIfEmpty()
                        where cash.CustomerId == CustId
                        orderby cash.CashFlowDate descending
                        select new CashflowCustomData
                        {
                            // Comment is turned from null into an empty string here, and
                            // UserFullName likewise below, so the pattern search always has text
                            // to test.
                            CashflowId = cash.CashflowId,
                            Amount = cash.Amount,
                            CustomerId = cash.CustomerId,
                            CalanderYearId = cash.CalanderYearId,
                            CashflowGroupId = cash.CashflowGroupId,
                            UserId = cash.UserId,
                            TransferTyp = cash.TransferTyp,
                            TransationReason = cash.TransationReason,
                            Comment = cash.Comment ?? "",
                            LoanId = cash.LoanId,
                            SanctionId = cash.SanctionId,
                            TontineId = cash.TontineId,
                            CashFlowDate = cash.CashFlowDate,
                            CreationDate = cash.CreationDate,
                            ModificationDate = cash.ModificationDate,
                            ModifiedBy = cash.ModifiedBy,
                            CreatedBy = cash.CreatedBy,
                            UserFullName = user == null ? "" : user.Lastname + " " + user.Firstname,
                            TransferTypeName = transfer.Description,
                            CashflowGroupName = fond.Name,
                            Currency = cur.Description
                        }).ToList();
            }
        }

        /// <summary>
        /// Loads every cashflow of the customer through GetCashflow and filters in memory, so the
        /// whole history is read for each search.
        /// </summary>
        public List<CashflowCustomData> GetCashflowCustomDatasByPattern(int CustId, string strfilter)
        {
            // The text is looked for, ignoring case, in the columns the history shows; an empty
            // text keeps every row.
            string pattern = (strfilter ?? "").ToLower();
            // Both sides are lowered, so "rent" finds "Rent"; a null field counts as empty text.
            // The date is matched as ToString renders it in the current culture.
            return GetCashflow(CustId).Where(c => new[] { c.DisplayAmount, c.CashFlowDate.ToString(), c.TransationReason, c.TransferTypeName, c.UserFullName, c.Comment, c.CashflowGroupName }
                .Any(text => (text ?? "").ToLower().Contains(pattern))).ToList();
        }
        /// <summary>
        /// Sums RepaymentAmount minus Amount over the customer's fully repaid loans of the current
        /// year: loans of 100 to repay 110 and 200 to repay 230 give 10 + 20 = 40. Loans still open
        /// add nothing.
        /// </summary>
        public decimal GetLoanEarningAmount(int CustId)
        {
            var currentCalanderYearId = GetCurrentCalanderYearId(CustId);
            using (ApplicationDbContextFactory factory = new ApplicationDbContextFactory())
            using (TontinardSQLiteDBContext ctx = factory.CreateDbContext(args))
            {
               
                return (from loan in ctx.Loans
                 join cust in ctx.Customers on loan.CustomerId equals cust.CustomerId
                 where loan.CustomerId == CustId && loan.CalanderYearId == currentCalanderYearId && loan.RepaymentComplete == true
                 select loan).Sum(l => l.RepaymentAmount - l.Amount);
                     
            }
        }
        
        /// <summary>
        /// Shares each repaid loan's earning among the members of the fund it was paid out from, in
        /// proportion to each member's balance in that fund just before the payout.
        /// </summary>
        public List<CalanderYearReportDataView> GetLoanEarningByUser(int CustId)
        {
            // One entry per repaid loan of the current year; see GetLoanEarning.
            List<LoanEarning> loanEarnings = GetLoanEarning(CustId);
            List<CalanderYearReportDataView> result = new List<CalanderYearReportDataView>();
            // A member appears once per loan, so rows are not merged by member and the caller must
            // add them up.
            foreach (LoanEarning loanEarning in loanEarnings)
            {
                //iterate through all fond member and calculate earning in percentage of (total fond amount /user sold ) x earning amount 
                foreach (CalanderYearReportDataView fondMember in GetUserFondSoldByDate(CustId, loanEarning.CashflowGroupId, loanEarning.CashflowDate))
                {
                    // With a fund total of 1000, a member balance of 250 and an earning of 40, the
                    // member gets 250 / 1000 × 40 = 10.00, rounded to two places; a zero fund
                    // total gives 0 to every member.
                    var data = new CalanderYearReportDataView()
                    {
                        EarningAmount = Math.Round(loanEarning.FondTotalAmount == decimal.Zero ? decimal.Zero : (fondMember.EarningAmount / loanEarning.FondTotalAmount) * loanEarning.EarningAmount, 2),
                        UserFullName = fondMember.UserFullName,
                        UserId = fondMember.UserId,
                        Currency = fondMember.Currency,
                        CashflowGroupId = loanEarning.CashflowGroupId,
                        CashflowGroupName = fondMember.CashflowGroupName
                    };
                    // The rounded shares of one loan can add up to a few hundredths more or less
                    // than its earning.
                    result.Add(data);
                }
            }
            return result;
        }

        /// <summary>
        /// One earning per loan fully repaid in the current year, as GetLoanEarningAmount counts
        /// them, with the fund and date of its payout cashflow. FondTotalAmount is the members'
        /// signed total in that fund before the payout, the sum of what GetUserFondSoldByDate gives.
        /// </summary>
        private List<LoanEarning> GetLoanEarning(int CustId)
        {
            // Same year and repaid filter as GetLoanEarningAmount, so the earnings here add up to
            // that method's result.
            var currentCalanderYearId = GetCurrentCalanderYearId(CustId);
            using (ApplicationDbContextFactory factory = new ApplicationDbContextFactory())
            using (TontinardSQLiteDBContext ctx = factory.CreateDbContext(args))
            {
                // The payout join gives the fund the money left from and the moment it left.
                return (from loan in ctx.Loans
                        join payout in ctx.Cashflows on loan.CashflowId equals payout.CashflowId
                        where loan.CustomerId == CustId && loan.CalanderYearId == currentCalanderYearId && loan.RepaymentComplete == true
                        select new LoanEarning
                        {
                            // The fund total counts only cashflows with a member and dated
                            // strictly before the payout, so the payout itself and memberless rows
                            // such as the year-end withdrawals are left out.
                            LoanCashflowId = payout.CashflowId,
                            CashflowGroupId = payout.CashflowGroupId,
                            CashflowDate = payout.CashFlowDate,
                            EarningAmount = loan.RepaymentAmount - loan.Amount,
                            FondTotalAmount = ctx.Cashflows.Where(cash => cash.CashflowGroupId == payout.CashflowGroupId && cash.UserId != null && cash.CashFlowDate < payout.CashFlowDate)
                                .Sum(cash => cash.TransferTyp == TransferTyp.I ? cash.Amount : -1 * cash.Amount)
                        }).ToList();
            }
        }

        /// <summary>
        /// Each member's signed total in the fund before the given date; EarningAmount carries
        /// that balance.
        /// </summary>
        private List<CalanderYearReportDataView> GetUserFondSoldByDate(int CustId, int CashflowGroupId, DateTime CashflowDate)
        {
            // Only cashflows with a member are counted, since the user join is an inner join; the
            // date test is strict, so a cashflow at the exact payout time is excluded.
            using (ApplicationDbContextFactory factory = new ApplicationDbContextFactory())
            using (TontinardSQLiteDBContext ctx = factory.CreateDbContext(args))
            {
                // A member with In 300 and Out 50 in the fund before the date ends with 250.
                return (from cash in ctx.Cashflows
                        join user in ctx.Users on cash.UserId equals (int?)user.UserId
                        join fond in ctx.CashflowGroups on cash.CashflowGroupId equals fond.CashflowGroupId
                        join cust in ctx.Customers on cash.CustomerId equals cust.CustomerId
                        join cur in ctx.Currencies on cust.CurrencyId equals cur.CurrencyId
                        where cash.CustomerId == CustId && cash.CashflowGroupId == CashflowGroupId && cash.CashFlowDate < CashflowDate
                        group cash by new { user.UserId, user.Lastname, user.Firstname, fond.Name, cur.Description } into userCash
                        select new CalanderYearReportDataView
                        {
                            // The grouping key carries the names with the id, so one member yields
                            // one row as long as the names and currency are the same on every row.
                            UserId = userCash.Key.UserId,
                            UserFullName = userCash.Key.Lastname + " " + userCash.Key.Firstname,
                            CashflowGroupId = CashflowGroupId,
                            CashflowGroupName = userCash.Key.Name,
                            Currency = userCash.Key.Description,
                            EarningAmount = userCash.Sum(cash => cash.TransferTyp == TransferTyp.I ? cash.Amount : -1 * cash.Amount)
                        }).ToList();
            }
        }

        /// <summary>
        /// Closes the given year, opens the next with the same length in months, books the earnings
        /// listed in endReportData, and moves open loans and sanctions with their cashflows into
        /// the new year, all in one transaction.
        /// </summary>
        public void PerformCalanderYearEnReport(int CustId, int CalanderYearId, string modifiedBy, List<EndReportData> endReportData)
        {
            // Both lists are read in their own contexts before the transaction; they decide which
            // loans and sanctions are moved.
            List<LoanView> loanList = GetLoan(CustId, true);
            List<SanctionView> sanctionList = GetSanction(CustId);

            using (ApplicationDbContextFactory factory = new ApplicationDbContextFactory())
            using (TontinardSQLiteDBContext ctx = factory.CreateDbContext(args))
            {
                using (var transaction = ctx.Database.BeginTransaction())
                {
                    try
                    {
                        // Find returns null for an unknown id, and then the close below is
                        // skipped.
                        CalanderYear currentCalanderYear = ctx.CalanderYears.Find(CalanderYearId);

                        if (currentCalanderYear != null)
                        {
                            // Only the date part of now is kept; the month count below is taken
                            // from this end date.
                            currentCalanderYear.EndDate = DateTime.Now.Date;
                            currentCalanderYear.IsCurrent = false;
                            currentCalanderYear.IsClose = true;
                            ctx.CalanderYears.Update(currentCalanderYear);
                            ctx.SaveChanges();
                        }

                        // Days are ignored: a year starting in month 3 and closed in month 2 of
                        // the following year gives (2 − 3) + 12 × 1 = 11 months.
                        int calanderDurationInMonth = ((currentCalanderYear.EndDate.Month - currentCalanderYear.StartDate.Month) + 12 * (currentCalanderYear.EndDate.Year - currentCalanderYear.StartDate.Year));

                        // The new year starts now and ends the same number of months later; it
                        // becomes the one GetCurrentCalanderYearId returns.
                        CalanderYear cal = new CalanderYear()
                        {
                            CustomerId = CustId,
                            StartDate = DateTime.Now,
                            EndDate = DateTime.Now.AddMonths(calanderDurationInMonth),
                            IsClose = false,
                            IsCurrent = true
                        };

                        // Saved here so that cal.CalanderYearId is assigned before loans and
                        // sanctions are moved below.
                        ctx.CalanderYears.Add(cal);
                        ctx.SaveChanges();

                        // Each entry books two cashflows of the same amount: Out of
                        // FromCashflowGroupId without a member and In to ToCashflowGroupId for the
                        // member, both in the closing year rather than the new one.
                        foreach (EndReportData earning in endReportData)
                        {
                            //retrait gain des prêts 
                            Cashflow loanretrait = new Cashflow()
                            {
                                Amount = earning.EarningAmount,
                                CalanderYearId = currentCalanderYear.CalanderYearId,
                                CashFlowDate = DateTime.Now,
                                CashflowGroupId = earning.FromCashflowGroupId,
                                CreatedBy = modifiedBy,
                                Comment = "Retrait dû au rapport annuel",
                                CustomerId = CustId,
                                CreationDate = DateTime.Now,
                                ModificationDate = DateTime.Now,
                                ModifiedBy = modifiedBy,
                                TransationReason = "Retrait dû au rapport annuel",
                                TransferTyp = TransferTyp.O
                            };

                            //Versement du gain  
                            Cashflow loanEarningCashflow = new Cashflow()
                            {
                                Amount = earning.EarningAmount,
                                CalanderYearId = currentCalanderYear.CalanderYearId,
                                CashFlowDate = DateTime.Now,
                                CashflowGroupId = earning.ToCashflowGroupId,
                                CreatedBy = modifiedBy,
                                Comment = "Versement du gain annuel sur les prêts",
                                CustomerId = CustId,
                                CreationDate = DateTime.Now,
                                ModificationDate = DateTime.Now,
                                ModifiedBy = modifiedBy,
                                TransationReason = "Versement du gain annuel sur les prêts",
                                TransferTyp = TransferTyp.I,
                                UserId = earning.UserId
                            };

                            // Each cashflow is saved in turn, all within the transaction.
                            ctx.Cashflows.Add(loanretrait);
                            ctx.SaveChanges();

                            ctx.Cashflows.Add(loanEarningCashflow);
                            ctx.SaveChanges();
                        }


                        // Each open sanction and every cashflow linked to it get the new year's
                        // id.
                        foreach (SanctionView sanc in sanctionList)
                        {
                            sanc.CalanderYearId = cal.CalanderYearId;
                            ctx.Sanctions.Update(sanc);
                            ctx.SaveChanges();

                            IQueryable<Cashflow> sancCashflow = ctx.Cashflows.Where(c => c.SanctionId == sanc.SanctionId);
                            // These updates are only tracked here; the next SaveChanges in the
                            // loop or the final one writes them.
                            foreach (Cashflow item in sancCashflow)
                            {
                                item.CalanderYearId = cal.CalanderYearId;
                                ctx.Cashflows.Update(item);
                            }

                        }

                        // Each open loan, its payout cashflow and every cashflow carrying its
                        // LoanId get the new year's id.
                        foreach (LoanView loan in loanList)
                        {
                            loan.CalanderYearId = cal.CalanderYearId;
                            ctx.Loans.Update(loan);
                            ctx.SaveChanges();

                            // The payout is found through loan.CashflowId, the link set by
                            // AddNewLoan.
                            Cashflow assocCashflow = ctx.Cashflows.Find(loan.CashflowId);
                            assocCashflow.CalanderYearId = cal.CalanderYearId;
                            ctx.Cashflows.Update(assocCashflow);
                            ctx.SaveChanges();

                            IQueryable<Cashflow> repaymentCashflow = ctx.Cashflows.Where(c => c.LoanId == loan.LoanId);
                            foreach (Cashflow item in repaymentCashflow)
                            {
                                item.CalanderYearId = cal.CalanderYearId;
                                ctx.Cashflows.Update(item);
                            }
                        }

                        // Writes the repayment updates of the last loan or sanction that no save
                        // in the loops has covered yet.
                        ctx.SaveChanges();
                        // Everything commits together; any exception above leaves the year open
                        // and rolls back all changes.
                        transaction.Commit();
                    }
                    catch (Exception ex)
                    {

                        throw ex;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the whole current year entity, or null when the customer has none flagged
        /// IsCurrent.
        /// </summary>
        public CalanderYear GetCurrentCalanderYear(int CustomerId)
        {
           using (ApplicationDbContextFactory factory = new ApplicationDbContextFactory())
           using(TontinardSQLiteDBContext ctx = factory.CreateDbContext(args))
            {
                return ctx.CalanderYears.FirstOrDefault(cal => cal.CustomerId == CustomerId && cal.IsCurrent);
            }
        }

        /// <summary>
        /// The inner joins drop cashflows whose fund, customer or currency row is missing.
        /// </summary>
        public List<CashflowReportByFondView> GetCashflowReportByFondView(int CustomerId)
        {
            using (ApplicationDbContextFactory factory = new ApplicationDbContextFactory())
            using (TontinardSQLiteDBContext ctx = factory.CreateDbContext(args))
            {
                // Signed total of all years per fund: TransferTyp I adds, O subtracts.
                return (from cash in ctx.Cashflows
                        join fond in ctx.CashflowGroups on cash.CashflowGroupId equals fond.CashflowGroupId
                        join cust in ctx.Customers on cash.CustomerId equals cust.CustomerId
                        join cur in ctx.Currencies on cust.CurrencyId equals cur.CurrencyId
                        where cash.CustomerId == CustomerId
                        group cash by new { fond.CashflowGroupId, fond.Name, cur.Description } into fondCash
                        select new CashflowReportByFondView
                        {
                            // A fund with In 500 and Out 120 gives 380; the grouping key holds the
                            // fund id, so two funds with the same name stay on separate rows.
                            Name = fondCash.Key.Name,
                            Currency = fondCash.Key.Description,
                            TotalAmount = fondCash.Sum(cash => cash.TransferTyp == TransferTyp.I ? cash.Amount : -1 * cash.Amount)
                        }).ToList();
            }
        }

        /// <summary>
        /// Months without any cashflow have no row, so 12 rows can span more than a year.
        /// </summary>
        public List<LastMonthsReportView> GetLastMonthsReportView(int CustomerId, int max = 12)
        {
            using (ApplicationDbContextFactory factory = new ApplicationDbContextFactory())
            using (TontinardSQLiteDBContext ctx = factory.CreateDbContext(args))
            {
                // Signed total per month of the last max months with cashflows, oldest first.
                return (from cash in ctx.Cashflows
                        join cust in ctx.Customers on cash.CustomerId equals cust.CustomerId
                        join cur in ctx.Currencies on cust.CurrencyId equals cur.CurrencyId
                        where cash.CustomerId == CustomerId
                        group cash by new { cash.CashFlowDate.Year, cash.CashFlowDate.Month, cur.Description } into monthCash
                        orderby monthCash.Key.Year descending, monthCash.Key.Month descending
                        select new LastMonthsReportView
                        {
                            // Take keeps the newest months because the query is ordered
                            // descending; the list is then sorted oldest first in memory. With max
                            // 12 and cashflows in 15 distinct months, the newest 12 come back in
                            // ascending order.
                            Year = monthCash.Key.Year,
                            Month = monthCash.Key.Month,
                            Currency = monthCash.Key.Description,
                            TotalAmount = monthCash.Sum(cash => cash.TransferTyp == TransferTyp.I ? cash.Amount : -1 * cash.Amount)
                        }).Take(max).ToList().OrderBy(m => m.Year).ThenBy(m => m.Month).ToList();
            }
        }

        /// <summary>
        /// Only cashflows of this member count, since UserId must equal the given id and the user
        /// join is inner.
        /// </summary>
        public List<MemberCashflowByFondView> GetMemberCashflowByFondView(int CustomerId, int UserId)
        {
            using (ApplicationDbContextFactory factory = new ApplicationDbContextFactory())
            using (TontinardSQLiteDBContext ctx = factory.CreateDbContext(args))
            {
                // The member's signed total per fund, all years.
                return (from cash in ctx.Cashflows
                        join user in ctx.Users on cash.UserId equals (int?)user.UserId
                        join fond in ctx.CashflowGroups on cash.CashflowGroupId equals fond.CashflowGroupId
                        join cust in ctx.Customers on cash.CustomerId equals cust.CustomerId
                        join cur in ctx.Currencies on cust.CurrencyId equals cur.CurrencyId
                        where cash.CustomerId == CustomerId && cash.UserId == UserId
                        group cash by new { fond.CashflowGroupId, fond.Name, user.UserId, user.Lastname, user.Firstname, cur.Description } into fondCash
                        select new MemberCashflowByFondView
                        {
                            // A member with In 400 and Out 100 in one fund gets a single row for
                            // it with TotalAmount 300.
                            CashflowGroupId = fondCash.Key.CashflowGroupId,
                            Name = fondCash.Key.Name,
                            UserId = fondCash.Key.UserId,
                            UserFullName = fondCash.Key.Lastname + " " + fondCash.Key.Firstname,
                            Currency = fondCash.Key.Description,
                            TotalAmount = fondCash.Sum(cash => cash.TransferTyp == TransferTyp.I ? cash.Amount : -1 * cash.Amount)
                        }).ToList();
            }
        }
    }
}
