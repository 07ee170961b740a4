/*
 * Plain data row for the earning that a group receives from one loan cashflow, with the group's
 * total amount and the cashflow date.
 */
using System;

namespace TontinardDtos
{
    public  class LoanEarning
    {
        public virtual int LoanCashflowId { get; set; }
        public virtual int CashflowGroupId { get; set; }

        public virtual decimal FondTotalAmount { get; set; }
        public virtual decimal EarningAmount { get; set; }
        public virtual DateTime CashflowDate { get; set; }
    }
}
