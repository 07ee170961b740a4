using System;
using System.Collections.Generic;
using System.Linq;
using TontinardDtos;
using TontinardStandaloneDB.CustomDbContext;
using TontinardStandaloneDB.Repo.Interface;
using Newtonsoft.Json;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;

namespace TontinardStandaloneDB.Repo.Impl
{
    public class PublicAssociationRepository : IPublicAssociationRepository
    {
        /// <summary>
        /// Holds the connection string as the single element of the argument array that
        /// ApplicationDbContextFactory.CreateDbContext takes; every method passes this array on
        /// unchanged.
        /// </summary>
        string[] args;
        public PublicAssociationRepository(string sqliteDatabaseConnectionString)
        {
            // Rejects both null and empty strings, so every context built from args receives a
            // non-empty connection string.
            if (string.IsNullOrEmpty(sqliteDatabaseConnectionString))
            {
                throw new ArgumentNullException("ConnectionString should not be null");
            }
            args = new string[] { sqliteDatabaseConnectionString };
        }
        public void CreateCalanderYear(CalanderYear calanderYear)
        {
            // The current year is read in a separate, already disposed context before the
            // transaction opens, so Update below attaches it to the new context as a modified
            // entity rather than finding it tracked there.
            var currentCalanderYear = GetCurrentCalanderYear(calanderYear.CustomerId);
            using (var dbContextfactory = new ApplicationDbContextFactory())
            {
                using (var dbContext = dbContextfactory.CreateDbContext(args))
                {
                    using (var transaction = dbContext.Database.BeginTransaction())
                    {
                        try
                        {
                            // When the customer has no current year yet, the new year simply
                            // becomes current. Otherwise the old one is demoted first inside the
                            // same transaction, so a failure while adding the new year rolls the
                            // demotion back.
                            if (!(currentCalanderYear is null))
                            {
                                currentCalanderYear.IsCurrent = false;
                                dbContext.CalanderYears.Update(currentCalanderYear);
                                dbContext.SaveChanges();
                            }
                            // The caller's IsCurrent value is overwritten, because a year created
                            // here is made current.
                            calanderYear.IsCurrent = true;
                            dbContext.CalanderYears.Add(calanderYear);
                            dbContext.SaveChanges();
                            transaction.Commit();
                        }
                        catch (Exception e)
                        {
                            throw e;
                        }
                    }
                }
            }
        }

