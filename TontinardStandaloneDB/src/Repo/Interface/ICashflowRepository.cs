/*
 * Declares the money operations of one customer: sanctions, loans and their payments, general
 * cashflows, loan earnings, the calendar-year end report and summary views for reports.
 */
using System;
using System.Collections.Generic;
using TontinardDtos;

namespace TontinardStandaloneDB.Repo.Interface
{
    public interface ICashflowRepository
    {
        //Sanction
        void AddNewSanction(Sanction sanction);
        void UpdateSanction(Sanction sanction);
        void DeleteSanction(int SanctionId);
        List<SanctionView> GetSanction(int CustomerId);
        Int32 GetSanctionPaymentCashflowGroup(int CustomerId);

        //Loan
        void UpdateLoan(Loan loan);
        /// <summary>
        /// A new loan is passed together with its associated Cashflow in a single call.
        /// </summary>
        void AddNewLoan(Loan loan, Cashflow assocCashflow);
        void DeleteLoan(int LoanId);
        List<LoanView> GetLoan(int CustomerId, Boolean IsActiv);

        //CashflowCustomData
        List<CashflowCustomData> GetCashflowCustomDatasByPattern(int CustId, string strfilter);
        List<CashflowCustomData> GetCashflow(int CustId);

        //Loan earning
        decimal GetLoanEarningAmount(int CustId);
        List<CalanderYearReportDataView> GetLoanEarningByUser(int CustId);
        /// <summary>
        /// Takes the customer, the calendar year, the name stored as modifier and the list of
        /// EndReportData for that year.
        /// </summary>
        void PerformCalanderYearEnReport(int CustId, int CalanderYearId, string modifiedBy, List<EndReportData> endReportData);
        CalanderYear GetCurrentCalanderYear(int CustomerId);

        //Cash flow
        void PayLoan(Cashflow cashflow);
        void PaySanction(Cashflow cashflow);
        void AddNewCashflow(Cashflow cashflow);
        void UpdateCashflow(Cashflow cashflow);
        void DeleteCashflow(int CashflowId);
        List<CashflowReportByFondView> GetCashflowReportByFondView(int CustomerId);
        /// <summary>
        /// max defaults to 12 when callers omit it; the default is compiled into each call made
        /// through this interface.
        /// </summary>
        List<LastMonthsReportView> GetLastMonthsReportView(int CustomerId, int max = 12);

        //Member Report
        List<MemberCashflowByFondView> GetMemberCashflowByFondView(int CustomerId, int UserId);
    }
}
