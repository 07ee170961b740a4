/*
 * Plain data row holding a user's earning amount between a from and a to cashflow group.
 */
namespace TontinardDtos
{
    public class EndReportData
    {
        public virtual int UserId { get; set; }
        public virtual int FromCashflowGroupId { get; set; }
        public virtual int ToCashflowGroupId { get; set; }
        public virtual decimal EarningAmount { get; set; }
    }
}
