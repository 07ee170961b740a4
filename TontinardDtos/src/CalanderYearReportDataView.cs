/*
 * Read-only report row holding one user's earning in one cashflow group, with a label that joins
 * the amount and the currency.
 */
namespace TontinardDtos
{
    public class CalanderYearReportDataView
    {
        public virtual int UserId { get; set; }

        public virtual int CashflowGroupId { get; set; }
        public virtual string CashflowGroupName { get; set; }
        public virtual string UserFullName { get; set; }

        public virtual string Currency { get; set; }

        public virtual decimal EarningAmount { get; set; }
        /// <summary>
        /// A null Currency is written as empty text, leaving a trailing space after the amount.
        /// </summary>
        public virtual string EarningAmountDisplay
        {
            get
            {
                return $"{EarningAmount} {Currency}";
            }
        }
    }
}