        public void CreateCashflowPublicAssociation(CashflowPublicAssociation cashflowPublicAssociation)
        {
            using (var dbContextfactory = new ApplicationDbContextFactory())
            {
                using (var dbContext = dbContextfactory.CreateDbContext(args))
                {
                    using (var transaction = dbContext.Database.BeginTransaction())
                    {
                        try
                        {
                            // Any timestamps the caller set are replaced by the local time now,
                            // and each DateTime.Now call reads the clock separately.
                            cashflowPublicAssociation.CreationDate = DateTime.Now;
                            cashflowPublicAssociation.ModificationDate = DateTime.Now;
                            dbContext.CashflowPublicAssociations.Add(cashflowPublicAssociation);
                            // The entry is saved before the history copy is taken, so the copy
                            // carries whatever values the insert filled into the entity, such as a
                            // key.
                            dbContext.SaveChanges();
                            // The JSON round-trip copies each property whose name matches between
                            // the entry and the history type; properties that exist on only one
                            // side are dropped.
                            var histValue = JsonConvert.DeserializeObject<CashflowPublicAssociationHist>(JsonConvert.SerializeObject(cashflowPublicAssociation));
                            histValue.ActionDate = DateTime.Now;
                            histValue.Action = CrudAction.CREATE;
                            dbContext.CashflowPublicAssociationHists.Add(histValue);
                            dbContext.SaveChanges();
                            // Both inserts commit together. If either SaveChanges throws, Commit
                            // is not reached and disposing the transaction rolls it back.
                            transaction.Commit();
                        }
                        catch (Exception e)
                        {
                            throw e;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses two contexts one after the other: the first only checks whether the year has
        /// entries, and the second loads the year, checks it and deletes it.
        /// </summary>
        public void DeleteCalanderYear(int CalanderYearId)
        {
            using (var dbContextfactory = new ApplicationDbContextFactory())
            {
                using (var dbContext = dbContextfactory.CreateDbContext(args))
                {
                    // Any cash-flow entry tied to the year blocks deletion, whatever its fund or
                    // transfer type.
                    if (dbContext.CashflowPublicAssociations.Any(cash => cash.CalanderYearId == CalanderYearId))
                    {
                        throw new TontinardDbActionNotAllowdException("Il existe deja des transactions pour ce mandat. Il ne saurait être supprimé");
                    }
                }

                using (var dbContext = dbContextfactory.CreateDbContext(args))
                {
                    var entity = dbContext.CalanderYears.FirstOrDefault(t => t.CalanderYearId == CalanderYearId);
                    // The current year cannot be deleted. Another year must first be made current
                    // through CreateCalanderYear or UpdateCalanderYear.
                    if (entity.IsCurrent)
                    {
                        throw new TontinardDbActionNotAllowdException("Il mandat actuel ne saurait être supprimé.");
                    }
                    // Marking the loaded entity Deleted makes SaveChanges issue the delete for
                    // that row alone.
                    dbContext.Entry(entity).State = EntityState.Deleted;
                    dbContext.SaveChanges();
                }
            }
        }

        /// <summary>
        /// The history row is written with action DELETE before the entry is removed, and both
        /// steps share one transaction, so the entry's last values remain in the history table.
        /// </summary>
        public void DeleteCashflowPublicAssociation(int CashflowPublicAssociationId)
        {
            using (var dbContextfactory = new ApplicationDbContextFactory())
            {
                using (var dbContext = dbContextfactory.CreateDbContext(args))
                {
                    using (var transaction = dbContext.Database.BeginTransaction())
                    {
                        try
                        {
                            var entity = dbContext.CashflowPublicAssociations.FirstOrDefault(t => t.CashflowPublicAssociationId == CashflowPublicAssociationId);
                            // The copy is taken from the entity as loaded from the database, not
                            // from caller input.
                            var histValue = JsonConvert.DeserializeObject<CashflowPublicAssociationHist>(JsonConvert.SerializeObject(entity));
                            histValue.ActionDate = DateTime.Now;
                            histValue.Action = CrudAction.DELETE;
                            dbContext.CashflowPublicAssociationHists.Add(histValue);
                            dbContext.SaveChanges();
                            dbContext.CashflowPublicAssociations.Remove(entity);
                            dbContext.SaveChanges();
                            transaction.Commit();
                        }
                        catch (Exception e)
                        {
                            throw e;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Covers every entry of the customer across all years and funds, unlike
        /// GetMembershipFeesSoldByCalenderYear, which is limited to one year and the fee fund.
        /// </summary>
        public decimal GetAssociationSold(int CustomerId)
        {
            using (var dbContextfactory = new ApplicationDbContextFactory())
            {
                using (var dbContext = dbContextfactory.CreateDbContext(args))
                {
                    // A TransferTyp of I counts as income and any other value as expense. For
                    // example, entries of 100 with type I and 30 with type O give a balance of 70.
                    // A customer with no entries gives 0.
                    return dbContext.CashflowPublicAssociations.Where(cash => cash.CustomerId == CustomerId).Sum(c => (c.TransferTyp == TransferTyp.I ? c.Amount : -1 * c.Amount));
                }
            }
        }

        /// <summary>
        /// Only funds that have at least one entry for the customer produce a row. The currency
        /// comes from the customer, so every row in one result shows the same currency.
        /// </summary>
        public List<CashflowReportByFondView> GetCashflowReportByFondView(int CustomerId)
        {
            using (var dbContextfactory = new ApplicationDbContextFactory())
            {
                using (var dbContext = dbContextfactory.CreateDbContext(args))
                {
                    // Balance of every year per fund, signed as GetAssociationSold.
                    return (from cash in dbContext.CashflowPublicAssociations
                            join fond in dbContext.CashflowGroups on cash.CashflowGroupId equals fond.CashflowGroupId
                            join cust in dbContext.Customers on cash.CustomerId equals cust.CustomerId
                            join cur in dbContext.Currencies on cust.CurrencyId equals cur.CurrencyId
                            where cash.CustomerId == CustomerId
                            group cash by new { fond.CashflowGroupId, fond.Name, cur.Description } into fondCash
                            select new CashflowReportByFondView
                            {
                                // The fund id is part of the group key only to keep funds with
                                // equal names apart; it is not copied into the view.
                                Name = fondCash.Key.Name,
                                Currency = fondCash.Key.Description,
                                TotalAmount = fondCash.Sum(c => c.TransferTyp == TransferTyp.I ? c.Amount : -1 * c.Amount)
                            }).ToList();
                }
            }
        }

        /// <summary>
        /// Groups entries by the calendar year and month of CashFlowDate. The newest max months are
        /// taken in the database, and the result is then sorted ascending in memory. For example,
        /// with entries in 14 distinct months and max 12, the two oldest months are dropped, and
        /// the list runs from the third oldest month to the newest.
        /// </summary>
        public List<LastMonthsReportView> GetLastMonthsReportView(int CustomerId, int max = 12)
        {
            using (var dbContextfactory = new ApplicationDbContextFactory())
            {
                using (var dbContext = dbContextfactory.CreateDbContext(args))
                {
                    // Signed total per month of the last max months with entries, oldest first.
                    return (from cash in dbContext.CashflowPublicAssociations
                            join cust in dbContext.Customers on cash.CustomerId equals cust.CustomerId
                            join cur in dbContext.Currencies on cust.CurrencyId equals cur.CurrencyId
                            where cash.CustomerId == CustomerId
                            group cash by new { cash.CashFlowDate.Year, cash.CashFlowDate.Month, cur.Description } into monthCash
                            orderby monthCash.Key.Year descending, monthCash.Key.Month descending
                            select new LastMonthsReportView
                            {
                                Year = monthCash.Key.Year,
                                Month = monthCash.Key.Month,
                                Currency = monthCash.Key.Description,
                                TotalAmount = monthCash.Sum(c => c.TransferTyp == TransferTyp.I ? c.Amount : -1 * c.Amount)
                            }).Take(max).ToList().OrderBy(m => m.Year).ThenBy(m => m.Month).ToList();
                }
            }
        }

        /// <summary>
        /// Returns null when no year has that id.
        /// </summary>
        public CalanderYear GetCalanderYearById(int CalanderYearId)
        {
            using (var dbContextfactory = new ApplicationDbContextFactory())
            {
                using (var dbContext = dbContextfactory.CreateDbContext(args))
                {
                    return dbContext.CalanderYears.FirstOrDefault(cal => cal.CalanderYearId == CalanderYearId);
                }
            }
        }

        public List<CalanderYear> GetCalanderYears(int CustomerId)
        {
            using (var dbContextfactory = new ApplicationDbContextFactory())
            {
                using (var dbContext = dbContextfactory.CreateDbContext(args))
                {
                    // The current year comes first, because true sorts above false in a descending
                    // order. The remaining years follow by later end date, then later start date.
                    return dbContext.CalanderYears.Where(cal => cal.CustomerId == CustomerId).OrderByDescending(cal => cal.IsCurrent).ThenByDescending(cal => cal.EndDate).ThenByDescending(cal => cal.StartDate).ToList();
                }
            }
        }
        
        /// <summary>
        /// Returns the customer's system membership-fee transaction type, or null if none is
        /// flagged. GetTransactionTyp leaves these system types out of its list.
        /// </summary>
        public TransactionTyp GetTransactionTypForMembershipFees(int CustomerId)
        {
            using (var dbContextfactory = new ApplicationDbContextFactory())
            {
                using (var dbContext = dbContextfactory.CreateDbContext(args))
                {
                    return dbContext.TransactionTyps.FirstOrDefault(t => t.IsSystemMemberFees && t.CustomerId == CustomerId);
                }
            }
        }

        /// <summary>
        /// Returns the customer's system membership-fee fund, or null if none is flagged.
        /// GetCashflowGroup leaves it out of its list.
        /// </summary>
        public CashflowGroup GetCashflowGroupForMembershipFees(int CustomerId)
        {
            using (var dbContextfactory = new ApplicationDbContextFactory())
            {
                using (var dbContext = dbContextfactory.CreateDbContext(args))
                {
                    return dbContext.CashflowGroups.FirstOrDefault(t => t.IsSystemMemberFees && t.CustomerId == CustomerId);
                }
            }
        }

        public List<CashflowPublicAssociation> GetMembershipFee(int CustomerId)
        {
            using (var dbContextfactory = new ApplicationDbContextFactory())
            {
                using (var dbContext = dbContextfactory.CreateDbContext(args))
                {
                    // Covers the customer's fee entries from every year, filtered through the
                    // navigation to the fund's IsSystemMemberFees flag.
                    return GetCashflowPublicAssociationDisplay(dbContext, dbContext.CashflowPublicAssociations.Where(cash => cash.CustomerId == CustomerId && cash.CashflowGroup.IsSystemMemberFees));
                }
            }
        }

        public List<CashflowPublicAssociation> GetMembershipFeesCalenderYear(int CalanderYearId)
        {
            using (var dbContextfactory = new ApplicationDbContextFactory())
            {
                using (var dbContext = dbContextfactory.CreateDbContext(args))
                {
                    // The same entries as GetMembershipFeesSoldByCalenderYear counts.
                    return GetCashflowPublicAssociationDisplay(dbContext, dbContext.CashflowPublicAssociations.Where(cash => cash.CalanderYearId == CalanderYearId && cash.CashflowGroup.IsSystemMemberFees));
                }
            }
        }

        public List<CashflowPublicAssociation> GetCashflowPublicAssociation(int CustomerId, int CalenderYearId)
        {
            using (var dbContextfactory = new ApplicationDbContextFactory())
            {
                using (var dbContext = dbContextfactory.CreateDbContext(args))
                {
                    // Returns entries of one customer in one year from every fund, fee entries
                    // included. Both ids must match, so a year of another customer yields an empty
                    // list.
                    return GetCashflowPublicAssociationDisplay(dbContext, dbContext.CashflowPublicAssociations.Where(cash => cash.CustomerId == CustomerId && cash.CalanderYearId == CalenderYearId));
                }
            }
        }

        /// <summary>
        /// The given entries by date with their display fields filled; an entry without member
        /// gets an empty name. Navigation properties stay null.
        /// </summary>
        private List<CashflowPublicAssociation> GetCashflowPublicAssociationDisplay(TontinardSQLiteDBContext dbContext, IQueryable<CashflowPublicAssociation> cashflows)
        {
            // Inner joins drop any entry whose fund, transfer type, year, customer or currency row
            // is missing; only the user join is left outer, through DefaultIfEmpty. ToList runs
            // the query here, while the caller's context is still open.
            return (from cash in cashflows
                    join fond in dbContext.CashflowGroups on cash.CashflowGroupId equals fond.CashflowGroupId
                    join transfer in dbContext.TransferTypes on cash.TransferTyp equals transfer.TransferTypeId
                    join cal in dbContext.CalanderYears on cash.CalanderYearId equals cal.CalanderYearId
                    join cust in dbContext.Customers on cash.CustomerId equals cust.CustomerId
                    join cur in dbContext.Currencies on cust.CurrencyId equals cur.CurrencyId
                    join user in dbContext.Users on cash.UserId equals (int?)user.UserId into users
                    from user in users.DefaultIfEmpty()
                    orderby cash.CashFlowDate
                    select new CashflowPublicAssociation
                    {
                        // Results are projected into new entities, not returned as loaded ones, so
                        // they can carry display text taken from the joined tables.
                        CashflowPublicAssociationId = cash.CashflowPublicAssociationId,
                        Amount = cash.Amount,
                        CustomerId = cash.CustomerId,
                        CalanderYearId = cash.CalanderYearId,
                        CashflowGroupId = cash.CashflowGroupId,
                        UserId = cash.UserId,
                        TransferTyp = cash.TransferTyp,
                        TransationReason = cash.TransationReason,
                        Comment = cash.Comment,
                        CashFlowDate = cash.CashFlowDate,
                        CreationDate = cash.CreationDate,
                        ModificationDate = cash.ModificationDate,
                        ModifiedBy = cash.ModifiedBy,
                        CreatedBy = cash.CreatedBy,
                        Currency = cur.Description,
                        CashflowGroupDisplay = fond.Name,
                        TransferTypDisplay = transfer.Description,
                        UserFullName = user == null ? "" : user.Lastname + " " + user.Firstname,
                        CalanderYearDisplay = string.Format("{0:dd/MM/yyyy} - {1:dd/MM/yyyy}", cal.StartDate, cal.EndDate)
                    }).ToList();
        }

        /// <summary>
        /// The year is matched by id alone, with no customer filter.
        /// </summary>
        public decimal GetMembershipFeesSoldByCalenderYear(int CalanderYearId)
        {
            using (var dbContextfactory = new ApplicationDbContextFactory())
            {
                using (var dbContext = dbContextfactory.CreateDbContext(args))
                {
                    // Only entries whose cash-flow group is the system membership-fee group count
                    // toward this balance, signed the same way as the overall balance: I adds,
                    // anything else subtracts.
                    return dbContext.CashflowPublicAssociations.Where(cash => cash.CalanderYearId == CalanderYearId).Join(dbContext.CashflowGroups, cash => cash.CashflowGroupId, fond => fond.CashflowGroupId, (cash, fond) => new { cash, fond }).Where(h => h.fond.IsSystemMemberFees).Select(h => h.cash).Sum(c => (c.TransferTyp == TransferTyp.I ? c.Amount : -1 * c.Amount));
                }
            }
        }

        /// <summary>
        /// A closed year is refused, and the check uses the stored IsClose value, not the flag on
        /// the passed object.
        /// </summary>
        public void UpdateCalanderYear(CalanderYear calanderYear)
        {
            if (GetCalanderYearById(calanderYear.CalanderYearId).IsClose)
            {
                throw new TontinardDbActionNotAllowdException("Un mandat clôturer ne saurait être modifié.");
            }
            // The current year is read before the transaction, in its own context, like in
            // CreateCalanderYear.
            var currentCalanderYear = GetCurrentCalanderYear(calanderYear.CustomerId);
            using (var dbContextfactory = new ApplicationDbContextFactory())
            {
                using (var dbContext = dbContextfactory.CreateDbContext(args))
                {
                    using (var transaction = dbContext.Database.BeginTransaction())
                    {
                        try
                        {
                            // Making a non-current year current demotes the old current year in
                            // the same transaction. For example, with year 5 current, updating
                            // year 7 with IsCurrent true leaves 5 non-current and 7 current.
                            if (calanderYear.IsCurrent && calanderYear.CalanderYearId != currentCalanderYear.CalanderYearId)
                            {
                                currentCalanderYear.IsCurrent = false;
                                dbContext.CalanderYears.Update(currentCalanderYear);
                                dbContext.SaveChanges();
                            }
                            else if (!calanderYear.IsCurrent && calanderYear.CalanderYearId == currentCalanderYear.CalanderYearId)
                            {
                                calanderYear.IsCurrent = true;
                            }
                            // Update attaches the passed object and marks all its properties
                            // modified, so every column of the row is written from the caller's
                            // values.
                            dbContext.CalanderYears.Update(calanderYear);
                            dbContext.SaveChanges();
                            transaction.Commit();
                        }
                        catch (Exception e)
                        {
                            throw e;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unlike creation, this keeps CreationDate as passed and sets only ModificationDate. It
        /// then records a history row with action MODIFY in the same transaction.
        /// </summary>
        public void UpdateCashflowPublicAssociation(CashflowPublicAssociation cashflowPublicAssociation)
        {
            using (var dbContextfactory = new ApplicationDbContextFactory())
            {
                using (var dbContext = dbContextfactory.CreateDbContext(args))
                {
                    using (var transaction = dbContext.Database.BeginTransaction())
                    {
                        try
                        {
                            cashflowPublicAssociation.ModificationDate = DateTime.Now;
                            // Update writes every column from the passed object, so any field the
                            // caller left empty overwrites the stored value.
                            dbContext.CashflowPublicAssociations.Update(cashflowPublicAssociation);
                            dbContext.SaveChanges();
                            // The history row is copied from the caller's object after the save,
                            // so it reflects the values just written.
                            var histValue = JsonConvert.DeserializeObject<CashflowPublicAssociationHist>(JsonConvert.SerializeObject(cashflowPublicAssociation));
                            histValue.ActionDate = DateTime.Now;
                            histValue.Action = CrudAction.MODIFY;
                            dbContext.CashflowPublicAssociationHists.Add(histValue);
                            dbContext.SaveChanges();
                            transaction.Commit();
                        }
                        catch (Exception e)
                        {
                            throw e;
                        }
                    }
                }
            }
        }

        public List<CashflowGroup> GetCashflowGroup(int CustomerId)
        {
            using (var dbContextfactory = new ApplicationDbContextFactory())
            {
                using (var dbContext = dbContextfactory.CreateDbContext(args))
                {
                    // Returns the funds that can be chosen for ordinary entries, leaving out the
                    // system fee and sanction funds.
                    return dbContext.CashflowGroups.Where(fond => fond.CustomerId == CustomerId && !fond.IsSystemMemberFees && !fond.IsSystemSanctionFond).ToList();
                }
            }
        }

        public List<TransactionTyp> GetTransactionTyp(int CustomerId)
        {
            using (var dbContextfactory = new ApplicationDbContextFactory())
            {
                using (var dbContext = dbContextfactory.CreateDbContext(args))
                {
                    // Returns the ordinary transaction types, leaving out the system fee and
                    // sanction types that GetTransactionTypForMembershipFees and others address
                    // directly.
                    return dbContext.TransactionTyps.Where(tran => tran.CustomerId == CustomerId && !tran.IsSystemMemberFees && !tran.IsSystemSanction).ToList();
                }
            }
        }

        public CalanderYear GetCurrentCalanderYear(int CustomerId)
        {
            using (var dbContextfactory = new ApplicationDbContextFactory())
            {
                using (var dbContext = dbContextfactory.CreateDbContext(args))
                {
                    // Returns null if the customer has no current year. If several years are
                    // flagged current, it returns whichever one the query yields first.
                    return dbContext.CalanderYears.FirstOrDefault(cal => cal.CustomerId == CustomerId && cal.IsCurrent);
                }
            }
        }
    }
}
