/*
 * Declares the operations of a public association customer: membership-fee transaction types and
 * cashflow groups, calendar years, association cashflows with their totals, and report views.
 */
using System;
using System.Collections.Generic;
using TontinardDtos;

namespace TontinardStandaloneDB.Repo.Interface
{
    public interface IPublicAssociationRepository
    {
        //ContributionFee
        TransactionTyp GetTransactionTypForMembershipFees(int CustomerId);
        CashflowGroup GetCashflowGroupForMembershipFees(int CustomerId);

        //Calender year
        void CreateCalanderYear(CalanderYear calanderYear);
        List<CalanderYear> GetCalanderYears(int CustomerId);
        CalanderYear GetCalanderYearById(int CalanderYearId);
        void DeleteCalanderYear(int CalanderYearId);
        void UpdateCalanderYear(CalanderYear calanderYear);
        List<CashflowGroup> GetCashflowGroup(int CustomerId);
        List<TransactionTyp> GetTransactionTyp(int CustomerId);
        CalanderYear GetCurrentCalanderYear(int CustomerId);

        //Cashflow of association
        List<CashflowPublicAssociation> GetMembershipFee(int CustomerId);
        void CreateCashflowPublicAssociation(CashflowPublicAssociation cashflowPublicAssociation);
        /// <summary>
        /// Association cashflows are listed per customer and calendar year;
        /// TontinardSQLiteDBContext stores their Amount as double.
        /// </summary>
        List<CashflowPublicAssociation> GetCashflowPublicAssociation(int CustomerId, int CalenderYearId);
        void DeleteCashflowPublicAssociation(int CashflowPublicAssociationId);
        void UpdateCashflowPublicAssociation(CashflowPublicAssociation cashflowPublicAssociation);

        //Totals
        Decimal GetAssociationSold(int CustomerId);
        /// <summary>
        /// Membership-fee totals and lists are keyed by calendar-year id alone, while the
        /// association balance is keyed by customer.
        /// </summary>
        Decimal GetMembershipFeesSoldByCalenderYear(int CalanderYearId);
        List<CashflowPublicAssociation> GetMembershipFeesCalenderYear(int CalanderYearId);


        //Views
        List<CashflowReportByFondView> GetCashflowReportByFondView(int CustomerId);
        /// <summary>
        /// Same signature as in ICashflowRepository, with max defaulting to 12 at each call site.
        /// </summary>
        List<LastMonthsReportView> GetLastMonthsReportView(int CustomerId, int max = 12);
    }
}
