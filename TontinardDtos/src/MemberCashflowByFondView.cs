/*
 * Report row with one member's total in one cashflow group, carrying both ids and names and an
 * amount label with the currency appended directly.
 */
namespace TontinardDtos
{
    public class MemberCashflowByFondView
    {
        public int CashflowGroupId { get; set; }

        public string Name { get; set; }
        public int UserId { get; set; }

        public string UserFullName { get; set; }
        public decimal TotalAmount { get; set; }
        public virtual string Currency { get; set; }

        public virtual string AmountDisplay
        {
            get
            {
                return $"{TotalAmount}{Currency}";
            }
        }
    }
}
